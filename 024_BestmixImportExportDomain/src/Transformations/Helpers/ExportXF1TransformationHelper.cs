/*
 * Static helpers that turn values into fixed-width text fields, and format numbers and dates with
 * a chosen pattern and decimal character; null input gives blanks or an empty string.
 */
using System.Globalization;

namespace Bestmix.ImportExport.Domain.Transformations.Helpers
{
    public class ExportXF1TransformationHelper
    {
        /// <summary>
        /// Right-aligns by padding spaces on the left, or keeps only the first characters when the
        /// text is too long: ("42", 5) gives "   42" and ("abcdef", 3) gives "abc".
        /// </summary>
        public static string AllignmentRight(string input, int amountOfCharacters)
        {
            string value = input ?? string.Empty;

            if (value.Length <= amountOfCharacters)
            {
                return value.PadLeft(amountOfCharacters);
            }

            return value[..amountOfCharacters];
        }

        public static string FillDefinedSize(string input, int size)
        {
            string value = input ?? string.Empty;

            if (value.Length >= size)
            {
                return value[..size];
            }

            return value.PadRight(size);
        }

        public static string FormatNumber(string format, string decimalPointCharacter, double? number)
        {
            if (!number.HasValue)
            {
                return string.Empty;
            }
            // Formats with the invariant culture, then swaps the point: ("0.00", ",", 3.14159)
            // gives "3,14".
            return number.Value.ToString(format, CultureInfo.InvariantCulture).Replace(".", decimalPointCharacter);
        }

        public static string FormatDate(string format, DateTime? date)
        {
            if (!date.HasValue)
            {
                return string.Empty;
            }
            return date.Value.ToString(format);
        }
    }
}
