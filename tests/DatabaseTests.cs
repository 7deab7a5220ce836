/*
 * Checks each query of the handler against rows written straight into the tables. The constructor
 * clears the store and adds machines 1 to 3, with 1 and 3 both named PC-A; Site.Machine also makes
 * user N on that computer, as the file and publisher tests show. Site.Event writes an event with a
 * given id, type, machine, time and path, and its hash follows the id (event 3 gives HASH3). Each
 * test mixes in an event of another type or one 40 days back, then asserts it is left out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace AEWebReports.Tests
{
    /// <summary>
    /// Each of the handler's queries through Mono's SqlClient and the SQL Server stand-in, over rows
    /// that the test puts in; the last row of each lies outside the range and must not show.
    /// </summary>
    public class DatabaseTests
    {
        private readonly AEReportingDatabaseHandler handler = Site.Handler;
        /// <summary>
        /// Midnight 29 days ago; with now as the end, the range spans today and the 29 days before
        /// it, the 30 entries that GetDailyViolations returns.
        /// </summary>
        private readonly DateTime from = DateTime.Today.AddDays(-29);

        public DatabaseTests()
        {
            Site.Clear();
            Site.Machine(1, "PC-A");
            Site.Machine(2, "PC-B");
            // Machine 3 repeats the name PC-A, so the machine count must group by name and not by
            // id.
            Site.Machine(3, "PC-A");
        }

        [Fact]
        public void GetTop5ViolatedMachinesCountsViolationsPerMachineName()
        {
            Site.Event(1, 11, 1, Site.DaysAgo(1), @"(C:\a.exe)");
            Site.Event(2, 11, 1, Site.DaysAgo(2), @"(C:\a.exe)");
            Site.Event(3, 11, 3, Site.DaysAgo(3), @"(C:\a.exe)");
            Site.Event(4, 11, 2, Site.DaysAgo(4), @"(C:\a.exe)");
            Site.Event(5, 12, 2, Site.DaysAgo(4), @"(C:\a.exe)");
            Site.Event(6, 11, 2, Site.DaysAgo(40), @"(C:\a.exe)");
            // Machines 1 and 3 together give PC-A 3. PC-B gets 1, because event 5 has type 12 and
            // event 6 is 40 days old.
            var machines = handler.GetTop5ViolatedMachines(from, DateTime.Now);
            Assert.Equal(new Dictionary<string, int> { { "PC-A", 3 }, { "PC-B", 1 } }, machines);
        }

        [Fact]
        public void GetTop5BlockedProgramsCountsFileNamesCutFromThePaths()
        {
            Site.Event(1, 11, 1, Site.DaysAgo(1), @"(C:\Tools\app.exe)");
            Site.Event(2, 11, 2, Site.DaysAgo(2), @"(D:\Other\app.exe)");
            Site.Event(3, 11, 2, Site.DaysAgo(3), @"(C:\x\run.bat) ");
            Site.Event(4, 11, 2, Site.DaysAgo(3), "nopath.exe");
            Site.Event(5, 13, 2, Site.DaysAgo(3), @"(C:\x\run.bat)");
            Site.Event(6, 11, 2, Site.DaysAgo(40), @"(C:\x\old.exe)");
            var programs = handler.GetTop5BlockedPrograms(from, DateTime.Now);
            // app.exe counts 2 although its two paths differ, since only the file name is kept.
            // The trailing space after run.bat's parenthesis doesn't change the name, a path
            // without parentheses gives the empty name, and event 5 of type 13 isn't counted.
            Assert.Equal(new Dictionary<string, int> { { "app.exe", 2 }, { "run.bat", 1 }, { "", 1 } }, programs);
            // Checks order as well as content: the largest count comes first in the returned
            // dictionary.
            Assert.Equal("app.exe", programs.Keys.First());
        }

        [Fact]
        public void GetRecentViolationsGivesTheFiveNewestNewestFirst()
        {
            for (int i = 1; i <= 6; i++)
                Site.Event(i, 11, i % 2 + 1, Site.DaysAgo(i / 10.0), @"(C:\p\file" + i + ".exe)");
            // This type 12 event, one minute ago, would be the newest of all, so it must not
            // appear.
            Site.Event(7, 12, 1, DateTime.Now.AddMinutes(-1), @"(C:\p\temp.exe)");
            Site.Event(8, 11, 1, Site.DaysAgo(40), @"(C:\p\late.exe)");
            var recent = handler.GetRecentViolations(from, DateTime.Now);
            // Five of the six in-range violations come back newest first, so file6 drops out.
            Assert.Equal(new[] { "file1.exe", "file2.exe", "file3.exe", "file4.exe", "file5.exe" }, recent.Select(r => r.FileName));
            Assert.Equal(new[] { "PC-B", "PC-A" }, recent.Take(2).Select(r => r.WorkStationName));
            // An age of 2.4 hours reads as 2 hours ago.
            Assert.Equal("2 hours ago", recent[0].LastViolationTime);
        }

        [Fact]
        public void GetDailyViolationsCountsEachDayOfThe30()
        {
            DateTime today = DateTime.Today;
            // The two events a few minutes after midnight land on today. Events 3 and 4, on the
            // same day three days back, differ only in type, so that day counts 1.
            Site.Event(1, 11, 1, today.AddMinutes(1), @"(C:\a.exe)");
            Site.Event(2, 11, 2, today.AddMinutes(2), @"(C:\a.exe)");
            Site.Event(3, 11, 2, today.AddDays(-3).AddHours(12), @"(C:\a.exe)");
            Site.Event(4, 12, 2, today.AddDays(-3).AddHours(13), @"(C:\a.exe)");
            Site.Event(5, 11, 2, today.AddDays(-40), @"(C:\a.exe)");
            var daily = handler.GetDailyViolations(from, DateTime.Now);
            // Every day of the range has an entry, zero where no event fell, and the 40-day-old
            // event adds to none of them.
            Assert.Equal(30, daily.Count);
            Assert.Equal(2, daily[today]);
            Assert.Equal(1, daily[today.AddDays(-3)]);
            Assert.Equal(3, daily.Values.Sum());
        }

        [Fact]
        public void GetCCLFileHistoryListsTheFilesAddedInTheRange()
        {
            // Files are rows of their own with a UserId rather than events; user ids 1 and 2 exist
            // through Site.Machine.
            Site.Execute("INSERT INTO tbl_AEE_File (FileId, OriginalName, Hash, EntryAddedTime, UserId) VALUES (@p0, @p1, @p2, @p3, @p4)", 1, "tool.exe", "H1", Site.DaysAgo(1), 1);
            Site.Execute("INSERT INTO tbl_AEE_File (FileId, OriginalName, Hash, EntryAddedTime, UserId) VALUES (@p0, @p1, @p2, @p3, @p4)", 2, "lib.dll", "H2", Site.DaysAgo(2), 2);
            Site.Execute("INSERT INTO tbl_AEE_File (FileId, OriginalName, Hash, EntryAddedTime, UserId) VALUES (@p0, @p1, @p2, @p3, @p4)", 3, "old.exe", "H3", Site.DaysAgo(40), 2);
            // User 99 doesn't exist and the hash is null, yet the file is listed, with an empty
            // hash, user and computer.
            Site.Execute("INSERT INTO tbl_AEE_File (FileId, OriginalName, Hash, EntryAddedTime, UserId) VALUES (@p0, @p1, @p2, @p3, @p4)", 4, "nouser.exe", null, Site.DaysAgo(3), 99);
            // Sorting by name fixes the order for the asserts, since the query's own order isn't
            // checked.
            var files = handler.GetCCLFileHistory(from, DateTime.Now).OrderBy(f => f.FileName).ToList();
            Assert.Equal(new[] { "lib.dll", "nouser.exe", "tool.exe" }, files.Select(f => f.FileName));
            Assert.Equal(new[] { "H2", "", "H1" }, files.Select(f => f.Signature));
            Assert.Equal(new[] { "user2", "", "user1" }, files.Select(f => f.UserName));
            Assert.Equal(new[] { "PC-B", "", "PC-A" }, files.Select(f => f.ComputerName));
        }

        [Fact]
        public void GetCCLPublisherHistoryListsThePublishersFoundInTheRangeWithTheirUser()
        {
            string insert = "INSERT INTO tbl_AEE_Publisher (PublisherId, Name, SerialNumber, DateDiscovered, UserId) VALUES (@p0, @p1, @p2, @p3, @p4)";
            Site.Execute(insert, 1, "Pub One", "SN1", Site.DaysAgo(1), 1);
            Site.Execute(insert, 2, "Pub Two", "SN2", Site.DaysAgo(2), 2);
            // Unlike files, a publisher whose user 99 doesn't exist is not listed at all.
            Site.Execute(insert, 3, "No User", "SN3", Site.DaysAgo(2), 99);
            Site.Execute(insert, 4, "Pub Old", "SN4", Site.DaysAgo(40), 1);
            // User 5 exists with no computer, and Pub Three has no serial number; both come back
            // as empty strings.
            Site.Execute("INSERT INTO tbl_AEE_User (UserId, UserName, ComputerName) VALUES (@p0, @p1, @p2)", 5, "user5", null);
            Site.Execute(insert, 5, "Pub Three", null, Site.DaysAgo(3), 5);
            var publishers = handler.GetCCLPublisherHistory(from, DateTime.Now).OrderBy(p => p.Name).ToList();
            Assert.Equal(new[] { "Pub One", "Pub Three", "Pub Two" }, publishers.Select(p => p.Name));
            Assert.Equal(new[] { "SN1", "", "SN2" }, publishers.Select(p => p.SerialNumber));
            Assert.Equal(new[] { "PC-A", "", "PC-B" }, publishers.Select(p => p.ComputerName));
        }

        [Fact]
        public void GetLocalControlListReportDataListsAllowAndBlockEntries()
        {
            // Types 13 and 14 are listed and type 11 is not, with or without parentheses around
            // the path; the file name comes out without parentheses or folders.
            Site.Event(1, 13, 1, Site.DaysAgo(1), @"C:\y\allowed.dll", 1);
            Site.Event(2, 14, 2, Site.DaysAgo(2), @"(C:\y\blocked.exe)", 0);
            Site.Event(3, 11, 2, Site.DaysAgo(2), @"C:\y\violation.exe", 1);
            Site.Event(4, 13, 2, Site.DaysAgo(40), @"C:\y\old.exe", 1);
            var entries = handler.GetLocalControlListReportData(from, DateTime.Now).OrderBy(e => e.FileName).ToList();
            Assert.Equal(new[] { "allowed.dll", "blocked.exe" }, entries.Select(e => e.FileName));
            Assert.Equal(new[] { "Allow", "Block" }, entries.Select(e => e.AEAction));
            Assert.Equal(new[] { "user1", "user2" }, entries.Select(e => e.UserName));
            Assert.Equal(new[] { "PC-A", "PC-B" }, entries.Select(e => e.WorkstationName));
            // The hashes follow the event ids, giving HASH1 and HASH2.
            Assert.Equal(new[] { "HASH1", "HASH2" }, entries.Select(e => e.Hash));
        }

        [Fact]
        public void GetMostVoilatedProgramsCountsEachProgramWithItsLastViolation()
        {
            DateTime newest = Site.DaysAgo(1);
            Site.Event(1, 11, 1, Site.DaysAgo(3), @"(C:\Tools\app.exe)");
            Site.Event(2, 11, 2, newest, @"(C:\Tools\app.exe)");
            Site.Event(3, 11, 2, Site.DaysAgo(2), @"(C:\x\run.bat)");
            Site.Event(4, 11, 2, Site.DaysAgo(40), @"(C:\x\run.bat)");
            // Event 5 is inserted with no path and must add no program key.
            Site.Execute("INSERT INTO tbl_AEE_Event (EventId, EventType, WorkstationId, UserId, TimeStamp) VALUES (@p0, @p1, @p2, @p2, @p3)", 5, 11, 1, Site.DaysAgo(1));
            var programs = handler.GetMostVoilatedPrograms(from, DateTime.Now);
            Assert.Equal(new[] { "app.exe", "run.bat" }, programs.Keys.OrderBy(k => k));
            Assert.Equal(2, programs["app.exe"].ViolationsCount);
            Assert.Equal(1, programs["run.bat"].ViolationsCount);
            // Formatting both times in sortable form compares them only to the second.
            Assert.Equal(newest.ToString("s"), programs["app.exe"].LastViolation.ToString("s"));
        }

        [Fact]
        public void GetServerNameReadsTheCoreServer()
        {
            // With no row in tbl_CoreServers the result is an empty list, not null.
            Assert.Empty(handler.GetServerName());
            Site.Execute("INSERT INTO tbl_CoreServers (ServerName) VALUES (@p0)", "CORE-1");
            Assert.Equal(new[] { "CORE-1" }, handler.GetServerName());
        }

        [Fact]
        public void GetHistoryRptDataSplitsActivityFromTemporaryExecutionMode()
        {
            // Types 11 and 1 belong to the activity report and type 12 only to temporary execution
            // mode. Types 13 and 14 belong to neither, and the 40-day-old events of types 11 and
            // 12 are out of range.
            Site.Event(1, 11, 1, Site.DaysAgo(1), @"C:\a.exe");
            Site.Event(2, 1, 2, Site.DaysAgo(2), @"C:\b.exe");
            Site.Event(3, 12, 2, Site.DaysAgo(3), @"C:\temp.exe");
            Site.Event(4, 13, 2, Site.DaysAgo(3), @"C:\lcl.exe");
            Site.Event(5, 14, 2, Site.DaysAgo(3), @"C:\lcl.exe");
            Site.Event(6, 11, 2, Site.DaysAgo(40), @"C:\old.exe");
            Site.Event(7, 12, 2, Site.DaysAgo(40), @"C:\old.exe");
            var activity = handler.GetHistoryRptData(true, from, DateTime.Now).OrderBy(r => r.FilePath).ToList();
            Assert.Equal(new[] { @"C:\a.exe", @"C:\b.exe" }, activity.Select(r => r.FilePath));
            Assert.Equal(new[] { 11, 1 }, activity.Select(r => r.EventType));
            Assert.Equal(new[] { "user1", "user2" }, activity.Select(r => r.UserName));
            Assert.Equal(new[] { "PC-A", "PC-B" }, activity.Select(r => r.ComputerName));
            var temporary = handler.GetHistoryRptData(false, from, DateTime.Now);
            Assert.Equal(new[] { @"C:\temp.exe" }, temporary.Select(r => r.FilePath));
            // Event 3 carries HASH3, which the temporary records expose as FileHash.
            Assert.Equal("HASH3", temporary[0].FileHash);
        }

        [Fact]
        public void GetMVMReportDataCountsEachMachineWithItsLastViolation()
        {
            DateTime newest = Site.DaysAgo(1);
            Site.Event(1, 11, 2, Site.DaysAgo(3), @"C:\a.exe");
            Site.Event(2, 11, 2, newest, @"C:\a.exe");
            Site.Event(3, 11, 1, Site.DaysAgo(2), @"C:\a.exe");
            Site.Event(4, 12, 1, Site.DaysAgo(2), @"C:\a.exe");
            Site.Event(5, 11, 1, Site.DaysAgo(40), @"C:\a.exe");
            var machines = handler.GetMVMReportData(from, DateTime.Now);
            // The keys are compared as a sequence: PC-B, with 2 violations, comes before PC-A with
            // 1, because event 4 has type 12 and event 5 is 40 days old.
            Assert.Equal(new[] { "PC-B", "PC-A" }, machines.Keys);
            Assert.Equal(2, machines["PC-B"].ViolationsCount);
            Assert.Equal(1, machines["PC-A"].ViolationsCount);
            Assert.Equal(newest.ToString("s"), machines["PC-B"].LastViolation.ToString("s"));
        }
    }
}
