using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Configuration;
using System.Web;

namespace AEWebReports.AjaxPages
{
    /// <summary>
    /// This code behaind file is used to display top five machines with most number of violations get occurred.
    /// </summary>
    public partial class TopViolatedMachines : System.Web.UI.Page
    {
        /// <summary>
        /// This function get called when page is load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">EventArgs</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // No caching, so every widget refresh asks the database again.
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
            Response.Write(GetTopViolatedMachines());
        }

        /// <summary>
        /// This function retreives most violated machine from database and constructs it as html string 
        /// which is returned to display it in the page by using ajax.
        /// </summary>
        /// <returns>
        ///  An HTML formatted string will be returned and will be used to display machines with most 
        ///  number of violations in ajax user control.
        /// </returns>
        private string GetTopViolatedMachines()
        {
            // The method returns this empty string when an error occurs or the lookup returns
            // null.
            string renderingData = "";

            try
            {
                //Retriving most violated machines from database using GetTop5ViolatedMachines function with valid start and end dates.

                AEReportingDatabaseHandler dbhandler = new AEReportingDatabaseHandler(ConfigurationManager.ConnectionStrings["connectionstring"].ConnectionString);
                DateTime startDateTime, endDateTime;
                int rangeCode;

                // A range code saved in the widget settings cookie sets the start of the range;
                // without it the range covers the last 29 days.
                if (CookieParser.GetWidgetSettings(Request, Constants.TopViolatedMachinesSettings, out rangeCode))
                {
                    startDateTime = dbhandler.GetFromDate(rangeCode);
                }
                else
                {
                    //From 29 days back 
                    startDateTime = DateTime.Now.Subtract(new TimeSpan(29, 0, 0, 0));

                }
                // The range always ends at the moment of the request.
                endDateTime = DateTime.Now;

                Dictionary<string, int> top5ViolatedMachines = dbhandler.GetTop5ViolatedMachines(startDateTime, endDateTime);

                //Constructing HTML code to display five most violated machines.
                if (top5ViolatedMachines != null)
                {
                    if (top5ViolatedMachines.Count > 0)
                    {
                        renderingData += "<table width=\"100%\" class=\"widget-content-headings\"><tr><th>&nbsp;</th><th  class=\"widget-GridView-BottomPadding\" align=\"left\">Machine</th><th class=\"widget-GridView-CellPadding\" align=\"right\">Count</th></tr>";

                        // Rows follow the key order of the dictionary as returned.
                        foreach (String machine in top5ViolatedMachines.Keys)
                        {
                            // Machine names are HTML-encoded because they go into both the title
                            // attribute and the cell text.
                            renderingData += String.Format("<tr><td><img src=\"images/pc.png\" alt=\"pcimage\" /></td><td align=\"left\" width=\"280px\" title=\"{0}\"><span class=\"description\">{0}</span></td><td class=\"widget-GridView-CellPadding widget-digits\" align=\"right\">{1}</td></tr>", HttpUtility.HtmlEncode(machine), top5ViolatedMachines[machine]);
                        }

                        renderingData += "</table>";

                    }
                    else
                    {
                        // An empty result shows a centred notice instead of the table.
                        renderingData += "<table width=\"100%\" align=\"center\" height=\"100%\"><tr><td align=\"center\" valign=\"middle\"  style =\"font-size: small\">There is no data available for selected date range.</td></tr></table>";
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.Write("TopViolatedMachines got an exception :" + ex.Message);
            }
            return renderingData;
        }

    }
}
