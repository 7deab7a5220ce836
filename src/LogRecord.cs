/*
 * Plain record of one logged event: numeric user and machine ids beside their names, plus the
 * file's path, hash, name and event time.
 */
using System;

namespace AEWebReports
{
    public class LogRecord
    {
        public Int32 EventType { get; set; }
        public Int32 UserId { get; set; }
        public Int32 MachineId { get; set; }

        public String UserName { get; set; }
        public String ComputerName { get; set; }
        public String FilePath { get; set; }
        public String FileHash { get; set; }
        public DateTime TimeStamp { get; set; }
        public String FileName { get; set; }
    }
}
