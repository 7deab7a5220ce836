<%@ Page Language="C#" AutoEventWireup="true" Inherits="AEWebReports.Export" %>
