/*
 * Provides the shared test helpers: the database and site addresses, a reset of all seeded tables,
 * parameterised SQL, seeding of machines and events, and HTTP calls. Tests run one at a time
 * because they share one database and one site. Request neither follows redirects nor throws on
 * error statuses, so tests can check status and headers. Get wraps Request and also requires
 * status 200.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using Xunit;

// The tests share one database and one site.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AEWebReports.Tests
{
    /// <summary>
    /// The database of the SQL Server stand-in and the site, as run.sh starts them.
    /// </summary>
    public static class Site
    {
        public const string ConnectionString = "Data Source=127.0.0.1,14330;Initial Catalog=AEReporting;User ID=aereports;Password=aereports;Encrypt=False";
        public const string Url = "http://127.0.0.1:8080/";
        /// <summary>
        /// The notice the site shows in place of rows when a report has no data.
        /// </summary>
        public const string NoData = "There is no data available for selected date range.";

        public static AEReportingDatabaseHandler Handler = new AEReportingDatabaseHandler(ConnectionString);

        public static void Clear()
        {
            // Empties every table the tests fill, so each test can reuse the same ids.
            foreach (string table in new[] { "tbl_AEE_Event", "tbl_AEE_EventData", "tbl_Workstations", "tbl_AEE_User", "tbl_AEE_File", "tbl_AEE_Publisher", "tbl_CoreServers" })
                Execute("DELETE FROM " + table);
        }

        public static void Execute(string sql, params object[] values)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        public static void Machine(int id, string name)
        {
            Execute("INSERT INTO tbl_Workstations (WorkstationId, WorkstationName) VALUES (@p0, @p1)", id, name);
            // The user shares the workstation id and names that machine, so report rows joined
            // through the user show the matching computer.
            Execute("INSERT INTO tbl_AEE_User (UserId, UserName, ComputerName) VALUES (@p0, @p1, @p2)", id, "user" + id, name);
        }

        /// <summary>An event of the machine and user with that id, with its data row.</summary>
        public static void Event(int id, byte type, int machine, DateTime time, string path, byte action = 0)
        {
            // @p2 fills both WorkstationId and UserId, so each event belongs to that machine's own
            // user.
            Execute("INSERT INTO tbl_AEE_Event (EventId, EventType, WorkstationId, UserId, TimeStamp) VALUES (@p0, @p1, @p2, @p2, @p3)", id, type, machine, time);
            // @p0 serves as both EventId and FileId, and the hash is "HASH" plus the id; event 4,
            // for example, gets HASH4.
            Execute("INSERT INTO tbl_AEE_EventData (EventId, FilePath, FileHash, FileId, AEAction) VALUES (@p0, @p1, @p2, @p0, @p3)", id, path, "HASH" + id, action);
        }

        public static DateTime DaysAgo(double days)
        {
            // Fractional days are allowed; for example, 0.1 is 2.4 hours.
            return DateTime.Now.AddDays(-days);
        }

        public static HttpWebResponse Request(string path, CookieContainer cookies = null, string form = null)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url + path);
            // Keeps each redirect as a 302 response, so its Location header can be checked.
            request.AllowAutoRedirect = false;
            request.CookieContainer = cookies ?? new CookieContainer();
            if (form != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                using (StreamWriter writer = new StreamWriter(request.GetRequestStream()))
                    writer.Write(form);
            }
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                return (HttpWebResponse)e.Response;
            }
        }

        public static string Get(string path, CookieContainer cookies = null, string form = null)
        {
            using (HttpWebResponse response = Request(path, cookies, form))
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                return reader.ReadToEnd();
            }
        }

        public static CookieContainer Cookie(string name, string value)
        {
            CookieContainer cookies = new CookieContainer();
            cookies.Add(new Cookie(name, Uri.EscapeDataString(value), "/", "127.0.0.1"));
            return cookies;
        }
    }
}
