using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Web;

namespace AEWebReports.AjaxPages
{
    /// <summary>
    /// This code behaind file is used to display recent violations in the widget.
    /// </summary>
    public partial class RecentViolations : System.Web.UI.Page
    {
        /// <summary>
        /// This function get called when page is load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // No caching, so every widget refresh shows the latest blocks.
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
            Response.Write(GetRecentViolations());
        }

        /// <summary>
        /// This function retreives recent violations from database and constructs it as html string 
        /// which is returned to display it in the page by using ajax.
        /// </summary>
        /// <returns>
        ///  An HTML formatted string will be returned and will be used to display recent
        ///  violations in ajax user control
        ///  </returns>
        private string GetRecentViolations()
        {
            // Stays empty when an error occurs or the lookup returns null, so the widget shows
            // nothing.
            string renderingData = "";

            try
            {  
                //Retriving most violated Files for given time from database using GetRecentViolations function with valid start and end dates. 

                AEReportingDatabaseHandler dbhandler = new AEReportingDatabaseHandler(System.Configuration.ConfigurationManager.ConnectionStrings["connectionstring"].ConnectionString);
                // A start this early covers all stored history; which entries appear is left to
                // the handler.
                DateTime startDateTime = Constants.MinSQLDate;
                DateTime endDateTime = DateTime.Now;                
               
                List<RVRecord> recentViolations = dbhandler.GetRecentViolations(startDateTime,endDateTime);

                //Constructing HTML code to display most violated Files.
                if (recentViolations != null)
                {
                    // An empty list shows the empty-range notice instead of the table.
                    if (recentViolations.Count > 0)
                    {
                        renderingData += "<table width=\"100%\" class=\"widget-content-headings\"><tr><th>&nbsp;</th><th class=\"widget-GridView-BottomPadding\" align=\"left\">Violation</th><th class=\"widget-GridView-CellPadding\" align=\"right\">Time</th></tr>";

                        foreach (var violation in recentViolations)
                        {
                            // Every value, including the image file name picked by the handler, is
                            // HTML-encoded before it goes into markup or an attribute.
                            renderingData +=String.Format("<tr><td><img src=\"images/{0}\" alt=\"image\" /></td><td align=\"left\" width=\"280px\" title=\"{1} at {2}\"><span class=\"description\" style=\"vertical-align:middle;\">" +
                                "<span style=\"font-weight:bold;vertical-align:middle;\">{1}</span><span style=\"vertical-align:middle;\"> at {2}</span>&#160;</span></td><td><span class=\"widget-time\">{3}</span></td></tr>",
                                HttpUtility.HtmlEncode(dbhandler.GetImageToShow(violation.FileName)), HttpUtility.HtmlEncode(violation.FileName), HttpUtility.HtmlEncode(violation.WorkStationName), HttpUtility.HtmlEncode(violation.LastViolationTime));
                        }
                        renderingData += "</table>";

                    }
                    else
                    {
                        renderingData += "<table width=\"100%\" align=\"center\" height=\"100%\"><tr><td align=\"center\" valign=\"middle\"  style =\"font-size: small\">There is no data available for selected date range.</td></tr></table>";
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only traced; the caller gets whatever markup was built before the
                // failure, or nothing.
                System.Diagnostics.Trace.Write("RecentViolations got an exception :" + ex.Message);
            }
            return renderingData;
        }
    }
}
