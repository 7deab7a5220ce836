<%@ Page Language="C#" AutoEventWireup="true" Inherits="AEWebReports.AjaxPages.ViolationsCounter" %>
