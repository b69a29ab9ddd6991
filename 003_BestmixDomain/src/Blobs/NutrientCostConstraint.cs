/*
 * Stores, for one nutrient and one constraint type name, four limit values, each paired with a
 * visual value, plus an optional currency id and a Use flag. The constraint type name and nutrient
 * id together form DomainKey, which the owning collection uses to find an entry. Each setter
 * ignores unchanged values. Otherwise it raises notifications for its own property and for values
 * computed from it, such as DomainKey, Nutrient, ConstraintType or IsNotEmptyOrDefault. Short
 * JsonProperty names such as DMin and VDMin are the keys in serialized form.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public sealed partial class NutrientCostConstraint : BlobValue, ICostConstraint
    {
        private int _nutrientId;
        private string _constraintTypeName;
        private double? _deviationMinimum;
        private double? _visualDeviationMinimum;
        private double? _deviationMaximum;
        private double? _visualDeviationMaximum;
        private double? _maximalCostMinimum;
        private double? _visualMaximalCostMinimum;
        private double? _maximalCostMaximum;
        private double? _visualMaximalCostMaximum;
        private int? _currencyId;
        private bool _use;


        /// <summary>
        /// Leaves NutrientId at 0, ConstraintTypeName null and Use false. Unlike the other
        /// constructor, it does not switch Use on.
        /// </summary>
        public NutrientCostConstraint()
        {
        }

        /// <summary>
        /// A constraint created for a nutrient starts with Use set to true.
        /// NutrientCostConstraintCollection.Find also calls this constructor, only to obtain a key.
        /// </summary>
        public NutrientCostConstraint(int nutrientId, string constraintTypeName)
        {
            NutrientId = nutrientId;
            ConstraintTypeName = constraintTypeName;
            Use = true;
        }

        /// <summary>
        /// The type name comes first, then the nutrient id, matching the DomainKeyField order 1 and
        /// 2 on the two properties. NutrientDeviation builds its key the same way.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => OverwritableObject.CreateDomainKey(ConstraintTypeName, NutrientId);

        [ProtectedField]
        [DomainKeyField(2)]
        [JsonProperty("Id")]
        [RequiredField]
        [DatabaseField]
        [FieldToken("Field_Nutrient")]
        public int NutrientId
        {
            get
            {
                return _nutrientId;
            }
            // DomainKey and Nutrient are both derived from the id, so their notifications are
            // raised before the one for NutrientId itself.
            set
            {
                if (_nutrientId == value)
                {
                    return;
                }
                _nutrientId = value;
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => Nutrient);
                NotifyOfPropertyChange(() => NutrientId);
            }
        }

        /// <summary>
        /// Looked up again on every read rather than cached, which is why the NutrientId setter
        /// announces a change to Nutrient.
        /// </summary>
        [JsonIgnore]
        public ListNutrient Nutrient => GetListObject<ListNutrient>(NutrientId, true);

        [JsonProperty("CT")]
        [ProtectedField]
        [DomainKeyField(1)]
        [DatabaseField]
        [FieldToken("Field_ConstraintType")]
        public string ConstraintTypeName
        {
            get
            {
                return _constraintTypeName;
            }
            // Changing the name changes both DomainKey and the resolved ConstraintType, so both
            // are announced along with ConstraintTypeName.
            set
            {
                if (_constraintTypeName == value)
                {
                    return;
                }
                _constraintTypeName = value;
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => ConstraintType);
                NotifyOfPropertyChange(() => ConstraintTypeName);
            }
        }

        /// <summary>
        /// Resolved from the stored name on each read. Only the name is serialized and marked
        /// DatabaseField; this property is JsonIgnore.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaNutrientValueType ConstraintType => BestmixFormulaNutrientValueType.GetByName(ConstraintTypeName);

        /// <summary>
        /// Only the four database-backed limits count: the entry is empty while none of them has a
        /// value.
        /// </summary>
        [JsonIgnore]
        public bool IsNotEmptyOrDefault => DeviationMinimum.HasValue || DeviationMaximum.HasValue || MaximalCostMinimum.HasValue || MaximalCostMaximum.HasValue;

        /// <summary>
        /// Setting any of the four DatabaseField limits can flip IsNotEmptyOrDefault, so each of
        /// those setters announces it. The visual values, CurrencyId and Use do not. For example,
        /// an entry with only CurrencyId set still counts as empty and is dropped by WithoutEmpty.
        /// </summary>
        [JsonProperty("DMin")]
        [DatabaseField]
        public double? DeviationMinimum
        {
            get
            {
                return _deviationMinimum;
            }
            set
            {
                if (Equals(_deviationMinimum, value))
                {
                    return;
                }
                _deviationMinimum = value;
                NotifyOfPropertyChange(() => IsNotEmptyOrDefault);
                NotifyOfPropertyChange(() => DeviationMinimum);
            }
        }

        /// <summary>
        /// Serialized as VDMin but carries no DatabaseField attribute, unlike DeviationMinimum. The
        /// same holds for the other visual values below.
        /// </summary>
        [JsonProperty("VDMin")]
        public double? VisualDeviationMinimum
        {
            get
            {
                return _visualDeviationMinimum;
            }
            set
            {
                if (Equals(_visualDeviationMinimum, value))
                {
                    return;
                }
                _visualDeviationMinimum = value;
                NotifyOfPropertyChange(() => VisualDeviationMinimum);
            }
        }

        [JsonProperty("DMax")]
        [DatabaseField]
        public double? DeviationMaximum
        {
            get
            {
                return _deviationMaximum;
            }
            set
            {
                if (Equals(_deviationMaximum, value))
                {
                    return;
                }
                _deviationMaximum = value;
                NotifyOfPropertyChange(() => IsNotEmptyOrDefault);
                NotifyOfPropertyChange(() => DeviationMaximum);
            }
        }

        [JsonProperty("VDMax")]
        public double? VisualDeviationMaximum
        {
            get
            {
                return _visualDeviationMaximum;
            }
            set
            {
                if (Equals(_visualDeviationMaximum, value))
                {
                    return;
                }
                _visualDeviationMaximum = value;
                NotifyOfPropertyChange(() => VisualDeviationMaximum);
            }
        }

        /// <summary>
        /// A value here alone, with both deviation limits null, is enough to make the entry count
        /// as non-empty.
        /// </summary>
        [JsonProperty("MCMin")]
        [DatabaseField]
        public double? MaximalCostMinimum
        {
            get
            {
                return _maximalCostMinimum;
            }
            set
            {
                if (Equals(_maximalCostMinimum, value))
                {
                    return;
                }
                _maximalCostMinimum = value;
                NotifyOfPropertyChange(() => IsNotEmptyOrDefault);
                NotifyOfPropertyChange(() => MaximalCostMinimum);
            }
        }

        [JsonProperty("VMCMin")]
        public double? VisualMaximalCostMinimum
        {
            get
            {
                return _visualMaximalCostMinimum;
            }
            set
            {
                if (Equals(_visualMaximalCostMinimum, value))
                {
                    return;
                }
                _visualMaximalCostMinimum = value;
                NotifyOfPropertyChange(() => VisualMaximalCostMinimum);
            }
        }

        [JsonProperty("MCMax")]
        [DatabaseField]
        public double? MaximalCostMaximum
        {
            get
            {
                return _maximalCostMaximum;
            }
            set
            {
                if (Equals(_maximalCostMaximum, value))
                {
                    return;
                }
                _maximalCostMaximum = value;
                NotifyOfPropertyChange(() => IsNotEmptyOrDefault);
                NotifyOfPropertyChange(() => MaximalCostMaximum);
            }
        }

        [JsonProperty("VMCMax")]
        public double? VisualMaximalCostMaximum
        {
            get
            {
                return _visualMaximalCostMaximum;
            }
            set
            {
                if (Equals(_visualMaximalCostMaximum, value))
                {
                    return;
                }
                _visualMaximalCostMaximum = value;
                NotifyOfPropertyChange(() => VisualMaximalCostMaximum);
            }
        }

        /// <summary>
        /// Compared with the lifted == on int?, which gives the same result as Equals here: null
        /// equals null, and null differs from any number.
        /// </summary>
        [DatabaseField]
        [JsonProperty("C")]
        public int? CurrencyId
        {
            get
            {
                return _currencyId;
            }
            set
            {
                if (_currencyId == value)
                {
                    return;
                }
                _currencyId = value;
                NotifyOfPropertyChange(() => CurrencyId);
            }
        }

        /// <summary>
        /// Not part of the emptiness check, so an entry with Use true but no limits is still
        /// dropped by WithoutEmpty.
        /// </summary>
        [JsonProperty("Use")]
        [DatabaseField]
        [FieldToken("Field_Use")]
        public bool Use
        {
            get
            {
                return _use;
            }
            set
            {
                if (_use == value)
                {
                    return;
                }
                _use = value;
                NotifyOfPropertyChange(() => Use);
            }
        }
    }
}
