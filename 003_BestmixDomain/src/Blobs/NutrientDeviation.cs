/*
 * Stores, for one nutrient and one constraint type name, a deviation type name plus a lower and an
 * upper deviation limit, each limit paired with a visual value. Each setter skips unchanged values
 * and otherwise notifies for its own property and for the properties computed from it. Both
 * constructors set the deviation type to Absolute. IsNotEmptyOrDefault treats Absolute with no
 * limits as the empty state, which NutrientDeviationCollection.WithoutEmpty filters out. DomainKey
 * is formed from the constraint type name and nutrient id, in the same way as for
 * NutrientCostConstraint.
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
    public class NutrientDeviation : BlobValue
    {
        private int _nutrientId;
        private string _constraintTypeName;
        private string _deviationTypeName;
        private double? _deviationMinimum;
        private double? _visualDeviationMinimum;
        private double? _deviationMaximum;
        private double? _visualDeviationMaximum;

        /// <summary>
        /// Absolute is the default that IsNotEmptyOrDefault compares against, so a freshly created
        /// deviation counts as empty.
        /// </summary>
        public NutrientDeviation()
        {
            DeviationTypeName = BestmixNutrientDeviationType.Absolute.Name;
        }

        /// <summary>
        /// There is no Use flag to switch on here. Only the two key parts and the default deviation
        /// type are set.
        /// </summary>
        public NutrientDeviation(int nutrientId, string constraintTypeName)
        {
            NutrientId = nutrientId;
            ConstraintTypeName = constraintTypeName;
            DeviationTypeName = BestmixNutrientDeviationType.Absolute.Name;
        }

        /// <summary>
        /// The type name comes first and the nutrient id second, matching the DomainKeyField order
        /// on ConstraintTypeName and NutrientId.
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
            // DomainKey and Nutrient are computed from the id, so both are announced along with
            // NutrientId.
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
        /// Fetched again on every read, which is why the NutrientId setter raises a notification
        /// for it.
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
            // Changing the name alters both DomainKey and the resolved ConstraintType, so all
            // three notifications are raised.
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

        [JsonIgnore]
        public BestmixFormulaNutrientValueType ConstraintType => BestmixFormulaNutrientValueType.GetByName(ConstraintTypeName);

        /// <summary>
        /// This value is part of the emptiness rule. Any name other than Absolute's makes the entry
        /// count as set even with no limits, which is why the setter also announces
        /// IsNotEmptyOrDefault.
        /// </summary>
        [JsonProperty("DT")]
        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_DeviationType")]
        public string DeviationTypeName
        {
            get
            {
                return _deviationTypeName;
            }
            set
            {
                if (_deviationTypeName == value)
                {
                    return;
                }
                _deviationTypeName = value;
                NotifyOfPropertyChange(() => DeviationType);
                NotifyOfPropertyChange(() => IsNotEmptyOrDefault);
                NotifyOfPropertyChange(() => DeviationTypeName);
            }
        }

        /// <summary>
        /// Resolved from the stored name on every read, so only DeviationTypeName is saved and
        /// serialized.
        /// </summary>
        [JsonIgnore]
        public BestmixNutrientDeviationType DeviationType => BestmixNutrientDeviationType.GetByName(DeviationTypeName);

        /// <summary>
        /// Either limit having a value makes the entry non-empty, so this setter and the
        /// DeviationMaximum setter both announce IsNotEmptyOrDefault.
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
        /// Serialized as VDMin without a DatabaseField attribute and left out of the emptiness
        /// rule. VisualDeviationMaximum is treated the same way.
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
        /// Worked cases: Absolute with both limits null gives false, and Absolute with
        /// DeviationMaximum 2.5 gives true. Any other type name with both limits null also gives
        /// true. The name comparison is ordinal and case-sensitive.
        /// </summary>
        [JsonIgnore]
        public bool IsNotEmptyOrDefault
        {
            get
            {
                return DeviationMinimum.HasValue || DeviationMaximum.HasValue ||
                       DeviationTypeName != BestmixNutrientDeviationType.Absolute.Name;
            }
        }
    }
}
