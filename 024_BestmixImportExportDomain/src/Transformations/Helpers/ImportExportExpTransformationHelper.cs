/*
 * Extension methods that read a line-based format held as a string array, in which each line is a
 * comma-separated record and counted blocks of lines are walked with an index the caller moves
 * forward. The public methods take the array and a line index and return null when the line is out
 * of range. They pass the line to a private overload of the same name, which picks one field and
 * parses it.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace Bestmix.ImportExport.Domain.Transformations.Helpers
{
    public static class ImportExportExpTransformationHelper
    {
        public static int SkipAndMoveIndex(this string[] lines, int index)
        {
            index += lines.GetIntValueAtIndex(index, 0) ?? 0;

            return index;
        }
        public static string GetMemoAddMoveIndex(this string[] lines, ref int index)
        {
            int? numberOfLines = lines.GetIntValueAtIndex(index, 0);
            string memo = "";
            index++;
            // A null count makes this comparison false, so no lines are read.
            for (int i = index; i < numberOfLines + index; i++)
            {
                memo += "\r\n" + lines.GetValueAtIndex(i, 1);
            }

            if (memo.Length > 0)
            {
                memo = memo.Substring(2);
            }
            else
            {
                memo = null;
            }

            index += numberOfLines ?? 0;

            return memo;
        }

        private static string ReadLine(this string[] arr, int index)
        {
            if (index >= 0 && index < arr.Length)
            {
                return arr[index];
            }

            return null;
        }

        public static DateTime? GetDateTimeValueAtIndex(this string[] lines, int lineNumber, int index = 0)
        {
            var line = ReadLine(lines, lineNumber);
            if (line is null) 
                return null;

            return GetDateTimeValueAtIndex(line, index);
        }

        private static DateTime? GetDateTimeValueAtIndex(this string csvString, int index)
        {
            var value = csvString?.GetValueAtIndex(index);

            // Two-digit years follow the invariant calendar's century window, so "05/03/24" reads
            // as 5 March 2024.
            if (value is not null && DateTime.TryParseExact(value, "dd/MM/yy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dateTime))
            {
                // A parsed date has Unspecified kind and is returned as parsed, without any
                // time zone shift.
                return dateTime;
            }

            return null;
        }

        public static int? GetIntValueAtIndex(this string[] lines, int lineNumber, int index = 0)
        {
            var line = ReadLine(lines, lineNumber);
            if (line is null)
                return null;

            return GetIntValueAtIndex(line, index);
        }

        private static int? GetIntValueAtIndex(this string csvString, int index)
        {
            // Here int.TryParse uses the current culture, unlike the double overload, which is
            // invariant.
            if (int.TryParse(csvString.GetValueAtIndex(index), out int value))
            {
                return value;
            }
            return null;
        }

        public static double? GetDoubleValueAtIndex(this string[] lines, int lineNumber, int index = 0)
        {
            var line = ReadLine(lines, lineNumber);
            if (line is null)
                return null;

            return GetDoubleValueAtIndex(line, index);
        }

        private static double? GetDoubleValueAtIndex(this string csvString, int index)
        {
            if(double.TryParse(csvString.GetValueAtIndex(index), NumberStyles.Any, CultureInfo.InvariantCulture, out double value))
            {
                return value;
            }
            return null;
        }

        public static string? GetValueAtIndex(this string[] lines, int lineNumber, int index = 0)
        {
            var line = ReadLine(lines, lineNumber);
            if (line is null)
                return null;
            
            return GetValueAtIndex(line, index);
        }
    
        private static string? GetValueAtIndex(this string csvString, int index)
        {
            if(csvString is null)
                return null;

            // Splits only on commas followed by an even number of quotes, that is, outside quoted
            // text: `1,"a,b",c` gives 1, "a,b" and c.
            string[] parts = Regex.Split(csvString, ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");

            if (index >= 0 && index < parts.Length)
            {
                string val = parts[index].Trim();
                // Surrounding quotes are removed after trimming and the inner text is trimmed
                // again; inner quotes stay as they are.
                if (val.Length >= 2 && val[0] == '"' && val[^1] == '"')
                {
                    return val.Substring(1, val.Length - 2).Trim();
                }
                return val;
            }

            return null;
        }

        public static bool IsStringValue(this string[] arr, int index)
        {
            var line = ReadLine(arr, index);
            // Checks the raw line, so a leading space before the quote gives false.
            return !string.IsNullOrEmpty(line) && line.StartsWith("\"");
        }
    }
}
