/*
 * Serves a report download. Page_Load reads the request parameters and, when a DataTable is held
 * in session, CreateFileReportXml builds report XML by writing raw fragments from Constants around
 * the table's rows. ExportReport then turns that stream into the chosen format: HTML through an
 * XSLT transform in GenerateReportFile and ParseXmlToHtml, XML as written, and CSV or text via
 * GetReportAsText. GetReportAsText walks the same XML and joins values with semicolons, and
 * ExportReport then swaps those semicolons for the target delimiter. _ReportParameters is state
 * shared by the builders and is set in Page_Load, so Page_Load must run first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Data;
using System.Xml;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Web;
using System.Xml.Xsl;
using System.Configuration;
using System.Web.UI;
using GridViewWithPager;
using System.Xml.XPath;
using System.Text;
using System.Web.UI.DataVisualization.Charting;
using System.Security;
using System.IO.Compression;
using AEWebReports;

namespace AEWebReports
{
    public class Export : System.Web.UI.Page
    {
        #region Private attributes

        /// <summary>
        /// Set from the request at the start of each Page_Load. CreateFileReportXml,
        /// GetReportAsText and GetCommonReportHeader read the report name and dates from it, so
        /// they depend on Page_Load having run first in the same request.
        /// </summary>
        private ReportParameters _ReportParameters;

        #endregion

        // Public function to export report.
        protected void Page_Load(object sender, EventArgs e)
        {
            _ReportParameters = ReportingParser.GetReportParameters(Request, Response);
            // Only a DataTable left in session under ReportDataTable triggers an export; without
            // it the handler does nothing more and no attachment is sent.
            if (Session["ReportDataTable"] != null)
            {
                var reportData = Session["ReportDataTable"] as DataTable;
                MemoryStream xmlReport = CreateFileReportXml(reportData);

                // Rewinds the stream, which CreateFileReportXml returns positioned at its end.
                xmlReport.Seek(0, SeekOrigin.Begin);
                // Html is the fallback: an extension other than the four below still yields HTML
                // content, yet the download name keeps that extension, so ".pdf" sends an HTML
                // body under a .pdf name.
                ExportedFileType fileType = ExportedFileType.Html;
                switch (_ReportParameters.ExportedFileType)
                {
                    case ".html":
                        fileType = ExportedFileType.Html;
                        break;

                    case ".xml":
                        fileType = ExportedFileType.Xml;
                        break;

                    case ".csv":
                        fileType = ExportedFileType.Csv;
                        break;

                    case ".txt":
                        fileType = ExportedFileType.Text;
                        break;
                }
                var generatedReport = this.ExportReport(xmlReport, fileType);
                // The extension doubles as the file suffix, so a name of Report with ".csv"
                // downloads as Report.csv.
                var fileName = _ReportParameters.ExportedFileName + _ReportParameters.ExportedFileType;
                Response.ContentType = "application/aereport";
                // An attachment disposition makes the browser save the body as a file under this
                // name instead of displaying it.
                Response.AddHeader("Content-Disposition", "attachment; filename=\"" + fileName + "\"");

                Response.Write(generatedReport);
                // Ends the response so the page's own markup is not appended after the report
                // body; in ASP.NET this stops the request by throwing ThreadAbortException.
                Response.End();
            }
        }

        /// <summary>
        /// Writes the report XML into a new MemoryStream in this order: the shared header, the
        /// report-specific column header, a SERVERNAME element listing the server names from the
        /// database, the rows, and the footer. The returned stream stays open at its end position
        /// and belongs to the caller. Five exception types are traced and rethrown; others pass
        /// through untraced. The writer is flushed and closed in every case.
        /// </summary>
        public MemoryStream CreateFileReportXml(DataTable reportData)
        {
            var stream = new MemoryStream();
            // Goes into the docVersion attribute, placeholder {0} of the shared header.
            string format = "1.0.1";
            XmlWriter xmlWriter = null;
            try
            {
                xmlWriter = XmlWriter.Create(stream);
                // Writes the XML declaration with standalone="yes". Everything after it goes
                // through WriteRaw, so the writer does not check that fragments nest correctly,
                // and each header must be balanced by its footer.
                xmlWriter.WriteStartDocument(true);

                // Build Report Header
                var title = _ReportParameters.Name;

                string reportFooter = "";
                string redirectorUrl = "http://updates.example/req/Redirector.aspx?id=500&amp;q=";
                // Arguments follow the template order: {2} is the report name, used for both the
                // subtitle and the Report Name value; {7} is the creation value; {9} is the range,
                // the from and to dates as short date strings joined by " - ".
                string reportHeader = String.Format(
                    Constants.aeReportHeader,
                    format,
                    "Obvilix Anti-Executable Report",
                    title,
                    "PRINT",
                    "Workstation Report Summary",
                    "Report Name:",
                    "Report Created:",
                    _ReportParameters.ReportCreatedDate,
                    "Report Range:",
                    (_ReportParameters.FromDate.ToShortDateString() + " - "
                        + _ReportParameters.ToDate.ToShortDateString()));
                xmlWriter.WriteRaw(reportHeader);

                // Each branch below pairs a column header with its footer. The empty-data message
                // is placed inside the header info element, so the text export later prints it as
                // one more header cell.
                string reportColumnHeader = "";
                if (_ReportParameters.Name == Constants.AddToCCLFilesReport)
                {
                    reportColumnHeader = String.Format(
                        Constants.aeCCLFileReportHeader,
                        "Time Stamp", "File Name", "Hash", redirectorUrl, "Computer Name", "User", "Server Name:");

                    if (reportData == null || reportData.Rows == null || reportData.Rows.Count == 0)
                    {
                        reportColumnHeader += "<EmptyReportMsg>There is no data available for selected date range.</EmptyReportMsg>";
                    }

                    // Closes only the header info element. No ReportItems is opened for this
                    // report, so the server name and rows go straight under the outer element.
                    reportColumnHeader += "</CCLFileReportInfo>";
                    reportFooter = Constants.aeCCLFileReportFooter;
                }
                else if (_ReportParameters.Name == Constants.AddToCCLPubReport)
                {
                    reportColumnHeader = String.Format(
                        Constants.aeCCLPublisherReportHeader,
                        "Time Stamp", "Publisher Name", "Serial Number", "Computer Name", "User", "Server Name:");
                    if (reportData == null || reportData.Rows == null || reportData.Rows.Count == 0)
                    {
                        reportColumnHeader += "<EmptyReportMsg>There is no data available for selected date range.</EmptyReportMsg>";
                    }

                    reportColumnHeader += "</CCLPublisherReportInfo>";
                    reportFooter = Constants.aeCCLPublisherReportFooter;
                }
                else if (_ReportParameters.Name == Constants.AddToLCLReport)
                {
                    reportColumnHeader = String.Format(
                        Constants.aeLocalControlListReportHeader,
                        "User Name", "Time Stamp", "Workstation", "File Name",
                        "AE Action", "Path", "Hash", "Server Name:", redirectorUrl);
                    if (reportData == null || reportData.Rows == null || reportData.Rows.Count == 0)
                    {
                        reportColumnHeader += "<EmptyReportMsg>There is no data available for selected date range.</EmptyReportMsg>";
                    }

                    reportColumnHeader += "</LCLReportInfo>";
                    // Opens the ReportItems that aeLocalControlListReportFooter closes; the server
                    // name and rows are written inside it.
                    reportColumnHeader += "<ReportItems>";
                    reportFooter = Constants.aeLocalControlListReportFooter;
                }
                else if (_ReportParameters.Name == Constants.ActivityReport)
                {
                    reportColumnHeader = String.Format(
                        Constants.aeWksReportHeader,
                            "Time Stamp", "Machine Info", "User Info ",
                            "Event ID", "Description");
                    if (reportData == null || reportData.Rows == null || reportData.Rows.Count == 0)
                    {
                        reportColumnHeader += "<EmptyReportMsg>There is no data available for selected date range.</EmptyReportMsg>";
                    }

                    reportColumnHeader += "</WksReportHeaderInfo>";
                    // LOGDETAILS stays open for the server name and the table rows, and
                    // aeReportFooter closes it.
                    reportColumnHeader += "<LOGDETAILS>";
                    reportFooter = Constants.aeReportFooter;
                }
                else if (_ReportParameters.Name == Constants.TemporaryExecutionModeReport)
                {
                    reportColumnHeader = String.Format(
                        Constants.aeTEMReportHeader,
                            "Time Stamp", "File Name", "SHA1 Hash", "Workstation", "Server Name:", redirectorUrl);
                    if (reportData == null || reportData.Rows == null || reportData.Rows.Count == 0)
                    {
                        reportColumnHeader += "<EmptyReportMsg>There is no data available for selected date range.</EmptyReportMsg>";
                    }

                    reportColumnHeader += "</ReportHeaderInfo>";
                    reportColumnHeader += "<ReportItems>";
                    reportFooter = Constants.aeTEMReportFooter;
                }
                else if (_ReportParameters.Name == Constants.MostBlockedProgramsReport)
                {
                    reportColumnHeader = String.Format(
                        Constants.aeMVPReportHeader,
                            "Total violations:", "Program name",
                            "Violations count", "Last violation");
                    if (reportData == null || reportData.Rows == null || reportData.Rows.Count == 0)
                    {
                        reportColumnHeader += "<EmptyReportMsg>There is no data available for selected date range.</EmptyReportMsg>";
                    }

                    reportColumnHeader += "</ReportHeaderInfo>";
                    reportColumnHeader += "<ReportItems>";
                    // Add the TotalViolations attribute
                    reportColumnHeader += "<TotalViolations>";
                    // The session total is used only if it is stored as a string. A value of
                    // another type makes the as-cast yield null, which appends nothing and leaves
                    // the element empty; no value at all writes 0.
                    if (Session["TotalViolations"] != null)
                    {
                        reportColumnHeader += (Session["TotalViolations"] as string);
                    }
                    else
                    {
                        reportColumnHeader += 0;
                    }
                    reportColumnHeader += "</TotalViolations>";
                    reportFooter = Constants.aeMVPReportFooter;
                }
                else if (_ReportParameters.Name == Constants.MostViolatedMachinesReport)
                {
                    reportColumnHeader = String.Format(
                        Constants.aeMVMReportHeader,
                            "Total violations:", "Machine name",
                            "Violations count", "Last violation");
                    if (reportData == null || reportData.Rows == null || reportData.Rows.Count == 0)
                    {
                        reportColumnHeader += "<EmptyReportMsg>There is no data available for selected date range.</EmptyReportMsg>";
                    }

                    reportColumnHeader += "</ReportHeaderInfo>";
                    reportColumnHeader += "<ReportItems>";
                    //Add the TotalViolations attribute
                    reportColumnHeader += "<TotalViolations>";
                    if (Session["TotalViolations"] != null)
                    {
                        reportColumnHeader += (Session["TotalViolations"] as string);
                    }
                    else
                    {
                        reportColumnHeader += 0;
                    }
                    reportColumnHeader += "</TotalViolations>";
                    reportFooter = Constants.aeMVMReportFooter;
                }
                // Reads the connection string named connectionstring. A configuration without that
                // entry throws NullReferenceException, which none of the catch clauses names, so
                // it leaves this method untraced once the finally block has run.
                AEReportingDatabaseHandler databaseInterface = new AEReportingDatabaseHandler(ConfigurationManager.ConnectionStrings["connectionstring"].ConnectionString);
                List<string> serverNames = databaseInterface.GetServerName();
                string serverNameStr = "";
                int count = 0;
                // Puts commas only between items: A, B, C gives "A,B,C", a single name gives just
                // that name, and an empty list gives an empty string.
                foreach (string name in serverNames)
                {
                    count++;
                    serverNameStr = serverNameStr + name;
                    if (count < serverNames.Count)
                    {
                        serverNameStr = serverNameStr + ",";
                    }
                }

                // The column header is written after the database call, so a failure there leaves
                // only the shared header in the stream.
                xmlWriter.WriteRaw(reportColumnHeader);

                // SecurityElement.Escape turns &, <, >, quote and apostrophe into entities, so
                // server names cannot break the raw XML.
                string serverNameNode = String.Format(
                    Constants.serverName,
                     SecurityElement.Escape(serverNameStr));
                xmlWriter.WriteRaw(serverNameNode);
                // The two ranking reports are written row by row in sorted order; every other
                // report relies on DataTable.WriteXml below.
                if (_ReportParameters.Name.Equals(Constants.MostBlockedProgramsReport, StringComparison.InvariantCultureIgnoreCase) ||
                                            _ReportParameters.Name.Equals(Constants.MostViolatedMachinesReport, StringComparison.InvariantCultureIgnoreCase))
                {
                    DataRow[] foundRows;
                    // Sort the rows by ViolactionCaunt to export reports in sorted order
                    foundRows = reportData.Select(string.Empty, "ViolationCount desc");
                    // GetReportAsText looks for rows in this Report wrapper, which sits under
                    // ReportItems for these two reports.
                    xmlWriter.WriteRaw("<Report>");
                    foreach (DataRow row in foundRows)
                    {
                        if (_ReportParameters.Name.Equals(Constants.MostBlockedProgramsReport))
                        {

                            // This element name and mostBlockedMachines below are the
                            // childReportKey values GetReportAsText searches for, so renaming
                            // either one means changing it there as well.
                            xmlWriter.WriteRaw("<mostVoilatedPrograms>");
                            // Each cell is escaped. ToString on a DBNull value gives an empty
                            // string, so null cells become empty elements.
                            xmlWriter.WriteRaw("<ProgramName>" + SecurityElement.Escape(row["ProgramName"].ToString()) + "</ProgramName>");
                            xmlWriter.WriteRaw("<ViolationCount>" + SecurityElement.Escape(row["ViolationCount"].ToString()) + "</ViolationCount>");
                            xmlWriter.WriteRaw("<LastViolation>" + SecurityElement.Escape(row["LastViolation"].ToString()) + "</LastViolation>");
                            xmlWriter.WriteRaw("</mostVoilatedPrograms>");
                        }
                        else
                        {
                            xmlWriter.WriteRaw("<mostBlockedMachines>");
                            xmlWriter.WriteRaw("<WorkstationName>" + SecurityElement.Escape(row["WorkstationName"].ToString()) + "</WorkstationName>");
                            xmlWriter.WriteRaw("<ViolationCount>" + SecurityElement.Escape(row["ViolationCount"].ToString()) + "</ViolationCount>");
                            xmlWriter.WriteRaw("<TimeStamp>" + SecurityElement.Escape(row["TimeStamp"].ToString()) + "</TimeStamp>");
                            xmlWriter.WriteRaw("</mostBlockedMachines>");
                        }
                    }
                    xmlWriter.WriteRaw("</Report>");
                }
                else
                {
                    // DataTable.WriteXml writes a root element named after the DataSet
                    // (DocumentElement when there is none), with one element per row named after
                    // the table. The text export finds rows only if that root is named Report and
                    // the table carries the childReportKey name, such as addToCCLFiles or
                    // activityReport.
                    reportData.WriteXml(xmlWriter);
                }

                // Closes the report element, any open ReportItems or LOGDETAILS, and reportXml in
                // one raw write.
                xmlWriter.WriteRaw(reportFooter);

            }
            catch (ArgumentException ex)
            {
                Trace.Write("CreateFileReportXml got an exception " + ex.Message);
                // A bare throw rethrows with the original stack trace after the message is traced;
                // the four clauses below do the same for their own types.
                throw;
            }
            catch (InvalidOperationException ex)
            {
                Trace.Write("CreateFileReportXml got an exception " + ex.Message);
                throw;
            }
            catch (IOException ex)
            {
                Trace.Write("CreateFileReportXml got an exception " + ex.Message);
                throw;
            }
            catch (UnauthorizedAccessException ex)
            {
                Trace.Write("CreateFileReportXml got an exception " + ex.Message);
                throw;
            }
            catch (SecurityException ex)
            {
                Trace.Write("CreateFileReportXml got an exception " + ex.Message);
                throw;
            }
            finally
            {
                if (xmlWriter != null)
                {
                    // XmlWriter buffers its output, so the flush is what puts the last fragments
                    // into the stream. Close leaves the MemoryStream open, because
                    // XmlWriter.Create sets CloseOutput to false by default, so the caller can
                    // still read it.
                    xmlWriter.Flush();
                    xmlWriter.Close();
                }
            }

            return stream;
        }

        // Export report to .html, .xml, .csv or .txt format.
        private string ExportReport(MemoryStream xmlReport, ExportedFileType fileType)
        {
            // HTML returns an empty string when the stream is empty; CSV and text fall through to
            // return the raw string when it is empty.
            string generatedReport = "";
            if (xmlReport.Length < 0)
            {
                return generatedReport;
            }

            // HTML goes through the stylesheet without reading the stream here; ParseXmlToHtml
            // rewinds it before transforming.
            if (fileType == ExportedFileType.Html)
            {
                // generate the html format for the report.

                string htmlReport = "";
                if (xmlReport.Length > 0)
                {
                    string reportXsltFileFullPath = GetReportXsltFilePathFromReportType();
                    htmlReport = this.GenerateReportFile(xmlReport, reportXsltFileFullPath);
                }
                return htmlReport;
            }
            // Without this rewind, ReadToEnd would start at the end and return an empty string.
            xmlReport.Seek(0, SeekOrigin.Begin);

            // Get the XML Report data from stream
            string xmlReportData = "";
            // Disposing the reader also closes xmlReport, which is harmless here because every
            // path below only uses the string.
            using (StreamReader reader = new StreamReader(xmlReport))
            {
                xmlReportData = reader.ReadToEnd();
            }

            if (fileType == ExportedFileType.Xml)
            {
                return xmlReportData;
            }
            else if (fileType == ExportedFileType.Csv && !string.IsNullOrEmpty(xmlReportData))
            {
                // GetReportAsText separates fields with semicolons. Commas inside values first
                // become periods so they cannot split a CSV field, and then each semicolon becomes
                // a comma: "a, b;42;" becomes "a. b,42,".
                string xmlReportText = GetReportAsText(xmlReportData, true);
                string csvReport = xmlReportText.Replace(',', '.');
                csvReport = csvReport.Replace(';', ',');
                return csvReport;
            }
            else if (fileType == ExportedFileType.Text && !string.IsNullOrEmpty(xmlReportData))
            {
                string xmlReportText = GetReportAsText(xmlReportData, true);
                // Tab-separated output: each semicolon becomes a tab character, so "File;Hash;"
                // turns into File, tab, Hash, tab, keeping the trailing delimiter of each line.
                string textReport = xmlReportText.Replace(';', '\t');
                return textReport;
            }
            // Reached only for CSV or text when the XML string is empty.
            return xmlReportData;
        }

        // Get the .xslt file for a report from its report type
        public string GetReportXsltFilePathFromReportType()
        {
            // One stylesheet serves every report type. MapPath resolves the relative xslt folder
            // against the current request's path, so this needs an active HttpContext.
            string reportXsltName = "AeReportFormat.xslt";

            return HttpContext.Current.Server.MapPath("xslt/" + reportXsltName);
        }

        // Pass the xml data and its corresponding xslt to generate the .html data.
        private string GenerateReportFile(Stream xmlReport, string reportXsltFullFilePath)
        {
            // The transform runs first. The second read of xmlReport disposes its StreamReader,
            // which closes xmlReport, so the XML stream cannot be read again after this call. The
            // HTML stream is then rewound, read into a string and disposed by the using block.
            using (MemoryStream newHtmlReport = ParseXmlToHtml(xmlReport, reportXsltFullFilePath))
            {
                xmlReport.Seek(0, SeekOrigin.Begin);
                // read the report text - just to verify content is ok
                using (StreamReader reader = new StreamReader(xmlReport))
                {
                    // Just read the full data - just to check if is good to be parsed.
                    reader.ReadToEnd();
                }

                // Generate the html report.
                newHtmlReport.Seek(0, SeekOrigin.Begin);

                // read the html format report from the memory stream.If need, this data can be writed also to a file.
                string htmlReportData = "";
                using (StreamReader reader = new StreamReader(newHtmlReport))
                {
                    htmlReportData = reader.ReadToEnd();
                }
                return htmlReportData;
            }

        }

        // Parse the .xml file to a .html file uasing the .xslt
        internal MemoryStream ParseXmlToHtml(Stream xmlReport, string xsltFileName)
        {
            // Returns a new MemoryStream holding the transform output, left at its end and owned
            // by the caller, who must rewind it. On any failure the stream is disposed and the
            // exception rethrown.
            XslCompiledTransform xslTransform = null;

            // Create the new .html file
            MemoryStream htmlReport = new MemoryStream();
            XmlWriter htmlReportWriter = XmlWriter.Create(htmlReport);
            try
            {
                // Parse the .xml file, using the .xslt.
                xslTransform = new XslCompiledTransform();
                // The stylesheet is loaded and compiled from disk on every call.
                xslTransform.Load(xsltFileName);
                // Rewinds the input, since callers may hand over a stream already read to its end.
                xmlReport.Seek(0, SeekOrigin.Begin);
                XmlReader xmlReader = XmlReader.Create(xmlReport);
                xslTransform.Transform(xmlReader, htmlReportWriter);
                // This will parse the apropiate .xml to .html data, based by the baded .xslt on the request

            }
            catch (Exception)
            {
                // A blank or partial page must not be handed out as the report.
                htmlReport.Dispose();
                throw;
            }
            return htmlReport;
        }

        // Get the .xml data and genereate the source for the .txt can be written to a .txt file
        private string GetReportAsText(string xmlReportData, bool bFiles)
        {
            // Builds the text form line by line. First come the title and the subtitle, each
            // followed by a blank line, then the summary title and one "label;value" line per
            // SummaryDesc, then a blank line. Then come an optional server line, a header row and
            // one line per record. Every cell is followed by the semicolon delimiter, which
            // ExportReport later swaps for a comma or a tab.
            string stringReport = "";
            try
            {
                StringBuilder stringReportData = new StringBuilder();
                string delimiter = ";";
                XDocument docInput = XDocument.Parse(xmlReportData);
                XElement root = docInput.Root;
                // Get the Report Title
                stringReportData.Append(root.ElementValue<String>("reportTitle"));
                stringReportData.Append("\r\n\r\n");

                // GEt the reportSubTitle.
                stringReportData.Append(root.ElementValue<String>("reportSubTitle"));
                stringReportData.Append("\r\n\r\n");

                // Get the SummaryTitle

                stringReportData.Append(root.ElementValue<String>("reportSummary/SummaryTitle"));
                stringReportData.Append("\r\n");

                // Get each of the SummaryDesc for reportSummary
                var reportSummary = root.Element("reportSummary");
                var reportSummaryInfo = reportSummary.Element("SummaryInfo");
                foreach (var summaryDesc in reportSummaryInfo.Descendants("SummaryDesc"))
                {
                    stringReportData.Append(summaryDesc.ElementValue <String> ("tagLabel") + delimiter);
                    stringReportData.Append(summaryDesc.ElementValue <String> ("Value"));
                    stringReportData.Append("\r\n");
                }
                stringReportData.Append("\r\n");
                // get the report data
                string reportXmlKey = "";
                string reportHeaderKey = "";
                string childReportKey = "";
                // Maps the report name to the names that CreateFileReportXml and the table XML
                // produce: the outer element, its header info element and the per-row element. For
                // example, the Activity report reads WksReportInfo, WksReportHeaderInfo and
                // activityReport.
                if (_ReportParameters.Name == Constants.AddToLCLReport)
                {
                    reportXmlKey = "LocalControlListReportInfo";
                    reportHeaderKey = "LCLReportInfo";
                    childReportKey = "addToLocalControlList";
                }
                else if (_ReportParameters.Name == Constants.AddToCCLFilesReport)
                {
                    reportXmlKey = "CentralControlListFileReportInfo";
                    reportHeaderKey = "CCLFileReportInfo";
                    childReportKey = "addToCCLFiles";
                }
                else if (_ReportParameters.Name == Constants.AddToCCLPubReport)
                {
                    reportXmlKey = "CentralControlListPublisherReportInfo";
                    reportHeaderKey = "CCLPublisherReportInfo";
                    childReportKey = "addToCCLPublisher";
                }
                else if (_ReportParameters.Name == Constants.ActivityReport)
                {
                    reportXmlKey = "WksReportInfo";
                    reportHeaderKey = "WksReportHeaderInfo";
                    childReportKey = "activityReport";
                }
                else if (_ReportParameters.Name == Constants.TemporaryExecutionModeReport)
                {
                    reportXmlKey = "TEMReportInfo";
                    reportHeaderKey = "ReportHeaderInfo";
                    childReportKey = "tempExecutionMode";
                }
                else if (_ReportParameters.Name == Constants.MostBlockedProgramsReport)
                {
                    reportXmlKey = "MVPReportInfo";
                    reportHeaderKey = "ReportHeaderInfo";
                    childReportKey = "mostVoilatedPrograms";
                }
                else if (_ReportParameters.Name == Constants.MostViolatedMachinesReport)
                {
                    reportXmlKey = "MVMReportInfo";
                    reportHeaderKey = "ReportHeaderInfo";
                    childReportKey = "mostBlockedMachines";
                }
                foreach (var reportNode in root.Descendants(reportXmlKey))
                {
                    if (reportNode == null)
                    {
                        continue;
                    }
                    // Get Report Header
                    var reportInfoHeader = reportNode.Element(reportHeaderKey);
                    if (reportInfoHeader == null)
                    {
                        continue;
                    }
                    //Get ServerNameCol
                    var serverNameCol = reportInfoHeader.Element("SERVERNAMECOL");
                    // SERVERNAME is a direct child of the outer element only for the two Central
                    // Control List reports; for the others it is nested and looked up below.
                    var serverNameNode = reportNode.Element("SERVERNAME");

                    // Get Total violations node for Most Violated Reports
                    XElement reportTotalViolationsNode = reportNode.Element("TotalViolations");
                    if (serverNameNode == null)
                    {
                        if (_ReportParameters.Name == Constants.AddToLCLReport ||
                            _ReportParameters.Name == Constants.TemporaryExecutionModeReport ||
                            _ReportParameters.Name == Constants.MostBlockedProgramsReport ||
                            _ReportParameters.Name == Constants.MostViolatedMachinesReport)
                        {
                            // The Local Control List, Temporary Execution Mode and ranking reports
                            // keep the server name inside ReportItems.
                            var reportItems = reportNode.Element("ReportItems");
                            serverNameNode = reportItems.Element("SERVERNAME");
                            if (_ReportParameters.Name == Constants.MostBlockedProgramsReport ||
                                _ReportParameters.Name == Constants.MostViolatedMachinesReport)
                            {
                                reportTotalViolationsNode = reportItems.Element("TotalViolations");
                            }
                        }
                        else if (_ReportParameters.Name == Constants.ActivityReport)
                        {
                            // The Activity report keeps its server name inside LOGDETAILS.
                            var logDetails = reportNode.Element("LOGDETAILS");
                            serverNameNode = logDetails.Element("SERVERNAME");
                        }
                        else if (_ReportParameters.Name == Constants.MostViolatedMachinesReport)
                        {
                            reportXmlKey = "CentralControlListPublisherReportInfo";
                            reportHeaderKey = "CCLPublisherReportInfo";
                            childReportKey = "addToCCLPublisher";
                        }
                    }
                    // Only the two Central Control List reports, the Local Control List report and
                    // the Temporary Execution Mode report get a server line, such as "Server
                    // Name:;SRV1,SRV2" followed by a blank line. If either the label or the value
                    // cannot be found, the whole report element is skipped, header and rows
                    // included.
                    if (_ReportParameters.Name != Constants.ActivityReport &&
                        _ReportParameters.Name != Constants.MostBlockedProgramsReport &&
                        _ReportParameters.Name != Constants.MostViolatedMachinesReport)
                    {
                        if (serverNameCol == null || serverNameNode == null)
                        {
                            continue;
                        }
                        stringReportData.Append(serverNameCol.Value + delimiter);
                        stringReportData.Append(serverNameNode.Value);
                        stringReportData.Append("\r\n\r\n");
                    }

                    // Get Column Header Info
                    foreach (var headerInfo in reportInfoHeader.Elements())
                    {
                        // Suppress URL
                        if (headerInfo != null && headerInfo.Name == "URL")
                        {
                            continue;
                        }
                        // Skipped because its text was already printed as the label of the server
                        // line.
                        if (headerInfo.Name == "SERVERNAMECOL")
                        {
                            continue;
                        }
                        // For the ranking reports this label is printed on its own line with the
                        // total, e.g. "Total violations:;57;" and a blank line, and the remaining
                        // labels form the header row. The match is on the label text, so changing
                        // that label in CreateFileReportXml breaks it.
                        if (headerInfo.Value == "Total violations:")
                        {
                            stringReportData.Append(headerInfo.Value + delimiter);
                            if (reportTotalViolationsNode != null)
                            {
                                stringReportData.Append(reportTotalViolationsNode.Value + delimiter);
                            }
                            else
                            {
                                stringReportData.Append("0" + delimiter);
                            }

                            stringReportData.Append("\r\n\r\n");
                            continue;
                        }
                        stringReportData.Append(headerInfo.Value + delimiter);
                    }
                    stringReportData.Append("\r\n");
                    // Rows sit in a Report element directly under the outer element for the
                    // Central Control List reports, under ReportItems for four reports, and under
                    // LOGDETAILS for the Activity report.
                    var reportData = reportNode.Element("Report");
                    if (_ReportParameters.Name == Constants.AddToLCLReport ||
                        _ReportParameters.Name == Constants.TemporaryExecutionModeReport ||
                        _ReportParameters.Name == Constants.MostBlockedProgramsReport ||
                        _ReportParameters.Name == Constants.MostViolatedMachinesReport)
                    {
                        var reportItems = reportNode.Element("ReportItems");
                        reportData = reportItems.Element("Report");
                    }
                    else if (_ReportParameters.Name == Constants.ActivityReport)
                    {
                        var logDetails = reportNode.Element("LOGDETAILS");
                        reportData = logDetails.Element("Report");
                    }

                    // Each row element yields one line, with every child value followed by the
                    // delimiter, in the document order of the children.
                    foreach (var reportInfo in reportData.Descendants(childReportKey))
                    {
                        foreach (var dataElement in reportInfo.Elements())
                        {
                            stringReportData.Append(dataElement.Value + delimiter);
                        }
                        stringReportData.Append("\r\n");
                    }
                }

                stringReport = stringReportData.ToString();
            }
            catch (Exception ex)
            {
                // Failures are traced and rethrown, so the caller never receives partial text.
                Trace.Write("AntiExecutableLoadin::GetReportAsText: ERROR: Unhandled Exception. " + ex.Message);
                throw;
            }

            return stringReport;
        }

        /// <summary>
        /// Writes the same title, subtitle and summary lines as GetReportAsText, but through the
        /// XmlNode API. For the ranking reports it then adds a "TotalViolations: ;total" line read
        /// from ReportItems. Last come the header labels of the report's header info element,
        /// skipping URL and the "Total violations:" label already covered.
        /// </summary>
        private void GetCommonReportHeader(XmlNode rootNode, ref StringBuilder builder, string delimiter)
        {
            builder.Append(rootNode.SelectSingleNode("reportTitle").InnerText);
            builder.Append("\r\n\r\n");

            // GEt the reportSubTitle.
            builder.Append(rootNode.SelectSingleNode("reportSubTitle").InnerText);
            builder.Append("\r\n\r\n");

            // Get the SummaryTitle
            XmlNode reportSummary = rootNode.SelectSingleNode("reportSummary");
            builder.Append(reportSummary.SelectSingleNode("SummaryTitle").InnerText);
            builder.Append("\r\n");

            // Get each of the SummaryDesc for reportSummary
            XmlNode reportSummaryInfo = reportSummary.SelectSingleNode("SummaryInfo");

            // Relative to SummaryInfo this selects its SummaryDesc children. Every child of each
            // one, tagLabel and Value alike, is followed by the delimiter, so lines read "Report
            // Name:;Activity Report;".
            foreach (XmlNode summaryDesc in reportSummaryInfo.SelectNodes("descendant-or-self::SummaryDesc"))
            {
                foreach (XmlNode LCLReportInfo in summaryDesc.ChildNodes)
                {
                    builder.Append(LCLReportInfo.InnerText + delimiter);
                }
                builder.Append("\r\n");
            }
            builder.Append("\r\n");
            // Add the TotalViolations node for parsing TotalViolations in MVP and MVM
            string reportXmlKey;
            if (_ReportParameters.Name == Constants.MostBlockedProgramsReport ||
                _ReportParameters.Name == Constants.MostViolatedMachinesReport)
            {
                reportXmlKey = "MVMReportInfo";
                if (_ReportParameters.Name == Constants.MostBlockedProgramsReport)
                {
                    reportXmlKey = "MVPReportInfo";
                }
                builder.Append("TotalViolations: " + delimiter);
                builder.Append(rootNode.SelectSingleNode(reportXmlKey).SelectSingleNode("ReportItems/TotalViolations").InnerText);
                builder.Append("\r\n");
                builder.Append("\r\n");
            }
            // Picks the report element by position. The root's children as written are
            // reportTitle, reportSubTitle, reportPrint and reportSummary, so index 4 is the
            // report-specific outer element, and its first child is the header info element.
            var reportInfoHeader = rootNode.ChildNodes[4];

            var headerRow = reportInfoHeader.ChildNodes[0];

            foreach (XmlNode headerLabel in headerRow.ChildNodes)
            {
                if ((_ReportParameters.Name == Constants.MostBlockedProgramsReport ||
                     _ReportParameters.Name == Constants.MostViolatedMachinesReport ) &&
                   headerLabel.InnerText.Equals("Total violations:"))
                {
                    continue;
                }
                if (headerLabel.Name.Equals("URL"))
                {
                    continue;
                }
                builder.Append(headerLabel.InnerText + delimiter);
            }
            builder.Append("\r\n");
        }
    }
}
