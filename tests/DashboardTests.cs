/*
 * Drives the dashboard pages over HTTP after filling the data through the Site helpers. Every test
 * starts from the constructor's empty store, with machines 1 and 2 named PC-A and PC-B.
 * AddViolations then adds three violations inside the default 30-day range and one 60 days back,
 * so the range and count checks can tell the two groups apart. The home page tests check the
 * default five widgets, the layout cookie and the redirect on a bad cookie. The content page tests
 * check each widget's HTML, with and without the settings cookie.
 */
using System;
using System.Net;
using Xunit;

namespace AEWebReports.Tests
{
    /// <summary>
    /// The home page and the widgets' content pages, over HTTP through the site and the stand-in.
    /// </summary>
    public class DashboardTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this reset runs before every test and no
        /// test sees another test's rows.
        /// </summary>
        public DashboardTests()
        {
            Site.Clear();
            Site.Machine(1, "PC-A");
            Site.Machine(2, "PC-B");
        }

        private static void AddViolations()
        {
            // Times are counted in days before now: 0.1 days is 2.4 hours, which RecentViolations
            // shows as 2 hours ago. The paths in parentheses yield the program names app.exe and
            // run.bat.
            Site.Event(1, 11, 1, Site.DaysAgo(0.1), @"(C:\Tools\app.exe)");
            Site.Event(2, 11, 1, Site.DaysAgo(1.5), @"(C:\Tools\app.exe)");
            Site.Event(3, 11, 2, Site.DaysAgo(2.5), @"(C:\x\run.bat)");
            // Sixty days back falls outside the default range but inside range codes 3 and 0, as
            // the cookie tests show.
            Site.Event(4, 11, 2, Site.DaysAgo(60), @"(C:\x\old.jar)");
        }

        [Fact]
        public void HomePageShowsTheLogoAndFiveWidgetsByDefault()
        {
            string page = Site.Get("HomePage.aspx");
            Assert.Contains("Obvilix Dashboard", page);
            Assert.Contains("images/ObvilixAntiExecutable.png\" alt=\"AntiExecutable\"", page);
            foreach (string title in new[] { "Violations Counter", "Top Violated Machines", "Top Blocked Programs", "Recent Violations", "Daily Violations" })
                Assert.Contains("<span class=\"widget-title\">" + title + "</span>", page);
            Assert.Contains("data-url=\"AjaxPages/TopViolatedMachines.aspx\"", page);
            // The Top Violated Machines widget's link opens report 3 with HP=1 and WN=2, so the
            // report takes that widget's range setting.
            Assert.Contains("&amp;RT=3&amp;HP=1&amp;WN=2\"", page);
        }

        /// <summary>
        /// Cuts the markup of one layout cell, from its data-row/data-slot marker up to the next
        /// closing cell tag. The tests call it only for cells that exist.
        /// </summary>
        private static string Slot(string page, int row, int slot)
        {
            int start = page.IndexOf("data-row=\"" + row + "\" data-slot=\"" + slot + "\">");
            return page.Substring(start, page.IndexOf("</td>", start) - start);
        }

        [Fact]
        public void HomePageLaysOutTheWidgetsOfTheLayoutCookieInItsOrder()
        {
            // Widget numbers follow the widget settings order (0 the logo, 1 the counter, 5 daily
            // violations). So r0:10 puts the counter and then the logo in row 0, r1:5 puts daily
            // violations in row 1, r2 is empty, and widgets not named are left out.
            string page = Site.Get("HomePage.aspx", Site.Cookie("AEWODR", "r0:10&r1:5&r2:"));
            Assert.Contains("<span class=\"widget-title\">Violations Counter</span>", Slot(page, 0, 0));
            Assert.Contains("alt=\"AntiExecutable\"", Slot(page, 0, 1));
            Assert.Contains("<span class=\"widget-title\">Daily Violations</span>", Slot(page, 1, 0));
            Assert.DoesNotContain("Top Violated Machines</span>", page);
            Assert.DoesNotContain("Recent Violations</span>", page);
            // Row 1 names only one widget, so a later slot of that row has none.
            Assert.DoesNotContain("class=\"widget\"", Slot(page, 1, 5));
        }

        [Fact]
        public void HomePageSendsACookieThatIsNoLayoutToTheErrorPage()
        {
            // A value with a character that is not a widget number makes the home page answer 302
            // instead of rendering.
            using (HttpWebResponse response = Site.Request("HomePage.aspx", Site.Cookie("AEWODR", "r0:0x")))
            {
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.EndsWith("/Oops.aspx", response.Headers["Location"]);
            }
            Assert.Contains("something went wrong", Site.Get("Oops.aspx"));
        }

        [Fact]
        public void ContentPagesShowTheNoticeWithoutRows()
        {
            // With no rows after the constructor, every content page falls back to its no-data
            // notice.
            foreach (string page in new[] { "ViolationsCounter", "TopViolatedMachines", "TopBlockedPrograms", "RecentViolations", "DailyViolations" })
                Assert.Contains(Site.NoData, Site.Get("AjaxPages/" + page + ".aspx"));
        }

        [Fact]
        public void ViolationsCounterShowsTheTotalOfTheRange()
        {
            AddViolations();
            // Three of the four events fall in the default range; the 60-day-old one is not
            // counted.
            Assert.Contains("<td class=\"widget-counter\">3</td>", Site.Get("AjaxPages/ViolationsCounter.aspx"));
        }

        [Fact]
        public void TopViolatedMachinesListsMachinesWithCounts()
        {
            AddViolations();
            string page = Site.Get("AjaxPages/TopViolatedMachines.aspx");
            Assert.Contains("<span class=\"description\">PC-A</span></td><td class=\"widget-GridView-CellPadding widget-digits\" align=\"right\">2</td>", page);
            Assert.Contains("<span class=\"description\">PC-B</span></td><td class=\"widget-GridView-CellPadding widget-digits\" align=\"right\">1</td>", page);
        }

        [Fact]
        public void TopViolatedMachinesTakesTheRangeOfTheSettingsCookie()
        {
            AddViolations();
            // By default PC-B has one violation in range; code 3 in the cookie widens the range to
            // take in the 60-day event, giving PC-B 2.
            Assert.Contains("widget-digits\" align=\"right\">1</td>", Site.Get("AjaxPages/TopViolatedMachines.aspx"));
            string page = Site.Get("AjaxPages/TopViolatedMachines.aspx", Site.Cookie("AEWSettings", "Top Violated Machines Settings=3"));
            Assert.Contains("<span class=\"description\">PC-B</span></td><td class=\"widget-GridView-CellPadding widget-digits\" align=\"right\">2</td>", page);
        }

        [Fact]
        public void TopBlockedProgramsListsProgramsMostFirstWithTheirImage()
        {
            AddViolations();
            string page = Site.Get("AjaxPages/TopBlockedPrograms.aspx");
            int app = page.IndexOf("<img src=\"images/exe.png\" alt=\"image\" /></td><td align=\"left\" width=\"280px\" title=\"app.exe\"><span class=\"description\">app.exe</span></td><td class=\"widget-GridView-CellPadding widget-digits\" align=\"right\">2</td>");
            int bat = page.IndexOf("<img src=\"images/bat.png\" alt=\"image\" /></td><td align=\"left\" width=\"280px\" title=\"run.bat\"><span class=\"description\">run.bat</span></td><td class=\"widget-GridView-CellPadding widget-digits\" align=\"right\">1</td>");
            // Using 0 as the low bound checks both that app.exe's row exists and that it comes
            // before run.bat's row, the higher count first.
            Assert.InRange(app, 0, bat);
            Assert.DoesNotContain("old.jar", page);
            // Range code 0 reaches back past 60 days, so old.jar appears only when that cookie is
            // sent.
            Assert.Contains("old.jar", Site.Get("AjaxPages/TopBlockedPrograms.aspx", Site.Cookie("AEWSettings", "Top Blocked Programs Settings=0")));
        }

        [Fact]
        public void RecentViolationsListsTheNewestWithMachineAndAge()
        {
            AddViolations();
            string page = Site.Get("AjaxPages/RecentViolations.aspx");
            Assert.Contains("title=\"app.exe at PC-A\"", page);
            Assert.Contains("<span class=\"widget-time\">2 hours ago</span>", page);
            Assert.Contains("title=\"run.bat at PC-B\"", page);
        }

        [Fact]
        public void DailyViolationsDrawsADayBarForEachCount()
        {
            AddViolations();
            string page = Site.Get("AjaxPages/DailyViolations.aspx");
            // Counting the split pieces gives 30 bars, one for each day of the default range,
            // including the days with no violations.
            Assert.Equal(30, page.Split(new[] { "class=\"daily-bar\"" }, StringSplitOptions.None).Length - 1);
            Assert.Contains("title=\"" + Site.DaysAgo(2.5).ToShortDateString() + ": 1\"", page);
        }
    }
}
