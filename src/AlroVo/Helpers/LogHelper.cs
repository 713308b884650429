using System;
using System.IO;

namespace AlroVo.Helpers
{
    internal static class LogHelper
    {
        private static readonly object writeLock = new object();

        /// <summary>The program's data folder, the one SignaturePopup keeps signatures under.</summary>
        private static string LogFile
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mellator", "PDF Studio", "log.txt"); }
        }

        /// <summary>
        /// Appends a time-stamped line to the log file. A log that cannot be written is skipped,
        /// so logging never raises an error of its own.
        /// </summary>
        public static void LogEvent(string text)
        {
            try
            {
                lock (writeLock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                    File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine);
                }
            }
            catch
            {
            }
        }
    }
}
