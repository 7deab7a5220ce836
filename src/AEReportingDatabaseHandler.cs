/*
 * Reads event, file, publisher, user and workstation data from a SQL Server reporting database and
 * shapes it into dictionaries and record lists. Each query method builds its own SqlConnection
 * from the string given to the constructor and passes any date range as parameters. It maps rows
 * through SqlDataReader, mostly turning NULL text into empty strings or skipping the row. Several
 * queries cut a file name from the last backslash of a path in SQL, and GetFileName does the same
 * in C#. The top-5, recent and daily queries let exceptions reach the caller, while the others
 * trace them and return what they had built.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Globalization;

namespace AEWebReports
{
    public class AEReportingDatabaseHandler
    {
        /// <summary>
        /// Backing store for RDBConnectionString. It is set only through the constructor, and each
        /// query method builds a fresh SqlConnection from it.
        /// </summary>
        private string m_RDBConnString;

        public string RDBConnectionString
        {
            get
            {
                return m_RDBConnString;
            }
            private set
            {
                this.m_RDBConnString = value;
            }
        }

        /// <summary>
        /// Stores the string without opening or checking a connection, so a bad string first shows
        /// up when a query method calls Open.
        /// </summary>
        public AEReportingDatabaseHandler(string rdbConnectionString)
        {
            RDBConnectionString = rdbConnectionString;
        }


        /// <summary>
        /// Returns up to five workstation names, each paired with its count of EventType 11 events
        /// whose TimeStamp lies in the inclusive BETWEEN range. The counts come in the SQL's
        /// descending order.
        /// </summary>
        public Dictionary<string, int> GetTop5ViolatedMachines(DateTime startDate, DateTime endDate)
        {

            Dictionary<String, int> TopViolatedCount = new Dictionary<String, int>();
            using (SqlConnection conn = new SqlConnection(RDBConnectionString))
            {
                // The WHERE clause joins events to workstations by id, so an event whose
                // workstation has no tbl_Workstations row is not counted. Grouping is by id and
                // name, so two workstations sharing a name come back as separate rows.
                string cmdText = @"SELECT Top 5 eventInfo.WorkstationId, Wks.WorkstationName, COUNT(eventInfo.WorkstationId) as ViolationCount 
                                 FROM tbl_AEE_Event as eventInfo, tbl_Workstations as Wks 
                                 where eventInfo.EventType ='11' and (TimeStamp between @StartDate AND @EndDate) and eventInfo.WorkstationId = Wks.WorkstationId 
                                 group by eventInfo.WorkstationId, Wks.WorkstationName order by ViolationCount desc ";

                using (SqlCommand cmd = new SqlCommand(cmdText, conn))
                {
                    conn.Open();
                    cmd.Parameters.AddWithValue("@StartDate", startDate);
                    cmd.Parameters.AddWithValue("@EndDate", endDate);

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // Rows with the same name are merged by summing: rows (PC1, 4) and
                            // (PC1, 2) give PC1 → 6. The count is unboxed as int, which matches
                            // COUNT's result type.
                            if (TopViolatedCount.ContainsKey(dr["WorkstationName"].ToString()))
                                TopViolatedCount[(dr["WorkstationName"].ToString())] = TopViolatedCount[(dr["WorkstationName"].ToString())] + (int)dr["ViolationCount"];
                            else
                                TopViolatedCount.Add(dr["WorkstationName"].ToString(), (int)dr["ViolationCount"]);

                        }
                    }
                }
            }
            return TopViolatedCount;
        }

        /// <summary>
        /// Returns up to five file names with their counts of EventType 11 events in the range. The
        /// SQL reverses the path, keeps the text before the first backslash, reverses it back and
        /// strips ')'. For '(C:\dir\app.exe)' the reversed text has its first backslash at position
        /// 9. SUBSTRING from 0 with length 9 yields the 8 characters ')exe.ppa', and reversing and
        /// removing ')' gives 'app.exe'. A path with no backslash gives an empty name.
        /// </summary>
        public Dictionary<string, int> GetTop5BlockedPrograms(DateTime startDate, DateTime endDate)
        {

            Dictionary<String, int> TopBlockedCount = new Dictionary<String, int>();
            using (SqlConnection conn = new SqlConnection(RDBConnectionString))
            {
                string cmdText = @"SELECT Top 5 RTRIM(REPLACE(REVERSE(SUBSTRING(REVERSE(ED.FilePath), 0, CHARINDEX('\', REVERSE(ED.FilePath), 1))), ')', '')) as FileName, COUNT(*) as Count                                 
                                     FROM       tbl_AEE_Event E 
                                     LEFT JOIN  tbl_AEE_EventData ED on E.EventId = ED.EventId 
                                     WHERE      E.EventType = 11 AND E.TimeStamp BETWEEN @StartDate AND @EndDate
                                     Group by RTRIM(REPLACE(REVERSE(SUBSTRING(REVERSE(ED.FilePath), 0, CHARINDEX('\', REVERSE(ED.FilePath), 1))), ')', '')) order by Count desc";

                using (SqlCommand cmd = new SqlCommand(cmdText, conn))
                {
                    conn.Open();
                    cmd.Parameters.AddWithValue("@StartDate", startDate);
                    cmd.Parameters.AddWithValue("@EndDate", endDate);
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // An event with no EventData row has a NULL path and so falls in a
                            // NULL FileName group. That group is dropped here, so fewer than five
                            // entries can come back. Each name arrives once after GROUP BY, so Add
                            // does not meet a duplicate key.
                            if (dr["FileName"] != DBNull.Value)
                            {
                                string progName = dr["FileName"].ToString();
                                int countViolation = (int)dr["Count"];
                                TopBlockedCount.Add(progName, countViolation);
                            }
                        }
                    }
                }
            }
            return TopBlockedCount;
        }

        /// <summary>
        /// Returns the five most recent EventType 11 events in the range, newest first. Each
        /// carries its file name, cut from the path as in GetTop5BlockedPrograms, its workstation
        /// name and a relative time from GetViolationTime. TOP 5 is applied in SQL before rows with
        /// a NULL file name are skipped here, so the list can hold fewer than five.
        /// </summary>
        public List<RVRecord> GetRecentViolations(DateTime startDate, DateTime endDate)
        {
            List<RVRecord> RecentViolations = new List<RVRecord>();

            using (SqlConnection conn = new SqlConnection(RDBConnectionString))
            {
                String cmdText = @"SELECT Top 5 E.TimeStamp, RTRIM(REPLACE(REVERSE(SUBSTRING(REVERSE(ED.FilePath), 0, CHARINDEX('\', REVERSE(ED.FilePath), 1))), ')', '')) as FileName, W.WorkstationName FROM tbl_AEE_Event E 
                                 left join tbl_Workstations W on E.WorkstationId = W.WorkstationId left join 
                                 tbl_AEE_EventData ED on E.EventId = ED.EventId where EventType=11 and
                                 E.TimeStamp BETWEEN @StartDate and @EndDate ORDER BY E.TimeStamp DESC";

                using (SqlCommand cmd = new SqlCommand(cmdText, conn))
                {
                    conn.Open();
                    cmd.Parameters.AddWithValue("@StartDate", startDate);
                    cmd.Parameters.AddWithValue("@EndDate", endDate);
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            if (dr["FileName"] != DBNull.Value)
                            {
                                RVRecord information = new RVRecord();
                                information.FileName = dr["FileName"].ToString();
                                // A missing workstation row makes WorkstationName DBNull, and its
                                // ToString gives an empty string.
                                information.WorkStationName = dr["WorkstationName"].ToString();
                                // Ordinal 0 is E.TimeStamp, the first selected column, so
                                // reordering the SELECT changes what this reads.
                                information.LastViolationTime = GetViolationTime(dr.GetDateTime(0));
                                RecentViolations.Add(information);
                            }
                        }
                    }
                }
            }
            return RecentViolations;
        }

        /// <summary>
        /// Returns a new dictionary with the same pairs added in descending value order: the list
        /// is sorted ascending by value and then reversed. For {a:2, b:5, c:3} the pairs are added
        /// as b, c, a. List.Sort is not stable, so the order among equal values is not fixed. The
        /// input dictionary is not changed.
        /// </summary>
        public Dictionary<string, int> SortDictionaryByValue(Dictionary<string, int> myDictionary)
        {
            List<KeyValuePair<string, int>> myList = new List<KeyValuePair<string, int>>(myDictionary);
            myList.Sort((firstPair, secondPair) =>
            {
                return firstPair.Value.CompareTo(secondPair.Value);
            }
            );

            Dictionary<string, int> SortedDict = new Dictionary<string, int>();
            myList.Reverse();
            foreach (KeyValuePair<string, int> pair in myList)
            {
                SortedDict.Add(pair.Key, pair.Value);
            }

            return SortedDict;
        }

        /// <summary>
        /// Strips surrounding parentheses through RemoveBrackets, then takes the last path segment,
        /// so '(C:\dir\app.exe)' gives 'app.exe'. A path not wrapped in both parentheses becomes
        /// empty in RemoveBrackets, so the result is empty too.
        /// </summary>
        public string ParseFilePath(string FilePath)
        {
            string fileName = "";
            FilePath = RemoveBrackets(FilePath);
            fileName = Path.GetFileName(FilePath);
            return fileName;
        }

        /// <summary>
        /// Returns the text between a leading '(' and a trailing ')', trimmed, so '( C:\a.exe )'
        /// gives 'C:\a.exe'. Any other input, including a path without both parentheses, yields an
        /// empty string. A null argument throws at StartsWith.
        /// </summary>
        public string RemoveBrackets(string FilePath)
        {
            string returnValue = "";
            if (FilePath.StartsWith("(") && FilePath.EndsWith(")"))
            {
                FilePath = FilePath.Remove(0, 1);
                FilePath = FilePath.Remove(FilePath.Length - 1, 1);
                returnValue = FilePath.Trim();
            }
            return returnValue;
        }

        /// <summary>
        /// Formats the age of a time relative to DateTime.Now, taking the first matching unit. More
        /// than 7 whole days gives the short date, 1 to 7 days gives 'N day(s) ago', and shorter
        /// ages fall through to hours, then minutes, then seconds. An age of 2 hours 10 minutes has
        /// Days 0 and Hours 2, giving '2 hours ago'. An age under one second, or a time in the
        /// future, matches no branch and returns an empty string.
        /// </summary>
        public string GetViolationTime(DateTime ViolationTime)
        {
            string LastViolationTime = "";
            TimeSpan timeInterval = DateTime.Now.Subtract(ViolationTime);
            // Days counts whole days and drops the rest, so an age of 7 days 23 hours has Days 7
            // and prints '7 days ago'.
            if (timeInterval.Days > 7)
            {
                LastViolationTime = ViolationTime.ToShortDateString();
            }
            else if (timeInterval.Days == 1)
            {
                LastViolationTime = timeInterval.Days + " day ago";
            }
            else if (timeInterval.Days < 8 && timeInterval.Days > 1)
            {
                LastViolationTime = timeInterval.Days + " days ago";
            }
            else if (timeInterval.Hours < 24 && timeInterval.Hours > 1)
            {
                LastViolationTime = timeInterval.Hours + " hours ago";
            }
            else if (timeInterval.Hours == 1)
            {
                LastViolationTime = timeInterval.Hours + " hour ago";
            }
            else if (timeInterval.Hours < 1 && timeInterval.Minutes > 1)
            {
                LastViolationTime = timeInterval.Minutes + " minutes ago";
            }
            else if (timeInterval.Minutes == 1)
            {
                LastViolationTime = timeInterval.Minutes + " minute ago";
            }
            else if (timeInterval.Minutes < 1 && timeInterval.Seconds > 0)
            {
                LastViolationTime = timeInterval.Seconds + " seconds ago";
            }
            return LastViolationTime;
        }

        /// <summary>
        /// Maps a file extension to an icon file name, matching case-insensitively with the current
        /// culture, so 'Setup.EXE' gives exe.png. .exe and .com give exe.png, and .bat, .dll and
        /// .jar give their own icons. Any other name, including one with no extension, also gives
        /// exe.png. A null filename throws.
        /// </summary>
        public string GetImageToShow(string filename)
        {
            string ImageToShow = "exe.png";
            if (filename.EndsWith(".exe", true, null) || filename.EndsWith(".com", true, null))
            {
                ImageToShow = "exe.png";
            }
            else if (filename.EndsWith(".bat", true, null))
            {
                ImageToShow = "bat.png";
            }
            else if (filename.EndsWith(".dll", true, null))
            {
                ImageToShow = "dll.png";
            }
            else if (filename.EndsWith(".jar", true, null))
            {
                ImageToShow = "jar.png";
            }
            return ImageToShow;
        }

        /// <summary>
        /// Returns midnight of a start date counted back from now. Codes -1, 1, 2, 3 and 4 step
        /// back 1, 6, 29, 89 and 364 days, and code 0 gives Constants.MinSQLDate with its time
        /// dropped. Any other code leaves the default DateTime, so the result is DateTime.MinValue.
        /// Code 1 run at 15:30 returns midnight six days earlier, which spans seven calendar days
        /// including today.
        /// </summary>
        public DateTime GetFromDate(int ShowDatafor)
        {
            DateTime FromDate = new DateTime();

            DateTime CurrentDate = DateTime.Now;


            switch (ShowDatafor)
            {
                case -1:
                    FromDate = CurrentDate.Subtract(new TimeSpan(1, 0, 0, 0));
                    break;
                case 0:
                    FromDate = Constants.MinSQLDate;
                    break;
                case 1:
                    FromDate = CurrentDate.Subtract(new TimeSpan(6, 0, 0, 0));
                    break;
                case 2:
                    FromDate = CurrentDate.Subtract(new TimeSpan(29, 0, 0, 0));
                    break;
                case 3:
                    FromDate = CurrentDate.Subtract(new TimeSpan(89, 0, 0, 0));
                    break;
                case 4:
                    FromDate = CurrentDate.Subtract(new TimeSpan(364, 0, 0, 0));
                    break;
                default:
                    break;
            }
            // .Date drops the time of day, so the range starts at 00:00 whatever hour the method
            // runs.
            return FromDate.Date;
        }

        /// <summary>
        /// Returns a count of EventType 11 events for each day. Thirty keys from startDate onward
        /// are first seeded with 0, so days without events still appear. Each query row then
        /// overwrites its seeded zero or adds a new key, so days past the thirtieth appear only if
        /// they have events. Seeded keys keep startDate's time of day, except the one for endDate's
        /// day. Query dates are midnight, so they meet seeded keys only when startDate is itself
        /// midnight, as GetFromDate returns.
        /// </summary>
        public Dictionary<DateTime, int> GetDailyViolations(DateTime startDate, DateTime endDate)
        {
            Dictionary<DateTime, int> dailyViolations = new Dictionary<DateTime, int>();
            for (int i = 0; i < 30; i++)
            {
                DateTime date = startDate.AddDays(i);
                if (!dailyViolations.ContainsKey(date.Date))
                {
                    // The day that matches endDate is keyed by its date, as the query's count
                    // for that day is.
                    if (date.Date.Equals(endDate.Date))
                        dailyViolations.Add(endDate.Date, 0);
                    else
                        dailyViolations.Add(date, 0);
                }
            }
            using (SqlConnection conn = new SqlConnection(RDBConnectionString))
            {
                // The SELECT rebuilds each TimeStamp as a year/month/day string and casts it back
                // to datetime. This puts each row's date at midnight and groups the rows by
                // calendar day. STR pads one-digit months and days with a leading space, so month
                // 3 becomes ' 3'.
                string cmdText = @"SELECT CAST ( STR( YEAR( TimeStamp ), 4 ) + '/' + STR( MONTH( TimeStamp ), 2 ) + '/' + STR( DAY( TimeStamp ), 2 ) AS DateTime )
                                AS violationdate, COUNT(*) as Count
                                FROM tbl_AEE_Event
                                where EventType ='11' and (TimeStamp between @startDate AND @endDate) Group by CAST ( STR( YEAR( TimeStamp ), 4 ) + '/' + STR( MONTH( TimeStamp ), 2 ) + '/' + STR( DAY( TimeStamp ), 2 ) AS DateTime ) order by violationdate";

                using (SqlCommand cmd = new SqlCommand(cmdText, conn))
                {
                    conn.Open();
                    cmd.Parameters.AddWithValue("@startDate", startDate);
                    cmd.Parameters.AddWithValue("@endDate", endDate);
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // dr[0] and dr[1] are violationdate and Count by position, and the int
                            // cast matches COUNT's type.
                            DateTime date = (DateTime)dr[0];
                            int count = (int)dr[1];
                            if (!dailyViolations.ContainsKey(date))
                                dailyViolations.Add(date, count);
                            else
                                dailyViolations[date] = count;
                        }
                    }
                }
            }
            return dailyViolations;
        }

        /// <summary>
        /// Lists files whose EntryAddedTime falls in the range. Null text columns become "". An
        /// exception is traced, and the rows read before it are still returned.
        /// </summary>
        public List<FileInformation> GetCCLFileHistory(DateTime startDate, DateTime endDate)
        {
            List<FileInformation> fileInformations = new List<FileInformation>();

            try
            {
                using (SqlConnection conn = new SqlConnection(RDBConnectionString))
                {
                    string cmdText = @"SELECT F.EntryAddedTime as TimeStamp
                        ,F.OriginalName as FileName
                        ,F.Hash
                        ,U.ComputerName as ComputerName
                        ,U.UserName as UserName
                        FROM tbl_AEE_File F
                        left join tbl_AEE_Publisher PP
                        on F.PublisherId = PP.PublisherId
                        left join tbl_AEE_Product PN
                        on F.ProductId = PN.ProductId
                        left join tbl_AEE_User U
                        on F.UserId = U.UserId
                        Where F.FileId in (SELECT FileId FROM tbl_AEE_File WHERE EntryAddedTime BETWEEN @StartDate and @EndDate)";

                    using (SqlCommand cmd = new SqlCommand(cmdText, conn))
                    {
                        conn.Open();
                        cmd.Parameters.AddWithValue("@StartDate", startDate);
                        cmd.Parameters.AddWithValue("@EndDate", endDate);
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                FileInformation fileInfo = new FileInformation();

                                // A NULL text column, for example when a file has no matching
                                // user row, becomes "".
                                fileInfo.EntryAddedTime = (DateTime)dr["TimeStamp"];
                                fileInfo.FileName = dr["FileName"] != DBNull.Value ? (string)dr["FileName"] : string.Empty;
                                // The file's Hash column is carried in the Signature property.
                                fileInfo.Signature = dr["Hash"] != DBNull.Value ? (string)dr["Hash"] : string.Empty;
                                fileInfo.ComputerName = dr["ComputerName"] != DBNull.Value ? (string)dr["ComputerName"] : string.Empty;
                                fileInfo.UserName = dr["UserName"] != DBNull.Value ? (string)dr["UserName"] : string.Empty;

                                fileInformations.Add(fileInfo);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.Write("In ReportingDatabaseHandler::GetCCLFileHistory(): Got Exception : " + ex);
            }
            return fileInformations;
        }

        /// <summary>
        /// The inner join leaves out publishers that have no user row. Null text columns become "".
        /// An exception is traced, and the partial list is returned.
        /// </summary>
        public List<PublisherInformation> GetCCLPublisherHistory(DateTime startDate, DateTime endDate)
        {
            List<PublisherInformation> pubInformations = new List<PublisherInformation>();

            try
            {
                using (SqlConnection conn = new SqlConnection(RDBConnectionString))
                {
                    string cmdText = @"SELECT	P.DateDiscovered as TimeStamp, P.Name, P.SerialNumber 
			                    , U.ComputerName,U.UserName FROM tbl_AEE_Publisher P
                                inner join tbl_AEE_User U on P.UserId = U.UserId
                                WHERE P.DateDiscovered BETWEEN @StartDate and @EndDate";

                    using (SqlCommand cmd = new SqlCommand(cmdText, conn))
                    {
                        conn.Open();
                        cmd.Parameters.AddWithValue("@StartDate", startDate);
                        cmd.Parameters.AddWithValue("@EndDate", endDate);
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                PublisherInformation pubInfo = new PublisherInformation();
                                // DateDiscovered is cast with no NULL check, so a NULL there
                                // throws and ends the loop.
                                pubInfo.DateDiscovered = (DateTime)dr["TimeStamp"];
                                pubInfo.Name = dr["Name"] != DBNull.Value ? (string)dr["Name"] : string.Empty;
                                pubInfo.SerialNumber = dr["SerialNumber"] != DBNull.Value ? (string)dr["SerialNumber"] : string.Empty;
                                pubInfo.ComputerName = dr["ComputerName"] != DBNull.Value ? (string)dr["ComputerName"] : string.Empty;
                                pubInfo.UserName = dr["UserName"] != DBNull.Value ? (string)dr["UserName"] : string.Empty;

                                pubInformations.Add(pubInfo);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.Write("In ReportingDatabaseHandler::GetCCLPublisherHistory(): Got Exception : " + ex);
            }
            return pubInformations;
        }

        /// <summary>
        /// Lists events with EventType 13 or 14 in the range, each with user, workstation, time,
        /// action text, full path, file name and hash. Left joins keep events that lack a user,
        /// workstation or data row, and their text fields become empty strings. An exception is
        /// traced, and the rows read before it are returned.
        /// </summary>
        public List<LocalControlListInfo> GetLocalControlListReportData(DateTime startDate, DateTime endDate)
        {
            List<LocalControlListInfo> lstLocalControlListInfo = new List<LocalControlListInfo>();

            try
            {
                using (SqlConnection conn = new SqlConnection(RDBConnectionString))
                {
                    string cmdText = @"SELECT U.UserName, E.TimeStamp, W.WorkstationName, ED.AEAction, ED.FilePath, ED.FileHash
	                                FROM tbl_AEE_Event E 
	                                left join tbl_AEE_User U on E.UserId = U.UserId 
	                                left join tbl_AEE_EventData ED on E.EventId = ED.EventId 
	                                left join tbl_Workstations W on W.WorkstationId = E.WorkstationId 
	                                Where (E.EventType = 13 OR E.EventType = 14) AND E.TimeStamp BETWEEN @StartDate and @EndDate";

                    using (SqlCommand cmd = new SqlCommand(cmdText, conn))
                    {
                        conn.Open();
                        cmd.Parameters.AddWithValue("@StartDate", startDate);
                        cmd.Parameters.AddWithValue("@EndDate", endDate);

                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                LocalControlListInfo localControlListInfo = new LocalControlListInfo();

                                localControlListInfo.UserName = dr["UserName"] != DBNull.Value ? (string)dr["UserName"] : string.Empty;
                                localControlListInfo.TimeStamp = (DateTime)dr["TimeStamp"];
                                localControlListInfo.WorkstationName = dr["WorkstationName"] != DBNull.Value ? (string)dr["WorkstationName"] : string.Empty;

                                // AEAction is unboxed as byte, so the column must come back as a
                                // tinyint, and a NULL becomes 0. Only 1 maps to 'Allow'; 0, NULL
                                // and every other value read as 'Block'.
                                int AeActionInt = (dr["AEAction"] == DBNull.Value) ? 0 : (byte)dr["AEAction"];

                                localControlListInfo.AEAction = (AeActionInt == 1) ? "Allow" : "Block";
                                localControlListInfo.Path = dr["FilePath"] != DBNull.Value ? (string)dr["FilePath"] : string.Empty;
                                // GetFileName cuts the name from the stored path and turns
                                // parentheses into spaces, and an empty path gives an empty name.
                                localControlListInfo.FileName = GetFileName(localControlListInfo.Path);
                                localControlListInfo.Hash = dr["FileHash"] != DBNull.Value ? (string)dr["FileHash"] : string.Empty;

                                lstLocalControlListInfo.Add(localControlListInfo);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.Write("In ReportingDatabaseHandler::GetLocalControlListReportData(): Got Exception : " + e);
            }
            return lstLocalControlListInfo;
        }

        /// <summary>
        /// Returns, for each file name, the number of EventType 11 events in the range and the
        /// latest of their times. Every matching row is read into a list first, and the counting
        /// helper folds that list into the dictionary afterwards. An exception while reading
        /// therefore returns an empty dictionary rather than a partial one.
        /// </summary>
        public Dictionary<string, MVPRecordInformation> GetMostVoilatedPrograms(DateTime startDate, DateTime endDate)
        {
            List<MVPRecordInformation> mVPRecordInformation = new List<MVPRecordInformation>();
            Dictionary<string, MVPRecordInformation> ProgNameToMVPRecord = new Dictionary<string, MVPRecordInformation>();

            try
            {
                using (SqlConnection conn = new SqlConnection(RDBConnectionString))
                {
                    string cmdText = @"SELECT     RTRIM(REPLACE(REVERSE(SUBSTRING(REVERSE(ED.FilePath), 0, CHARINDEX('\', REVERSE(ED.FilePath), 1))), ')', '')) as FileName, E.TimeStamp
                                     FROM       tbl_AEE_Event E 
                                     LEFT JOIN  tbl_AEE_EventData ED on E.EventId = ED.EventId 
                                     WHERE      E.EventType = 11 AND E.TimeStamp BETWEEN @StartDate AND @EndDate;";

                    using (SqlCommand cmd = new SqlCommand(cmdText, conn))
                    {
                        conn.Open();
                        cmd.Parameters.AddWithValue("@StartDate", startDate);
                        cmd.Parameters.AddWithValue("@EndDate", endDate);

                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // A NULL file name (an event without a data row) is skipped, as in
                                // GetTop5BlockedPrograms.
                                if (dr["FileName"] == DBNull.Value)
                                    continue;
                                MVPRecordInformation mvpRecordInfo = new MVPRecordInformation();

                                mvpRecordInfo.FileName = (string)dr["FileName"];
                                mvpRecordInfo.LastViolation = (DateTime)dr["TimeStamp"];
                                mvpRecordInfo.ViolationsCount = 0;
                                mVPRecordInformation.Add(mvpRecordInfo);
                            }
                        }
                    }
                    ComputeViolationCountAndLastViolation(mVPRecordInformation, ref ProgNameToMVPRecord);
                }
            }
            catch (Exception e)
            {
                Trace.Write("In ReportingDatabaseHandler::GetMostVoilatedPrograms(): Got Exception : " + e);
            }
            return ProgNameToMVPRecord;
        }

        /// <summary>
        /// Folds the records into the dictionary keyed by FileName. The first record for a name is
        /// stored as it is, with ViolationsCount 1. Each later record adds 1 to the stored one and
        /// replaces its LastViolation when the later record's time is greater. Three records for
        /// 'app.exe' at 09:00, 11:00 and 10:00 on one day end as count 3 with 11:00. Null records
        /// are skipped, and stored records are the list's own objects, changed in place.
        /// </summary>
        private void ComputeViolationCountAndLastViolation(List<MVPRecordInformation> lstMVPRecordInfo, ref Dictionary<string, MVPRecordInformation> ProgNameToMVPRecord)
        {

            string date1;
            string date2;
            DateTime DateOrg1;
            DateTime DateOrg2;

            foreach (MVPRecordInformation mvpRecord in lstMVPRecordInfo)
            {
                if (mvpRecord != null)
                {

                    if (ProgNameToMVPRecord.ContainsKey(mvpRecord.FileName))
                    {
                        ProgNameToMVPRecord[mvpRecord.FileName].ViolationsCount++;

                        // Both times are formatted as 'HH:mm:ss MM/dd/yy' and parsed back, which
                        // drops fractions of a second. Two events within the same second compare
                        // equal, and the stored time is kept.
                        date1 = mvpRecord.LastViolation.ToString("HH:mm:ss MM/dd/yy", CultureInfo.InvariantCulture);
                        date2 = ProgNameToMVPRecord[mvpRecord.FileName].LastViolation.ToString("HH:mm:ss MM/dd/yy", CultureInfo.InvariantCulture);

                        DateOrg1 = DateTime.ParseExact(date1, "HH:mm:ss MM/dd/yy", CultureInfo.InvariantCulture);
                        DateOrg2 = DateTime.ParseExact(date2, "HH:mm:ss MM/dd/yy", CultureInfo.InvariantCulture);

                        if (DateOrg2 < DateOrg1)
                        {
                            ProgNameToMVPRecord[mvpRecord.FileName].LastViolation = mvpRecord.LastViolation;
                        }
                    }
                    else
                    {
                        mvpRecord.ViolationsCount = 1;
                        ProgNameToMVPRecord.Add(mvpRecord.FileName, mvpRecord);
                    }
                }
            }
        }

        /// <summary>
        /// Reads ServerName from tbl_CoreServers into a list. The string cast makes a NULL name
        /// throw, and any exception is traced while the list is returned as it stands.
        /// </summary>
        public List<string> GetServerName()
        {
            List<string> lstServerNames = new List<string>();

            try
            {
                string strSQLQuery = string.Format("Select ServerName from tbl_CoreServers");
                using (SqlConnection conn = new SqlConnection(RDBConnectionString))
                {
                    using (SqlCommand cmd = new SqlCommand(strSQLQuery, conn))
                    {
                        conn.Open();
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            if (dr.Read())
                            {
                                lstServerNames.Add((string)dr["ServerName"]);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.Write("In ReportingDatabaseHandler::GetServerID(): Got Exception : " + e);
            }
            return lstServerNames;
        }

        /// <summary>
        /// Returns event rows for one of two filters. With bActivityReport true, it takes every
        /// EventType except 12, 13 and 14; with it false, only EventType 12. Both queries select
        /// the same columns, so one mapping loop serves either. Left joins keep events lacking a
        /// user or data row, and their text fields become empty strings.
        /// </summary>
        public List<LogRecord> GetHistoryRptData(bool bActivityReport, DateTime startDate, DateTime endDate)
        {
            List<LogRecord> lstLogRecs = new List<LogRecord>();
            try
            {
                string strSQLQuery = "";
                if (bActivityReport)
                {
                    strSQLQuery = @"SELECT E.EventType,U.UserName,U.ComputerName,ED.FilePath,ED.FileHash,E.TimeStamp,ED.FileId 
	                            FROM tbl_AEE_Event E left join tbl_AEE_User U on E.UserId = U.UserId left join tbl_AEE_EventData ED on E.EventId = ED.EventId 
	                            Where (E.EventType <> 12 AND E.EventType <> 13 AND E.EventType <> 14) AND E.TimeStamp BETWEEN @StartDate AND @EndDate;";
                }
                else
                {
                    strSQLQuery = @"SELECT E.EventType,U.UserName,U.ComputerName,ED.FilePath,ED.FileHash,E.TimeStamp,ED.FileId
	                            FROM tbl_AEE_Event E left join tbl_AEE_User U on E.UserId = U.UserId left join tbl_AEE_EventData ED on E.EventId = ED.EventId 
	                            Where E.EventType = 12 AND E.TimeStamp BETWEEN @StartDate AND @EndDate;";
                }

                using (SqlConnection conn = new SqlConnection(RDBConnectionString))
                {
                    using (SqlCommand cmd = new SqlCommand(strSQLQuery, conn))
                    {
                        conn.Open();
                        cmd.CommandText = strSQLQuery;
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.AddWithValue("@StartDate", startDate);
                        cmd.Parameters.AddWithValue("@EndDate", endDate);

                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                LogRecord logRecord = new LogRecord();
                                // EventType is unboxed as byte, so the column must be a tinyint.
                                // Another type throws InvalidCastException, which the catch below
                                // traces.
                                logRecord.EventType = (byte)dr["EventType"];
                                logRecord.UserName = dr["UserName"] != DBNull.Value ? (string)dr["UserName"] : string.Empty;
                                logRecord.ComputerName = dr["ComputerName"] != DBNull.Value ? (string)dr["ComputerName"] : string.Empty;
                                logRecord.FilePath = dr["FilePath"] != DBNull.Value ? (string)dr["FilePath"] : string.Empty;
                                logRecord.FileHash = dr["FileHash"] != DBNull.Value ? (string)dr["FileHash"] : string.Empty;
                                logRecord.TimeStamp = (DateTime)dr["TimeStamp"];
                                lstLogRecs.Add(logRecord);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only ex.Message is written, so this trace carries no stack trace.
                Trace.Write("In AEReportingDatabaseHandler::GetHistoryRptData(): Got Exception : " + ex.Message);
            }

            return lstLogRecs;
        }

        /// <summary>
        /// Returns each workstation that has EventType 11 events in the range, keyed by name, with
        /// its event count from COUNT and latest time from MAX. Unlike GetTop5ViolatedMachines, the
        /// query has no TOP limit. An exception is traced, and the entries built before it are
        /// returned.
        /// </summary>
        public Dictionary<string, MVMRecord> GetMVMReportData(DateTime startDate, DateTime endDate)
        {
            Dictionary<string, MVMRecord> lstMvmInfo = new Dictionary<string, MVMRecord>();
            try
            {
                string strSQLQuery = @"SELECT eventInfo.WorkstationId, Wks.WorkstationName, COUNT(eventInfo.WorkstationId) as ViolationCount, MAX(eventInfo.TimeStamp) as TimeStamp
                                FROM tbl_AEE_Event as eventInfo, tbl_Workstations as Wks WHERE eventInfo.EventType ='11' and (eventInfo.TimeStamp between @StartDate and @EndDate) and eventInfo.WorkstationId = Wks.WorkstationId 
                                GROUP BY eventInfo.WorkstationId, Wks.WorkstationName ORDER BY ViolationCount desc";

                using (SqlConnection conn = new SqlConnection(RDBConnectionString))
                {
                    using (SqlCommand cmd = new SqlCommand(strSQLQuery, conn))
                    {
                        conn.Open();
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.AddWithValue("@StartDate", startDate);
                        cmd.Parameters.AddWithValue("@EndDate", endDate);

                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                MVMRecord mvmInfo = new MVMRecord();
                                mvmInfo.MachineName = dr["WorkstationName"] != DBNull.Value ? dr["WorkstationName"].ToString() : string.Empty;
                                // Ordinals 2 and 3 are ViolationCount and TimeStamp in the SELECT.
                                // A NULL count becomes 0, and a NULL time becomes the current
                                // local time.
                                mvmInfo.ViolationsCount = dr["ViolationCount"] != DBNull.Value ? dr.GetInt32(2) : 0;
                                mvmInfo.LastViolation = dr["TimeStamp"] != DBNull.Value ? dr.GetDateTime(3) : DateTime.Now;

                                // Workstations that share a name are merged into one entry. Their
                                // counts are summed, and the later of their times is kept.
                                if (lstMvmInfo.ContainsKey(mvmInfo.MachineName))
                                {
                                    lstMvmInfo[mvmInfo.MachineName].ViolationsCount += mvmInfo.ViolationsCount;
                                    if (mvmInfo.LastViolation > lstMvmInfo[mvmInfo.MachineName].LastViolation)
                                        lstMvmInfo[mvmInfo.MachineName].LastViolation = mvmInfo.LastViolation;
                                }
                                else
                                {
                                    lstMvmInfo.Add(mvmInfo.MachineName, mvmInfo);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.Write("In ReportingDatabaseHandler::GetMVMReportData(): Got Exception : " + ex.Message);
            }

            return lstMvmInfo;
        }

        /// <summary>
        /// Returns the text after the last backslash, once every '(' and ')' has become a space and
        /// the ends are trimmed, so '(C:\dir\app.exe)' gives 'app.exe'. A path without a backslash
        /// comes back whole after that cleanup. A path ending in a backslash, or a null path, gives
        /// an empty string. Parentheses inside the name also become spaces, so 'a(1).exe' gives 'a
        /// 1 .exe'.
        /// </summary>
        public string GetFileName(string filePath)
        {
            string fileName = "";
            if (filePath != null)
            {
                // Trim after each Replace removes the space left where a leading '(' or trailing
                // ')' was.
                filePath = filePath.Replace(')', ' ').Trim();
                filePath = filePath.Replace('(', ' ').Trim();
                fileName = filePath;
                int lastOccurenceOfBackSlash = filePath.LastIndexOf('\\');
                if (lastOccurenceOfBackSlash != -1)
                {
                    lastOccurenceOfBackSlash = (lastOccurenceOfBackSlash + 1) <= filePath.Length ? (lastOccurenceOfBackSlash + 1) : lastOccurenceOfBackSlash;
                    fileName = filePath.Substring(lastOccurenceOfBackSlash);
                }
            }
            return fileName;
        }
    }
}
