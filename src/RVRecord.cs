/*
 * One recent violation; its time is kept as preformatted text, not a DateTime.
 */
namespace AEWebReports
{
    public class RVRecord
    {
        public string FileName { get; set; }
        public string LastViolationTime { get; set; }
        public string WorkStationName { get; set; }
    }
}
