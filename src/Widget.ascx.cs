using System;

namespace AEWebReports
{
    /// <summary>
    /// One dashboard widget: a head with its title and buttons, and a body that loads
    /// ContentPageUrl or shows ContentBGImage and opens OnContentClick when clicked.
    /// </summary>
    public partial class Widget : System.Web.UI.UserControl
    {
        public string Title { get; set; }
        public bool IsCollapsible { get; set; } = true;
        public bool IsConfigurable { get; set; } = true;
        public bool IsRemovable { get; set; } = true;
        public bool OpenInNewWindow { get; set; }
        public bool IsHeadVisible { get; set; } = true;
        public string ContentBGImage { get; set; }
        public string OnContentClick { get; set; }
        public string ContentPageUrl { get; set; }
    }
}
