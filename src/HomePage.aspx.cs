/*
 * Builds the dashboard by placing widget user controls into eighteen placeholders arranged as
 * three rows of six slots. A URL-encoded cookie gives the layout: three '&'-separated row
 * segments, each holding single-digit widget numbers after a colon. If the cookie is absent, empty
 * or contains "-1", a fixed default layout is used instead. GetWidget loads one widget control and
 * configures it for its kind. Any exception during loading redirects to Oops.aspx.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;

namespace AEWebReports
{
    public class HomePage : System.Web.UI.Page
    {
        /// <summary>
        /// The first index is the slot within a row (0–5) and the second is the row (0–2). Entries
        /// stay null until InitPlaceHolderPos runs, so it must be called before any placement.
        /// </summary>
        private PlaceHolder[,] allPlaceHolders = new PlaceHolder[6, 3];  // 3 rows, 6 columns
        protected PlaceHolder PlaceHolder1;
        protected PlaceHolder PlaceHolder2;
        protected PlaceHolder PlaceHolder3;
        protected PlaceHolder PlaceHolder4;
        protected PlaceHolder PlaceHolder5;
        protected PlaceHolder PlaceHolder6;
        protected PlaceHolder PlaceHolder7;
        protected PlaceHolder PlaceHolder8;
        protected PlaceHolder PlaceHolder9;
        protected PlaceHolder PlaceHolder10;
        protected PlaceHolder PlaceHolder11;
        protected PlaceHolder PlaceHolder12;
        protected PlaceHolder PlaceHolder13;
        protected PlaceHolder PlaceHolder14;
        protected PlaceHolder PlaceHolder15;
        protected PlaceHolder PlaceHolder16;
        protected PlaceHolder PlaceHolder17;
        protected PlaceHolder PlaceHolder18;

        /// <summary>
        /// PlaceHolder1–6 fill row 0, 7–12 fill row 1 and 13–18 fill row 2, each in slot order.
        /// </summary>
        private void InitPlaceHolderPos()
        {
            allPlaceHolders[0, 0] = PlaceHolder1;
            allPlaceHolders[1, 0] = PlaceHolder2;
            allPlaceHolders[2, 0] = PlaceHolder3;
            allPlaceHolders[3, 0] = PlaceHolder4;
            allPlaceHolders[4, 0] = PlaceHolder5;
            allPlaceHolders[5, 0] = PlaceHolder6;

            allPlaceHolders[0, 1] = PlaceHolder7;
            allPlaceHolders[1, 1] = PlaceHolder8;
            allPlaceHolders[2, 1] = PlaceHolder9;
            allPlaceHolders[3, 1] = PlaceHolder10;
            allPlaceHolders[4, 1] = PlaceHolder11;
            allPlaceHolders[5, 1] = PlaceHolder12;

            allPlaceHolders[0, 2] = PlaceHolder13;
            allPlaceHolders[1, 2] = PlaceHolder14;
            allPlaceHolders[2, 2] = PlaceHolder15;
            allPlaceHolders[3, 2] = PlaceHolder16;
            allPlaceHolders[4, 2] = PlaceHolder17;
            allPlaceHolders[5, 2] = PlaceHolder18;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // This runs before the master's Page_Load, so the master shows the add-widget
                // menu.
                Session["ShowAddWidget"] = "HomePage";
                using (SqlConnection connection = 
                    new SqlConnection(ConfigurationManager.ConnectionStrings["connectionstring"].ConnectionString))
                {
                    // A missing "connectionstring" entry or a failed open throws and ends in the
                    // redirect to Oops.aspx.
                    connection.Open();

                    Title = "Obvilix Dashboard";

                    HttpCookie requestCookie = Request.Cookies.Get("AEWODR");
                    string WidgetCookieStr = "";

                    InitPlaceHolderPos();
                    if (requestCookie != null)                    
                    {
                        // The stored value is URL-encoded and must be unescaped before it is
                        // split.
                        WidgetCookieStr = Uri.UnescapeDataString(requestCookie.Value);
                        // A "-1" anywhere in the value discards the whole layout, and the default
                        // layout is used.
                        if (WidgetCookieStr.Contains("-1"))
                            WidgetCookieStr = "";
                        if (WidgetCookieStr != "")
                        {
                            // For example, "a:01&b:2&c:345" puts widgets 0 and 1 in row 0, widget
                            // 2 in row 1, and widgets 3, 4 and 5 in row 2. Fewer than three
                            // segments throws, which leads to the error page.
                            string[] arr = WidgetCookieStr.Split('&');
                            for (int i = 0; i < 3; i++)
                            {
                                // The text before the colon is ignored. Without a colon, IndexOf
                                // returns -1, so the whole segment is read as digits. A segment
                                // with more than six digits runs past the last slot and throws.
                                char[] arrPositionIDs = arr[i].Substring(arr[i].IndexOf(':') + 1).ToCharArray();
                                int slot = 0;
                                foreach (char ch in arrPositionIDs)
                                {
                                    // A non-digit character throws here; a row has six slots.
                                    int PosWidgetID = Convert.ToInt32(ch.ToString());
                                    // The cast does not check the value. A digit that matches no
                                    // case in GetWidget produces a widget with the control's
                                    // default settings.
                                    EWidget PosWidget = (EWidget)PosWidgetID;
                                    // Widgets fill the row's slots in the order of their digits in
                                    // the cookie.
                                    allPlaceHolders[slot++, i].Controls.Add(GetWidget(PosWidget));
                                }
                            }
                        }
                    }
                    // The default layout fills only the first two slots of each row: widgets 0 and
                    // 1 go in row 0, 2 and 3 in row 1, and 4 and 5 in row 2.
                    if (requestCookie == null || WidgetCookieStr == "")
                    {
                        int iCounter = 0;
                        for (int r = 0; r < 3; r++)
                        {
                            for (int c = 0; c < 2; c++)
                            {
                                EWidget PosWidget = (EWidget)iCounter;
                                allPlaceHolders[c, r].Controls.Add(GetWidget(PosWidget));
                                iCounter++;
                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                Response.Redirect("Oops.aspx");
            }
        }
        /// <summary>
        /// Each call loads a new control instance, and the caller adds it to a placeholder.
        /// </summary>
        public Widget GetWidget(EWidget enumWidget)
        {
            Widget wt = (Widget)LoadControl("~/Widget.ascx");
            // The timestamp is taken once per widget. In the "M/d/yyyy h:m:s tt" format, '/' and
            // ':' become the current culture's separators, numbers have no leading zeros, and the
            // hour is on a 12-hour clock with an AM/PM designator.
            DateTime rcd=DateTime.Now;
            switch (enumWidget)
            {
                // The logo widget has no header and cannot be collapsed, configured or removed.
                // Its content is a background image, and clicking it opens the external link in a
                // new window.
                case EWidget.Logo:
                    wt.Title = "AntiExecutable";
                    wt.IsCollapsible = false;
                    wt.IsConfigurable = false;
                    wt.IsRemovable = false;
                    wt.OpenInNewWindow = true;
                    wt.IsHeadVisible = false;
                    wt.ContentBGImage = "images/ObvilixAntiExecutable.png";
                    wt.OnContentClick = "http://www.obvilix.example/en-uk/standard/anti-executable_en-uk/";
                    break;
                case EWidget.ViolationCounter:
                    wt.Title = "Violations Counter";
                    wt.ContentPageUrl = "AjaxPages/ViolationsCounter.aspx";
                    // WN runs from 1 to 5 across the report widgets, and RT is 2 for all of them
                    // except TopViolatedMachines, which uses 3.
                    wt.OnContentClick = "ShowReport.aspx?RCD="+rcd.ToString("M/d/yyyy h:m:s tt") +"&RT=2&HP=1&WN=1";
                    break;
                case EWidget.TopViolatedMachines:
                    wt.Title = "Top Violated Machines";
                    wt.ContentPageUrl = "AjaxPages/TopViolatedMachines.aspx";
                    wt.OnContentClick = "ShowReport.aspx?RCD=" + rcd.ToString("M/d/yyyy h:m:s tt") + "&RT=3&HP=1&WN=2";
                    break;
                case EWidget.TopBlockedPrograms:
                    wt.Title = "Top Blocked Programs";
                    wt.ContentPageUrl = "AjaxPages/TopBlockedPrograms.aspx";
                    wt.OnContentClick = "ShowReport.aspx?RCD=" + rcd.ToString("M/d/yyyy h:m:s tt") + "&RT=2&HP=1&WN=3";
                    break;
                case EWidget.RecentViolations:
                    wt.Title = "Recent Violations";
                    wt.ContentPageUrl = "AjaxPages/RecentViolations.aspx";
                    wt.OnContentClick = "ShowReport.aspx?RCD="+rcd.ToString("M/d/yyyy h:m:s tt") + "&RT=2&HP=1&WN=4";
                    break;
                case EWidget.DailyViolations:
                    wt.Title = "Daily Violations";
                    wt.ContentPageUrl = "AjaxPages/DailyViolations.aspx";
                    wt.OnContentClick = "ShowReport.aspx?RCD=" + rcd.ToString("M/d/yyyy h:m:s tt") + "&RT=2&HP=1&WN=5";
                    break;
            }
            // For a value that matches no case, the widget is returned unconfigured.
            return wt;
        }
    }
}
