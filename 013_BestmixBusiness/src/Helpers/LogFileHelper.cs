/*
 * Builds the path of a timestamped ".log" file, either in the user's temp directory or in a "Logs"
 * folder under the parent of the directory holding the running assembly, creating that folder when
 * it is missing. Both public methods pass their chosen directory to AddFileName, which adds the
 * separator and the file name.
 */
using System;
using System.IO;
using System.Reflection;

namespace Bestmix.Business.Helpers
{
    public class LogFileHelper
    {
        public static string GetLogFilePath(string logFilePrefix, DateTime startTime)
        {
            string filePath = Path.GetTempPath();
            // Splitting on every invalid file-name character and joining the pieces removes those
            // characters, so a prefix like "a/b" becomes "ab".
            logFilePrefix = String.Concat(logFilePrefix.Split(Path.GetInvalidFileNameChars()));
            return AddFileName(logFilePrefix, startTime, ref filePath);
        }

        /// <summary>
        /// The directory is passed by ref and extended in place, so the caller's variable also ends
        /// up holding the full file path.
        /// </summary>
        private static string AddFileName(string logFilePrefix, DateTime startTime, ref string filePath)
        {
            if (!filePath.EndsWith("\\"))
            {
                filePath += "\\";
            }
            // The name is the prefix, an underscore, then the start time as year-month-day and
            // 24-hour hour-minute-second digits joined by an underscore.
            filePath += logFilePrefix + "_" + startTime.ToString("yyyyMMdd_HHmmss") + ".log";
            return filePath;
        }

        public static string GetLogAppDataFilePath(string logFilePrefix, DateTime startTime)
        {
            string filePath = System.IO.Directory.GetParent(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location))
                                         .FullName;
            if (filePath == null)
            {
                return GetLogFilePath(logFilePrefix, startTime);
            }

            if (!filePath.EndsWith("\\"))
            {
                filePath += "\\";
            }
            filePath += "\\Logs";
            // CreateDirectory is only called when the folder is absent, so the returned path can
            // be used to open the file.
            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }
            return AddFileName(logFilePrefix, startTime, ref filePath);
        }
    }
}
