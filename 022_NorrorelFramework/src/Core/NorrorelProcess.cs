using System.Diagnostics;

namespace Norrorel.Framework.Core
{
    /// <summary>
    /// This class can be used as a replacement for Process in specific cases where UseShellExecute is required e.g. opening a file
    /// </summary>
    public static class NorrorelProcess
    {
        /// <summary>
        /// UseShellExecute lets the OS open a document with its associated application, not only
        /// run executables.
        /// </summary>
        public static Process Start(string filePath)
        {
            return Process.Start(new ProcessStartInfo
            {
                FileName = filePath,
                UseShellExecute = true
            });
        }
    }
}
