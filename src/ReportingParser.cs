using System;
using System.Globalization;
using System.Web;

namespace AEWebReports
{
    /// <summary>
    /// Reads a report page's or an export's query: RT (the ReportType number), RCD (the time the
    /// report was asked for, as HomePage writes it), HP=1 with WN (the widget whose range setting
    /// applies), FT (the export's file type) and FN (the export's file name).
    /// </summary>
    public static class ReportingParser
    {
        // Report names in ReportType order.
        private static readonly string[] ReportNames = { Constants.ActivityReport, Constants.TemporaryExecutionModeReport,
            Constants.MostBlockedProgramsReport, Constants.MostViolatedMachinesReport, Constants.AddToLCLReport,
            Constants.AddToCCLFilesReport, Constants.AddToCCLPubReport };

        // Widget settings names in EWidget order; the logo has none.
        private static readonly string[] WidgetSettingsNames = { null, Constants.ViolationsCounterSettings,
            Constants.TopViolatedMachinesSettings, Constants.TopBlockedProgramsSettings,
            Constants.RecentViolationsSettings, Constants.DailyViolationsSettings };

        private const string CreatedDateFormat = "M/d/yyyy h:m:s tt";

        /// <summary>
        /// A missing or unknown RT sends the user to the error page, as HomePage does on failure.
        /// Without a widget setting the range code is 2 (the last 30 days).
        /// </summary>
        public static ReportParameters GetReportParameters(HttpRequest request, HttpResponse response)
        {
            int reportType;
            if (!int.TryParse(request.QueryString["RT"], out reportType) || reportType < 0 || reportType >= ReportNames.Length)
            {
                response.Redirect("Oops.aspx");
                return null;
            }

            ReportParameters parameters = new ReportParameters();
            parameters.Name = ReportNames[reportType];
            parameters.ExportedFileType = request.QueryString["FT"];
            parameters.ExportedFileName = request.QueryString["FN"];

            int rangeCode = 2;
            int widget, widgetRangeCode;
            if (request.QueryString["HP"] == "1" && int.TryParse(request.QueryString["WN"], out widget) &&
                widget > 0 && widget < WidgetSettingsNames.Length &&
                CookieParser.GetWidgetSettings(request, WidgetSettingsNames[widget], out widgetRangeCode))
            {
                rangeCode = widgetRangeCode;
            }
            parameters.FromDate = new AEReportingDatabaseHandler(null).GetFromDate(rangeCode);

            string createdDate = request.QueryString["RCD"];
            DateTime toDate;
            if (!DateTime.TryParseExact(createdDate, CreatedDateFormat, CultureInfo.CurrentCulture, DateTimeStyles.None, out toDate))
            {
                toDate = DateTime.Now;
            }
            parameters.ToDate = toDate;
            parameters.ReportCreatedDate = createdDate ?? toDate.ToString(CreatedDateFormat);
            return parameters;
        }
    }
}
