/*
 * Describes how one nutrient is set up for one animal type: its units, decimal limits, rounding,
 * thresholds, guaranteed deviation bounds, print options and row colours. Each setter returns
 * early when the value is unchanged. Otherwise it stores the value and raises change notifications
 * for the property and for the derived properties that read it, such as the unit or nutrient
 * objects looked up by id. The domain key combines the animal type, the nutrient and an instance
 * number, so the same nutrient can appear more than once for an animal type. Members marked
 * JsonIgnore are derived or held only in memory and are not written to the blob.
 */
using System;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.Attributes;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Newtonsoft.Json;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Blobs
{
    public class PerSelectedAnimalTypeValue : BasePerSelectedAnimalTypeValue, IHasNutrient, IHasNullableUnit
    , IHasCustomRowColor
    {
        #region Variables

        private int _nutrientId;
        private int _animalTypeNutrientInstance;
        private int? _unitId;
        private int? _volumeUnitId;
        private int? _absoluteUnitId;
        /// <summary>
        /// The decimal limits are kept as plain uint fields even though their properties are
        /// nullable, so a stored limit always has a number.
        /// </summary>
        private uint _minDecimals;
        private uint _maxDecimals;
        private string _roundingFactor;
        private double? _threshold;
        private double? _visualThreshold;
        private int? _unitSystemId;
        private bool _printValue;
        private bool _printBold;
        private double? _minimumGuaranteedDeviation;
        private double? _visualMinimumGuaranteedDeviation;
        private double? _maximumGuaranteedDeviation;
        private double? _visualMaximumGuaranteedDeviation;
        private string _guaranteedDeviationTypeName;
        private int? _altThresholdNutrientId;
        private MultiLanguageText _textToPrint;
        private bool _duplicateErrors;
        private NorrorelColor _rowColor;
        private NorrorelColor _alternateRowColor;

        #endregion

        #region Properties

        /// <summary>
        /// Not serialized, because it is rebuilt from the key fields on every read.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey
        {
            // Changing NutrientId or AnimalTypeNutrientInstance changes this key, which is why
            // both of those setters notify DomainKey.
            get { return CreateDomainKey(AnimalTypeId, NutrientId, AnimalTypeNutrientInstance); }
        }

        /// <summary>
        /// The short JSON names keep the blob compact. Renaming one would stop data that was
        /// already serialized from mapping onto its property.
        /// </summary>
        [JsonProperty(PropertyName = "NId")]
        [ProtectedField][DatabaseField][RequiredField][DomainKeyField(2)]
        public int NutrientId
        {
            get { return _nutrientId; }
            set
            {
                if (_nutrientId == value) return;
                _nutrientId = value;
                // Every derived member that reads NutrientId is notified before the property
                // itself: the key, the looked-up nutrient, EntityId and the formatter.
                this.NotifyOfPropertyChange(nameof(this.DomainKey));
                this.NotifyOfPropertyChange(nameof(this.Nutrient));
                this.NotifyOfPropertyChange(nameof(this.EntityId));
                this.NotifyOfPropertyChange(nameof(this.NutrientDisplayFormatter));
                this.NotifyOfPropertyChange(nameof(this.NutrientId));
            }
        }

        /// <summary>
        /// Tells apart several entries for the same animal type and nutrient.
        /// GetNextAnimalTypeNutrientInstance in the collection yields the next free number for a
        /// pair.
        /// </summary>
        [JsonProperty(PropertyName = "ATNI")]
        [ProtectedField][DatabaseField][RequiredField][DomainKeyField(3)]
        public int AnimalTypeNutrientInstance
        {
            get { return _animalTypeNutrientInstance; }
            set
            {
                if (_animalTypeNutrientInstance == value) return;
                _animalTypeNutrientInstance = value;
                this.NotifyOfPropertyChange(nameof(this.DomainKey));
                this.NotifyOfPropertyChange(nameof(this.AnimalTypeNutrientInstance));
            }
        }

        [JsonIgnore]
        public ListNutrient Nutrient
        {
            get
            {
                // Looked up through the base list on every read rather than stored in this class,
                // so it follows NutrientId as soon as the id changes.
                return base.GetListObject<ListNutrient>(this.NutrientId);
            }
        }

        [JsonProperty(PropertyName = "UId")]
        [DatabaseField]
        public int? UnitId
        {
            get { return _unitId; }
            set
            {
                // Nullable Equals treats two nulls as equal, so clearing a unit that is already
                // empty raises no notification. The unit object is notified because it is looked
                // up from this id.
                if (_unitId.Equals(value)) return;
                _unitId = value;
                this.NotifyOfPropertyChange(nameof(this.Unit));
                this.NotifyOfPropertyChange(nameof(this.UnitId));
            }
        }

        [JsonIgnore][FieldToken("Field_Unit")]
        public ListUnit Unit
        {
            get
            {
                // The unit, volume unit and absolute unit properties work alike: each passes its
                // nullable id, including null, to the same list lookup.
                return base.GetListObject<ListUnit>(this.UnitId);
            }
        }

        [JsonProperty(PropertyName = "VUId")]
        [DatabaseField]
        public int? VolumeUnitId
        {
            get { return _volumeUnitId; }
            set
            {
                if (_volumeUnitId.Equals(value)) return;
                _volumeUnitId = value;
                this.NotifyOfPropertyChange(nameof(this.VolumeUnit));
                this.NotifyOfPropertyChange(nameof(this.VolumeUnitId));
            }
        }

        [JsonIgnore][FieldToken("Field_VolumeUnit")]
        public ListUnit VolumeUnit
        {
            get
            {
                return base.GetListObject<ListUnit>(this.VolumeUnitId);
            }
        }

        [JsonProperty(PropertyName = "AUId")]
        [DatabaseField]
        public int? AbsoluteUnitId
        {
            get { return _absoluteUnitId; }
            set
            {
                if (_absoluteUnitId.Equals(value)) return;
                _absoluteUnitId = value;
                this.NotifyOfPropertyChange(nameof(this.AbsoluteUnit));
                this.NotifyOfPropertyChange(nameof(this.AbsoluteUnitId));
            }
        }

        [JsonIgnore][FieldToken("Field_AbsoluteUnit")]
        public ListUnit AbsoluteUnit
        {
            get
            {
                return base.GetListObject<ListUnit>(this.AbsoluteUnitId);
            }
        }

        [JsonProperty(PropertyName = "Min")]
        [DatabaseField][FieldToken("Field_MinDecimals")]
        public uint? MinDecimals
        {
            // The getter wraps the stored uint, so it never returns null.
            get { return _minDecimals; }
            set
            {
                if (this.MinDecimals.Equals(value)) return;
                // A null assignment is stored as 0, so afterwards the getter reports 0, not null.
                _minDecimals = value.GetValueOrDefault();
                this.NotifyOfPropertyChange(nameof(this.MinDecimals));
            }
        }

        [JsonProperty(PropertyName = "Max")]
        [DatabaseField][FieldToken("Field_MaxDecimals")]
        public uint? MaxDecimals
        {
            get { return _maxDecimals; }
            set
            {
                // Works the same way as MinDecimals: null becomes 0 in the field.
                if (this.MaxDecimals.Equals(value)) return;
                _maxDecimals = value.GetValueOrDefault();
                this.NotifyOfPropertyChange(nameof(this.MaxDecimals));
            }
        }

        [JsonProperty(PropertyName = "RF")]
        [DatabaseField][FieldToken("Field_RoundingFactor")]
        public string RoundingFactor
        {
            get { return _roundingFactor; }
            set
            {
                // Compared without regard to case, so a value that differs only in letter case is
                // ignored and the old spelling is kept.
                if (string.Equals(_roundingFactor, value, StringComparison.OrdinalIgnoreCase)) return;
                _roundingFactor = value;
                this.NotifyOfPropertyChange(nameof(this.RoundingFactor));
            }
        }

        [JsonProperty(PropertyName = "TRH")]
        [DatabaseField][FieldToken("Field_Threshold")]
        public double? Threshold
        {
            get { return _threshold; }
            set
            {
                if (_threshold.Equals(value)) return;
                _threshold = value;
                this.NotifyOfPropertyChange((nameof(this.Threshold)));
            }
        }

        /// <summary>
        /// Unlike Threshold, this value carries a JSON name but no DatabaseField marker.
        /// </summary>
        [JsonProperty(PropertyName = "VTRH")]
        public double? VisualThreshold
        {
            get { return _visualThreshold; }
            set
            {
                if (_visualThreshold.Equals(value)) return;
                _visualThreshold = value;
                this.NotifyOfPropertyChange((nameof(this.VisualThreshold)));
            }
        }

        [JsonProperty(PropertyName = "USI")]
        public int? UnitSystemId
        {
            get { return _unitSystemId; }
            set
            {
                if (_unitSystemId.Equals(value)) return;
                _unitSystemId = value;
                // The formatter is obtained through the unit system, so a new unit system id can
                // yield a different formatter and must notify it.
                this.NotifyOfPropertyChange(nameof(this.NutrientDisplayFormatter));
                this.NotifyOfPropertyChange(nameof(this.UnitSystemId));
            }
        }

        [JsonProperty(PropertyName = "PV")]
        [DatabaseField]
        public bool PrintValue
        {
            get { return _printValue; }
            set
            {
                if (_printValue == value) return;
                _printValue = value;
                this.NotifyOfPropertyChange(nameof(this.PrintValue));
            }
        }

        [JsonProperty(PropertyName = "PB")]
        [DatabaseField]
        public bool PrintBold
        {
            get { return _printBold; }
            set
            {
                if (_printBold == value) return;
                _printBold = value;
                this.NotifyOfPropertyChange(nameof(this.PrintBold));
            }
        }

        [DatabaseField, JsonProperty(PropertyName = "MinGD")]
        public double? MinimumGuaranteedDeviation
        {
            get { return _minimumGuaranteedDeviation; }
            set
            {
                if (_minimumGuaranteedDeviation.Equals(value)) return;
                _minimumGuaranteedDeviation = value;
                // HasDeviation depends on both bounds, so this setter and the maximum setter both
                // notify it.
                this.NotifyOfPropertyChange(nameof(this.HasDeviation));
                this.NotifyOfPropertyChange(nameof(this.MinimumGuaranteedDeviation));
            }
        }

        public double? VisualMinimumGuaranteedDeviation
        {
            get { return _visualMinimumGuaranteedDeviation; }
            set
            {
                if (_visualMinimumGuaranteedDeviation.Equals(value)) return;
                _visualMinimumGuaranteedDeviation = value;
                this.NotifyOfPropertyChange(nameof(this.VisualMinimumGuaranteedDeviation));
            }
        }

        [DatabaseField, JsonProperty(PropertyName = "MaxGD")]
        public double? MaximumGuaranteedDeviation
        {
            get { return _maximumGuaranteedDeviation; }
            set
            {
                if (_maximumGuaranteedDeviation.Equals(value)) return;
                _maximumGuaranteedDeviation = value;
                this.NotifyOfPropertyChange(nameof(this.HasDeviation));
                this.NotifyOfPropertyChange(nameof(this.MaximumGuaranteedDeviation));
            }
        }

        public double? VisualMaximumGuaranteedDeviation
        {
            get { return _visualMaximumGuaranteedDeviation; }
            set
            {
                if (_visualMaximumGuaranteedDeviation.Equals(value)) return;
                _visualMaximumGuaranteedDeviation = value;
                this.NotifyOfPropertyChange(nameof(this.VisualMaximumGuaranteedDeviation));
            }
        }

        [JsonIgnore]
        public bool HasDeviation
        {
            // True when at least one bound is set. For example, a minimum of 2 with no maximum
            // gives true. The visual bounds play no part.
            get { return MinimumGuaranteedDeviation.HasValue || MaximumGuaranteedDeviation.HasValue; }
        }

        [DatabaseField, JsonProperty(PropertyName = "GDT")]
        public string GuaranteedDeviationTypeName
        {
            get { return _guaranteedDeviationTypeName; }
            set
            {
                if (string.Equals(_guaranteedDeviationTypeName, value, StringComparison.OrdinalIgnoreCase)) return;
                _guaranteedDeviationTypeName = value;
                // The enum view is read from this name, so it is notified along with the name.
                this.NotifyOfPropertyChange(nameof(this.GuaranteedDeviationType));
                this.NotifyOfPropertyChange(nameof(this.GuaranteedDeviationTypeName));
            }
        }

        [JsonIgnore]
        public GuaranteedDeviationType GuaranteedDeviationType
        {
            get
            {
                // A null or empty name falls back to Absolute. Otherwise the name is resolved
                // through GetByName on each read.
                return GuaranteedDeviationTypeName.IsNotNullOrEmpty()
                    ? GuaranteedDeviationType.GetByName(GuaranteedDeviationTypeName) : Bestmix.Domain.NorrorelEnums.GuaranteedDeviationType.Absolute;
            }
            set
            {
                // Compared with the derived value, so assigning Absolute while the name is empty
                // does nothing, because the getter already reports Absolute.
                if (object.Equals(this.GuaranteedDeviationType, value)) return;
                // Only the name is stored. The name setter raises its own notifications, and the
                // type is then read back from that name.
                this.GuaranteedDeviationTypeName = value.Name;
                this.NotifyOfPropertyChange(nameof(this.GuaranteedDeviationType));
            }
        }

        [JsonProperty(PropertyName = "ATNId")]
        [DatabaseField]
        public int? AltThresholdNutrientId
        {
            get { return _altThresholdNutrientId; }
            set
            {
                if (_altThresholdNutrientId.Equals(value)) return;
                _altThresholdNutrientId = value;
                this.NotifyOfPropertyChange(nameof(this.AltThresholdNutrient));
                this.NotifyOfPropertyChange(nameof(this.AltThresholdNutrientId));
            }
        }

        [JsonIgnore]
        public ListNutrient AltThresholdNutrient
        {
            get
            {
                return base.GetListObject<ListNutrient>(this.AltThresholdNutrientId);
            }
        }

        [JsonProperty(PropertyName = "TTP")]
        [DatabaseField]
        public MultiLanguageText TextToPrint
        {
            get { return _textToPrint; }
            set
            {
                if (_textToPrint == value) return;
                _textToPrint = value;
                this.NotifyOfPropertyChange(nameof(this.TextToPrint));
            }
        }

        /// <summary>
        /// Mirrors NutrientId, which is why the NutrientId setter notifies EntityId.
        /// </summary>
        [JsonIgnore]
        public int EntityId => this.NutrientId;

        #endregion

        #region Methods
        
        public override string ToString()
        {
            // Shows the description of the nutrient looked up by NutrientId, so the result depends
            // on that lookup.
            return this.Nutrient.DescriptionOrNoDescription;
        }

        [JsonIgnore]
        public NutrientDisplayFormatter NutrientDisplayFormatter
        {
            get
            {
                // The null-conditional call gives null when no unit system is found for
                // UnitSystemId. Otherwise the unit system supplies the formatter for this
                // nutrient.
                return base.GetListObject<ListUnitSystem>(this.UnitSystemId)?.GetFormatter(this.NutrientId);
            }
        }

        /// <summary>
        /// Not serialized: this flag and the two row colours below live only while the object is in
        /// memory.
        /// </summary>
        [JsonIgnore]
        public bool DuplicateErrors
        {
            get { return _duplicateErrors; }
            set
            {
                if (_duplicateErrors == value) return;
                _duplicateErrors = value;
                this.NotifyOfPropertyChange(nameof(this.DuplicateErrors));
            }
        }

        [JsonIgnore]
        public NorrorelColor RowColor
        {
            get { return _rowColor; }
            set
            {
                // The static object.Equals handles a null colour on either side before it compares
                // values.
                if (object.Equals(_rowColor, value)) return;
                _rowColor = value;
                this.NotifyOfPropertyChange(nameof(this.RowColor));
            }
        }

        [JsonIgnore]
        public NorrorelColor AlternateRowColor
        {
            get { return _alternateRowColor; }
            set
            {
                if (object.Equals(_alternateRowColor, value)) return;
                _alternateRowColor = value;
                this.NotifyOfPropertyChange(nameof(this.AlternateRowColor));
            }
        }
        #endregion
    }
}
