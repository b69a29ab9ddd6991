/*
 * Holds one market constraint for a material at a site, optionally narrowed to a dimension,
 * together with its bounds, consumption, cost and price figures, and a collection of such
 * constraints. Each setter returns early when the value is unchanged; otherwise it stores the
 * value and raises change notifications for the property and for every derived property that reads
 * it. Identity comes from the material's numeric id and type name, the site id and the optional
 * dimension id: DomainKey, Equals and GetHashCode are all built from these and ignore the numeric
 * figures. The collection looks items up by rebuilding that same domain key, and can drop entries
 * that HasValue reports as empty.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Bestmix.Domain.Blobs
{
    public class FormulaProjectMaterialMarketConstraint : BlobValue, IHasMaterialTypedId, IHasMaterialTypeName, IHasId, IHasSite, IHasSiteId, IHasDimension, IHasNullableDimensionId, IHasConsumption, IHasPurchased, IVisualProductConsumption, IHasUseMinMaxLowerUpperLimit, IHasMinMaxLowerUpperLimit, IHasMinMax, IHasVisualMinMax, IHasRestrictionSensitivity, IHasCostSensitivity, IHasDomainKey, IHasLowerUpperPrice, IHasValue, IHasVisualSumExtrema
    {
        /// <summary>
        /// Backing fields for the properties below. Only the key fields, Use, Minimum and Maximum
        /// carry JsonProperty and DatabaseField attributes; the remaining fields back properties
        /// without those attributes.
        /// </summary>
        private int id;
        private string materialTypeName;
        private int siteId;
        private int? dimensionId;
        private bool use;
        private double? minimum;
        private double? visualMinimum;
        private double? maximum;
        private double? visualMaximum;
        private double? consumption;
        private double? visualConsumption;
        private double? visualProductConsumption;
        private double? visualPreviousSolutionConsumption;
        private double? costUnit;
        private double? costFrom;
        private double? costTill;
        private double? lowerPrice;
        private double? upperPrice;
        private double? visualCostUnit;
        private double? visualCostFrom;
        private double? visualCostTill;
        private double? visualSumMinima;
        private double? visualSumMaxima;
        private double? visualLowerPrice;
        private double? visualUpperPrice;

        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                // The key has three parts when there is no dimension and four when there is one.
                // For example, Id 7, type name "X" and site 2 give three values; adding dimension
                // 4 gives four. A key built with a null dimension therefore never equals a key
                // built with a dimension.
                var domainKeyValues = DimensionId.HasValue ? new object[] { Id, MaterialTypeName, SiteId, DimensionId } : new object[] { Id, MaterialTypeName, SiteId };

                return OverwritableObject.CreateDomainKey(domainKeyValues);
            }
        }

        /// <summary>
        /// Parameterless constructor used by JSON deserialization; the key properties are then
        /// filled through their JsonProperty setters.
        /// </summary>
        [JsonConstructor]
        public FormulaProjectMaterialMarketConstraint()
        {
        }

        /// <summary>
        /// Sets the material through SetMaterial first, then site and dimension, so each key part
        /// raises its own change notifications.
        /// </summary>
        public FormulaProjectMaterialMarketConstraint(string materialTypeName, int id, int siteId, int? dimensionId)
        {
            SetMaterial(id, materialTypeName);

            this.SiteId = siteId;
            this.DimensionId = dimensionId;
        }

        /// <summary>
        /// Sets the two parts of the material identity together; both feed MaterialTypedId,
        /// Material and DomainKey.
        /// </summary>
        public void SetMaterial(int id, string materialTypeName)
        {
            Id = id;
            MaterialTypeName = materialTypeName;
        }

        [DomainKeyField(1)]
        [ProtectedField]
        [DatabaseField]
        [JsonProperty("Id")]
        public int Id
        {
            get => this.id;
            set
            {
                if (this.id == value)
                {
                    return;
                }

                this.id = value;
                // The notifications list every property computed from Id. MaterialType is not
                // listed because it depends only on the type name.
                this.NotifyOfPropertyChange("DomainKey");
                this.NotifyOfPropertyChange("MaterialTypedId");
                this.NotifyOfPropertyChange("Material");
                this.NotifyOfPropertyChange("Id");
            }
        }

        [RequiredField]
        [DomainKeyField(2)]
        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_MaterialType")]
        [JsonProperty("MTN")]
        public string MaterialTypeName
        {
            get => this.materialTypeName;
            set
            {
                if (string.Equals(this.materialTypeName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.materialTypeName = value;
                // A change of type name can change the resolved domain type, so MaterialType is
                // notified here as well as the other derived properties.
                this.NotifyOfPropertyChange("DomainKey");
                this.NotifyOfPropertyChange("MaterialTypedId");
                this.NotifyOfPropertyChange("MaterialType");
                this.NotifyOfPropertyChange("Material");
                this.NotifyOfPropertyChange("MaterialTypeName");
            }
        }

        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, this.Id);

        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        [JsonIgnore]
        public IMaterial Material => GetListObject(this.MaterialType, this.Id) as IMaterial;

        [RequiredField]
        [DomainKeyField(3)]
        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_Site")]
        [JsonProperty("SI")]
        public int SiteId
        {
            get => this.siteId;
            set
            {
                if (this.siteId == value)
                {
                    return;
                }

                this.siteId = value;
                // Site is derived from SiteId, so both are notified, together with DomainKey
                // because the site is a key part.
                this.NotifyOfPropertyChange("DomainKey");
                this.NotifyOfPropertyChange("Site");
                this.NotifyOfPropertyChange("SiteId");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Site")]
        public ListSite Site => GetListObject<ListSite>(this.SiteId, true);

        [DomainKeyField(4)]
        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_Dimension")]
        [JsonProperty("Dim")]
        public int? DimensionId
        {
            get => this.dimensionId;
            set
            {
                // Nullable comparison: null equals null, and null never equals a value, so
                // switching between "no dimension" and a dimension always raises the
                // notifications.
                if (this.dimensionId == value)
                {
                    return;
                }

                this.dimensionId = value;
                // Setting or clearing the dimension changes whether DomainKey has three or four
                // parts.
                this.NotifyOfPropertyChange("DomainKey");
                this.NotifyOfPropertyChange("Dimension");
                this.NotifyOfPropertyChange("DimensionId");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Dimension")]
        public ListDimension Dimension => GetListObject<ListDimension>(this.DimensionId, true);

        [JsonProperty("Use")]
        [DatabaseField]
        [FieldToken("Field_Use")]
        public bool Use
        {
            get => this.use;
            set
            {
                if (this.use == value)
                {
                    return;
                }

                this.use = value;
                // HasValue depends on Use, so listeners re-evaluate emptiness when Use changes.
                this.NotifyOfPropertyChange("HasValue");
                this.NotifyOfPropertyChange("Use");
            }
        }

        [JsonProperty("Min")]
        [DatabaseField]
        [FieldToken("Field_Min")]
        public double? Minimum
        {
            get => this.minimum;
            set
            {
                if (Nullable.Equals(this.minimum, value))
                {
                    return;
                }

                this.minimum = value;
                // RootMinimum reads through to Minimum, and HasValue reads Minimum.HasValue, so
                // both are notified alongside Minimum.
                this.NotifyOfPropertyChange("RootMinimum");
                this.NotifyOfPropertyChange("HasValue");
                this.NotifyOfPropertyChange("Minimum");
            }
        }

        public double? VisualMinimum
        {
            get => this.visualMinimum;
            set
            {
                if (Nullable.Equals(this.visualMinimum, value))
                {
                    return;
                }

                this.visualMinimum = value;
                this.NotifyOfPropertyChange("VisualMinimum");
            }
        }

        [JsonProperty("Max")]
        [DatabaseField]
        [FieldToken("Field_Max")]
        public double? Maximum
        {
            get => this.maximum;
            set
            {
                if (Nullable.Equals(this.maximum, value))
                {
                    return;
                }

                this.maximum = value;
                // Same pattern as Minimum: RootMaximum and HasValue both read Maximum.
                this.NotifyOfPropertyChange("RootMaximum");
                this.NotifyOfPropertyChange("HasValue");
                this.NotifyOfPropertyChange("Maximum");
            }
        }

        public double? VisualMaximum
        {
            get => this.visualMaximum;
            set
            {
                if (Nullable.Equals(this.visualMaximum, value))
                {
                    return;
                }

                this.visualMaximum = value;
                this.NotifyOfPropertyChange("VisualMaximum");
            }
        }

        [JsonIgnore]
        public double? RootMinimum
        {
            // Reads straight through to Minimum. The setter stores nothing; it only raises
            // RootMinimum when the given value differs from the current Minimum.
            get => Minimum;
            set
            {
                if (Nullable.Equals(RootMinimum, value))
                {
                    return;
                }

                this.NotifyOfPropertyChange("RootMinimum");
            }
        }

        [JsonIgnore]
        public double? RootMaximum
        {
            // Reads straight through to Maximum. The setter only raises RootMaximum when the given
            // value differs from it and keeps no copy.
            get => Maximum;
            set
            {
                if (Nullable.Equals(RootMaximum, value))
                {
                    return;
                }

                this.NotifyOfPropertyChange("RootMaximum");
            }
        }

        [JsonIgnore]
        public bool HasValue => !Use || Minimum.HasValue || Maximum.HasValue;

        [JsonIgnore]
        public double? Purchased => Consumption;

        /// <summary>
        /// Mirrors VisualConsumption; its setter notifies this property.
        /// </summary>
        [JsonIgnore]
        public double? VisualPurchased => VisualConsumption;

        public double? Consumption
        {
            get => this.consumption;
            set
            {
                if (Nullable.Equals(this.consumption, value))
                {
                    return;
                }

                this.consumption = value;
                // Purchased is computed from Consumption, so it must be notified here for bound
                // views to update.
                this.NotifyOfPropertyChange("Purchased");
                this.NotifyOfPropertyChange("Consumption");
            }
        }

        public double? VisualConsumption
        {
            get => this.visualConsumption;
            set
            {
                if (Nullable.Equals(this.visualConsumption, value))
                {
                    return;
                }

                this.visualConsumption = value;
                this.NotifyOfPropertyChange("VisualPurchased");
                this.NotifyOfPropertyChange("VisualConsumption");
            }
        }

        public double? VisualProductConsumption
        {
            get => this.visualProductConsumption;
            set
            {
                if (Nullable.Equals(this.visualProductConsumption, value))
                {
                    return;
                }

                this.visualProductConsumption = value;
                this.NotifyOfPropertyChange("VisualProductConsumption");
            }
        }

        public double? VisualPreviousSolutionConsumption
        {
            get => this.visualPreviousSolutionConsumption;
            set
            {
                if (Nullable.Equals(this.visualPreviousSolutionConsumption, value))
                {
                    return;
                }

                this.visualPreviousSolutionConsumption = value;
                // VisualPreviousSolutionPurchased mirrors this value, so it is notified before the
                // property itself.
                this.NotifyOfPropertyChange("VisualPreviousSolutionPurchased");
                this.NotifyOfPropertyChange("VisualPreviousSolutionConsumption");
            }
        }

        [JsonIgnore]
        public double? VisualPreviousSolutionPurchased => VisualPreviousSolutionConsumption;

        /// <summary>
        /// The cost and price properties that follow are plain notifying values with no derived
        /// dependents, so each setter raises only its own name.
        /// </summary>
        public double? CostUnit
        {
            get => this.costUnit;
            set
            {
                if (Nullable.Equals(this.costUnit, value))
                {
                    return;
                }

                this.costUnit = value;
                this.NotifyOfPropertyChange("CostUnit");
            }
        }

        public double? CostFrom
        {
            get => this.costFrom;
            set
            {
                if (Nullable.Equals(this.costFrom, value))
                {
                    return;
                }

                this.costFrom = value;
                this.NotifyOfPropertyChange("CostFrom");
            }
        }

        public double? CostTill
        {
            get => this.costTill;
            set
            {
                if (Nullable.Equals(this.costTill, value))
                {
                    return;
                }

                this.costTill = value;
                this.NotifyOfPropertyChange("CostTill");
            }
        }

        public double? LowerPrice
        {
            get => this.lowerPrice;
            set
            {
                if (Nullable.Equals(this.lowerPrice, value))
                {
                    return;
                }

                this.lowerPrice = value;
                this.NotifyOfPropertyChange("LowerPrice");
            }
        }

        public double? UpperPrice
        {
            get => this.upperPrice;
            set
            {
                if (Nullable.Equals(this.upperPrice, value))
                {
                    return;
                }

                this.upperPrice = value;
                this.NotifyOfPropertyChange("UpperPrice");
            }
        }

        /// <summary>
        /// The visual cost, sum and price properties follow the same single-notification pattern as
        /// the cost properties above.
        /// </summary>
        public double? VisualCostUnit
        {
            get => this.visualCostUnit;
            set
            {
                if (Nullable.Equals(this.visualCostUnit, value))
                {
                    return;
                }

                this.visualCostUnit = value;
                this.NotifyOfPropertyChange("VisualCostUnit");
            }
        }

        public double? VisualCostFrom
        {
            get => this.visualCostFrom;
            set
            {
                if (Nullable.Equals(this.visualCostFrom, value))
                {
                    return;
                }

                this.visualCostFrom = value;
                this.NotifyOfPropertyChange("VisualCostFrom");
            }
        }

        public double? VisualCostTill
        {
            get => this.visualCostTill;
            set
            {
                if (Nullable.Equals(this.visualCostTill, value))
                {
                    return;
                }

                this.visualCostTill = value;
                this.NotifyOfPropertyChange("VisualCostTill");
            }
        }

        public double? VisualSumMinima
        {
            get => this.visualSumMinima;
            set
            {
                if (Nullable.Equals(this.visualSumMinima, value))
                {
                    return;
                }

                this.visualSumMinima = value;
                this.NotifyOfPropertyChange("VisualSumMinima");
            }
        }

        public double? VisualSumMaxima
        {
            get => this.visualSumMaxima;
            set
            {
                if (Nullable.Equals(this.visualSumMaxima, value))
                {
                    return;
                }

                this.visualSumMaxima = value;
                this.NotifyOfPropertyChange("VisualSumMaxima");
            }
        }

        public double? VisualLowerPrice
        {
            get => this.visualLowerPrice;
            set
            {
                if (Nullable.Equals(this.visualLowerPrice, value))
                {
                    return;
                }

                this.visualLowerPrice = value;
                this.NotifyOfPropertyChange("VisualLowerPrice");
            }
        }

        public double? VisualUpperPrice
        {
            get => this.visualUpperPrice;
            set
            {
                if (Nullable.Equals(this.visualUpperPrice, value))
                {
                    return;
                }

                this.visualUpperPrice = value;
                this.NotifyOfPropertyChange("VisualUpperPrice");
            }
        }

        [JsonIgnore]
        public NorrorelDomainType DomainType => null;

        [JsonIgnore]
        public double? LowerLimit
        {
            // Always null. A setter call compares against null, so it notifies only for a non-null
            // value, and that value is not kept.
            get => null;
            set
            {
                if (Nullable.Equals(LowerLimit, value))
                {
                    return;
                }

                this.NotifyOfPropertyChange("LowerLimit");
            }
        }

        [JsonIgnore]
        public double? UpperLimit
        {
            // Always null, with the same setter behaviour as LowerLimit.
            get => null;
            set
            {
                if (Nullable.Equals(UpperLimit, value))
                {
                    return;
                }

                this.NotifyOfPropertyChange("UpperLimit");
            }
        }

        [JsonIgnore]
        public int? LimitTypeId => null;

        public override int GetHashCode()
        {
            // Multiplication binds tighter than XOR, so this is (SiteId * 397) XOR the typed-id
            // hash. For example, site 2 and a typed-id hash of 5 give 794 ^ 5 = 799.
            var hasCode = this.SiteId * 397 ^ (this.MaterialTypedId != null ? this.MaterialTypedId.GetHashCode() : 0);

            if (DimensionId.HasValue)
            {
                // Mixes in the dimension only when present. Continuing the example, dimension 3
                // adds 3 ^ 11 = 8, giving 807. Items without a dimension keep the un-adjusted
                // hash.
                hasCode += DimensionId.Value ^ 11;
            }

            return hasCode;
        }

        public override bool Equals(object obj)
        {
            // Any object that is not this type, including null, is unequal.
            if (!(obj is FormulaProjectMaterialMarketConstraint other))
            {
                return false;
            }

            // Compares the same three identity parts that GetHashCode uses, so equal items hash
            // alike. Bounds, Use and all figures are ignored, so two items with the same key but
            // different limits are equal.
            return other.MaterialTypedId.Equals(MaterialTypedId) && other.DimensionId == DimensionId && other.SiteId == SiteId;
        }
    }

    /// <summary>
    /// Typed collection of market constraints with key-based lookup and filtering of empty entries.
    /// </summary>
    public class FormulaProjectMaterialMarketConstraintCollection : BlobValueCollection<FormulaProjectMaterialMarketConstraint>
    {
        public FormulaProjectMaterialMarketConstraintCollection()
        {
        }

        /// <summary>
        /// Used by WithoutEmpty to wrap a filtered sequence in a new collection.
        /// </summary>
        public FormulaProjectMaterialMarketConstraintCollection(System.Collections.Generic.IEnumerable<FormulaProjectMaterialMarketConstraint> constraints)
        {
            AddRange(constraints);
        }

        public FormulaProjectMaterialMarketConstraint Find(NorrorelTypedId materialTypedId, int siteId, int? dimensionId)
        {
            // Builds a temporary constraint only to compute its DomainKey, so the lookup key comes
            // from the same code that produces stored keys. Passing a null dimension searches for
            // the three-part key and will not match an item stored with a dimension.
            var domainKey = new FormulaProjectMaterialMarketConstraint(materialTypedId.DomainTypeName, materialTypedId.Id, siteId, dimensionId).DomainKey;

            return GetByDomainKey(domainKey);
        }

        public override BlobValueCollection<FormulaProjectMaterialMarketConstraint> WithoutEmpty()
        {
            // Returns a new collection and leaves this one unchanged. For example, of three items
            // where one has Use true and no bounds, the result holds the other two.
            return new FormulaProjectMaterialMarketConstraintCollection(this.Where(x => x.HasValue));
        }
    }
}
