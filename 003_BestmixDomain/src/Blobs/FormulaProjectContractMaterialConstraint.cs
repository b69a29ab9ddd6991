/*
 * Holds one material constraint keyed by material type name, material id, site and an optional
 * dimension. Alongside the key it carries a use flag, minimum and maximum limits, consumption,
 * cost and price figures, and their display counterparts. Each setter returns early when the value
 * is unchanged. Otherwise it raises change notifications for itself and for every computed
 * property that reads it, so DomainKey, Material, Site, Dimension and HasValue are announced when
 * their inputs move. The collection class at the end finds constraints by rebuilding the same
 * domain key from a typed id, site and dimension, and it can filter out entries without limits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class FormulaProjectContractMaterialConstraint : BlobValue, IHasUseMinMaxLowerUpperLimit, IHasMinMaxLowerUpperLimit, IHasMinMax, IHasMaterialTypedId, IHasMaterialTypeName, IHasId, IHasSite, IHasSiteId, IHasDimension, IHasNullableDimensionId, IHasConsumption, IHasRestrictionSensitivity, IHasCostSensitivity, IHasDomainKey, IHasVisualMinMax, IHasLowerUpperPrice
    {
        /// <summary>
        /// Field names the value-setting functions receive for the use flag and the limits.
        /// </summary>
        public const string PropertyUse = nameof(Use);
        public const string PropertyVisualMinimum = nameof(VisualMinimum);
        public const string PropertyVisualMaximum = nameof(VisualMaximum);

        #region Overrides of BlobValue

        /// <summary>
        /// The key has three parts when DimensionId is null and four when it has a value, so the
        /// same material and site give one key with dimension 7 and a different key with no
        /// dimension. Find in the collection computes its lookup key through this same getter.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                if (DimensionId.HasValue)
                {
                    return CreateDomainKey(Id, MaterialTypeName, SiteId, DimensionId);
                }
                return CreateDomainKey(Id, MaterialTypeName, SiteId);
            }
        }
        #endregion

        /// <summary>
        /// Used for JSON deserialization: values arrive through the property setters under the
        /// names "Id", "MTN", "SI" and "Dim", and each setter raises its notifications as it is
        /// called.
        /// </summary>
        [JsonConstructor]
        public FormulaProjectContractMaterialConstraint()
        { }

        /// <summary>
        /// Sets the identity in the order material, site, dimension. Each setter that actually
        /// changes its value also notifies DomainKey, so the key can be announced several times
        /// while the object is built.
        /// </summary>
        public FormulaProjectContractMaterialConstraint(string materialTypeName, int id, int siteId, int? dimensionId)
        {
            SetMaterial(id, materialTypeName);
            SiteId = siteId;
            DimensionId = dimensionId;
        }

        /// <summary>
        /// Id is assigned before MaterialTypeName. Listeners notified by the Id setter therefore
        /// read MaterialTypedId, Material and DomainKey with the new id combined with the previous
        /// type name.
        /// </summary>
        public void SetMaterial(int id, string materialTypeName)
        {
            Id = id;
            MaterialTypeName = materialTypeName;
        }

        private int _id;

        [DomainKeyField(1)]
        [ProtectedField]
        [DatabaseField]
        [JsonProperty("Id")]
        public int Id
        {
            get
            {
                return _id;
            }

            set
            {
                // Returning before any notification means that re-assigning the current id raises
                // no events.
                if (_id == value)
                {
                    return;
                }
                _id = value;
                // DomainKey, MaterialTypedId and Material are computed from Id, so each one is
                // notified together with Id itself.
                NotifyOfPropertyChange(()=>DomainKey);
                NotifyOfPropertyChange(()=>MaterialTypedId);
                NotifyOfPropertyChange(()=>Material);
                NotifyOfPropertyChange(() => Id);
            }

	    }

        private string _materialTypeName;
        [RequiredField]
        [DomainKeyField(2)]
        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_MaterialType")]
        [JsonProperty("MTN")]
        public string MaterialTypeName
        {
            get
            {
                return _materialTypeName;
            }

            set
            {
                // Ordinal comparison counts a change of case as a change, so "Abc" replacing "abc"
                // is stored and raises all five notifications.
                if (String.Equals(_materialTypeName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _materialTypeName = value;
                NotifyOfPropertyChange(()=>DomainKey);
                NotifyOfPropertyChange(()=>MaterialTypedId);
                // MaterialType is notified here but not in the Id setter, because it is resolved
                // from the name alone.
                NotifyOfPropertyChange(()=>MaterialType);
                NotifyOfPropertyChange(() => Material);
                NotifyOfPropertyChange(() => MaterialTypeName);
            }

	    }

        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId
        {
            get
            {
                // Rebuilt from the current name and id on every read; nothing is cached.
                return NorrorelTypedId.Create(MaterialTypeName, Id);
            }
        }

        [JsonIgnore]
        public NorrorelDomainType MaterialType
        {
            get
            {
                return NorrorelDomainType.GetByName(MaterialTypeName);
            }
        }

        [JsonIgnore]
        public IMaterial Material
        {
            get
            {
                // The `as` cast yields null whenever the looked-up object is not an IMaterial, so
                // callers must be ready for a null material.
                return GetListObject(MaterialType, Id) as IMaterial;
            }
        }

        private int _siteId;
        [RequiredField]
        [DomainKeyField(3)]
        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_Site")]
        [JsonProperty("SI")]
        public int SiteId
        {
            get
            {
                return _siteId;
            }

            set
            {
                if (_siteId == value)
                {
                    return;
                }
                _siteId = value;
                NotifyOfPropertyChange(()=>DomainKey);
                NotifyOfPropertyChange(()=>Site);
                NotifyOfPropertyChange(() => SiteId);
            }

	    }

        [JsonIgnore]
        [FieldToken("Field_Site")]
        public ListSite Site
        {
            get
            {
                // Looks the site up through the base class on every read, passing SiteId and the
                // flag true; the result is not stored.
                return GetListObject<ListSite>(SiteId, true);
            }
        }

        private int? _dimensionId;
        [DomainKeyField(4)]
        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_Dimension")]
        [JsonProperty("Dim")]
        public int? DimensionId
        {
            get
            {
                return _dimensionId;
            }

            set
            {
                if (_dimensionId == value)
                {
                    return;
                }
                _dimensionId = value;
                NotifyOfPropertyChange(()=>DomainKey);
                NotifyOfPropertyChange(()=>Dimension);
                NotifyOfPropertyChange(() => DimensionId);
            }

	    }

        [JsonIgnore]
        [FieldToken("Field_Dimension")]
        public ListDimension Dimension
        {
            get
            {
                // Same lookup pattern as Site, but with DimensionId, which may be null.
                return GetListObject<ListDimension>(DimensionId, true);
            }
        }

        private bool _use;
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
                // HasValue branches on Use, so it is notified whenever the flag changes.
                NotifyOfPropertyChange(() => HasValue);
                NotifyOfPropertyChange(() => Use);
            }
        }

        private double? _minimum;
        [JsonProperty("Min")]
        [DatabaseField]
        [FieldToken("Field_Min")]
        public double? Minimum
        {
            get
            {
                return _minimum;
            }
            set
            {
                if (_minimum == value)
                {
                    return;
                }
                _minimum = value;
                // RootMinimum returns Minimum, and HasValue depends on whether a minimum exists,
                // so both are notified before Minimum itself.
                NotifyOfPropertyChange(() => RootMinimum);
                NotifyOfPropertyChange(() => HasValue);
                NotifyOfPropertyChange(() => Minimum);
            }
        }

        /// <summary>
        /// The display values carry no DatabaseField or FieldToken attribute, unlike Minimum and
        /// Maximum, and their setters notify only themselves.
        /// </summary>
        private double? _visualMinimum;
        public double? VisualMinimum
        {
            get { return _visualMinimum; }
            set
            {
                if (_visualMinimum == value)
                {
                    return;
                }

                _visualMinimum = value;
                NotifyOfPropertyChange(()=> VisualMinimum);
            }
        }

        private double? _maximum;
        [JsonProperty("Max")]
        [DatabaseField]
        [FieldToken("Field_Max")]
        public double? Maximum
        {
            get
            {
                return _maximum;
            }
            set
            {
                if (_maximum == value)
                {
                    return;
                }
                _maximum = value;
                NotifyOfPropertyChange(() => RootMaximum);
                NotifyOfPropertyChange(() => HasValue);
                NotifyOfPropertyChange(() => Maximum);
            }
        }

        private double? _visualMaximum;
        public double? VisualMaximum
        {
            get { return _visualMaximum; }
            set
            {
                if (_visualMaximum == value)
                {
                    return;
                }

                _visualMaximum = value;
                NotifyOfPropertyChange(() => VisualMaximum);
            }
        }

        /// <summary>
        /// The getter mirrors Minimum, but the setter stores nothing. Assigning RootMinimum leaves
        /// Minimum as it is and only raises a notification when the assigned value differs from the
        /// current Minimum.
        /// </summary>
        [JsonIgnore]
        public double? RootMinimum
        {
            get { return Minimum; }
            set
            {
                if (RootMinimum == value)
                {
                    return;
                }
                NotifyOfPropertyChange(() => RootMinimum);
            }
        }

        /// <summary>
        /// Same pattern as RootMinimum, applied to Maximum.
        /// </summary>
        [JsonIgnore]
        public double? RootMaximum
        {
            get { return Maximum; }
            set
            {
                if (RootMaximum == value)
                {
                    return;
                }
                NotifyOfPropertyChange(() => RootMaximum);
            }
        }

        /// <summary>
        /// With Use off, the constraint counts as having a value whatever its limits are; with Use
        /// on, it needs at least one limit. For example, Use false with both limits null gives
        /// true, Use true with Minimum null and Maximum 10 gives true, and Use true with both
        /// limits null gives false.
        /// </summary>
        [JsonIgnore]
        public bool HasValue
        {
            get
            {
                if (Use)
                {
                    if (Minimum.HasValue || Maximum.HasValue)
                    {
                        return true;
                    }
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Consumption, the cost figures and the prices below carry no attributes and notify only
        /// themselves; no computed property in this class reads them.
        /// </summary>
        private double? _consumption;
        public double? Consumption
        {
            get
            {
                return _consumption;
            }
            set
            {
                if (_consumption == value)
                {
                    return;
                }
                _consumption = value;
                NotifyOfPropertyChange(() => Consumption);
            }
        }

        private double? _visualConsumption;
        public double? VisualConsumption
        {
            get { return _visualConsumption; }
            set
            {
                if (_visualConsumption == value)
                {
                    return;
                }
                _visualConsumption = value;
                NotifyOfPropertyChange(() => VisualConsumption);
            }
        }

        private double? _visualPreviousSolutionConsumption;
        public double? VisualPreviousSolutionConsumption
        {
            get { return _visualPreviousSolutionConsumption; }
            set
            {
                if (_visualPreviousSolutionConsumption == value)
                {
                    return;
                }
                _visualPreviousSolutionConsumption = value;
                NotifyOfPropertyChange(() => VisualPreviousSolutionConsumption);
            }
        }

        private double? _costUnit;
        public double? CostUnit
        {
            get
            {
                return _costUnit;
            }
            set
            {
                if (_costUnit == value)
                {
                    return;
                }
                _costUnit = value;
                NotifyOfPropertyChange(() => CostUnit);
            }
        }

        private double? _costFrom;
        public double? CostFrom
        {
            get
            {
                return _costFrom;
            }
            set
            {
                if (_costFrom == value)
                {
                    return;
                }
                _costFrom = value;
                NotifyOfPropertyChange(() => CostFrom);
            }
        }

        private double? _costTill;
        public double? CostTill
        {
            get
            {
                return _costTill;
            }
            set
            {
                if (_costTill == value)
                {
                    return;
                }
                _costTill = value;
                NotifyOfPropertyChange(() => CostTill);
            }
        }

        private double? _lowerPrice;
        public double? LowerPrice
        {
            get
            {
                return _lowerPrice;
            }
            set
            {
                if (_lowerPrice == value)
                {
                    return;
                }
                _lowerPrice = value;
                NotifyOfPropertyChange(() => LowerPrice);
            }
        }

        private double? _upperPrice;
        public double? UpperPrice
        {
            get
            {
                return _upperPrice;
            }
            set
            {
                if (_upperPrice == value)
                {
                    return;
                }
                _upperPrice = value;
                NotifyOfPropertyChange(() => UpperPrice);
            }
        }

        private double? _visualCostUnit;
        public double? VisualCostUnit
        {
            get { return _visualCostUnit; }
            set
            {
                if (_visualCostUnit == value)
                {
                    return;
                }

                _visualCostUnit = value;
                NotifyOfPropertyChange(() => VisualCostUnit);
            }
        }

        private double? _visualCostFrom;
        public double? VisualCostFrom
        {
            get { return _visualCostFrom; }
            set
            {
                if (_visualCostFrom == value)
                {
                    return;
                }
                _visualCostFrom = value;
                NotifyOfPropertyChange(() => VisualCostFrom);
            }
        }

        private double? _visualCostTill;
        public double? VisualCostTill
        {
            get { return _visualCostTill; }
            set
            {
                if (_visualCostTill == value)
                {
                    return;
                }
                _visualCostTill = value;
                NotifyOfPropertyChange(() => VisualCostTill);
            }
        }

        private double? _visualLowerPrice;
        public double? VisualLowerPrice
        {
            get { return _visualLowerPrice; }
            set
            {
                if (_visualLowerPrice == value)
                {
                    return;
                }
                _visualLowerPrice = value;
                NotifyOfPropertyChange(() => VisualLowerPrice);
            }
        }

        private double? _visualUpperPrice;
        public double? VisualUpperPrice
        {
            get { return _visualUpperPrice; }
                        
            set
            {
                if (_visualUpperPrice == value)
                {
                    return;
                }
                _visualUpperPrice = value;
                NotifyOfPropertyChange(() => VisualUpperPrice);
            }
        }

        /// <summary>
        /// Returns null for every instance.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType DomainType
        {
            get { return null; }
        }

        /// <summary>
        /// Excluded from JSON and carries no DatabaseField attribute, like UpperLimit; its setter
        /// notifies only itself.
        /// </summary>
        [JsonIgnore]
        public double? LowerLimit
        {
            get { return _lowerLimit; }
            set
            {
                if (_lowerLimit == value)
                {
                    return;
                }
                _lowerLimit = value;
                NotifyOfPropertyChange(() => LowerLimit);
            }
        }

        private double? _lowerLimit;
        private double? _upperLimit;

        [JsonIgnore]
        public double? UpperLimit
        {
            get { return _upperLimit; }
            set
            {
                if (_upperLimit == value)
                {
                    return;
                }
                _upperLimit = value;
                NotifyOfPropertyChange(() => UpperLimit);
            }
        }

        /// <summary>
        /// Returns null for every instance.
        /// </summary>
        [JsonIgnore]
        public int? LimitTypeId
        {
            get { return null; }
        }
    }

    /// <summary>
    /// Stores the constraints through the BlobValueCollection base and adds key-based lookup and
    /// filtering.
    /// </summary>
    public class FormulaProjectContractMaterialConstraintCollection : BlobValueCollection<FormulaProjectContractMaterialConstraint>
    {
        public FormulaProjectContractMaterialConstraintCollection()
        {
        }

        /// <summary>
        /// Copies the given constraints in with AddRange; WithoutEmpty uses this constructor to
        /// wrap its filtered result.
        /// </summary>
        public FormulaProjectContractMaterialConstraintCollection(IEnumerable<FormulaProjectContractMaterialConstraint> constraints)
        {
            AddRange(constraints);
        }

        /// <summary>
        /// Builds a temporary constraint only to read its DomainKey, so the lookup key has exactly
        /// the three- or four-part shape that stored items produce. For example, type name T, id
        /// 12, site 3 and dimension null give the three-part key of T, 12 and 3, which matches only
        /// a stored item that also has no dimension.
        /// </summary>
        public FormulaProjectContractMaterialConstraint Find(NorrorelTypedId materialTypedId, int siteId, int? dimensionId)
        {
            return GetByDomainKey(new FormulaProjectContractMaterialConstraint(materialTypedId.DomainTypeName, materialTypedId.Id, siteId, dimensionId).DomainKey);
        }

        public override BlobValueCollection<FormulaProjectContractMaterialConstraint> WithoutEmpty()
        {
            // Entries with SiteId -1 are kept whatever their limits, and every other entry is kept
            // when HasValue is true. Because HasValue is true whenever Use is off, the only
            // entries dropped are those with Use on and both limits null on a site other than -1.
            // The result is a new collection, and this one is left unchanged.
            return new FormulaProjectContractMaterialConstraintCollection(this.Where(x => x.SiteId == -1 || x.HasValue));
        }
    }
}
