/*
 * Enumerations listing report types, file types and widgets; EWidget numbers its members from Logo
 * at zero upward.
 */
namespace AEWebReports
{
    public enum ReportType { ActivityReport, TempExecutionMode, MostVoilatedPrograms, MostBlockedMachines, AddToLocalControlList, AddToCCLFiles, AddToCCLPublisher }

    public enum ExportedFileType { Html, Xml, Csv, Text };

    public enum EWidget { Logo = 0, ViolationCounter, TopViolatedMachines, TopBlockedPrograms, RecentViolations, DailyViolations }
}
