<%@ Page Language="C#" MasterPageFile="~/AEMasterPage.master" AutoEventWireup="true" Inherits="AEWebReports.HomePage" %>
<asp:Content ID="DashboardContent" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<table class="dashboard">
    <tr>
        <td class="slot" data-row="0" data-slot="0"><asp:PlaceHolder ID="PlaceHolder1" runat="server" /></td>
        <td class="slot" data-row="0" data-slot="1"><asp:PlaceHolder ID="PlaceHolder2" runat="server" /></td>
        <td class="slot" data-row="0" data-slot="2"><asp:PlaceHolder ID="PlaceHolder3" runat="server" /></td>
        <td class="slot" data-row="0" data-slot="3"><asp:PlaceHolder ID="PlaceHolder4" runat="server" /></td>
        <td class="slot" data-row="0" data-slot="4"><asp:PlaceHolder ID="PlaceHolder5" runat="server" /></td>
        <td class="slot" data-row="0" data-slot="5"><asp:PlaceHolder ID="PlaceHolder6" runat="server" /></td>
    </tr>
    <tr>
        <td class="slot" data-row="1" data-slot="0"><asp:PlaceHolder ID="PlaceHolder7" runat="server" /></td>
        <td class="slot" data-row="1" data-slot="1"><asp:PlaceHolder ID="PlaceHolder8" runat="server" /></td>
        <td class="slot" data-row="1" data-slot="2"><asp:PlaceHolder ID="PlaceHolder9" runat="server" /></td>
        <td class="slot" data-row="1" data-slot="3"><asp:PlaceHolder ID="PlaceHolder10" runat="server" /></td>
        <td class="slot" data-row="1" data-slot="4"><asp:PlaceHolder ID="PlaceHolder11" runat="server" /></td>
        <td class="slot" data-row="1" data-slot="5"><asp:PlaceHolder ID="PlaceHolder12" runat="server" /></td>
    </tr>
    <tr>
        <td class="slot" data-row="2" data-slot="0"><asp:PlaceHolder ID="PlaceHolder13" runat="server" /></td>
        <td class="slot" data-row="2" data-slot="1"><asp:PlaceHolder ID="PlaceHolder14" runat="server" /></td>
        <td class="slot" data-row="2" data-slot="2"><asp:PlaceHolder ID="PlaceHolder15" runat="server" /></td>
        <td class="slot" data-row="2" data-slot="3"><asp:PlaceHolder ID="PlaceHolder16" runat="server" /></td>
        <td class="slot" data-row="2" data-slot="4"><asp:PlaceHolder ID="PlaceHolder17" runat="server" /></td>
        <td class="slot" data-row="2" data-slot="5"><asp:PlaceHolder ID="PlaceHolder18" runat="server" /></td>
    </tr>
</table>
</asp:Content>
