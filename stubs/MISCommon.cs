// Stand-in for the hospital's HIS library MT.MISCommon: logging and value conversion.
using System;
using System.IO;

namespace MT.MISCommon.Log
{
    public static class AppLog
    {
        private static readonly object _lock = new object();

        /// <summary>Appends a time-stamped line to App_Data/app.log under the site root.</summary>
        public static void AddLog(string text)
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data");
            lock (_lock)
            {
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, "app.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + text + Environment.NewLine);
            }
        }
    }
}

namespace MT.MISCommon
{
    public static class CommonFunc
    {
        /// <summary>Text to decimal: 0 for null or empty text.</summary>
        public static decimal cNull(string value)
        {
            return string.IsNullOrEmpty(value) ? 0m : Convert.ToDecimal(value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
