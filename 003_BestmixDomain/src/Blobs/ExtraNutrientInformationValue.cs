/*
 * Describes one extra item of nutrient information: a nutrient, a constraint type and an
 * information property, which together form the entry's domain key, plus two display flags and a
 * sort sequence. The two names are stored as strings and resolved on each read to
 * BestmixFormulaNutrientValueType and BestmixNutrientConstraintProperty objects, and the nutrient
 * and unit system are looked up by id. UnitDescription and the display text are computed from
 * these, so each key setter raises the derived properties it feeds. A companion equality comparer
 * treats two entries as equal when the same three key parts match and ignores the sequence and
 * flags.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// IHasSequence is met by the Sequence property, which is stored but plays no part in the key
    /// or the comparer.
    /// </summary>
    public class ExtraNutrientInformationValue : BlobValue, IHasSequence
    {
        #region DomainKey

        /// <summary>
        /// Three DomainKeyField parts in order: nutrient id, constraint type name, information
        /// property name. Two entries that differ only in ShowType, Additional or Sequence share a
        /// key.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(NutrientId, ConstraintTypeName, InformationPropertyName);
        
        #endregion

        #region NutrientId

        private int _nutrientId;

        [JsonProperty("Id")]
        [ProtectedField]
        [DomainKeyField(1)]
        [RequiredField]
        [DatabaseField]
        [FieldToken("Field_Nutrient")]
        public int NutrientId
        {
            get => _nutrientId;
            set
            {
                if (_nutrientId == value)
                {
                    return;
                }

                _nutrientId = value;

                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => Nutrient);
                // DisplayValue and ListViewDisplayValue include the nutrient's text, and EntityId
                // mirrors NutrientId, so all of them are raised again.
                NotifyOfPropertyChange(() => DisplayValue);
                NotifyOfPropertyChange(() => ListViewDisplayValue);
                NotifyOfPropertyChange(() => NutrientDisplayFormatter);
                NotifyOfPropertyChange(() => UnitDescription);
                NotifyOfPropertyChange(() => EntityId);
                NotifyOfPropertyChange(() => NutrientId);
            }
        }

        [JsonIgnore]
        public ListNutrient Nutrient => GetListObject<ListNutrient>(NutrientId);

        #endregion

        #region ConstraintTypeName

        private string _constraintTypeName;

        [JsonProperty("CT")]
        [ProtectedField]
        [DomainKeyField(2)]
        [DatabaseField]
        [FieldToken("Field_ConstraintType")]
        public string ConstraintTypeName
        {
            get => _constraintTypeName;
            set
            {
                if (_constraintTypeName == value)
                {
                    return;
                }

                _constraintTypeName = value;

                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => ConstraintType);
                NotifyOfPropertyChange(() => DisplayValue);
                NotifyOfPropertyChange(() => ListViewDisplayValue);
                // UnitDescription branches on the constraint type name, so it must refresh when
                // the name changes.
                NotifyOfPropertyChange(() => UnitDescription);
                NotifyOfPropertyChange(() => ConstraintTypeName);
            }
        }

        /// <summary>
        /// Resolved by name on each read; nothing is cached.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaNutrientValueType ConstraintType => BestmixFormulaNutrientValueType.GetByName(ConstraintTypeName);

        #endregion

        #region InformationPropertyName

        private string _informationPropertyName;

        [JsonProperty("IPN")]
        [ProtectedField]
        [DomainKeyField(3)]
        [DatabaseField]
        [FieldToken("Value")]
        [EnumNameField(nameof(InformationProperty))]
        public string InformationPropertyName
        {
            get => _informationPropertyName;
            set
            {
                if (_informationPropertyName == value)
                {
                    return;
                }

                _informationPropertyName = value;

                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => InformationProperty);
                NotifyOfPropertyChange(() => DisplayValue);
                NotifyOfPropertyChange(() => ListViewDisplayValue);
                NotifyOfPropertyChange(() => InformationPropertyName);
            }
        }

        [JsonIgnore]
        public BestmixNutrientConstraintProperty InformationProperty => BestmixNutrientConstraintProperty.GetByName(InformationPropertyName);

        #endregion

        #region NutrientDisplayFormatter

        private int? _unitSystemId;

        public int? UnitSystemId
        {
            get => _unitSystemId;
            set
            {
                if (_unitSystemId == value)
                {
                    return;
                }

                _unitSystemId = value;
                NotifyOfPropertyChange(() => NutrientDisplayFormatter);
                NotifyOfPropertyChange(() => UnitDescription);
                NotifyOfPropertyChange(() => UnitSystemId);
            }
        }

        /// <summary>
        /// The formatter comes from the unit system chosen by UnitSystemId and is keyed by
        /// NutrientId, so the setters of both ids raise it.
        /// </summary>
        [JsonIgnore]
        public NutrientDisplayFormatter NutrientDisplayFormatter =>
            GetListObject<ListUnitSystem>(UnitSystemId).GetFormatter(NutrientId);


        #endregion

        #region UnitDescription

        [JsonIgnore]
        public string UnitDescription
        {
            get
            {
                // Absolute uses the absolute unit, OnVolume uses the volume base unit, and every
                // other name, null included, uses the weight base unit. For example, a name equal
                // to OnVolume's Name returns the VolumeBaseUnit's DescriptionOrNoDescription, or
                // null if that unit is null.
                if (ConstraintTypeName == BestmixFormulaNutrientValueType.Absolute.Name)
                {
                    return NutrientDisplayFormatter.AbsoluteUnit?.DescriptionOrNoDescription;
                }

                if (ConstraintTypeName == BestmixFormulaNutrientValueType.OnVolume.Name)
                {
                    return NutrientDisplayFormatter.VolumeBaseUnit?.DescriptionOrNoDescription;
                }

                return NutrientDisplayFormatter.WeightBaseUnit?.DescriptionOrNoDescription;
            }
        }

        #endregion

        #region ShowType

        /// <summary>
        /// Display flag that, like Additional and Sequence, is stored but is not part of the key.
        /// </summary>
        private bool _showType;

        [JsonProperty("ST")]
        [DatabaseField]
        [FieldToken("Field_ShowType")]
        public bool ShowType
        {
            get => _showType;
            set
            {
                if (_showType == value)
                {
                    return;
                }

                _showType = value;
                NotifyOfPropertyChange(() => ShowType);
            }
        }
        #endregion

        #region Additional

        private bool _additional;

        [JsonProperty("A")]
        [DatabaseField]
        [FieldToken("Field_Additional")]
        public bool Additional
        {
            get => _additional;
            set
            {
                if (_additional == value)
                {
                    return;
                }

                _additional = value;
                NotifyOfPropertyChange(() => Additional);
            }
        }

        #endregion

        #region Sequence

        private int _sequence;

        [JsonProperty("Seq")]
        [DatabaseField]
        public int Sequence
        {
            get => _sequence;
            set
            {
                if (_sequence == value)
                {
                    return;
                }

                _sequence = value;
                NotifyOfPropertyChange(() => Sequence);
            }
        }

        #endregion

        #region ExtraNutrientInformationValue

        /// <summary>
        /// Mirrors NutrientId for the comparer, which is why the NutrientId setter raises it.
        /// </summary>
        [JsonIgnore]
        public int EntityId => NutrientId;

        /// <summary>
        /// Joins the nutrient, constraint type and information property texts in key order with " -
        /// "; the nutrient's DisplayValue is read through its ListObject base type.
        /// </summary>
        public override string DisplayValue => $"{((ListObject)Nutrient).DisplayValue} - {ConstraintType.DisplayValue} - {InformationProperty.DisplayValue}";

        [JsonIgnore]
        public string ListViewDisplayValue => DisplayValue;

        /// <summary>
        /// Single shared instance for matching entries by their key parts rather than by reference.
        /// </summary>
        public static readonly ExtraNutrientInformationValueComparer CustomValueComparer = new ExtraNutrientInformationValueComparer();

        #endregion
    }

    public class ExtraNutrientInformationValueComparer : IEqualityComparer<ExtraNutrientInformationValue>
    {
        #region Implementation of IEqualityComparer<in ExtraNutrientInformationValue>

        /// <summary>
        /// The same reference, including two nulls, is equal and exactly one null is unequal;
        /// otherwise EntityId and both names must match, with names compared ordinally by
        /// string.Equals.
        /// </summary>
        public bool Equals(ExtraNutrientInformationValue x, ExtraNutrientInformationValue y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (ReferenceEquals(x, null)) return false;
            if (ReferenceEquals(y, null)) return false;

            return x.EntityId == y.EntityId && string.Equals(x.ConstraintTypeName, y.ConstraintTypeName) && string.Equals(x.InformationPropertyName, y.InformationPropertyName);
        }

        public int GetHashCode(ExtraNutrientInformationValue nutrientInformationValue)
        {
            if (ReferenceEquals(nutrientInformationValue, null))
            {
                return 0;
            }

            // A null name hashes to 0, and the three parts are XORed, so EntityId 7 with both
            // names null gives 7. Entries equal under Equals share all three parts and so always
            // get equal hashes.
            var hashProjectName = nutrientInformationValue.ConstraintTypeName == null ? 0 : nutrientInformationValue.ConstraintTypeName.GetHashCode();
            var hashCode = nutrientInformationValue.InformationPropertyName == null ? 0 : nutrientInformationValue.InformationPropertyName.GetHashCode();
            return nutrientInformationValue.EntityId ^ hashProjectName ^ hashCode;
        }

        #endregion
    }
}
