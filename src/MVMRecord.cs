/*
 * Per-machine violation summary: name, latest violation time and count.
 */
using System;

namespace AEWebReports
{
    public class MVMRecord
    {
        public string MachineName { get; set; }
        public DateTime LastViolation { get; set; }
        public Int32 ViolationsCount { get; set; }
    }
}
