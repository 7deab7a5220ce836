using System.Data;

namespace AEWebReports
{
    /// <summary>
    /// Holds the table of the report that was last bound.
    /// </summary>
    public class ReportData
    {
        public DataTable ReportDataTable { get; set; }
    }
}
