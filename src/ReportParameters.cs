using System;

namespace AEWebReports
{
    /// <summary>
    /// What a report page or an export was asked for: the report's name, its range and, for an
    /// export, the file type (".html", ".xml", ".csv" or ".txt") and name.
    /// </summary>
    public class ReportParameters
    {
        public string Name { get; set; }
        public string ExportedFileType { get; set; }
        public string ExportedFileName { get; set; }
        public string ReportCreatedDate { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
    }
}
