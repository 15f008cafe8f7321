/*
 * Provides request helpers: a user-agent test for tablets and a stylesheet link tag rooted at the
 * application.
 */
using System;
using System.Web;

namespace LORVETRO
{
    public static class Utility
    {
        #region IsTabletDevice
        public static bool IsTabletDevice()
        {
            string userAgent = HttpContext.Current.Request.UserAgent ?? "";
            // "iPad" or "Tablet" anywhere counts, but Android only without "Mobile"; a missing
            // agent is read as empty and gives false.
            return userAgent.IndexOf("iPad", StringComparison.OrdinalIgnoreCase) != -1
                || userAgent.IndexOf("Tablet", StringComparison.OrdinalIgnoreCase) != -1
                || (userAgent.IndexOf("Android", StringComparison.OrdinalIgnoreCase) != -1 && userAgent.IndexOf("Mobile", StringComparison.OrdinalIgnoreCase) == -1);
        }
        #endregion

        #region IncludeCSS
        public static string IncludeCSS(string name)
        {
            // e.g. "site" under an application at /app links /app/css/site.css.
            return "<link href=\"" + VirtualPathUtility.ToAbsolute("~/css/" + name + ".css") + "\" rel=\"stylesheet\" type=\"text/css\" />";
        }
        #endregion
    }
}
