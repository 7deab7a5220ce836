/*
 * Supplies the report-name strings that select which report is exported, and the XML fragment
 * templates that the export page fills with String.Format and writes raw. A report's XML is built
 * from three pieces, in order. First comes the shared aeReportHeader, which opens reportXml and
 * leaves it open. Next comes a report-specific column header, which opens that report's outer
 * element. Last comes the matching footer, which closes whatever the header and the export code
 * left open, ending with reportXml. Headers and footers therefore only work as pairs.
 */
using System;
using System.Collections.Generic;
using Pair = System.Collections.Generic.KeyValuePair<string, object>;
using ArrayOfObject = System.Collections.Generic.List<object>;
using ArrayOfPairs = System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, object>>;

namespace AEWebReports
{
    /// <summary>
    /// Most export checks compare the requested report name with these report names by exact,
    /// case-sensitive equality, so the requested name must match these strings character for
    /// character.
    /// </summary>
    public static class Constants
    {
        // Reports types name for retriving data.
        public const string AddToCCLFilesReport = "Addition To Central Control List - Files";
        public const string AddToCCLPubReport = "Addition To Central Control List - Publishers";
        public const string AddToLCLReport = "Addition To Local Control List";
        public const string MostViolatedMachinesReport = "Most Violated Machines";
        public const string MostBlockedProgramsReport = "Most Blocked Programs";
        public const string TemporaryExecutionModeReport = "Temporary Execution Mode Report";
        public const string ActivityReport = "Activity Report";
        public const string TopViolatedMachinesSettings = "Top Violated Machines Settings";
        public const string ViolationsCounterSettings = "Violations Counter Settings";
        public const string TopBlockedProgramsSettings = "Top Blocked Programs Settings";
        public const string RecentViolationsSettings = "Recent Violations Settings";
        public const string DailyViolationsSettings = "Daily Violations Settings";

        // xml reports common key words
        public const string aeReportHeader = 
            "<reportXml docVersion=\"{0}\"><reportTitle>{1}</reportTitle><reportSubTitle>{2}</reportSubTitle><reportPrint>{3}</reportPrint><reportSummary><SummaryTitle>{4}</SummaryTitle><SummaryInfo><SummaryDesc><tagLabel>{5}</tagLabel><Value>{2}</Value></SummaryDesc><SummaryDesc><tagLabel>{6}</tagLabel><Value>{7}</Value></SummaryDesc><SummaryDesc><tagLabel>{8}</tagLabel><Value>{9}</Value></SummaryDesc></SummaryInfo></reportSummary>";
        /// <summary>
        /// Closes LOGDETAILS and WksReportInfo, which the Activity report path opens, and then
        /// reportXml. In aeReportHeader, placeholder {2} appears twice, so the report name fills
        /// both the subtitle and the Report Name summary value.
        /// </summary>
        public const string aeReportFooter = "</LOGDETAILS></WksReportInfo></reportXml>";

        // Workstation Activity Report parameters
        public const string aeWksReportHeader =
            "<WksReportInfo><WksReportHeaderInfo><colHeader1>{0}</colHeader1><colHeader2>{1}</colHeader2><colHeader3>{2}</colHeader3><colHeader4>{3}</colHeader4><colHeader5>{4}</colHeader5>";

        //Temporary Execution Mode Report
        public const string aeTEMReportHeader =
            "<TEMReportInfo><ReportHeaderInfo><colHeader1>{0}</colHeader1><colHeader2>{1}</colHeader2><colHeader3>{2}</colHeader3><colHeader4>{3}</colHeader4><SERVERNAMECOL>{4}</SERVERNAMECOL><URL>{5}</URL>";
        /// <summary>
        /// Also closes ReportItems, because the export code opens ReportItems right after this
        /// report's header info element. The same holds for the Most Violated Machines, Most
        /// Blocked Programs and Local Control List footers.
        /// </summary>
        public const string aeTEMReportFooter = "</ReportItems></TEMReportInfo></reportXml>";

        // Most Violated Machines
        public const string aeMVMReportHeader = 
            "<MVMReportInfo><ReportHeaderInfo><colHeader1>{0}</colHeader1><colHeader2>{1}</colHeader2><colHeader3>{2}</colHeader3><colHeader4>{3}</colHeader4>";
        public const string aeMVMReportFooter = "</ReportItems></MVMReportInfo></reportXml>";

        // Most Blocked Programs
        public const string aeMVPReportHeader = 
            "<MVPReportInfo><ReportHeaderInfo><colHeader1>{0}</colHeader1><colHeader2>{1}</colHeader2><colHeader3>{2}</colHeader3><colHeader4>{3}</colHeader4>";
        public const string aeMVPReportFooter = "</ReportItems></MVPReportInfo></reportXml>";

        //Local Control List
        public const string aeLocalControlListReportHeader =
            "<LocalControlListReportInfo><LCLReportInfo><colHeader1>{0}</colHeader1><colHeader2>{1}</colHeader2>" +
            "<colHeader3>{2}</colHeader3><colHeader4>{3}</colHeader4><colHeader5>{4}</colHeader5><colHeader6>{5}</colHeader6>"+
            "<colHeader7>{6}</colHeader7><SERVERNAMECOL>{7}</SERVERNAMECOL><URL>{8}</URL>";
        /// <summary>
        /// The Local Control List header takes nine arguments: seven column labels as {0} to {6},
        /// then the server label as {7} and the URL as {8}.
        /// </summary>
        public const string aeLocalControlListReportFooter = "</ReportItems></LocalControlListReportInfo></reportXml>";

        // Centeral Control File
        public const string aeCCLFileReportHeader =
            "<CentralControlListFileReportInfo><CCLFileReportInfo><colHeader1>{0}</colHeader1><colHeader2>{1}</colHeader2>" +
            "<colHeader3>{2}</colHeader3><URL>{3}</URL><colHeader4>{4}</colHeader4>" +
             "<colHeader5>{5}</colHeader5><SERVERNAMECOL>{6}</SERVERNAMECOL>";
        /// <summary>
        /// Unlike the other headers, the Central Control List file header puts the URL at {3},
        /// between the third and fourth column labels, so arguments must follow that order. This
        /// footer and the publisher footer close no ReportItems, since none is opened for either
        /// report.
        /// </summary>
        public const string aeCCLFileReportFooter = "</CentralControlListFileReportInfo></reportXml>";

        // Centeral Control Publisher
        public const string aeCCLPublisherReportHeader =
            "<CentralControlListPublisherReportInfo><CCLPublisherReportInfo>" +
            "<colHeader1>{0}</colHeader1><colHeader2>{1}</colHeader2><colHeader3>{2}</colHeader3>" +
            "<colHeader4>{3}</colHeader4><colHeader5>{4}</colHeader5><SERVERNAMECOL>{5}</SERVERNAMECOL>";
        public const string aeCCLPublisherReportFooter = "</CentralControlListPublisherReportInfo></reportXml>";

        /// <summary>
        /// Written right after the column header, so it lands inside whichever element is still
        /// open: ReportItems for four reports, LOGDETAILS for the Activity report, and the outer
        /// info element for the two Central Control List reports. The text export looks for
        /// SERVERNAME in exactly those places.
        /// </summary>
        public const string serverName = "<SERVERNAME>{0}</SERVERNAME>";

        public const string URL = "URL";
        public const string SERVERNAME = "SERVERNAME";

        public const string SERVERNAMECOL = "SERVERNAMECOL";

        public const string addToCCLFiles = "addToCCLFiles";
        public const string addToCCLPublisher = "addToCCLPublisher";

        public const string ReportItems = "ReportItems";
        public const string TotalViolations = "TotalViolations";
        // Minimum allowed dateTime in SQLServer.DateTime format
        public static DateTime MinSQLDate = new DateTime(1971, 1, 1);
    }
}
