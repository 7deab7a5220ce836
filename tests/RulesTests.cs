/*
 * Calls the handler's text, date, sort and image helpers, the XML element and attribute
 * conversions, and the cookie and query parsers directly, with no site and no database. Request
 * builds an in-memory HttpRequest with an optional widget-settings cookie, escaped the same way
 * Site.Cookie escapes it. The parser tests combine that cookie with the RT, HP and WN query values
 * to pin which widget setting decides the report's date range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using Xunit;

namespace AEWebReports.Tests
{
    /// <summary>
    /// Rules of the handler, the XML conversions and the query and cookie parsers that need no
    /// database.
    /// </summary>
    public class RulesTests
    {
        /// <summary>
        /// Built with null because these tests call only helpers that never open a connection.
        /// </summary>
        private readonly AEReportingDatabaseHandler handler = new AEReportingDatabaseHandler(null);

        [Fact]
        public void GetFileNameDropsParenthesesAndKeepsTheTextAfterTheLastBackslash()
        {
            Assert.Equal("b.exe", handler.GetFileName(@"(C:\a\b.exe)"));
            // Each parenthesis becomes a space, so "app (1).exe" keeps two spaces before 1 and one
            // after it.
            Assert.Equal("app  1 .exe", handler.GetFileName(@"C:\x\app (1).exe"));
            Assert.Equal("plain.exe", handler.GetFileName("plain.exe"));
            // A path ending in a backslash has no text after it, so the result is empty, the same
            // as for null.
            Assert.Equal("", handler.GetFileName(@"C:\dir\"));
            Assert.Equal("", handler.GetFileName(null));
        }

        [Fact]
        public void RemoveBracketsTakesOnlyAWrappedPathAndParseFilePathNamesItsFile()
        {
            // Only text wrapped in both parentheses is taken, with the inner spaces trimmed. A
            // lone closing parenthesis gives an empty string.
            Assert.Equal("C:/a/b.exe", handler.RemoveBrackets("( C:/a/b.exe )"));
            Assert.Equal("", handler.RemoveBrackets("C:/a/b.exe)"));
            Assert.Equal("b.exe", handler.ParseFilePath("(C:/a/b.exe)"));
            Assert.Equal("", handler.ParseFilePath("C:/a/b.exe"));
        }

        [Fact]
        public void GetViolationTimeTellsTheAgeInItsLargestUnit()
        {
            // Ten days old is shown as a short date. Shorter ages count whole units and drop the
            // rest, so 3 days and 1 hour reads "3 days ago" and 200 minutes reads "3 hours ago".
            DateTime old = DateTime.Now.AddDays(-10);
            Assert.Equal(old.ToShortDateString(), handler.GetViolationTime(old));
            Assert.Equal("3 days ago", handler.GetViolationTime(DateTime.Now.AddDays(-3).AddHours(-1)));
            Assert.Equal("1 day ago", handler.GetViolationTime(DateTime.Now.AddHours(-25)));
            Assert.Equal("3 hours ago", handler.GetViolationTime(DateTime.Now.AddMinutes(-200)));
            Assert.Equal("1 hour ago", handler.GetViolationTime(DateTime.Now.AddMinutes(-65)));
            Assert.Equal("5 minutes ago", handler.GetViolationTime(DateTime.Now.AddSeconds(-310)));
            Assert.Equal("1 minute ago", handler.GetViolationTime(DateTime.Now.AddSeconds(-70)));
            Assert.Equal("30 seconds ago", handler.GetViolationTime(DateTime.Now.AddSeconds(-30.5)));
            // A time in the future gives an empty string.
            Assert.Equal("", handler.GetViolationTime(DateTime.Now.AddMinutes(5)));
        }

        [Fact]
        public void GetFromDateMapsEachRangeCodeToAMidnight()
        {
            DateTime today = DateTime.Today;
            // Code -1 means yesterday, and 0 means the fixed start of 1 Jan 1971. Codes 1 to 4
            // include today in the count: 7 days starts six days back, and likewise 30, 90 and 365
            // days. Code 5 gives DateTime.MinValue.
            Assert.Equal(today.AddDays(-1), handler.GetFromDate(-1));
            Assert.Equal(new DateTime(1971, 1, 1), handler.GetFromDate(0));
            Assert.Equal(today.AddDays(-6), handler.GetFromDate(1));
            Assert.Equal(today.AddDays(-29), handler.GetFromDate(2));
            Assert.Equal(today.AddDays(-89), handler.GetFromDate(3));
            Assert.Equal(today.AddDays(-364), handler.GetFromDate(4));
            Assert.Equal(DateTime.MinValue, handler.GetFromDate(5));
        }

        [Fact]
        public void SortDictionaryByValueOrdersFromTheHighestCount()
        {
            // Sorts by count in descending order: 3, 2, 1 puts the keys in the order b, c, a.
            var sorted = handler.SortDictionaryByValue(new Dictionary<string, int> { { "a", 1 }, { "b", 3 }, { "c", 2 } });
            Assert.Equal(new[] { "b", "c", "a" }, sorted.Keys.ToArray());
            Assert.Equal(new[] { 3, 2, 1 }, sorted.Values.ToArray());
        }

        [Fact]
        public void GetImageToShowPicksTheImageByExtensionIgnoringCase()
        {
            // The extension is matched without regard to case. Both .exe and .com map to exe.png,
            // and an unknown extension such as .txt falls back to exe.png as well.
            Assert.Equal("exe.png", handler.GetImageToShow("APP.EXE"));
            Assert.Equal("exe.png", handler.GetImageToShow("cmd.com"));
            Assert.Equal("bat.png", handler.GetImageToShow("run.Bat"));
            Assert.Equal("dll.png", handler.GetImageToShow("lib.dll"));
            Assert.Equal("jar.png", handler.GetImageToShow("tool.jar"));
            Assert.Equal("exe.png", handler.GetImageToShow("notes.txt"));
        }

        [Fact]
        public void ElementValueFollowsAPathAndConvertsOrGivesTheDefault()
        {
            // The path steps through child elements separated by slashes. A bool is read as a
            // number, so "2" is true while both "0" and the word "true" are false. Month-first
            // dates with a 24-hour time convert, but the short AM form gives MinValue. Text read
            // as an int gives 0, and reading "7" as a double gives 0.0.
            XElement root = XElement.Parse("<r><a><b>7</b></a><on>2</on><off>0</off><word>true</word>" +
                "<when>03/15/2014 08:05:09</when><ampm>3/15/2014 8:05 AM</ampm><text>hi</text></r>");
            Assert.Equal(7, root.ElementValue<int>("a/b"));
            Assert.Equal("7", root.ElementValue<string>("a/b"));
            Assert.True(root.ElementValue<bool>("on"));
            Assert.False(root.ElementValue<bool>("off"));
            Assert.False(root.ElementValue<bool>("word"));
            Assert.Equal(new DateTime(2014, 3, 15, 8, 5, 9), root.ElementValue<DateTime>("when"));
            Assert.Equal(DateTime.MinValue, root.ElementValue<DateTime>("ampm"));
            Assert.Equal(0, root.ElementValue<int>("text"));
            Assert.Null(root.ElementValue<string>("missing/b"));
            Assert.Equal(0.0, root.ElementValue<double>("a/b"));
        }

        [Fact]
        public void AttributeValueConvertsOneAttributeOrGivesTheDefault()
        {
            // Attributes follow the same rules: "1" is true, "true" is false, and "12/01/2020" is
            // read month first as 1 December.
            XElement element = XElement.Parse("<e n=\"12\" flag=\"1\" no=\"true\" at=\"12/01/2020 23:00:00\" />");
            Assert.Equal(12, element.AttributeValue<int>("n"));
            Assert.True(element.AttributeValue<bool>("flag"));
            Assert.False(element.AttributeValue<bool>("no"));
            Assert.Equal(new DateTime(2020, 12, 1, 23, 0, 0), element.AttributeValue<DateTime>("at"));
            Assert.Null(element.AttributeValue<string>("missing"));
        }

        private static HttpRequest Request(string query, string settings = null)
        {
            HttpRequest request = new HttpRequest("ShowReport.aspx", "http://127.0.0.1/ShowReport.aspx", query);
            if (settings != null)
                request.Cookies.Add(new HttpCookie(CookieParser.WidgetSettingsCookie, Uri.EscapeDataString(settings)));
            return request;
        }

        [Fact]
        public void GetWidgetSettingsReadsTheCodeStoredUnderItsName()
        {
            int code;
            // The cookie holds name=code pairs joined by &, and the result is true only when the
            // name is present and its value is an integer. A missing cookie, a missing name or the
            // value "all" all give false.
            Assert.True(CookieParser.GetWidgetSettings(Request("", "Daily Violations Settings=0&Top Violated Machines Settings=-1"), "Top Violated Machines Settings", out code));
            Assert.Equal(-1, code);
            Assert.False(CookieParser.GetWidgetSettings(Request(""), "Top Violated Machines Settings", out code));
            Assert.False(CookieParser.GetWidgetSettings(Request("", "Daily Violations Settings=1"), "Top Violated Machines Settings", out code));
            Assert.False(CookieParser.GetWidgetSettings(Request("", "Top Violated Machines Settings=all"), "Top Violated Machines Settings", out code));
        }

        [Fact]
        public void GetReportParametersReadsTheReportItsRangeAndTheExport()
        {
            // RCD becomes ToDate, with 9:5:7 PM read as 21:05:07, and it is also kept verbatim as
            // ReportCreatedDate. HP=1 with WN=2 takes the range from the Top Violated Machines
            // entry: code 3 means 90 days, so the start is today minus 89 days.
            ReportParameters parameters = ReportingParser.GetReportParameters(
                Request("RCD=12/14/2026 9:5:7 PM&RT=3&HP=1&WN=2&FT=.csv&FN=Machines", "Top Violated Machines Settings=3"), null);
            Assert.Equal(Constants.MostViolatedMachinesReport, parameters.Name);
            Assert.Equal(DateTime.Today.AddDays(-89), parameters.FromDate);
            Assert.Equal(new DateTime(2026, 12, 14, 21, 5, 7), parameters.ToDate);
            Assert.Equal("12/14/2026 9:5:7 PM", parameters.ReportCreatedDate);
            Assert.Equal(".csv", parameters.ExportedFileType);
            Assert.Equal("Machines", parameters.ExportedFileName);

            // RT codes 0 to 6 map to the report names in this order.
            string[] names = { Constants.ActivityReport, Constants.TemporaryExecutionModeReport, Constants.MostBlockedProgramsReport,
                Constants.MostViolatedMachinesReport, Constants.AddToLCLReport, Constants.AddToCCLFilesReport, Constants.AddToCCLPubReport };
            for (int type = 0; type < names.Length; type++)
                Assert.Equal(names[type], ReportingParser.GetReportParameters(Request("RT=" + type), null).Name);
        }

        [Fact]
        public void GetReportParametersTakesTheLast30DaysWithoutTheWidgetsOwnSetting()
        {
            // Without HP, or with HP=1 and WN=3, this cookie entry is ignored and the range is 30
            // days. WN=1 selects Violations Counter, so its code 0 gives 1971.
            Assert.Equal(DateTime.Today.AddDays(-29), ReportingParser.GetReportParameters(Request("RT=2", "Violations Counter Settings=0"), null).FromDate);
            Assert.Equal(DateTime.Today.AddDays(-29), ReportingParser.GetReportParameters(Request("RT=2&HP=1&WN=3", "Violations Counter Settings=0"), null).FromDate);
            Assert.Equal(new DateTime(1971, 1, 1), ReportingParser.GetReportParameters(Request("RT=2&HP=1&WN=1", "Violations Counter Settings=0"), null).FromDate);
            ReportParameters withoutDate = ReportingParser.GetReportParameters(Request("RT=2"), null);
            // With no RCD, ToDate is the current time.
            Assert.InRange(withoutDate.ToDate, DateTime.Now.AddMinutes(-1), DateTime.Now);
        }
    }
}
