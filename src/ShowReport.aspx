<%@ Page Language="C#" MasterPageFile="~/AEMasterPage.master" AutoEventWireup="true" Inherits="AEWebReports.ShowReport" %>
<%@ Register TagPrefix="ae" TagName="Report" Src="~/Report.ascx" %>
<asp:Content ID="ReportContent" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2><%= HttpUtility.HtmlEncode(Title) %></h2>
    <p>Export:
        <a href="<%= HttpUtility.HtmlAttributeEncode(ExportUrl(".html")) %>">HTML</a> |
        <a href="<%= HttpUtility.HtmlAttributeEncode(ExportUrl(".xml")) %>">XML</a> |
        <a href="<%= HttpUtility.HtmlAttributeEncode(ExportUrl(".csv")) %>">CSV</a> |
        <a href="<%= HttpUtility.HtmlAttributeEncode(ExportUrl(".txt")) %>">Text</a>
    </p>
    <ae:Report ID="ReportControl" runat="server" />
</asp:Content>
