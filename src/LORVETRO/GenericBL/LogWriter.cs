using System;
using System.Configuration;
using System.IO;

namespace LORVETRO.GenericBL
{
    public static class LogWriter
    {
        private static readonly object _lock = new object();

        public static void WriteLog(string page, string method, string text)
        {
            Append("Trace.log", page, method, text);
        }

        // Appends a line to the file in the log folder that Web.config names, relative to the application's root.
        internal static void Append(string fileName, string page, string method, string text)
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["LogFolder"]);
            lock (_lock)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, fileName), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " | " + page + " | " + method + " | " + text + Environment.NewLine);
            }
        }
    }
}
