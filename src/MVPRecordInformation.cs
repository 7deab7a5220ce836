/*
 * Per-file violation summary: file name, latest violation time and count.
 */
using System;

namespace AEWebReports
{
    public class MVPRecordInformation
    {
        public String FileName { get; set; }
        public DateTime LastViolation { get; set; }
        public Int32 ViolationsCount { get; set; }
    }
}
