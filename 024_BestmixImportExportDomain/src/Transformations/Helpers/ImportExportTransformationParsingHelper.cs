using System.Globalization;

namespace Bestmix.ImportExport.Domain.Transformations.Helpers
{
    public static class ImportExportTransformationParsingHelper
    {
        /// <summary>
        /// Empty or unparsable input gives null, never an exception; parentheses are accepted, a
        /// currency symbol is not, so the culture's number separators are the ones read.
        /// </summary>
        public static double? TryParseDouble(this string input, CultureInfo cultureInfo)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return null;
            }

            if (!double.TryParse(input, NumberStyles.Any & ~NumberStyles.AllowCurrencySymbol, cultureInfo, out double value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        /// Uses the invariant culture and also maps an exact 0 to null.
        /// </summary>
        public static double? TryParseDoubleNonZero(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return null;

            if (!double.TryParse(input, NumberStyles.Any, CultureInfo.InvariantCulture, out double value) || value == 0.0)
                return null;

            return value;
        }
    }
}
