using System.Globalization;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.Helpers
{
    public static partial class ValueComparisonHelper
    {
        /// <summary>
        /// Returns null when current is null. When both are present the result is current minus
        /// previous, for example 5 and 8 give 3.
        /// </summary>
        public static double? CalculateDifference(double? previous, double? current)
        {
            // Treat the value as a new value and NOT as only a difference when new value is set
            // but the previous had no value.
            if (!previous.HasValue && current.HasValue) { return current; }

            return (current - previous);
        }

        /// <summary>
        /// The difference as a value, or as a percentage of the previous value.
        /// </summary>
        public static double? CalculateDifference(double? previous, double? current, bool asPercentage) =>
            asPercentage ? CalculateDifferencePercentage(previous, current) : CalculateDifference(previous, current);

        /// <summary>
        /// The difference as a percentage of the previous value, for example 4 and 5 give 25. Null
        /// when either value is missing or the previous value is zero.
        /// </summary>
        public static double? CalculateDifferencePercentage(double? previous, double? current)
        {
            if (!previous.HasValue || !current.HasValue || System.Math.Abs(previous.Value) < 0.000001) { return null; }

            return (current - previous) * 100 / previous;
        }

        public static bool CalculateIsDifferent(double? previous, double? current, double? difference)
        {
            //SKYNC-307
            if ((!current.HasValue && previous.HasValue) || (!previous.HasValue && (System.Math.Abs(current ?? 0) < 0.000001 && current.HasValue)))
            {
                return true;
            }
            //SKYNC-946
            if (System.Math.Abs(difference ?? 0) > 0.000001)
            {
                return true;
            }
            // A change between NaN and a number gives a NaN difference, which the threshold
            // comparison treats as false, so it is detected here. Null counts as 0, not as NaN.
            return double.IsNaN(previous ?? 0) != double.IsNaN( current ?? 0);
        }

        public static string CalculateSignedDifference(double? previous, double? current,  int numberOfDecimals = 2)
        {
            return CalculateSignedDifference(previous, current, BestmixPriceDifference.Absolute.Name, numberOfDecimals);
        }
        
        public static string CalculateSignedDifference(double? previous, double? current, string priceDifferenceName, int numberOfDecimals = 2)
        {
            // récupération des 2 diff
            var absoluteDiff = priceDifferenceName != BestmixPriceDifference.Percentual.Name
                ? CalculateDifference(previous, current)
                : default;
            // With a null name, percentageDiff stays null and only the absolute difference is
            // formatted. The Percentual name leaves absoluteDiff null.
            var percentageDiff = priceDifferenceName != null && priceDifferenceName != BestmixPriceDifference.Absolute.Name
                ? CalculateDifference(previous, current, true)
                : default;

            // affichage selon si diff or diffPercentage
            if (absoluteDiff == null)
            {
                // When both differences come out null, this produces "(0.00%)" with the default
                // two decimals.
                return FormatDifference(percentageDiff, true, numberOfDecimals);
            }
            
            if (percentageDiff == null)
            {
                return FormatDifference(absoluteDiff, numberOfDecimals);
            }
            
           //affichage
            return FormatDifference(absoluteDiff, percentageDiff, numberOfDecimals);
        }
        
        public static (string formattedDifference, double? unFormattedDifference) CalculateSignedAndNumericDifference(double? previous, double? current, int numberOfDecimals = 2)
        {
            return CalculateSignedAndNumericDifference(previous, current, BestmixPriceDifference.Absolute.Name, numberOfDecimals);
        }

        public static (string formattedDifference, double? unFormattedDifference) CalculateSignedAndNumericDifference(double? previous, double? current, string priceDifferenceName, int numberOfDecimals = 2)
        {
            // SKYNC-3491
            // récupération des 2 diff
            var absoluteDiff = priceDifferenceName != BestmixPriceDifference.Percentual.Name
                ? CalculateDifference(previous, current)
                : default;
            var percentageDiff = priceDifferenceName != null && priceDifferenceName != BestmixPriceDifference.Absolute.Name
                ? CalculateDifference(previous, current, true)
                : default;

            // affichage selon si diff or diffPercentage
            if (absoluteDiff == null)
            {
                // The numeric part is null when only the percentage is shown, so callers must not
                // treat null as "no change".
                return (FormatDifference(percentageDiff, true, numberOfDecimals), null);
            }

           
            if (percentageDiff == null)
            {
                return (FormatDifference(absoluteDiff, numberOfDecimals), absoluteDiff);
            }
            
            //affichage
            return (FormatDifference(absoluteDiff, percentageDiff, numberOfDecimals), absoluteDiff);
        }

        public static string FormatDifference(double? difference, int numberOfDecimals = 2)
        {
            return FormatDifference(difference, false, numberOfDecimals);
        }

        /// <summary>
        /// Formats the difference to a string starting with '(' (differencesparantes) and includes a sign for the difference followed by 
        /// a value with number of decimals, adds '%' when asPercentage is set to true, and ends the string with ')'.
        /// </summary>
        /// <param name="diff"></param>
        /// <param name="asPercentage"></param>
        /// <param name="numberOfDecimals"></param>
        /// <returns></returns>
        public static string FormatDifference(double? diff, bool asPercentage, int numberOfDecimals = 2)
        {
            string percentage = asPercentage ? "%" : "";

            // Only values above 1e-6 get a "+"; negative values already carry their minus sign
            // from ToString. A tiny positive value such as 1e-9 shows as "(0.00)" without a sign.
            string sign = diff > 0.000001 ? "+" : "";
            string format = "N" + numberOfDecimals;
            // Uses the current culture, so the decimal and group separators follow the user's
            // locale. For example, 1234.5 with two decimals shows as "(+1,234.50)" in en-US.
            return $"({sign}{diff.GetValueOrDefault().ToString(format, CultureInfo.CurrentCulture)}{percentage})";
        }

        /// <summary>
        /// Formats the absolute and percentual difference to a string starting with '(' (differencesparantes) and includes a sign for the absolute difference followed by 
        /// both values with number of decimals separated by ' | ', and ends the string with '%)'.
        /// </summary>
        /// <param name="diffAbsolute"></param>
        /// <param name="diffPercentage"></param>
        /// <param name="numberOfDecimals"></param>
        /// <returns></returns>
        public static string FormatDifference(double? diffAbsolute, double? diffPercentage, int numberOfDecimals = 2)
        {
            string sign = diffAbsolute > 0.000001 ? "+" : "";
            string format = "N" + numberOfDecimals;
            // The sign rule applies only to the absolute part; the percentage relies on its own
            // minus sign. For example, absolute 2 and percentage 10 give "(+2.00 | 10.00%)".
            return $"({sign}{diffAbsolute.GetValueOrDefault().ToString(format, CultureInfo.CurrentCulture)} | {diffPercentage.GetValueOrDefault().ToString(format, CultureInfo.CurrentCulture)}%)";
        }

        public static string SetSignDifferenceValue(bool signDifference, double? difference, string format = "N2")
        {
            // Unlike FormatDifference, this uses the thread's current culture implicitly and adds
            // no parentheses. Null prints as 0.
            return (signDifference ? (difference > 0.000001 ? "+" : "") : "") + difference.GetValueOrDefault().ToString(format);
        }

        public static string SetSignDifferencePercentageValue(bool signDifferenceAndUseDifferencePercentage, double? differencePercentage, double? difference, string format)
        {
            //SKYNC - 764
            if (!signDifferenceAndUseDifferencePercentage)
            {
                return SetSignDifferenceValue(signDifferenceAndUseDifferencePercentage, difference, format);
            }

            // The percentage path always uses the default "N2" and ignores the format argument,
            // which applies only to the non-percentage path above.
            return SetSignDifferenceValue(signDifferenceAndUseDifferencePercentage, differencePercentage);
        }
    }

}
