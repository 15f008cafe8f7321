/*
 * Appends error lines to Error.log through LogWriter.Append, sharing its folder and lock with the
 * trace log.
 */
using System;

namespace LORVETRO.GenericBL
{
    public static class ErrorLog
    {
        public static void WriteLog(string page, string method, string text)
        {
            LogWriter.Append("Error.log", page, method, text);
        }

        public static void WriteLog(string page, string method, string stackTraceStatus, Exception ex)
        {
            // Any status but exactly "ON", null included, logs only the short type name and
            // message.
            WriteLog(page, method, stackTraceStatus == "ON" ? ex.ToString() : ex.GetType().Name + ": " + ex.Message);
        }
    }
}
