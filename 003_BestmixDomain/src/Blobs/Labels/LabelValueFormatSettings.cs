/*
 * Describes how a label value is formatted for a set of languages: the decimal range, rounding
 * method name and factor, and an optional unit override. It is filled from explicit values, from
 * an embedded parameter settings value or by Default. It compares by value, treating the language
 * ids as a set, and GetHashCode follows the same rule as Equals.
 */
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Bestmix.Domain.Blobs.Labels
{
    public class LabelValueFormatSettings : IEquatable<LabelValueFormatSettings>
    {
        public List<int> LanguageIds { get; set; } = new List<int>();

        public LabelValueFormatSettings()
        {
        }

        public static LabelValueFormatSettings Default(IEnumerable<int> languageIds)
        {
            // Default means no decimals, the Rounding method by name, a rounding factor of 0 and
            // no unit override.
            return new LabelValueFormatSettings(languageIds, 0, 0, BestmixRoundingMethod.Rounding.Name, 0d, null);
        }
        public LabelValueFormatSettings(IEnumerable<int> languageIds, int minDecimals, int maxDecimals, string roundingMethod, double roundingFactor, int? overrideUnitId)
        {
            // The ids are copied into a new list, so later changes to the caller's collection do
            // not reach this object.
            LanguageIds = new List<int>(languageIds);
            MinDecimals = minDecimals;
            MaxDecimals = maxDecimals;
            RoundingMethod = roundingMethod;
            RoundingFactor = roundingFactor;
            OverrideUnitId = overrideUnitId;
        }

        public LabelValueFormatSettings(IEnumerable<int> languageIds, EmbeddedParameterSettingsValue embeddedSettings)
        {
            LanguageIds = new List<int>(languageIds);
            MinDecimals = embeddedSettings.MinDecimals;
            MaxDecimals = embeddedSettings.MaxDecimals;
            RoundingMethod = embeddedSettings.RoundingMethod;
            RoundingFactor = embeddedSettings.RoundingFactor;
            OverrideUnitId = embeddedSettings.UnitId;
        }

        public int MinDecimals { get; set; }

        public int MaxDecimals { get; set; }

        public string RoundingMethod { get; set; }

        public double RoundingFactor { get; set; }

        public int? OverrideUnitId { get; set; }

        /// <summary>
        /// Resolves the stored name on each access; of the two, only RoundingMethod is written to
        /// JSON.
        /// </summary>
        [JsonIgnore]
        public BestmixRoundingMethod RoundingMethodEnum => BestmixRoundingMethod.GetByName(RoundingMethod);

        public bool Equals(LabelValueFormatSettings other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Language ids are compared as sets, so [1, 2] equals [2, 1, 1]. RoundingMethod uses
            // ordinal string equality, and RoundingFactor uses double.Equals, which treats NaN as
            // equal to NaN.
            return new HashSet<int>(LanguageIds).SetEquals(other.LanguageIds) &&
                   MinDecimals == other.MinDecimals &&
                   MaxDecimals == other.MaxDecimals &&
                   RoundingMethod == other.RoundingMethod &&
                   RoundingFactor.Equals(other.RoundingFactor) &&
                   OverrideUnitId == other.OverrideUnitId;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires exactly the same runtime type, so through this overload an instance of a
            // derived type never equals a base instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((LabelValueFormatSettings)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The languages are hashed as a set, so their order and repeats do not change the
                // hash, in line with Equals.
                var hashCode = 1;
                if (LanguageIds != null)
                {
                    foreach (var languageId in new HashSet<int>(LanguageIds))
                    {
                        // XOR over the distinct ids gives the same start value for any order: [3,
                        // 5] and [5, 3, 3] both give 1 ^ 3 ^ 5 = 7.
                        hashCode ^= languageId;
                    }
                }
                // The remaining fields are mixed in with a multiply-by-397-then-XOR step inside
                // unchecked, so overflow wraps instead of throwing.
                hashCode = (hashCode * 397) ^ MinDecimals;
                hashCode = (hashCode * 397) ^ MaxDecimals;
                hashCode = (hashCode * 397) ^ (RoundingMethod?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ RoundingFactor.GetHashCode();
                hashCode = (hashCode * 397) ^ OverrideUnitId.GetHashCode();
                return hashCode;
            }
        }
    }
}
