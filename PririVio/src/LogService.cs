/*
 * Every entry goes through WriteToFile, which holds one lock, creates the data folder if it is
 * missing and appends one line: the local time, a space, then the message.
 */
using System;
using System.IO;

namespace PririVio
{
    /// <summary>
    /// Appends time-stamped lines to DebugLog.txt, ErrorLog.txt and EventLog.txt in the data folder.
    /// </summary>
    public static class LogService
    {
        /// <summary>
        /// One lock serves all three files, so appends from threads of this process never overlap;
        /// writes from other processes are not covered by it.
        /// </summary>
        private static readonly object fileLock = new object();

        /// <summary>
        /// Written only when AppSettings.DebugMode is on.
        /// </summary>
        public static void WriteToDebugLog(string Message)
        {
            if (AppSettings.DebugMode)
            {
                WriteToFile("DebugLog.txt", Message);
            }
        }

        public static void WriteToErrorLog(Exception Exception)
        {
            // The full ToString text is logged, which includes the stack trace and any inner
            // exceptions; a null argument throws NullReferenceException here.
            WriteToFile("ErrorLog.txt", Exception.ToString());
        }

        public static void WriteToEventLog(string Message)
        {
            WriteToFile("EventLog.txt", Message);
        }

        private static void WriteToFile(string FileName, string Message)
        {
            lock (fileLock)
            {
                StaticHelpers.CreateDataDirectoryIfNotExists(StaticHelpers.TalveTorDataFolder);
                File.AppendAllText(StaticHelpers.TalveTorDataFolder + "\\" + FileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + Message + Environment.NewLine);
            }
        }
    }
}
