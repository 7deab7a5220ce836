/*
 * Plain record of one local control list entry; its property names match the DataField names that
 * Report binds for the addToLocalControlList table.
 */
using System;

namespace AEWebReports
{
    public class LocalControlListInfo
    {
        public string UserName { get; set; }
        public DateTime TimeStamp { get; set; }
        public string WorkstationName { get; set; }
        public string FileName { get; set; }
        public string AEAction { get; set; }
        public string Path { get; set; }
        public string Hash { get; set; }
    }
}
