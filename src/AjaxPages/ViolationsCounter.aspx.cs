using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Configuration;
using System.Web;

namespace AEWebReports.AjaxPages
{
    /// <summary>
    /// This code behaind file is used to display the number of violations in the widget.
    /// </summary>
    public partial class ViolationsCounter : System.Web.UI.Page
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
            Response.Write(GetViolationsCount());
        }

        /// <summary>
        /// Counts the violations of the range, as the Total Violations of the most blocked programs
        /// report that this widget opens.
        /// </summary>
        /// <returns>An HTML formatted string that shows the count in the widget.</returns>
        private string GetViolationsCount()
        {
            string renderingData = "";

            try
            {
                AEReportingDatabaseHandler dbhandler = new AEReportingDatabaseHandler(ConfigurationManager.ConnectionStrings["connectionstring"].ConnectionString);
                int rangeCode;

                // Without a range saved in the widget settings cookie the report's own default,
                // the last 30 days, applies.
                if (!CookieParser.GetWidgetSettings(Request, Constants.ViolationsCounterSettings, out rangeCode))
                {
                    rangeCode = 2;
                }

                Dictionary<string, MVPRecordInformation> violatedPrograms = dbhandler.GetMostVoilatedPrograms(dbhandler.GetFromDate(rangeCode), DateTime.Now);

                int totalViolations = 0;
                foreach (MVPRecordInformation program in violatedPrograms.Values)
                {
                    totalViolations += program.ViolationsCount;
                }

                if (totalViolations > 0)
                {
                    renderingData += String.Format("<table width=\"100%\" height=\"100%\"><tr><td class=\"widget-counter\">{0}</td></tr><tr><td align=\"center\">Total Violations</td></tr></table>", totalViolations);
                }
                else
                {
                    renderingData += "<table width=\"100%\" align=\"center\" height=\"100%\"><tr><td align=\"center\" valign=\"middle\"  style =\"font-size: small\">There is no data available for selected date range.</td></tr></table>";
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.Write("ViolationsCounter got an exception :" + ex.Message);
            }
            return renderingData;
        }
    }
}
