/*
 * Formats a rounding factor as invariant-culture text prefixed with a sign for the rounding
 * direction, or returns null when there is no factor.
 */
using System;
using System.Globalization;

namespace Bestmix.Domain.Helpers 
{
    public static class RoundingFactorHelper
    {
        /// <summary>
        /// Underlying values are Positive 0, Negative 1 and Near 2; the short sign is cast straight
        /// to these.
        /// </summary>
        enum SignMethod { Positive, Negative, Near}

        public static string GetValue(double? roundingFactor, short? roundingFactorSign)
        {
            if (roundingFactor == null)
            {
                return null;
            }

            // A null sign falls back to Near, which adds no prefix. The 339 optional digits keep
            // the fractional part without trailing zeros, so 0.5 with sign 1 gives "-0.5" and 10
            // with no sign gives "10". A sign outside 0 to 2 reaches the default branch and
            // throws.
            return GetRoundingMethodSign((SignMethod)(roundingFactorSign ?? (int)SignMethod.Near)) + roundingFactor.Value.ToString("0." + new string('#', 336 + 3), CultureInfo.InvariantCulture);
        }

        static string GetRoundingMethodSign(SignMethod roundingFactorSign)
        {
            switch (roundingFactorSign)
            {
                case SignMethod.Positive:
                    return "+";
                case SignMethod.Negative:
                    return "-";
                case SignMethod.Near:
                    return "";
                default:
                    throw new ArgumentOutOfRangeException(nameof(roundingFactorSign), roundingFactorSign, null);
            }
        }
    }
}
