<%@ Control Language="C#" AutoEventWireup="true" Inherits="AEWebReports.Report" %>
<%@ Register TagPrefix="gvp" Namespace="GridViewWithPager" Assembly="AEWebReports" %>
<p>
    <asp:Label ID="lblServerName" runat="server" Text="Server Name:" Font-Bold="true" />
    <asp:Label ID="lblServer" runat="server" />
</p>
<gvp:GridViewWithPager ID="GridViewWithPager" runat="server" AutoGenerateColumns="false" PageSize="10"
    CssClass="report-grid" OnPageIndexChanging="GridView_PageIndexChanging" />
