/*
 * Represents one nutrient row in a sample-processing grid. It holds the reference, final and
 * average sample values and the list of per-sample values, and it derives code, description, unit
 * and decimals from list objects looked up by NutrientId and UnitSystemId. Every setter raises
 * notifications for the derived members that read its field, so views bound to the row refresh. A
 * top row stands for the weighing factor: it shows a translated label, uses 2 decimals, has full
 * permissions and is never blocked. Normal rows take their security values from the nutrient list
 * object.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;

namespace Bestmix.Domain.Dtos.Ingredients
{
    public class SampleProcessingValueRow : OverwritableObjectWithListObjects
        , IMetaModelObject
        , ISecurityItem
        , ICanBeBlockedBySecurity
    {
        public SampleProcessingValueRow()
        {
        }

        /// <summary>
        /// Sets NutrientId through its setter, so the derived-member notifications fire during
        /// construction.
        /// </summary>
        public SampleProcessingValueRow(int nutrientId)
        {
            NutrientId = nutrientId;
        }

        private int _nutrientId;

        /// <summary>
        /// Marks NutrientId as the first key field of this row.
        /// </summary>
        [DomainKeyField(1)]
        public int NutrientId
        {
            get => _nutrientId;
            // Every member that reads Nutrient or NutrientId is notified, including the security
            // members. A new member derived from the nutrient must be added here, or bound views
            // will show stale values.
            set
            {
                if (_nutrientId == value) return;
                _nutrientId = value;
                NotifyOfPropertyChange(nameof(Nutrient));
                NotifyOfPropertyChange(nameof(NutrientCode));
                NotifyOfPropertyChange(nameof(NutrientDescription));
                NotifyOfPropertyChange(nameof(NutrientExtendedDescription));
                NotifyOfPropertyChange(nameof(BlockedBySecurity));
                NotifyOfPropertyChange(nameof(Permission));
                NotifyOfPropertyChange(nameof(HasReadPermission));
                NotifyOfPropertyChange(nameof(HasUpdatePermission));
                NotifyOfPropertyChange(nameof(HasDeletePermission));
                NotifyOfPropertyChange(nameof(NutrientDisplayFormatter));
                NotifyOfPropertyChange(nameof(UnitDescription));
                NotifyOfPropertyChange(nameof(NumberOfDecimals));
                NotifyOfPropertyChange(nameof(NutrientId));
            }
        }

        [JsonIgnore]
        public ListNutrient Nutrient
        {
            // Looked up again from the list objects on every read instead of being cached, so it
            // always follows the current NutrientId.
            get { return GetListObject<ListNutrient>(NutrientId)!; }
        }

        [JsonIgnore]
        public string? NutrientCode => Nutrient?.Code;

        /// <summary>
        /// On the top row it shows the translated weighing-factor label. On other rows it shows the
        /// nutrient description, or an empty string when no nutrient is found.
        /// </summary>
        [JsonIgnore]
        public string NutrientDescription =>
            IsTopRow ? BestmixToken.UiLabel_WeighingFactor.TokenTranslatedValue : Nutrient?.DescriptionText ?? string.Empty;

        [JsonIgnore]
        public string? NutrientExtendedDescription => Nutrient?.ExtendedDescriptionText;

        private int? _unitSystemId;

        /// <summary>
        /// Picks the unit system that supplies the formatter, so changing it refreshes the unit and
        /// decimals.
        /// </summary>
        public int? UnitSystemId
        {
            get => _unitSystemId;
            set
            {
                if (_unitSystemId == value) return;
                _unitSystemId = value;
                NotifyOfPropertyChange(nameof(NutrientDisplayFormatter));
                NotifyOfPropertyChange(nameof(UnitDescription));
                NotifyOfPropertyChange(nameof(NumberOfDecimals));
                NotifyOfPropertyChange(nameof(UnitSystemId));
            }
        }

        /// <summary>
        /// Looks up the unit system by UnitSystemId and asks it for the formatter of this nutrient.
        /// It is null when that lookup gives no unit system.
        /// </summary>
        [JsonIgnore]
        public NutrientDisplayFormatter? NutrientDisplayFormatter =>
            GetListObject<ListUnitSystem>(UnitSystemId)?.GetFormatter(NutrientId);

        [JsonIgnore]
        public string? UnitDescription => NutrientDisplayFormatter?.WeightBaseUnit?.DescriptionText;

        /// <summary>
        /// The top row always uses 2 decimals. Other rows use the formatter's weight-base decimals,
        /// or null when there is no formatter.
        /// </summary>
        [JsonIgnore]
        public int? NumberOfDecimals =>
            IsTopRow
                ? 2
                : NutrientDisplayFormatter?.WeightBaseNumberOfDecimals;

        private string? _analysisBaseName;

        public string? AnalysisBaseName
        {
            get => _analysisBaseName;
            set
            {
                // The ordinal comparison is case-sensitive, so changing "Dm" to "DM" counts as a
                // change and raises a notification.
                if (string.Equals(_analysisBaseName, value,
                                  StringComparison.Ordinal)) return;
                _analysisBaseName = value;
                NotifyOfPropertyChange(nameof(AnalysisBaseName));
            }
        }

        private double? _finalValue;

        public double? FinalValue
        {
            get => _finalValue;
            set
            {
                // Lifted double? equality treats two nulls as equal but never treats NaN as equal
                // to NaN, so setting NaN again raises notifications each time.
                if (_finalValue == value) return;
                _finalValue = value;
                NotifyOfPropertyChange(nameof(IsProcessedValue));
                NotifyOfPropertyChange(nameof(IsUnProcessedReferenceValue));
                NotifyOfPropertyChange(nameof(Difference));
                NotifyOfPropertyChange(nameof(FinalValue));
            }
        }

        private double? _referenceValue;

        /// <summary>
        /// The reference to compare FinalValue against; IsProcessedValue and Difference are
        /// refreshed when it changes.
        /// </summary>
        public double? ReferenceValue
        {
            get => _referenceValue;
            set
            {
                if (_referenceValue == value) return;
                _referenceValue = value;
                NotifyOfPropertyChange(nameof(IsProcessedValue));
                NotifyOfPropertyChange(nameof(IsUnProcessedReferenceValue));
                NotifyOfPropertyChange(nameof(Difference));
                NotifyOfPropertyChange(nameof(ReferenceValue));
            }
        }

        /// <summary>
        /// Uses object.Equals on the boxed values. If Final is 12.5 and Reference is 12.0, the
        /// result is true. If both are null, it is false. If Final is 12.0 and Reference is null,
        /// it is true.
        /// </summary>
        [JsonIgnore]
        public bool IsProcessedValue => !Equals(FinalValue, ReferenceValue);

        /// <summary>
        /// True only on a normal row that has no average sample but does have a reference, with the
        /// final value equal to it. For example, Reference 8.0, Final 8.0 and Average null give
        /// true, while an Average of 7.9 gives false.
        /// </summary>
        [JsonIgnore]
        public bool IsUnProcessedReferenceValue =>
            IsNormalRow && !AverageSampleValue.HasValue && ReferenceValue.HasValue && !IsProcessedValue;

        /// <summary>
        /// Requires all three values, even though the average is not part of the subtraction. For
        /// example, Final 10.4, Reference 10.0 and Average 10.2 give about 0.4; an Average of null
        /// gives null.
        /// </summary>
        [JsonIgnore]
        public double? Difference =>
            AverageSampleValue.HasValue && FinalValue.HasValue && ReferenceValue.HasValue
                ? FinalValue! - ReferenceValue!
                : null;

        private double? _averageSampleValue;

        public double? AverageSampleValue
        {
            get => _averageSampleValue;
            set
            {
                if (_averageSampleValue == value) return;
                _averageSampleValue = value;
                NotifyOfPropertyChange(nameof(IsUnProcessedReferenceValue));
                NotifyOfPropertyChange(nameof(Difference));
                NotifyOfPropertyChange(nameof(AverageSampleValue));
            }
        }

        /// <summary>
        /// Not initialised, so it is null until it is assigned. Equals compares list references, so
        /// adding items to the same list raises no notification.
        /// </summary>
        private List<SampleWithValue> _sampleValues;

        public List<SampleWithValue> SampleValues
        {
            get => _sampleValues;
            set
            {
                if (Equals(_sampleValues, value)) return;
                _sampleValues = value;
                NotifyOfPropertyChange(nameof(SampleValues));
            }
        }

        private bool _isTopRow;

        public bool IsTopRow
        {
            get => _isTopRow;
            set
            {
                // Every member that branches on IsTopRow is notified here, including the security
                // and permission members.
                if (_isTopRow == value) return;
                _isTopRow = value;
                NotifyOfPropertyChange(nameof(NutrientDescription));
                NotifyOfPropertyChange(nameof(NumberOfDecimals));
                NotifyOfPropertyChange(nameof(IsNormalRow));
                NotifyOfPropertyChange(nameof(IsUnProcessedReferenceValue));
                NotifyOfPropertyChange(nameof(BlockedBySecurity));
                NotifyOfPropertyChange(nameof(Permission));
                NotifyOfPropertyChange(nameof(HasReadPermission));
                NotifyOfPropertyChange(nameof(HasUpdatePermission));
                NotifyOfPropertyChange(nameof(HasDeletePermission));
                NotifyOfPropertyChange(nameof(IsTopRow));
            }
        }

        /// <summary>
        /// Simply the opposite of IsTopRow; IsUnProcessedReferenceValue uses it.
        /// </summary>
        [JsonIgnore]
        public bool IsNormalRow => !IsTopRow;

        private bool _isUpdatedByEquation;

        /// <summary>
        /// Only stored and notified; nothing in this class reads it.
        /// </summary>
        public bool IsUpdatedByEquation
        {
            get => _isUpdatedByEquation;
            set
            {
                if (_isUpdatedByEquation == value) return;
                _isUpdatedByEquation = value;
                NotifyOfPropertyChange(nameof(IsUpdatedByEquation));
            }
        }

        [JsonIgnore]
        public bool BlockedBySecurity
        {
            // The top row is never blocked, and a row without a nutrient counts as not blocked.
            get { return IsTopRow ? false : Nutrient?.BlockedBySecurity ?? false; }
            set
            {
                // Writing the current value back is accepted, so a two-way binding that echoes the
                // same value does not fail.
                if (BlockedBySecurity == value)
                    return;

                // Any other value throws, because the value is derived and cannot be set.
                throw new NotSupportedException();
            }
        }

        [JsonIgnore]
        public EntityPermission Permission
        {
            // The top row gets full permission, and a row without a nutrient gets none. The
            // setter, like BlockedBySecurity's, accepts only the current value.
            get { return IsTopRow ? EntityPermission.Full : (Nutrient?.Permission ?? EntityPermission.None); }
            set
            {
                if (Permission == value)
                    return;

                throw new NotSupportedException();
            }
        }

        [JsonIgnore]
        public bool HasReadPermission
        {
            // The top row is always readable. A normal row without a nutrient is not; update and
            // delete below follow the same rule.
            get { return IsTopRow ? true : Nutrient?.HasReadPermission ?? false; }
        }

        [JsonIgnore]
        public bool HasUpdatePermission
        {
            get { return IsTopRow ? true : Nutrient?.HasUpdatePermission ?? false; }
        }

        [JsonIgnore]
        public bool HasDeletePermission
        {
            get { return IsTopRow ? true : Nutrient?.HasDeletePermission ?? false; }
        }
    }
}
