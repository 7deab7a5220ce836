using System;
using System.Web;

namespace AEWebReports
{
    /// <summary>
    /// The widget settings cookie "AEWSettings" holds, URI-escaped, one "name=code" pair for each
    /// widget a range was chosen in, joined by '&amp;', e.g.
    /// "Top Violated Machines Settings=3&amp;Daily Violations Settings=0". The code is one that
    /// GetFromDate takes.
    /// </summary>
    public static class CookieParser
    {
        public const string WidgetSettingsCookie = "AEWSettings";

        public static bool GetWidgetSettings(HttpRequest request, string settingsName, out int rangeCode)
        {
            rangeCode = 0;
            HttpCookie cookie = request.Cookies.Get(WidgetSettingsCookie);
            if (cookie == null || cookie.Value == null)
                return false;
            foreach (string setting in Uri.UnescapeDataString(cookie.Value).Split('&'))
            {
                int separator = setting.LastIndexOf('=');
                if (separator > 0 && setting.Substring(0, separator) == settingsName)
                    return int.TryParse(setting.Substring(separator + 1), out rangeCode);
            }
            return false;
        }
    }
}
