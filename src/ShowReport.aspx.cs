/*
 * Builds one report as a DataSet for the Report control on each load. ReportingParser checks RT
 * and gives the name and the from/to range. RT is then cast to ReportType, which picks both the
 * table's name and the handler query that fills it. AddColumns types the columns before any row
 * goes in, so each case's column list and its Rows.Add values must keep the same order and count.
 * The two count reports hand the control the sum of their ViolationCount column, and the others
 * hand it the server names; ExportUrl repeats this page's query for the export page.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Web;

namespace AEWebReports
{
    /// <summary>
    /// Shows report RT of the query in the Report control, over the range that ReportingParser
    /// reads, with links that export it.
    /// </summary>
    public partial class ShowReport : System.Web.UI.Page
    {
        /// <summary>
        /// Bound to the Report control in the page markup. Page_Load gives it the data set, the
        /// table name and the list it shows as ServerName.
        /// </summary>
        protected Report ReportControl;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Read by the master page, which hides the add-widget menu on report pages.
            Session["ShowAddWidget"] = "ReportPage";
            // Returns null after redirecting to the error page when RT is missing or out of range,
            // so the rest of the load must not run in that case.
            ReportParameters parameters = ReportingParser.GetReportParameters(Request, Response);
            if (parameters == null)
                return;
            Title = parameters.Name;

            // Parsing RT a second time can't fail here, because a non-null result means
            // ReportingParser already parsed it and found it within its list of report names.
            ReportType reportType = (ReportType)int.Parse(Request.QueryString["RT"]);
            // The table is named after the report type with a lower-case first letter, e.g. activityReport.
            string tableName = char.ToLowerInvariant(reportType.ToString()[0]) + reportType.ToString().Substring(1);
            // The same handler, opened on the configured connection string, serves the switch
            // below and GetServerName at the end.
            AEReportingDatabaseHandler dbhandler = new AEReportingDatabaseHandler(ConfigurationManager.ConnectionStrings["connectionstring"].ConnectionString);
            DataSet reportDataSet = new DataSet("Report");
            // The control is given the set and this name separately, so the table must be added
            // under exactly the tableName that is later assigned to ReportTableName.
            DataTable table = reportDataSet.Tables.Add(tableName);
            DateTime from = parameters.FromDate, to = parameters.ToDate;

            // Each case fixes the columns first and then adds one row per record, with its values
            // in column order. A value count that differs from the columns, or a value that
            // doesn't convert to the column's type, makes Rows.Add throw.
            switch (reportType)
            {
                case ReportType.ActivityReport:
                    AddColumns(table, "TimeStamp", "ComputerName", "User", "EventID", "Description");
                    // GetHistoryRptData with true gives the activity records; with false, in the
                    // next case, it gives the temporary execution mode records over the same
                    // range.
                    foreach (LogRecord log in dbhandler.GetHistoryRptData(true, from, to))
                        table.Rows.Add(log.TimeStamp, log.ComputerName, log.UserName, log.EventType, log.FilePath);
                    break;
                case ReportType.TempExecutionMode:
                    AddColumns(table, "TimeStamp", "FilePath", "FileName", "Hash", "ComputerName");
                    // FileName is cut from the record's path by the handler rather than read as a
                    // field of the record.
                    foreach (LogRecord log in dbhandler.GetHistoryRptData(false, from, to))
                        table.Rows.Add(log.TimeStamp, log.FilePath, dbhandler.GetFileName(log.FilePath), log.FileHash, log.ComputerName);
                    break;
                case ReportType.MostVoilatedPrograms:
                    AddColumns(table, "ProgramName", "ViolationCount", "LastViolation");
                    // Only the dictionary's values are used, because each record carries its own
                    // name, count and last violation.
                    foreach (MVPRecordInformation program in dbhandler.GetMostVoilatedPrograms(from, to).Values)
                        table.Rows.Add(program.FileName, program.ViolationsCount, program.LastViolation);
                    break;
                case ReportType.MostBlockedMachines:
                    AddColumns(table, "WorkstationName", "ViolationCount", "TimeStamp");
                    foreach (MVMRecord machine in dbhandler.GetMVMReportData(from, to).Values)
                        table.Rows.Add(machine.MachineName, machine.ViolationsCount, machine.LastViolation);
                    break;
                case ReportType.AddToLocalControlList:
                    AddColumns(table, "UserName", "TimeStamp", "WorkstationName", "FileName", "AEAction", "Path", "Hash");
                    foreach (LocalControlListInfo entry in dbhandler.GetLocalControlListReportData(from, to))
                        table.Rows.Add(entry.UserName, entry.TimeStamp, entry.WorkstationName, entry.FileName, entry.AEAction, entry.Path, entry.Hash);
                    break;
                case ReportType.AddToCCLFiles:
                    AddColumns(table, "TimeStamp", "FileName", "Hash", "ComputerName", "User");
                    foreach (FileInformation file in dbhandler.GetCCLFileHistory(from, to))
                        table.Rows.Add(file.EntryAddedTime, file.FileName, file.Signature, file.ComputerName, file.UserName);
                    break;
                case ReportType.AddToCCLPublisher:
                    AddColumns(table, "TimeStamp", "PublisherName", "SerialNumber", "ComputerName", "User");
                    foreach (PublisherInformation publisher in dbhandler.GetCCLPublisherHistory(from, to))
                        table.Rows.Add(publisher.DateDiscovered, publisher.Name, publisher.SerialNumber, publisher.ComputerName, publisher.UserName);
                    break;
            }

            ReportControl.ReportDataSet = reportDataSet;
            ReportControl.ReportTableName = tableName;
            // The two count reports sum their ViolationCount column; for example, rows with counts
            // 2 and 1 show 3.
            if (reportType == ReportType.MostVoilatedPrograms || reportType == ReportType.MostBlockedMachines)
            {
                // These two reports show their total violations where the others show the server.
                int totalViolations = 0;
                foreach (DataRow row in table.Rows)
                    totalViolations += (int)row["ViolationCount"];
                // Stored as text in the session as well as handed to the control as a one-item
                // list.
                Session["TotalViolations"] = totalViolations.ToString();
                ReportControl.ServerName = new List<string> { totalViolations.ToString() };
            }
            else
            {
                // The other reports get the handler's list of server names, which is empty when
                // the server table has no rows.
                ReportControl.ServerName = dbhandler.GetServerName();
            }
        }

        /// <summary>
        /// Time stamps are DateTime and counts int; every other column is text.
        /// </summary>
        private static void AddColumns(DataTable table, params string[] names)
        {
            // Runs before any row is added, because a column's type can't be changed once it holds
            // data.
            foreach (string name in names)
            {
                Type type = typeof(string);
                // For example, the activity columns come out as DateTime, string, string, int and
                // string.
                if (name == "TimeStamp" || name == "LastViolation")
                    type = typeof(DateTime);
                else if (name == "ViolationCount" || name == "EventID")
                    type = typeof(int);
                table.Columns.Add(name, type);
            }
        }

        /// <summary>
        /// Export takes this page's own query with the file type and name added.
        /// </summary>
        protected string ExportUrl(string fileType)
        {
            // Request.Url.Query already begins with '?' and holds RT, so FT and FN are appended
            // with '&'. FN is the ReportType member name of RT, the same name the table name is
            // derived from.
            return "Export.aspx" + Request.Url.Query + "&FT=" + fileType + "&FN=" + (ReportType)int.Parse(Request.QueryString["RT"]);
        }
    }
}
