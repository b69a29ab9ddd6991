/*
 * Substitutes placeholders in file paths and checks a target file before writing to it. Values are
 * stripped of invalid file-name characters before they replace placeholders, so a substituted
 * value cannot add path separators. The write checks test the actual file system rather than
 * inspecting permissions.
 */
using System.IO;
using System.Text.RegularExpressions;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Session;

namespace Bestmix.Domain.Helpers
{
    public static class FileHelper
    {
        /// <summary>
        /// A regex character class of the platform's invalid file-name characters, escaped so that
        /// any regex metacharacters among them match literally.
        /// </summary>
        static readonly string s_invalidFileNameCharsPattern = $"[{Regex.Escape(new string(Path.GetInvalidFileNameChars()))}]";

        public static string ApplyPlaceholder(this string path, string placeHolder, string value)
        {
            // A null value becomes an empty string. Otherwise every invalid character is removed,
            // so "A/B" is inserted as "AB".
            value = value == null ? "" : Regex.Replace(value, s_invalidFileNameCharsPattern, "", RegexOptions.Compiled);

            // The placeholder is itself a regex pattern and matches regardless of case, so
            // "%date%" is replaced as well; every occurrence is replaced.
            return Regex.Replace(path, placeHolder, value, RegexOptions.IgnoreCase);
        }

        public static string ApplyGeneralPlaceholders(string path, NorrorelSession session)
        {
            if (path == null)
            {
                return null;
            }

            // One timestamp is taken for all placeholders, so %Time% and %Date% describe the same
            // instant in local time.
            var now = NorrorelDateTime.UtcNow.ToLocalTime();

            // For example, 14:05:09 becomes "140509", and %Date% below becomes "yyyyMMdd" such as
            // "20240131".
            path = ApplyPlaceholder(path, "%Time%", now.ToString("HHmmss"));
            path = ApplyPlaceholder(path, "%Date%", now.ToString("yyyyMMdd"));
            path = ApplyPlaceholder(path, "%Name%", session.UserFullname);
            path = ApplyPlaceholder(path, "%WindowsUser%", System.Environment.UserName);

            return path;
        }

        public static bool HasWritePermissionOnDir(string path)
        {
            try
            {
                // Probes the directory by creating a randomly named one-byte-buffer file that is
                // deleted when closed. Any exception, including a missing directory or denied
                // access, counts as not writable.
                using (File.Create(Path.Combine(path, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose))
                    return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false when the path has no directory part, as for a bare "out.csv", or when that
        /// directory does not exist.
        /// </summary>
        public static bool CanWrite(string exportFilePath)
        {
            // Check if dir exists
            if (Path.GetDirectoryName(exportFilePath)
                .IsNullOrEmpty() || !Directory.Exists(Path.GetDirectoryName(exportFilePath)))
                return false;

            // Check write permissions
            if (!HasWritePermissionOnDir(Path.GetDirectoryName(exportFilePath)))
                return false;

            return true;
        }

        public static bool IsFileInUse(string filename)
        {
            try
            {
                // A missing file counts as not in use. Opening an existing file for write throws
                // an IOException while another handle locks it, but other exceptions such as
                // denied access are not caught here.
                if (File.Exists(filename))
                    using (File.OpenWrite(filename))
                    {
                    }
            }
            catch (IOException)
            {
                return true;
            }

            return false;
        }
    }
}
