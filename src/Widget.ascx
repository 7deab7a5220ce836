<%@ Control Language="C#" AutoEventWireup="true" Inherits="AEWebReports.Widget" %>
<div class="widget">
<% if (IsHeadVisible) { %>
    <div class="widget-head">
        <span class="widget-title"><%= HttpUtility.HtmlEncode(Title) %></span>
        <% if (IsRemovable) { %><a href="#" title="Remove" onclick="removeWidget(this); return false;">&#10005;</a><% } %>
        <% if (IsConfigurable) { %><a href="#" title="Range" onclick="toggleWidgetSettings(this); return false;">&#9881;</a><% } %>
        <% if (IsCollapsible) { %><a href="#" title="Collapse" onclick="collapseWidget(this); return false;">&#9472;</a><% } %>
        <% if (IsConfigurable) { %>
        <select class="widget-settings" style="display: none" onchange="setWidgetRange(this)"
            data-name="<%= HttpUtility.HtmlAttributeEncode(Title + " Settings") %>">
            <option value="-1">Since yesterday</option>
            <option value="1">Last 7 days</option>
            <option value="2">Last 30 days</option>
            <option value="3">Last 90 days</option>
            <option value="4">Last 365 days</option>
            <option value="0">All</option>
        </select>
        <% } %>
    </div>
<% } %>
    <div class="widget-body" onclick="openWidget(this)"
        data-url="<%= HttpUtility.HtmlAttributeEncode(ContentPageUrl) %>"
        data-click="<%= HttpUtility.HtmlAttributeEncode(OnContentClick) %>"
        data-newwindow="<%= OpenInNewWindow ? "1" : "" %>">
        <% if (!string.IsNullOrEmpty(ContentBGImage)) { %><img src="<%= HttpUtility.HtmlAttributeEncode(ContentBGImage) %>" alt="<%= HttpUtility.HtmlAttributeEncode(Title) %>" /><% } %>
    </div>
</div>
