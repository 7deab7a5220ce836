using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Configuration;
using System.Web;

namespace AEWebReports.AjaxPages
{
    /// <summary>
    /// This code behaind file is used to display the five programs that were blocked most often.
    /// </summary>
    public partial class TopBlockedPrograms : System.Web.UI.Page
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
            Response.Write(GetTopBlockedPrograms());
        }

        /// <summary>
        /// This function retreives the most blocked programs from database and constructs them as
        /// html string which is returned to display it in the page by using ajax.
        /// </summary>
        /// <returns>An HTML formatted string with the programs and their counts, most first.</returns>
        private string GetTopBlockedPrograms()
        {
            string renderingData = "";

            try
            {
                AEReportingDatabaseHandler dbhandler = new AEReportingDatabaseHandler(ConfigurationManager.ConnectionStrings["connectionstring"].ConnectionString);
                int rangeCode;

                // Without a range saved in the widget settings cookie the last 30 days apply.
                if (!CookieParser.GetWidgetSettings(Request, Constants.TopBlockedProgramsSettings, out rangeCode))
                {
                    rangeCode = 2;
                }

                Dictionary<string, int> top5BlockedPrograms = dbhandler.SortDictionaryByValue(dbhandler.GetTop5BlockedPrograms(dbhandler.GetFromDate(rangeCode), DateTime.Now));

                if (top5BlockedPrograms.Count > 0)
                {
                    renderingData += "<table width=\"100%\" class=\"widget-content-headings\"><tr><th>&nbsp;</th><th  class=\"widget-GridView-BottomPadding\" align=\"left\">Program</th><th class=\"widget-GridView-CellPadding\" align=\"right\">Count</th></tr>";

                    foreach (String program in top5BlockedPrograms.Keys)
                    {
                        renderingData += String.Format("<tr><td><img src=\"images/{0}\" alt=\"image\" /></td><td align=\"left\" width=\"280px\" title=\"{1}\"><span class=\"description\">{1}</span></td><td class=\"widget-GridView-CellPadding widget-digits\" align=\"right\">{2}</td></tr>",
                            HttpUtility.HtmlEncode(dbhandler.GetImageToShow(program)), HttpUtility.HtmlEncode(program), top5BlockedPrograms[program]);
                    }

                    renderingData += "</table>";
                }
                else
                {
                    renderingData += "<table width=\"100%\" align=\"center\" height=\"100%\"><tr><td align=\"center\" valign=\"middle\"  style =\"font-size: small\">There is no data available for selected date range.</td></tr></table>";
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.Write("TopBlockedPrograms got an exception :" + ex.Message);
            }
            return renderingData;
        }
    }
}
