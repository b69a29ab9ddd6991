/*
 * Holds one nutrient tolerance entry: a minimum and maximum for one combination of nutrient, base
 * type, tolerance type and tolerance level, plus visual copies of both bounds. The four
 * identifiers form the domain key, and a display string is built from the list objects they
 * resolve to. The unit system id picks a display formatter for the nutrient, and that formatter
 * sets the decimals and unit text. Read and security state come from the nutrient list object and
 * cannot be set here. Every setter returns early when nothing changed and notifies each property
 * derived from it, so bound views stay in step.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// Security members only pass through the nutrient's state, so an entry is as visible and
    /// editable as its nutrient.
    /// </summary>
    public class NutrientToleranceValue : BlobValue, ISecurityItem, ICanBeBlockedBySecurity
    {
        #region Identifiers

        private int _nutrientId;
        private string _baseTypeName;
        private string _toleranceTypeName;
        private string _toleranceLevelName;

        /// <summary>
        /// Built in the same order as the DomainKeyField numbers 1 to 4, so two entries share a key
        /// only when all four identifiers match.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(NutrientId, BaseTypeName, ToleranceTypeName, ToleranceLevelName);

        /// <summary>
        /// Joins the four resolved list objects with " - ", so it depends on each name resolving
        /// through its GetByName or GetListObject lookup.
        /// </summary>
        public override string DisplayValue => Nutrient.DisplayValue + " - " + BaseType.DisplayValue + " - " + ToleranceType.DisplayValue + " - " + ToleranceLevel.DisplayValue;

        [JsonIgnore]
        public string ListViewDisplayValue => DisplayValue;

        [ProtectedField]
        [DomainKeyField(1)]
        [JsonProperty("Id")]
        [RequiredField]
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Nutrient))]
        public int NutrientId
        {
            get { return _nutrientId; }
            set
            {
                // Unlike the three name setters, this is an exact integer comparison.
                if (_nutrientId == value)
                    return;

                // Besides key and display, the nutrient feeds security, the formatter, decimals
                // and unit text, which is why this list is the longest.
                _nutrientId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Nutrient));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(ListViewDisplayValue));
                NotifyOfPropertyChange(nameof(BlockedBySecurity));
                NotifyOfPropertyChange(nameof(Permission));
                NotifyOfPropertyChange(nameof(HasReadPermission));
                NotifyOfPropertyChange(nameof(HasUpdatePermission));
                NotifyOfPropertyChange(nameof(HasDeletePermission));
                NotifyOfPropertyChange(nameof(NutrientDisplayFormatter));
                NotifyOfPropertyChange(nameof(NumberOfDecimals));
                NotifyOfPropertyChange(nameof(UnitDescription));
                NotifyOfPropertyChange(nameof(NutrientId));
            }
        }
        [JsonIgnore]
        public ListNutrient Nutrient => GetListObject<ListNutrient>(NutrientId);

        [JsonProperty("BT")]
        [ProtectedField]
        [DomainKeyField(2)]
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Base))]
        public string BaseTypeName
        {
            get { return _baseTypeName; }
            set
            {
                // Case-insensitive, so setting "absolute" over "Absolute" is ignored and the
                // stored casing stays as it was.
                if (string.Equals(_baseTypeName, value, StringComparison.OrdinalIgnoreCase))
                    return;

                _baseTypeName = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(BaseType));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(ListViewDisplayValue));
                // Base type picks which formatter decimals and unit apply, so those two are
                // notified too.
                NotifyOfPropertyChange(nameof(NumberOfDecimals));
                NotifyOfPropertyChange(nameof(UnitDescription));
                NotifyOfPropertyChange(nameof(BaseTypeName));
            }
        }
        [JsonIgnore]
        public BestmixFormulaNutrientValueType BaseType => BestmixFormulaNutrientValueType.GetByName(BaseTypeName);

        [JsonProperty("TT")]
        [ProtectedField]
        [DomainKeyField(3)]
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_ToleranceType))]
        public string ToleranceTypeName
        {
            get { return _toleranceTypeName; }
            set
            {
                if (string.Equals(_toleranceTypeName, value, StringComparison.OrdinalIgnoreCase))
                    return;

                _toleranceTypeName = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(ToleranceType));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(ListViewDisplayValue));
                // The tolerance type can switch both to the percentage branch, so they are
                // renotified.
                NotifyOfPropertyChange(nameof(NumberOfDecimals));
                NotifyOfPropertyChange(nameof(UnitDescription));
                NotifyOfPropertyChange(nameof(ToleranceTypeName));
            }
        }
        [JsonIgnore]
        public BestmixToleranceType ToleranceType => BestmixToleranceType.GetByName(ToleranceTypeName);

        [JsonProperty("TL")]
        [ProtectedField]
        [DomainKeyField(4)]
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_ToleranceLevel))]
        public string ToleranceLevelName
        {
            get { return _toleranceLevelName; }
            set
            {
                if (string.Equals(_toleranceLevelName, value, StringComparison.OrdinalIgnoreCase))
                    return;

                // The level affects only key and display text, not decimals or unit.
                _toleranceLevelName = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(ToleranceLevel));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(ListViewDisplayValue));
                NotifyOfPropertyChange(nameof(ToleranceLevelName));
            }
        }
        [JsonIgnore]
        public BestmixToleranceLevel ToleranceLevel => BestmixToleranceLevel.GetByName(ToleranceLevelName);

        /// <summary>
        /// Carries no key, database or JSON-name attribute, unlike the identifiers; it only chooses
        /// which unit system's formatter is used.
        /// </summary>
        public Int32? UnitSystemId
        {
            get { return _unitSystemId; }
            set
            {
                if (Nullable.Equals(_unitSystemId, value))
                    return;

                _unitSystemId = value;
                NotifyOfPropertyChange(nameof(NutrientDisplayFormatter));
                NotifyOfPropertyChange(nameof(NumberOfDecimals));
                NotifyOfPropertyChange(nameof(UnitDescription));
                NotifyOfPropertyChange(nameof(UnitSystemId));
            }
        }
        /// <summary>
        /// Evaluated again on each read: the unit system is looked up by its id and asked for the
        /// nutrient's formatter.
        /// </summary>
        [JsonIgnore]
        public NutrientDisplayFormatter NutrientDisplayFormatter => GetListObject<ListUnitSystem>(UnitSystemId).GetFormatter(NutrientId);

        [JsonIgnore]
        public int? NumberOfDecimals
        {
            get
            {
                // A relative-to-reference tolerance always uses weight-base decimals whatever the
                // base type; otherwise Absolute gives absolute, OnVolume gives volume, and any
                // other name, null included, falls back to weight base. These == checks are
                // case-sensitive, unlike the setters.
                return ToleranceTypeName == BestmixToleranceType.RelativeToReference.Name
                    ? NutrientDisplayFormatter.WeightBaseNumberOfDecimals
                    : BaseTypeName == BestmixFormulaNutrientValueType.Absolute.Name
                        ? NutrientDisplayFormatter.AbsoluteNumberOfDecimals
                        : BaseTypeName == BestmixFormulaNutrientValueType.OnVolume.Name
                            ? NutrientDisplayFormatter.VolumeBaseNumberOfDecimals
                            : NutrientDisplayFormatter.WeightBaseNumberOfDecimals;
            }
        }
        [JsonIgnore]
        public string UnitDescription
        {
            get
            {
                // Same branch order as NumberOfDecimals, but relative-to-reference shows the
                // percentage token; a missing unit yields null through the ?. operator.
                return ToleranceTypeName == BestmixToleranceType.RelativeToReference.Name
                    ? BestmixToken.Field_Percentage
                    : BaseTypeName == BestmixFormulaNutrientValueType.Absolute.Name
                        ? NutrientDisplayFormatter.AbsoluteUnit?.DescriptionOrNoDescription
                        : BaseTypeName == BestmixFormulaNutrientValueType.OnVolume.Name
                            ? NutrientDisplayFormatter.VolumeBaseUnit?.DescriptionOrNoDescription
                            : NutrientDisplayFormatter.WeightBaseUnit?.DescriptionOrNoDescription;
            }
        }

        #endregion

        #region Values

        /// <summary>
        /// Bounds and their visual copies are stored apart; nothing here converts one into the
        /// other.
        /// </summary>
        private double? _minimum;
        private double? _visualMinimum;
        private double? _maximum;
        private double? _visualMaximum;
        private int? _unitSystemId;

        [JsonProperty("Min")]
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Minimum))]
        public double? Minimum
        {
            get { return _minimum; }
            set
            {
                if (Nullable.Equals(_minimum, value))
                    return;

                _minimum = value;
                NotifyOfPropertyChange(nameof(Minimum));
            }
        }

        /// <summary>
        /// Serialized as "VMin" but not marked as a database field, and it shares its field token
        /// with Minimum.
        /// </summary>
        [JsonProperty("VMin")]
        [FieldToken(nameof(BestmixToken.Field_Minimum))]
        public double? VisualMinimum
        {
            get { return _visualMinimum; }
            set
            {
                if (Nullable.Equals(_visualMinimum, value))
                    return;

                _visualMinimum = value;
                NotifyOfPropertyChange(nameof(VisualMinimum));
            }
        }

        [JsonProperty("Max")]
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Maximum))]
        public double? Maximum
        {
            get { return _maximum; }
            set
            {
                if (Nullable.Equals(_maximum, value))
                    return;

                _maximum = value;
                NotifyOfPropertyChange(nameof(Maximum));
            }
        }

        [JsonProperty("VMax")]
        [FieldToken(nameof(BestmixToken.Field_Maximum))]
        public double? VisualMaximum
        {
            get { return _visualMaximum; }
            set
            {
                if (Nullable.Equals(_visualMaximum, value))
                    return;

                _visualMaximum = value;
                NotifyOfPropertyChange(nameof(VisualMaximum));
            }
        }

        #endregion

        #region Security

        [JsonIgnore]
        public bool BlockedBySecurity
        {
            get { return Nutrient.BlockedBySecurity; }
            set
            {
                // Writing the current value is a no-op; any other value throws, since the flag
                // comes only from the nutrient.
                if (BlockedBySecurity == value)
                    return;

                throw new NotSupportedException();
            }
        }

        [JsonIgnore]
        public EntityPermission Permission
        {
            get { return Nutrient.Permission; }
            set
            {
                // Same rule as BlockedBySecurity: permission is read from the nutrient and cannot
                // be overridden per entry.
                if (Permission == value)
                    return;

                throw new NotSupportedException();
            }
        }

        [JsonIgnore]
        public bool HasReadPermission => Nutrient.HasReadPermission;

        [JsonIgnore]
        public bool HasUpdatePermission => Nutrient.HasUpdatePermission;

        [JsonIgnore]
        public bool HasDeletePermission => Nutrient.HasDeletePermission;

        #endregion

        public NutrientToleranceValue()
        {

        }

        /// <summary>
        /// One shared comparer instance that compares entries by their four identifiers only,
        /// ignoring the bounds.
        /// </summary>
        public static readonly NutrientToleranceValueComparer CustomValueComparer = new NutrientToleranceValueComparer();

    }

    public class NutrientToleranceValueComparer : IEqualityComparer<NutrientToleranceValue>
    {
        public bool Equals(NutrientToleranceValue x, NutrientToleranceValue y)
        {
            // Same reference, both nulls included, is equal; a single null is not.
            if (ReferenceEquals(x, y))
                return true;
            if (x is null || y is null)
                return false;

            // Ordinal, case-sensitive comparison, so "Absolute" and "absolute" count as different
            // here even though the setters treat them as the same.
            return x.NutrientId == y.NutrientId
                && string.Equals(x.BaseTypeName, y.BaseTypeName)
                && string.Equals(x.ToleranceTypeName, y.ToleranceTypeName)
                && string.Equals(x.ToleranceLevelName, y.ToleranceLevelName);
        }

        public int GetHashCode(NutrientToleranceValue nutrientToleranceValue)
        {
            // The argument must not be null; reading NutrientId on null would throw.
            var hashCodeId = nutrientToleranceValue.NutrientId;
            var hashCodeBaseTypeName = nutrientToleranceValue.BaseTypeName == null ? 0 : nutrientToleranceValue.BaseTypeName.GetHashCode();
            var hashCodeToleranceTypeName = nutrientToleranceValue.ToleranceTypeName == null ? 0 : nutrientToleranceValue.ToleranceTypeName.GetHashCode();
            var hashCodeToleranceLevelName = nutrientToleranceValue.ToleranceLevelName == null ? 0 : nutrientToleranceValue.ToleranceLevelName.GetHashCode();

            // XOR of the parts, with null names adding 0; for example nutrient 5 with all names
            // null hashes to 5. It matches Equals, since equal identifiers give equal parts.
            return hashCodeId ^ hashCodeBaseTypeName ^ hashCodeToleranceTypeName ^ hashCodeToleranceLevelName;
        }
    }

    /// <summary>
    /// Adds no members; it only fixes the element type of the framework blob collection.
    /// </summary>
    public class NutrientToleranceValueCollection : BlobValueCollection<NutrientToleranceValue>
    {
    }


}
