using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web;

namespace AEWebReports.AjaxPages
{
    /// <summary>
    /// This code behaind file is used to display the violations of each day as bars in the widget.
    /// </summary>
    public partial class DailyViolations : System.Web.UI.Page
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
            Response.Write(GetDailyViolations());
        }

        /// <summary>
        /// This function retreives the violations per day from database and constructs them as
        /// html string: one bar a day, its height the day's count, with the count as its title.
        /// </summary>
        private string GetDailyViolations()
        {
            string renderingData = "";

            try
            {
                AEReportingDatabaseHandler dbhandler = new AEReportingDatabaseHandler(ConfigurationManager.ConnectionStrings["connectionstring"].ConnectionString);
                int rangeCode;

                // Without a range saved in the widget settings cookie the last 30 days apply.
                if (!CookieParser.GetWidgetSettings(Request, Constants.DailyViolationsSettings, out rangeCode))
                {
                    rangeCode = 2;
                }

                Dictionary<DateTime, int> dailyViolations = dbhandler.GetDailyViolations(dbhandler.GetFromDate(rangeCode), DateTime.Now);
                int highest = dailyViolations.Values.Max();

                if (highest > 0)
                {
                    renderingData += "<table width=\"100%\" height=\"140px\" cellspacing=\"1\"><tr>";
                    foreach (DateTime day in dailyViolations.Keys.OrderBy(d => d))
                    {
                        renderingData += String.Format("<td valign=\"bottom\" title=\"{0}: {1}\"><div class=\"daily-bar\" style=\"height:{2}px\"></div></td>",
                            day.ToShortDateString(), dailyViolations[day], dailyViolations[day] * 120 / highest);
                    }
                    renderingData += "</tr></table>";
                }
                else
                {
                    renderingData += "<table width=\"100%\" align=\"center\" height=\"100%\"><tr><td align=\"center\" valign=\"middle\"  style =\"font-size: small\">There is no data available for selected date range.</td></tr></table>";
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.Write("DailyViolations got an exception :" + ex.Message);
            }
            return renderingData;
        }
    }
}
