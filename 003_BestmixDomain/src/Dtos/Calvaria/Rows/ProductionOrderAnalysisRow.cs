/*
 * Holds one analysis row of a production order. The row is identified by a nutrient id plus a
 * value-type name, and it carries the current, previous and product display values together with
 * constraint bounds copied from a NutrientConstraint. The constructor fills the previous and
 * product values from AnalysisValue objects, while SetAnalysisValue and SetNutrientConstraint
 * return the same row so calls can be chained. Every setter returns early on an unchanged value;
 * otherwise it also raises notifications for the derived properties that read it, such as
 * CalculatedDisplayValueOnType, the difference values and HasConstraint. Security and permission
 * members read through the nutrient list object looked up by NutrientId, and their setters refuse
 * real changes.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Enums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.ListObjects;

namespace Bestmix.Domain.Dtos.Calvaria.Rows
{
    /// <summary>
    /// The error, security and row-colour interface members are grouped in the regions at the end
    /// of the class; the constraint members sit after SetNutrientConstraint.
    /// </summary>
    public class ProductionOrderAnalysisRow : OverwritableObjectWithListObjects,
        IHasNutrientConstraintsDecoration, IHasDomainKey, INorrorelErrorInfo, IDataErrorInfo,
        ISecurityItem, ICanBeBlockedBySecurity, IHasCustomRowColor
    {
        private int _nutrientId;
        private string _nutrientValueTypeName;
        private bool _isReadonly;
        private int _numberOfDecimals;
        private ListUnit _unit;
        /// <summary>
        /// The current analysis value for this row's value type; its inner Value feeds HasValue
        /// and, when SupplyFromEquation is not true, CalculatedDisplayValueOnType.
        /// </summary>
        private AnalysisDisplayValue _displayValueOnType;
        /// <summary>
        /// The product's value, taken from its supply value when that is present and otherwise from
        /// its display value.
        /// </summary>
        private double? _productDisplayValueOnType;
        /// <summary>
        /// The product's SupplyFromEquation flag, stored as a nullable bool despite the name.
        /// </summary>
        private bool? _productCalculatedDisplayValueOnType;
        private double? _visualAnalysis;
        private double? _visualContributionAbsolute;
        private double? _visualContributionPercentage;
        /// <summary>
        /// Only the numeric Value of the previous order's display value is kept, not the whole
        /// AnalysisDisplayValue.
        /// </summary>
        private double? _previousDisplayValueOnType;
        private bool _isInfluencedByEnzyme;

        /// <summary>
        /// Used by JSON deserialization; every field keeps its default until the JSON properties
        /// are assigned through the setters below.
        /// </summary>
        [JsonConstructor]
        public ProductionOrderAnalysisRow()
        {
        }

        public ProductionOrderAnalysisRow(int nutrientId, BestmixFormulaNutrientValueType nutrientValueType,
            AnalysisValue previousAnalysisValue, AnalysisValue productAnalysisValue, bool isApprovedPO) : this()
        {
            NutrientId = nutrientId;
            // This must run before the two Set calls below, because they resolve NutrientValueType
            // from this name; a null value type, or one whose Name is null, throws before any
            // analysis value is read.
            NutrientValueTypeName = nutrientValueType?.Name ?? throw new ArgumentNullException(nameof(nutrientValueType));
            SetPreviousAnalysisValue(previousAnalysisValue);
            SetProductAnalysisValue(productAnalysisValue);
            // Approved orders and the Absolute value type make the row read-only; the check
            // compares names with case-sensitive ordinal string equality.
            IsReadonly = isApprovedPO || NutrientValueTypeName == BestmixFormulaNutrientValueType.Absolute.Name;
        }

        /// <summary>
        /// Built from the two DomainKeyField properties and recomputed on each read, so it is not
        /// serialized.
        /// </summary>
        [JsonIgnore]
        public string DomainKey => CreateDomainKey(NutrientId, NutrientValueTypeName);

        /// <summary>
        /// Recomputed on each read; the NutrientId and NutrientValueTypeName setters raise its
        /// notification.
        /// </summary>
        public int SequenceId => NutrientSequenceHelper.CalculateSequenceId(NutrientId, NutrientValueType);

        [ProtectedField]
        [DomainKeyField(1)]
        [JsonProperty("NutId")]
        [RequiredField]
        public int NutrientId
        {
            get { return _nutrientId; }
            set
            {
                // The early return keeps an unchanged id from raising the whole batch of
                // notifications below.
                if (_nutrientId == value)
                    return;

                _nutrientId = value;
                // Every property derived from the id is refreshed: the key, the sequence, the
                // nutrient lookup, and all security members, which read through Nutrient.
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("SequenceId");
                NotifyOfPropertyChange("Nutrient");
                NotifyOfPropertyChange("BlockedBySecurity");
                NotifyOfPropertyChange("Permission");
                NotifyOfPropertyChange("HasReadPermission");
                NotifyOfPropertyChange("HasUpdatePermission");
                NotifyOfPropertyChange("HasDeletePermission");
                NotifyOfPropertyChange("NutrientId");
            }
        }

        /// <summary>
        /// Looked up from the list objects on every access, so it follows NutrientId changes
        /// without caching.
        /// </summary>
        [JsonIgnore]
        public ListNutrient Nutrient => GetListObject<ListNutrient>(NutrientId);

        [JsonIgnore]
        public BestmixFormulaNutrientValueType NutrientValueType => BestmixFormulaNutrientValueType.GetByName(NutrientValueTypeName);

        [ProtectedField]
        [DomainKeyField(2)]
        [JsonProperty("NutValueType")]
        public string NutrientValueTypeName
        {
            get { return _nutrientValueTypeName; }
            set
            {
                // The static string.Equals treats two nulls as equal and compares
                // case-sensitively.
                if (string.Equals(_nutrientValueTypeName, value))
                    return;

                _nutrientValueTypeName = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("NutrientValueType");
                NotifyOfPropertyChange("SequenceId");
                NotifyOfPropertyChange("NutrientValueTypeName");
            }
        }

        public bool IsReadonly
        {
            get { return _isReadonly; }
            set
            {
                if (_isReadonly == value)
                    return;

                _isReadonly = value;
                NotifyOfPropertyChange("IsReadonly");
            }
        }

        public int NumberOfDecimals
        {
            get { return _numberOfDecimals; }
            set
            {
                if (_numberOfDecimals == value)
                    return;

                _numberOfDecimals = value;
                NotifyOfPropertyChange("NumberOfDecimals");
            }
        }

        public ListUnit Unit
        {
            get { return _unit; }
            set
            {
                // object.Equals is null-safe and uses the unit's own Equals override, if it has
                // one.
                if (Equals(_unit, value))
                    return;

                _unit = value;
                NotifyOfPropertyChange("Unit");
            }
        }

        /// <summary>
        /// Copies the display value, the supply flag and the supply value, then the decimals and
        /// the unit from the value's formatter, all resolved for this row's value type. Each step
        /// raises CalculatedDisplayValueOnType and the difference notifications, and the values are
        /// consistent once all three are set. Returns this row for chaining.
        /// </summary>
        public ProductionOrderAnalysisRow SetAnalysisValue(AnalysisValue analysisValue)
        {
            DisplayValueOnType = analysisValue.GetDisplayValueOnType(NutrientValueType);
            SupplyFromEquation = analysisValue.SupplyFromEquation;
            VisualSupply = analysisValue.GetDisplaySupplyValueOnType(NutrientValueType);
            NumberOfDecimals = NutrientValueType.GetNumberOfDecimals(analysisValue.NutrientDisplayFormatter);
            Unit = NutrientValueType.GetUnit(analysisValue.NutrientDisplayFormatter);

            return this;
        }

        private void SetPreviousAnalysisValue(AnalysisValue previousProductionOrderAnalysisValue)
        {
            // A null display value from the previous order leaves PreviousDisplayValueOnType null.
            PreviousDisplayValueOnType = previousProductionOrderAnalysisValue.GetDisplayValueOnType(NutrientValueType)?.Value;
        }

        private void SetProductAnalysisValue(AnalysisValue productAnalysisValue)
        {
            // The local unit holds the supply value for this type, not a unit. Example: supply
            // null and display 12.5 gives 12.5; supply 11 gives 11.
            var unit = productAnalysisValue.GetDisplaySupplyValueOnType(NutrientValueType);

            ProductDisplayValueOnType = unit ?? productAnalysisValue.GetDisplayValueOnType(NutrientValueType)?.Value;

            // Stores the product's supply flag separately from the row's own SupplyFromEquation.
            ProductCalculatedDisplayValueOnType = productAnalysisValue?.SupplyFromEquation;
        }

        public AnalysisDisplayValue DisplayValueOnType
        {
            get { return _displayValueOnType; }
            set
            {
                if (Equals(_displayValueOnType, value))
                    return;

                _displayValueOnType = value;
                // Raises every derived value that reads DisplayValueOnType, so bound views
                // recompute them.
                NotifyOfPropertyChange("HasValue");
                NotifyOfPropertyChange("CalculatedDisplayValueOnType");
                NotifyOfPropertyChange("VisualDifferenceAbsolute");
                NotifyOfPropertyChange("VisualDifferencePercentage");
                NotifyOfPropertyChange("DisplayValueOnType");
            }
        }

        /// <summary>
        /// Anlysis value from Product
        /// </summary>
        public double? ProductDisplayValueOnType
        {
            get { return _productDisplayValueOnType; }
            set
            {
                // Nullable.Equals treats two nulls as equal and otherwise compares the values, so
                // null to null raises nothing.
                if (Nullable.Equals(_productDisplayValueOnType, value))
                    return;

                _productDisplayValueOnType = value;
                NotifyOfPropertyChange("ProductDisplayValueOnType");
            }
        }

        public bool? ProductCalculatedDisplayValueOnType
        {
            get { return _productCalculatedDisplayValueOnType; }
            set
            {
                if (Nullable.Equals(_productCalculatedDisplayValueOnType, value))
                    return;

                _productCalculatedDisplayValueOnType = value;
                NotifyOfPropertyChange("ProductCalculatedDisplayValueOnType");
            }
        }

        public double? PreviousDisplayValueOnType
        {
            get { return _previousDisplayValueOnType; }
            set
            {
                if (Nullable.Equals(_previousDisplayValueOnType, value))
                    return;

                _previousDisplayValueOnType = value;
                NotifyOfPropertyChange("PreviousDisplayValueOnType");
            }
        }

        /// <summary>
        /// False when DisplayValueOnType is not set or its inner Value is null.
        /// </summary>
        public bool HasValue => DisplayValueOnType?.Value != null;

        public double? VisualAnalysis
        {
            get { return _visualAnalysis; }
            set
            {
                if (Nullable.Equals(_visualAnalysis, value))
                    return;

                _visualAnalysis = value;
                NotifyOfPropertyChange("VisualAnalysis");
            }
        }

        public double? VisualContributionAbsolute
        {
            get { return _visualContributionAbsolute; }
            set
            {
                if (Nullable.Equals(_visualContributionAbsolute, value))
                    return;

                _visualContributionAbsolute = value;
                NotifyOfPropertyChange("VisualContributionAbsolute");
            }
        }

        public double? VisualContributionPercentage
        {
            get { return _visualContributionPercentage; }
            set
            {
                if (Nullable.Equals(_visualContributionPercentage, value))
                    return;

                _visualContributionPercentage = value;
                NotifyOfPropertyChange("VisualContributionPercentage");
            }
        }

        public bool IsInfluencedByEnzyme
        {
            get { return _isInfluencedByEnzyme; }
            set
            {
                if (_isInfluencedByEnzyme == value)
                    return;

                _isInfluencedByEnzyme = value;
                NotifyOfPropertyChange("IsInfluencedByEnzyme");
            }
        }

        /// <summary>
        /// Copies every constraint field onto the row and returns this row for chaining. The Visual
        /// bounds raise HasConstraint, VisualTarget also raises the difference values, and
        /// IsNotEmptyOrDefault raises BlockedBySecurity.
        /// </summary>
        public ProductionOrderAnalysisRow SetNutrientConstraint(NutrientConstraint nutrientConstraint)
        {
            // Use is copied like the other fields and is not read anywhere in this class.
            Use = nutrientConstraint.Use;
            MinimumFromEquation = nutrientConstraint.MinimumFromEquation;
            VisualMinimum = nutrientConstraint.VisualMinimum;
            MaximumFromEquation = nutrientConstraint.MaximumFromEquation;
            VisualMaximum = nutrientConstraint.VisualMaximum;
            LowerLimitFromEquation = nutrientConstraint.LowerLimitFromEquation;
            VisualLowerLimit = nutrientConstraint.VisualLowerLimit;
            UpperLimitFromEquation = nutrientConstraint.UpperLimitFromEquation;
            VisualUpperLimit = nutrientConstraint.VisualUpperLimit;
            TargetFromEquation = nutrientConstraint.TargetFromEquation;
            VisualTarget = nutrientConstraint.VisualTarget;
            SubOptimal = nutrientConstraint.SubOptimal;
            IsNotEmptyOrDefault = nutrientConstraint.IsNotEmptyOrDefault;
            return this;
        }

        private bool _use;
        public bool Use
        {
            get { return _use; }
            set
            {
                if (_use == value)
                    return;

                _use = value;
                NotifyOfPropertyChange("Use");
            }
        }

        /// <summary>
        /// The FromEquation flags sit beside their Visual values; no member here reads them to
        /// choose between values.
        /// </summary>
        private bool? _minimumFromEquation;
        public bool? MinimumFromEquation
        {
            get { return _minimumFromEquation; }
            set
            {
                if (Nullable.Equals(_minimumFromEquation, value))
                    return;

                _minimumFromEquation = value;
                NotifyOfPropertyChange("MinimumFromEquation");
            }
        }

        private double? _visualMinimum;
        public double? VisualMinimum
        {
            get { return _visualMinimum; }
            set
            {
                if (Nullable.Equals(_visualMinimum, value))
                    return;

                _visualMinimum = value;
                // Each of the five Visual bound setters raises HasConstraint, since that property
                // tests all five for null.
                NotifyOfPropertyChange("HasConstraint");
                NotifyOfPropertyChange("VisualMinimum");
            }
        }

        private bool? _maximumFromEquation;
        public bool? MaximumFromEquation
        {
            get { return _maximumFromEquation; }
            set
            {
                if (Nullable.Equals(_maximumFromEquation, value))
                    return;

                _maximumFromEquation = value;
                NotifyOfPropertyChange("MaximumFromEquation");
            }
        }

        private double? _visualMaximum;
        public double? VisualMaximum
        {
            get { return _visualMaximum; }
            set
            {
                if (Nullable.Equals(_visualMaximum, value))
                    return;

                _visualMaximum = value;
                NotifyOfPropertyChange("HasConstraint");
                NotifyOfPropertyChange("VisualMaximum");
            }
        }

        private bool? _lowerLimitFromEquation;
        public bool? LowerLimitFromEquation
        {
            get { return _lowerLimitFromEquation; }
            set
            {
                if (Nullable.Equals(_lowerLimitFromEquation, value))
                    return;

                _lowerLimitFromEquation = value;
                NotifyOfPropertyChange("LowerLimitFromEquation");
            }
        }

        private double? _visualLowerLimit;
        public double? VisualLowerLimit
        {
            get { return _visualLowerLimit; }
            set
            {
                if (Nullable.Equals(_visualLowerLimit, value))
                    return;

                _visualLowerLimit = value;
                NotifyOfPropertyChange("HasConstraint");
                NotifyOfPropertyChange("VisualLowerLimit");
            }
        }

        private bool? _upperLimitFromEquation;
        public bool? UpperLimitFromEquation
        {
            get { return _upperLimitFromEquation; }
            set
            {
                if (Nullable.Equals(_upperLimitFromEquation, value))
                    return;

                _upperLimitFromEquation = value;
                NotifyOfPropertyChange("UpperLimitFromEquation");
            }
        }

        private double? _visualUpperLimit;
        public double? VisualUpperLimit
        {
            get { return _visualUpperLimit; }
            set
            {
                if (Nullable.Equals(_visualUpperLimit, value))
                    return;

                _visualUpperLimit = value;
                NotifyOfPropertyChange("HasConstraint");
                NotifyOfPropertyChange("VisualUpperLimit");
            }
        }

        private bool? _targetFromEquation;
        public bool? TargetFromEquation
        {
            get { return _targetFromEquation; }
            set
            {
                if (Nullable.Equals(_targetFromEquation, value))
                    return;

                _targetFromEquation = value;
                NotifyOfPropertyChange("TargetFromEquation");
            }
        }

        private double? _visualTarget;
        public double? VisualTarget
        {
            get { return _visualTarget; }
            set
            {
                if (Nullable.Equals(_visualTarget, value))
                    return;

                _visualTarget = value;
                NotifyOfPropertyChange("HasConstraint");
                // The target is the divisor and subtrahend of both difference values, so changing
                // it refreshes them as well.
                NotifyOfPropertyChange("VisualDifferenceAbsolute");
                NotifyOfPropertyChange("VisualDifferencePercentage");
                NotifyOfPropertyChange("VisualTarget");
            }
        }

        private bool? _supplyFromEquation;
        public bool? SupplyFromEquation
        {
            get { return _supplyFromEquation; }
            set
            {
                if (Nullable.Equals(_supplyFromEquation, value))
                    return;

                _supplyFromEquation = value;
                // This flag chooses the source of CalculatedDisplayValueOnType, so a change
                // refreshes it and both differences.
                NotifyOfPropertyChange("CalculatedDisplayValueOnType");
                NotifyOfPropertyChange("VisualDifferenceAbsolute");
                NotifyOfPropertyChange("VisualDifferencePercentage");
                NotifyOfPropertyChange("SupplyFromEquation");
            }
        }

        private double? _visualSupply;
        public double? VisualSupply
        {
            get { return _visualSupply; }
            set
            {
                if (Nullable.Equals(_visualSupply, value))
                    return;

                _visualSupply = value;
                // VisualSupply is the value shown when SupplyFromEquation is true.
                NotifyOfPropertyChange("CalculatedDisplayValueOnType");
                NotifyOfPropertyChange("VisualDifferenceAbsolute");
                NotifyOfPropertyChange("VisualDifferencePercentage");
                NotifyOfPropertyChange("VisualSupply");
            }
        }

        /// <summary>
        /// True when any one bound is set. Example: only VisualTarget = 10 gives true; all five
        /// null gives false.
        /// </summary>
        public bool HasConstraint => VisualMinimum != null || VisualMaximum != null || VisualLowerLimit != null || VisualUpperLimit != null || VisualTarget != null;

        private bool _subOptimal;
        public bool SubOptimal
        {
            get { return _subOptimal; }
            set
            {
                if (_subOptimal == value)
                    return;

                _subOptimal = value;
                NotifyOfPropertyChange("SubOptimal");
            }
        }

        private bool _isNotEmptyOrDefault;
        public bool IsNotEmptyOrDefault
        {
            get { return _isNotEmptyOrDefault; }
            set
            {
                if (_isNotEmptyOrDefault == value)
                    return;

                _isNotEmptyOrDefault = value;
                // BlockedBySecurity reads this flag, so a change refreshes it too.
                NotifyOfPropertyChange("BlockedBySecurity");
                NotifyOfPropertyChange("IsNotEmptyOrDefault");
            }
        }

        /// <summary>
        /// Only an explicit true uses VisualSupply; false or null falls back to
        /// DisplayValueOnType.Value, and a null DisplayValueOnType gives null. Example: flag null
        /// and display 8 gives 8; flag true and supply 9 gives 9.
        /// </summary>
        public double? CalculatedDisplayValueOnType => (SupplyFromEquation.HasValue && SupplyFromEquation.Value) ? VisualSupply : DisplayValueOnType?.Value;

        /// <summary>
        /// Lifted nullable subtraction gives null when either side is null. Example: calculated
        /// value 12 and target 10 give 2.
        /// </summary>
        public double? VisualDifferenceAbsolute => CalculatedDisplayValueOnType - VisualTarget;

        /// <summary>
        /// Example: a difference of 2 against a target of 10 gives 20. Null propagates, and a zero
        /// target gives Infinity or NaN from double division rather than an exception.
        /// </summary>
        public double? VisualDifferencePercentage => (VisualDifferenceAbsolute / VisualTarget) * 100;

        public override string ToString()
        {
            // Shows both key parts, matching what DomainKey is built from.
            return $"NutrientId: {NutrientId} - NutrientValueType: {NutrientValueTypeName}";
        }

        #region interface IDataErrorInfo

        /// <summary>
        /// Holds entity-level error text that SetEntityError sets; it is excluded from JSON.
        /// </summary>
        private string _error;
        [JsonIgnore]
        public string Error
        {
            get { return _error; }
            set
            {
                if (string.Equals(_error, value))
                    return;

                _error = value;
                NotifyOfPropertyChange("Error");
            }
        }

        /// <summary>
        /// Always returns null, so no column-level errors are reported; only Error carries a
        /// message.
        /// </summary>
        [JsonIgnore]
        public string this[string columnName] => null;

        #endregion

        #region interface INorrorelErrorInfo

        /// <summary>
        /// Stores the token's translated text in Error, which raises the Error change notification.
        /// </summary>
        public void SetEntityError(NorrorelTranslateToken message)
        {
            Error = message.TokenTranslatedValue;
        }

        #endregion


        #region ICanBeBlockedBySecurity

        /// <summary>
        /// True only when the nutrient's list object is blocked and the row is not marked
        /// IsNotEmptyOrDefault. Example: a blocked nutrient whose copied constraint sets
        /// IsNotEmptyOrDefault gives false. Nutrient must resolve for this member and the
        /// permission members below to work.
        /// </summary>
        [JsonIgnore]
        public bool BlockedBySecurity
        {
            get
            {
                return ((ListObject)Nutrient).BlockedBySecurity && !IsNotEmptyOrDefault;
            }
            set
            {
                // The value is derived, so assigning the current value is a no-op and any other
                // value throws NotSupportedException.
                if (BlockedBySecurity == value)
                    return;

                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Forwarded from the nutrient's list object; the setter follows the same no-op-or-throw
        /// rule as BlockedBySecurity.
        /// </summary>
        [JsonIgnore]
        public EntityPermission Permission
        {
            get { return ((ListObject)Nutrient).Permission; }
            set
            {
                if (Permission == value)
                    return;

                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The three permission flags are read straight from the nutrient's list object, and the
        /// NutrientId setter raises their notifications.
        /// </summary>
        [JsonIgnore]
        public bool HasReadPermission => ((ListObject)Nutrient).HasReadPermission;

        [JsonIgnore]
        public bool HasUpdatePermission => ((ListObject)Nutrient).HasUpdatePermission;

        [JsonIgnore]
        public bool HasDeletePermission => ((ListObject)Nutrient).HasDeletePermission;

        /// <summary>
        /// The row colours are plain notifying values for display; they are excluded from JSON.
        /// </summary>
        private NorrorelColor _rowColor;
        [JsonIgnore]
        public NorrorelColor RowColor
        {
            get { return _rowColor; }
            set
            {
                if (Equals(_rowColor, value))
                    return;

                _rowColor = value;
                NotifyOfPropertyChange("RowColor");
            }
        }

        private NorrorelColor _alternateRowColor;
        [JsonIgnore]
        public NorrorelColor AlternateRowColor
        {
            get { return _alternateRowColor; }
            set
            {
                if (Equals(_alternateRowColor, value))
                    return;

                _alternateRowColor = value;
                NotifyOfPropertyChange("AlternateRowColor");
            }
        }

        #endregion

    }
}
