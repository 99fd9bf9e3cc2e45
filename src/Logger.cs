/*
 * Writes timestamped lines to ActivityLog.txt and the time of the last update check to
 * LastCheck.txt, both in the folder that holds the storage file. All writes go through WriteFile
 * under one static lock, which creates the folder first and then either appends a line or replaces
 * the whole file.
 */
using System;
using System.Globalization;
using System.IO;

namespace UpdaterTool
{
    /// <summary>
    /// One dated line of the activity log, beside the storage file.
    /// </summary>
    public class LoggerActivity
    {
        static readonly object _fileLock = new object();
        readonly ActivityImportance _importance;
        readonly string _message;

        public LoggerActivity(ActivityImportance importance, string message)
        {
            _importance = importance;
            _message = message;
        }

        public static string LogPathAndFile
        {
            get { return LogFile("ActivityLog.txt"); }
        }

        public void WriteLog()
        {
            // A line holds local time in year-month-day order with seconds, the importance's enum
            // name in brackets, then the message.
            WriteFile(LogPathAndFile, string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}", DateTime.Now, _importance, _message), LogWriteType.Append);
        }

        /// <summary>
        /// Opens the log with the system's viewer.
        /// </summary>
        public void ViewLog()
        {
            Utils.OpenWithSystemViewer(LogPathAndFile);
        }

        internal static string LogFile(string name)
        {
            // LogPathAndFile calls this on every access, while LoggerTimer's TimeFile is fixed
            // once, when its static field is first set.
            return Path.Combine(Path.GetDirectoryName(Storage.GetStoragePathAndFile()), name);
        }

        internal static void WriteFile(string file, string line, LogWriteType writeType)
        {
            // The lock only orders writes within this process; GetLatestDateTime reads without
            // taking it.
            lock (_fileLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                if (writeType == LogWriteType.Append)
                {
                    File.AppendAllText(file, line + Environment.NewLine);
                }
                else
                {
                    File.WriteAllText(file, line);
                }
            }
        }
    }

    /// <summary>
    /// The time of the last check for updates.
    /// </summary>
    public class LoggerTimer
    {
        static readonly string TimeFile = LoggerActivity.LogFile("LastCheck.txt");

        public void ResetLogTime()
        {
            // The "o" round-trip format keeps the DateTimeKind, which the RoundtripKind parse in
            // GetLatestDateTime restores.
            LoggerActivity.WriteFile(TimeFile, DateTime.Now.ToString("o"), LogWriteType.Create);
        }

        /// <returns>DateTime.MinValue when no check is logged.</returns>
        public DateTime GetLatestDateTime()
        {
            if (!File.Exists(TimeFile))
            {
                return DateTime.MinValue;
            }
            // Text that DateTime.Parse cannot read throws a FormatException to the caller.
            return DateTime.Parse(File.ReadAllText(TimeFile), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }
    }
}
