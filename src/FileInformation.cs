/*
 * Two plain property bags carry a file entry and its publisher; FileInformation holds the whole
 * PublisherInformation object rather than only a publisher id.
 */
using System;

namespace AEWebReports
{
    //Data will be stored in following class
    public class FileInformation
    {
        public int FileId { get; set; }
        public String Signature { get; set; }
        public String FileName { get; set; }
        /// <summary>
        /// Stays null until a caller assigns a publisher, since auto-properties of reference type
        /// start as null.
        /// </summary>
        public PublisherInformation PublisherInfo { get; set; }
        public String ProductName { get; set; }
        public string Version { get; set; }
        public DateTime EntryAddedTime { get; set; }
        public bool Trusted { get; set; }
        public string PathName { get; set; }
        public string Type { get; set; }
        public string Comment { get; set; }
        public string UserName { get; set; }
        public string ComputerName { get; set; }       
    }

    public class PublisherInformation
    {
        public int PublisherId { get; set; }
        public String Name { get; set; }
        public string SerialNumber { get; set; }
        public DateTime DateDiscovered { get; set; }
        public string UserName { get; set; }
        public string ComputerName { get; set; }
       
        //The publisher name is used as the display text
        public override string ToString()
        {
            // Yields null when Name was never set, so code showing this object as text must allow
            // for a null string.
            return Name;
        }
    }
}
