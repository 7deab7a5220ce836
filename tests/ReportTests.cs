/*
 * Drives the report site end to end over HTTP. Each test seeds rows through the Site helpers,
 * fetches ShowReport.aspx or Export.aspx, and checks the returned HTML or file text. The
 * constructor runs before every test: it empties the tables, then adds two machines with their
 * users and one core server. AddRows adds events on those machines plus one central-list file and
 * one publisher. Postbacks and exports reuse one cookie container, together with the view state
 * scraped from the previous page, so the server sees the same session.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace AEWebReports.Tests
{
    /// <summary>
    /// The report page, its grid and the export, over HTTP through the site and the stand-in.
    /// </summary>
    public class ReportTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so this reset runs before every one of them.
        /// Machine ids 1 and 2 serve as both workstation and user ids, which is why rows pair PC-A
        /// with user1 and PC-B with user2.
        /// </summary>
        public ReportTests()
        {
            Site.Clear();
            Site.Machine(1, "PC-A");
            Site.Machine(2, "PC-B");
            Site.Execute("INSERT INTO tbl_CoreServers (ServerName) VALUES (@p0)", "CORE-1");
        }

        private static void AddRows()
        {
            // Arguments are event id, event type, machine id, time and path. Within the default
            // range, the three type 11 events give the counts the theory expects. Program counts
            // are app.exe 2 and run.bat 1, so the total is 3. Machine counts are PC-A 2 and PC-B
            // 1.
            Site.Event(1, 11, 1, Site.DaysAgo(1), @"(C:\Tools\app.exe)");
            Site.Event(2, 11, 1, Site.DaysAgo(2), @"(C:\Tools\app.exe)");
            Site.Event(3, 11, 2, Site.DaysAgo(2), @"(C:\x\run.bat)");
            // The type 12 event appears in the temporary execution report, with hash HASH4 because
            // Event builds the hash from the event id.
            Site.Event(4, 12, 2, Site.DaysAgo(3), @"(C:\x\temp.exe)");
            // This is the only event with action 1, which the local control list report shows as
            // Allow. Its path has no parentheses, yet the report still names local.dll.
            Site.Event(5, 13, 1, Site.DaysAgo(3), @"C:\y\local.dll", 1);
            // Sixty days old, so every report in the theory must leave it out. The widget test
            // widens the range, and this event raises its total from 3 to 4.
            Site.Event(6, 11, 2, Site.DaysAgo(60), @"(C:\x\old.exe)");
            // The file row has user id 2, so the files report shows it with PC-B and user2.
            Site.Execute("INSERT INTO tbl_AEE_File (FileId, OriginalName, Hash, EntryAddedTime, UserId) VALUES (@p0, @p1, @p2, @p3, @p4)", 1, "tool.exe", "FH1", Site.DaysAgo(1), 2);
            // The publisher row has user id 1, so the publishers report shows it with PC-A and
            // user1.
            Site.Execute("INSERT INTO tbl_AEE_Publisher (PublisherId, Name, SerialNumber, DateDiscovered, UserId) VALUES (@p0, @p1, @p2, @p3, @p4)", 1, "Pub Inc", "SN-7", Site.DaysAgo(1), 1);
        }

        /// <summary>
        /// Builds the markup of consecutive grid cells as the page renders them. For example,
        /// Cells("PC-A", "2") gives two left-aligned td elements holding PC-A and 2.
        /// </summary>
        private static string Cells(params string[] values)
        {
            return "<td align=\"left\">" + string.Join("</td><td align=\"left\">", values) + "</td>";
        }

        /// <summary>
        /// Each row gives the RT code, the heading, one expected grid row, and the text of the
        /// lblServer span. For reports 2 and 3 that span holds the violation total, and for the
        /// others it holds the core server name.
        /// </summary>
        [Theory]
        [InlineData(0, "Activity Report", "<td align=\"left\">PC-B</td><td align=\"left\">user2</td><td align=\"left\">11</td><td align=\"left\">(C:\\x\\run.bat)</td>", "CORE-1")]
        [InlineData(1, "Temporary Execution Mode Report", "<td align=\"left\">(C:\\x\\temp.exe)</td><td align=\"left\"><a href=\"http://upd.vendorlabs.example/req/FCCRedirector.aspx?id=500&amp;q=FH%3DHASH4%26FN%3Dtemp.exe\" target=\"_blank\">HASH4</a></td><td align=\"left\">PC-B</td>", "CORE-1")]
        [InlineData(2, "Most Blocked Programs", "<td align=\"left\">app.exe</td><td align=\"left\">2</td>", "3")]
        [InlineData(3, "Most Violated Machines", "<td align=\"left\">PC-A</td><td align=\"left\">2</td>", "3")]
        [InlineData(4, "Addition To Local Control List", "<td align=\"left\">PC-A</td><td align=\"left\">local.dll</td><td align=\"left\">Allow</td><td align=\"left\">C:\\y\\local.dll</td>", "CORE-1")]
        [InlineData(5, "Addition To Central Control List - Files", "<td align=\"left\">tool.exe</td><td align=\"left\"><a href=\"http://upd.vendorlabs.example/req/FCCRedirector.aspx?id=500&amp;q=FH%3DFH1%26FN%3Dtool.exe\" target=\"_blank\">FH1</a></td><td align=\"left\">PC-B</td><td align=\"left\">user2</td>", "CORE-1")]
        [InlineData(6, "Addition To Central Control List - Publishers", "<td align=\"left\">Pub Inc</td><td align=\"left\">SN-7</td><td align=\"left\">PC-A</td><td align=\"left\">user1</td>", "CORE-1")]
        public void EachReportShowsItsRows(int reportType, string name, string row, string serverOrTotal)
        {
            AddRows();
            string page = Site.Get("ShowReport.aspx?RT=" + reportType);
            Assert.Contains("<h2>" + name + "</h2>", page);
            Assert.Contains(row, page);
            Assert.DoesNotContain("old.exe", page);
            // The activity report is expected to render no lblServer span at all.
            if (reportType == 0)
                Assert.DoesNotContain("ReportControl_lblServer\"", page);
            else
                Assert.Contains("ReportControl_lblServer\">" + serverOrTotal + "</span>", page);
            Assert.DoesNotContain(Site.NoData, page);
        }

        [Fact]
        public void AWidgetsReportTakesTheWidgetsRangeAndShowsTheTotal()
        {
            AddRows();
            // Code 0 under this widget's name sets the range start to 1 Jan 1971, so the
            // sixty-day-old event is counted too.
            CookieContainer cookies = Site.Cookie("AEWSettings", "Top Blocked Programs Settings=0");
            // HP=1 with WN=3 selects the Top Blocked Programs widget. RCD carries the creation
            // time in the M/d/yyyy h:m:s tt form that the parser reads back into ToDate.
            string page = Site.Get("ShowReport.aspx?RCD=" + Uri.EscapeDataString(DateTime.Now.ToString("M/d/yyyy h:m:s tt")) + "&RT=2&HP=1&WN=3", cookies);
            Assert.Contains(Cells("old.exe", "1"), page);
            Assert.Contains(">Total Violations:</span>", page);
            // The total is 4 here: the three recent blocked events plus old.exe.
            Assert.Contains("ReportControl_lblServer\">4</span>", page);
        }

        /// <summary>The form of a postback of the page, raising the event of target.</summary>
        private static string PostBack(string page, string target = "", string argument = "")
        {
            // These two fields tell the page which server event to raise. An empty target makes a
            // plain postback that only reloads the page.
            string form = "__EVENTTARGET=" + Uri.EscapeDataString(target) + "&__EVENTARGUMENT=" + Uri.EscapeDataString(argument);
            foreach (string field in new[] { "__VIEWSTATE", "__EVENTVALIDATION" })
            {
                // Copies each hidden field from the previous response so the server can restore
                // its state. A field that is absent from the page is simply left out of the form.
                Match value = Regex.Match(page, "id=\"" + field + "\" value=\"([^\"]*)\"");
                if (value.Success)
                    form += "&" + field + "=" + Uri.EscapeDataString(value.Groups[1].Value);
            }
            return form;
        }

        [Fact]
        public void AReportWithoutRowsShowsTheNoticeAndItsColumnsAgainOnAPostbackWithRows()
        {
            // One container keeps the session cookie, so the postback reaches the same session as
            // the first request.
            CookieContainer cookies = new CookieContainer();
            string page = Site.Get("ShowReport.aspx?RT=3", cookies);
            Assert.Contains("<td align=\"left\">" + Site.NoData + "</td>", page);
            Assert.DoesNotContain("Machine name", page);

            AddRows();
            // The postback carries the empty page's view state, yet it must show the column
            // headers and the rows added in between.
            string again = Site.Get("ShowReport.aspx?RT=3", cookies, PostBack(page));
            Assert.Contains("<th scope=\"col\">Machine name</th>", again);
            Assert.Contains(Cells("PC-A", "2"), again);
            Assert.DoesNotContain(Site.NoData, again);
        }

        [Fact]
        public void AnUnknownReportLeadsToTheErrorPage()
        {
            // RT=7 is one past the last report code (0 to 6), "x" is not a number, and the empty
            // query has no RT. Each must answer with a redirect, which is visible because
            // Site.Request does not follow it.
            foreach (string query in new[] { "RT=7", "RT=x", "" })
                using (HttpWebResponse response = Site.Request("ShowReport.aspx?" + query))
                {
                    Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                    Assert.EndsWith("/Oops.aspx", response.Headers["Location"]);
                }
        }

        [Fact]
        public void TheGridPagesThroughALongReport()
        {
            // Dividing by 10.0 spaces the dates 2.4 hours apart, with Publisher1 the newest. The
            // assertions then expect newest first, ten rows to a page: Publisher1 to Publisher10
            // on page 1, Publisher11 and Publisher12 on page 2.
            for (int i = 1; i <= 12; i++)
                Site.Execute("INSERT INTO tbl_AEE_Publisher (PublisherId, Name, SerialNumber, DateDiscovered, UserId) VALUES (@p0, @p1, @p2, @p3, @p4)", i, "Publisher" + i, "SN" + i, Site.DaysAgo(i / 10.0), 1);
            CookieContainer cookies = new CookieContainer();
            string first = Site.Get("ShowReport.aspx?RT=6", cookies);
            Assert.Contains(">Publisher10<", first);
            Assert.DoesNotContain(">Publisher11<", first);

            // The target is the grid's unique control id, and Page$2 is the GridView command that
            // moves to page 2.
            string form = PostBack(first, "ctl00$ContentPlaceHolder1$ReportControl$GridViewWithPager", "Page$2");
            string second = Site.Get("ShowReport.aspx?RT=6", cookies, form);
            Assert.Contains(">Publisher11<", second);
            Assert.Contains(">Publisher12<", second);
            // The angle brackets keep this check from matching Publisher11 or Publisher12.
            Assert.DoesNotContain(">Publisher1<", second);
            Assert.Contains("<th scope=\"col\">Publisher Name</th>", second);
        }

        /// <summary>
        /// Returns the body and the Content-Disposition header, which is null when the response has
        /// none.
        /// </summary>
        private static string Export(CookieContainer cookies, string query, out string disposition)
        {
            using (HttpWebResponse response = Site.Request("Export.aspx?" + query, cookies))
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                disposition = response.Headers["Content-Disposition"];
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Each row gives a file type together with the program row and the total expected in that
        /// format. The counts are the same as in the grid: app.exe 2 and a total of 3.
        /// </summary>
        [Theory]
        [InlineData(".html", "<tr><td>app.exe</td><td>2</td>", "<b>Total violations: </b>3")]
        [InlineData(".xml", "<mostVoilatedPrograms><ProgramName>app.exe</ProgramName><ViolationCount>2</ViolationCount>", "<TotalViolations>3</TotalViolations>")]
        [InlineData(".csv", "\r\napp.exe,2,", "Total violations:,3,")]
        [InlineData(".txt", "\r\napp.exe\t2\t", "Total violations:\t3\t")]
        public void ExportGivesTheShownReportInItsFormat(string fileType, string row, string total)
        {
            AddRows();
            CookieContainer cookies = new CookieContainer();
            string page = Site.Get("ShowReport.aspx?RT=2", cookies);
            // The page writes its export links with &amp; between parameters. The next request
            // turns the link back into a plain query string.
            string link = "Export.aspx?RT=2&amp;FT=" + fileType + "&amp;FN=MostVoilatedPrograms";
            Assert.Contains("<a href=\"" + link + "\">", page);

            string disposition;
            string export = Export(cookies, link.Substring("Export.aspx?".Length).Replace("&amp;", "&"), out disposition);
            Assert.Equal("attachment; filename=\"MostVoilatedPrograms" + fileType + "\"", disposition);
            Assert.Contains(row, export);
            Assert.Contains(total, export);
            Assert.Contains("Most Blocked Programs", export);
        }

        [Fact]
        public void ExportOfATableReportWritesItsRows()
        {
            AddRows();
            CookieContainer cookies = new CookieContainer();
            // Showing the report first stores it in the session, and the export is then built from
            // that report.
            Site.Get("ShowReport.aspx?RT=5", cookies);
            string disposition;
            string export = Export(cookies, "RT=5&FT=.csv&FN=AddToCCLFiles", out disposition);
            Assert.Contains("Server Name:,CORE-1", export);
            Assert.Contains("Time Stamp,File Name,Hash,Computer Name,User,", export);
            // The leading comma stands for the Time Stamp column, which comes before the file
            // name.
            Assert.Contains(",tool.exe,FH1,PC-B,user2,", export);
        }

        [Fact]
        public void ExportThatCannotBeBuiltFromTheShownReportGivesNoFile()
        {
            // The report shown last in the session is another one than the export asks for.
            AddRows();
            CookieContainer cookies = new CookieContainer();
            // Report 3 is shown, but every export below asks for report 2. Each must fail with
            // status 500 and no attachment header.
            Site.Get("ShowReport.aspx?RT=3", cookies);
            foreach (string fileType in new[] { ".html", ".xml", ".csv" })
                using (HttpWebResponse response = Site.Request("Export.aspx?RT=2&FT=" + fileType + "&FN=MostVoilatedPrograms", cookies))
                {
                    Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
                    Assert.Null(response.Headers["Content-Disposition"]);
                }
        }

        [Fact]
        public void ExportWithoutAShownReportGivesNoFile()
        {
            AddRows();
            string disposition;
            // A new container means no session and so no shown report. The body must be empty
            // apart from whitespace, and no attachment header is sent.
            Assert.Equal("", Export(new CookieContainer(), "RT=2&FT=.csv&FN=MostVoilatedPrograms", out disposition).Trim());
            Assert.Null(disposition);
        }
    }
}
