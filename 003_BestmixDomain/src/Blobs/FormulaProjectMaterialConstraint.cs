/*
 * Holds one material's limits within a formula project, identified by material type name, material
 * id, site and an optional dimension, along with consumption, cost and price figures and their
 * Visual counterparts. Each setter compares the new value with the stored one and, only on a
 * change, stores it and raises notifications for its own name and for every derived property that
 * reads it, so bindings on DomainKey, Material, Site or HasValue refresh. The four key fields
 * build DomainKey, which the collection's Find recreates from a temporary instance to look entries
 * up, while HasValue decides which entries WithoutEmpty keeps.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// Implements many small capability interfaces so shared code can reach the key, site,
    /// dimension, limit, consumption and price members through whichever interface it asks for.
    /// </summary>
    public class FormulaProjectMaterialConstraint : BlobValue,
        IHasMaterialTypedId,
        IHasMaterialTypeName,
        IHasId,
        IHasSite,
        IHasSiteId,
        IHasDimension,
        IHasNullableDimensionId,
        IHasConsumption,
        IVisualProductConsumption,
        IHasUseMinMaxLowerUpperLimit,
        IHasMinMaxLowerUpperLimit,
        IHasMinMax,
        IHasVisualMinMax,
        IHasRestrictionSensitivity,
        IHasCostSensitivity,
        IHasDomainKey,
        IHasLowerUpperPrice,
        IHasValue,
        IHasVisualSumExtrema
    {
        /// <summary>
        /// Field names the value-setting functions receive for the use flag and the limits.
        /// </summary>
        public const string PropertyUse = nameof(Use);
        /// <summary>
        /// nameof keeps these strings equal to the property names, so renaming a property cannot
        /// leave a stale field name behind.
        /// </summary>
        public const string PropertyVisualMinimum = nameof(VisualMinimum);
        public const string PropertyVisualMaximum = nameof(VisualMaximum);

        #region // Domain key.

        /// <summary>
        /// Not serialized because it is rebuilt from Id, MaterialTypeName, SiteId and DimensionId
        /// on every read, so it cannot drift from them.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                // A dimension adds a fourth key part: material 7 of type "T" at site 2 is keyed on
                // three parts with DimensionId null, but on four parts with DimensionId 5, so the
                // two are different keys.
                if (DimensionId.HasValue)
                    return CreateDomainKey(Id, MaterialTypeName, SiteId, DimensionId);

                return CreateDomainKey(Id, MaterialTypeName, SiteId);
            }
        }

        #endregion // Domain key.

        /// <summary>
        /// Json.NET uses this parameterless constructor and then assigns the JsonProperty members
        /// through their setters, so change notifications also run while loading.
        /// </summary>
        [JsonConstructor]
        public FormulaProjectMaterialConstraint()
        {
        }
        /// <summary>
        /// Creates a fully keyed instance in one step; the collection's Find builds one of these
        /// only to read its DomainKey.
        /// </summary>
        public FormulaProjectMaterialConstraint(string materialTypeName, int id, int siteId, int? dimensionId)
        {
            SetMaterial(id, materialTypeName);

            SiteId = siteId;
            DimensionId = dimensionId;
        }

        /// <summary>
        /// Sets both halves of the material reference together; each assignment still raises its
        /// own notifications, so listeners may see one update with only the id changed.
        /// </summary>
        public void SetMaterial(int id, string materialTypeName)
        {
            Id = id;
            MaterialTypeName = materialTypeName;
        }

        #region // Fields.

        #region // Material.

        private int _Id;
        /// <summary>
        /// Position 1 in the key; the DomainKeyField order matches the argument order passed to
        /// CreateDomainKey.
        /// </summary>
        [DomainKeyField(1)]
        [DatabaseField]
        [ProtectedField]
        [JsonProperty("Id")]
        public int Id
        {
            get { return _Id; }
            set
            {
                // The guard stops repeated assignments of the same id from raising notifications,
                // including during deserialization.
                if (_Id == value)
                    return;

                _Id = value;
                // Every property derived from Id is announced, because DomainKey, MaterialTypedId
                // and Material all read it.
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("MaterialTypedId");
                NotifyOfPropertyChange("Material");
                NotifyOfPropertyChange("Id");
            }
        }

        private string _MaterialTypeName;
        [RequiredField]
        [DomainKeyField(2)]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_MaterialType")]
        [JsonProperty("MTN")]
        public string MaterialTypeName
        {
            get { return _MaterialTypeName; }
            set
            {
                // string.Equals compares ordinally and treats two nulls as equal, so "Rock" to
                // "rock" counts as a change and raises all five notifications, while null to null
                // raises none.
                if (string.Equals(_MaterialTypeName, value))
                    return;

                _MaterialTypeName = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("MaterialTypedId");
                NotifyOfPropertyChange("MaterialType");
                NotifyOfPropertyChange("Material");
                NotifyOfPropertyChange("MaterialTypeName");
            }
        }

        /// <summary>
        /// Built fresh on each read from the current type name and id, so it always reflects the
        /// latest key fields.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId { get { return NorrorelTypedId.Create(MaterialTypeName, Id); } }
        [JsonIgnore]
        public NorrorelDomainType MaterialType { get { return NorrorelDomainType.GetByName(MaterialTypeName); } }
        /// <summary>
        /// Resolved by a lookup on every read from MaterialType and Id; the as-cast gives null
        /// instead of throwing when the found object is not an IMaterial.
        /// </summary>
        [JsonIgnore]
        public IMaterial Material { get { return GetListObject(MaterialType, Id) as IMaterial; } }

        #endregion // Material.

        private int _SiteId;
        [RequiredField]
        [DomainKeyField(3)]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_Site")]
        [JsonProperty("SI")]
        public int SiteId
        {
            get { return _SiteId; }
            set
            {
                if (_SiteId == value)
                    return;

                _SiteId = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("Site");
                NotifyOfPropertyChange("SiteId");
            }
        }

        /// <summary>
        /// Looked up from SiteId on each read, so it changes whenever SiteId does, which is why
        /// SiteId's setter also announces Site.
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_Site")]
        public ListSite Site { get { return GetListObject<ListSite>(SiteId, true); } }


        private int? _DimensionId;
        [DomainKeyField(4)]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_Dimension")]
        [JsonProperty("Dim")]
        public int? DimensionId
        {
            get { return _DimensionId; }
            set
            {
                // Object.Equals on nullable ints treats null and null as equal and 5 and null as
                // different, so clearing a set dimension is a change that also changes the
                // DomainKey.
                if (Equals(_DimensionId, value))
                    return;

                _DimensionId = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("Dimension");
                NotifyOfPropertyChange("DimensionId");
            }
        }
        [JsonIgnore]
        [FieldToken("Field_Dimension")]
        public ListDimension Dimension { get { return GetListObject<ListDimension>(DimensionId, true); } }


        /// <summary>
        /// Read by HasValue, which is why its setter announces HasValue as well.
        /// </summary>
        private bool _Use;
        [JsonProperty("Use")]
        [DatabaseField]
        [FieldToken("Field_Use")]
        public bool Use
        {
            get { return _Use; }
            set
            {
                if (_Use == value)
                    return;

                _Use = value;
                NotifyOfPropertyChange("HasValue");
                NotifyOfPropertyChange("Use");
            }
        }

        #region // Minimum/VisualMinimum.

        /// <summary>
        /// Persisted lower limit; a null here means no lower bound is given.
        /// </summary>
        private double? _Minimum;
        [JsonProperty("Min")]
        [DatabaseField]
        [FieldToken("Field_Min")]
        public double? Minimum
        {
            get { return _Minimum; }
            set
            {
                if (Equals(_Minimum, value))
                    return;

                _Minimum = value;
                // RootMinimum only mirrors Minimum, so a change here must be announced under that
                // name too.
                NotifyOfPropertyChange("RootMinimum");
                NotifyOfPropertyChange("HasValue");
                NotifyOfPropertyChange("Minimum");
            }
        }

        /// <summary>
        /// Kept apart from Minimum: setting one never changes the other, and it carries neither
        /// DatabaseField nor a FieldToken.
        /// </summary>
        private double? _VisualMinimum;
        public double? VisualMinimum
        {
            get { return _VisualMinimum; }
            set
            {
                if (Equals(_VisualMinimum, value))
                    return;

                _VisualMinimum = value;
                NotifyOfPropertyChange("VisualMinimum");
            }
        }

        #endregion // Minimum/VisualMinimum.

        #region // Maximum/VisualMaximum.

        /// <summary>
        /// Persisted upper limit, handled exactly like Minimum including the RootMaximum and
        /// HasValue notifications.
        /// </summary>
        private double? _Maximum;
        [JsonProperty("Max")]
        [DatabaseField]
        [FieldToken("Field_Max")]
        public double? Maximum
        {
            get { return _Maximum; }
            set
            {
                if (Equals(_Maximum, value))
                    return;

                _Maximum = value;
                NotifyOfPropertyChange("RootMaximum");
                NotifyOfPropertyChange("HasValue");
                NotifyOfPropertyChange("Maximum");
            }
        }

        private double? _VisualMaximum;
        public double? VisualMaximum
        {
            get { return _VisualMaximum; }
            set
            {
                if (Equals(_VisualMaximum, value))
                    return;

                _VisualMaximum = value;
                NotifyOfPropertyChange("VisualMaximum");
            }
        }

        /// <summary>
        /// The getter returns Minimum, so reading RootMinimum always yields the persisted lower
        /// limit.
        /// </summary>
        [JsonIgnore]
        public double? RootMinimum
        {
            get { return Minimum; }
            set
            {
                if (Equals(RootMinimum, value))
                    return;

                NotifyOfPropertyChange("RootMinimum");
            }
        }
        /// <summary>
        /// The getter returns Maximum, so reading RootMaximum always yields the persisted upper
        /// limit.
        /// </summary>
        [JsonIgnore]
        public double? RootMaximum
        {
            get { return Maximum; }
            set
            {
                if (Equals(RootMaximum, value))
                    return;

                NotifyOfPropertyChange("RootMaximum");
            }
        }

        #endregion // Maximum/VisualMaximum.

        /// <summary>
        /// True when the constraint is switched off or has at least one limit: Use false gives true
        /// whatever the limits; Use true with Minimum 10 gives true; Use true with both limits null
        /// gives false, and only that case is dropped by WithoutEmpty.
        /// </summary>
        [JsonIgnore]
        public bool HasValue { get { return (!Use || Minimum.HasValue || Maximum.HasValue); } }

        #region // Consumption/VisualConsumption.

        /// <summary>
        /// Not marked DatabaseField, unlike Use and the limits; its setter notifies only its own
        /// name.
        /// </summary>
        private double? _Consumption;
        public double? Consumption
        {
            get { return _Consumption; }
            set
            {
                if (Equals(_Consumption, value))
                    return;

                _Consumption = value;
                NotifyOfPropertyChange("Consumption");
            }
        }

        /// <summary>
        /// Display value kept apart from Consumption; neither setter touches the other property.
        /// </summary>
        private double? _VisualConsumption;
        public double? VisualConsumption
        {
            get { return _VisualConsumption; }
            set
            {
                if (Equals(_VisualConsumption, value))
                    return;

                _VisualConsumption = value;
                NotifyOfPropertyChange("VisualConsumption");
            }
        }

        #region // Product consumption.

        /// <summary>
        /// Display figures for product and previous-solution consumption, each stored and announced
        /// on its own.
        /// </summary>
        private double? _VisualProductConsumption;
        public double? VisualProductConsumption
        {
            get { return _VisualProductConsumption; }
            set
            {
                if (Equals(_VisualProductConsumption, value))
                    return;

                _VisualProductConsumption = value;
                NotifyOfPropertyChange("VisualProductConsumption");
            }
        }

        private double? _VisualPreviousSolutionConsumption;
        public double? VisualPreviousSolutionConsumption
        {
            get { return _VisualPreviousSolutionConsumption; }
            set
            {
                if (Equals(_VisualPreviousSolutionConsumption, value))
                    return;

                _VisualPreviousSolutionConsumption = value;
                NotifyOfPropertyChange("VisualPreviousSolutionConsumption");
            }
        }

        #endregion

        #endregion // Consumption/VisualConsumption.

        #region // Cost related.

        /// <summary>
        /// The cost and price members in this region are independent of one another: each setter
        /// notifies only its own name, and none of them affects DomainKey or HasValue.
        /// </summary>
        private double? _CostUnit;
        public double? CostUnit
        {
            get { return _CostUnit; }
            set
            {
                if (Equals(_CostUnit, value))
                    return;

                _CostUnit = value;
                NotifyOfPropertyChange("CostUnit");
            }
        }

        private double? _CostFrom;
        public double? CostFrom
        {
            get { return _CostFrom; }
            set
            {
                if (Equals(_CostFrom, value))
                    return;

                _CostFrom = value;
                NotifyOfPropertyChange("CostFrom");
            }
        }

        private double? _CostTill;
        public double? CostTill
        {
            get { return _CostTill; }
            set
            {
                if (Equals(_CostTill, value))
                    return;

                _CostTill = value;
                NotifyOfPropertyChange("CostTill");
            }
        }

        private double? _LowerPrice;
        public double? LowerPrice
        {
            get { return _LowerPrice; }
            set
            {
                if (Equals(_LowerPrice, value))
                    return;

                _LowerPrice = value;
                NotifyOfPropertyChange("LowerPrice");
            }
        }

        private double? _UpperPrice;
        public double? UpperPrice
        {
            get { return _UpperPrice; }
            set
            {
                if (Equals(_UpperPrice, value))
                    return;

                _UpperPrice = value;
                NotifyOfPropertyChange("UpperPrice");
            }
        }

        /// <summary>
        /// The Visual cost and price members mirror the unprefixed ones in name only; no code here
        /// copies values between the two sets.
        /// </summary>
        private double? _VisualCostUnit;
        public double? VisualCostUnit
        {
            get { return _VisualCostUnit; }
            set
            {
                if (Equals(_VisualCostUnit, value))
                    return;

                _VisualCostUnit = value;
                NotifyOfPropertyChange("VisualCostUnit");
            }
        }

        private double? _VisualCostFrom;
        public double? VisualCostFrom
        {
            get { return _VisualCostFrom; }
            set
            {
                if (Equals(_VisualCostFrom, value))
                    return;

                _VisualCostFrom = value;
                NotifyOfPropertyChange("VisualCostFrom");
            }
        }

        private double? _VisualCostTill;
        public double? VisualCostTill
        {
            get { return _VisualCostTill; }
            set
            {
                if (Equals(_VisualCostTill, value))
                    return;

                _VisualCostTill = value;
                NotifyOfPropertyChange("VisualCostTill");
            }
        }

        /// <summary>
        /// Sums of minima and maxima for display, set from outside this class and never computed
        /// here.
        /// </summary>
        private double? _VisualSumMinima;
        public double? VisualSumMinima
        {
            get { return _VisualSumMinima; }
            set
            {
                if (Equals(_VisualSumMinima, value))
                    return;

                _VisualSumMinima = value;
                NotifyOfPropertyChange("VisualSumMinima");
            }
        }
        private double? _VisualSumMaxima;
        public double? VisualSumMaxima
        {
            get { return _VisualSumMaxima; }
            set
            {
                if (Equals(_VisualSumMaxima, value))
                    return;

                _VisualSumMaxima = value;
                NotifyOfPropertyChange("VisualSumMaxima");
            }
        }

        private double? _VisualLowerPrice;
        public double? VisualLowerPrice
        {
            get { return _VisualLowerPrice; }
            set
            {
                if (Equals(_VisualLowerPrice, value))
                    return;

                _VisualLowerPrice = value;
                NotifyOfPropertyChange("VisualLowerPrice");
            }
        }

        private double? _VisualUpperPrice;
        public double? VisualUpperPrice
        {
            get { return _VisualUpperPrice; }
            set
            {
                if (Equals(_VisualUpperPrice, value))
                    return;

                _VisualUpperPrice = value;
                NotifyOfPropertyChange("VisualUpperPrice");
            }
        }

        #endregion

        #endregion // Fields.


        #region // Live linked properties.

        /// <summary>
        /// Always null in this class.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType DomainType { get { return null; } }

        /// <summary>
        /// The getter always returns null, so callers using the shared limit interface never get a
        /// lower limit from this class.
        /// </summary>
        [JsonIgnore]
        public double? LowerLimit
        {
            get { return default(double?); }
            set
            {
                if (Equals(LowerLimit, value))
                    return;

                NotifyOfPropertyChange("LowerLimit");
            }
        }

        /// <summary>
        /// Behaves like LowerLimit: the getter always yields null.
        /// </summary>
        [JsonIgnore]
        public double? UpperLimit
        {
            get { return default(double?); }
            set
            {
                if (Equals(UpperLimit, value))
                    return;

                NotifyOfPropertyChange("UpperLimit");
            }
        }

        /// <summary>
        /// Always null here; the expression-bodied getter has no setter.
        /// </summary>
        [JsonIgnore]
        public int? LimitTypeId => default(int?);

        #endregion // Live linked properties.
    }

    /// <summary>
    /// A collection of constraints that is searched by DomainKey and can be filtered down to
    /// entries that carry a value.
    /// </summary>
    public class FormulaProjectMaterialConstraintCollection : BlobValueCollection<FormulaProjectMaterialConstraint>
    {
        #region // Construction.

        public FormulaProjectMaterialConstraintCollection()
        {
        }
        /// <summary>
        /// Adds the given constraints in their order through AddRange.
        /// </summary>
        public FormulaProjectMaterialConstraintCollection(IEnumerable<FormulaProjectMaterialConstraint> constraints)
        {
            AddRange(constraints);
        }

        #endregion // Construction.

        /// <summary>
        /// Finds an entry by rebuilding its key rather than comparing fields, so lookup uses the
        /// same key rules as DomainKey; passing a null dimensionId finds only entries whose
        /// DimensionId is null.
        /// </summary>
        public FormulaProjectMaterialConstraint Find(NorrorelTypedId materialTypedId, int siteId, int? dimensionId)
        {
            // The temporary instance is created only to compute its DomainKey and is not added to
            // the collection.
            return GetByDomainKey(new FormulaProjectMaterialConstraint(materialTypedId.DomainTypeName, materialTypedId.Id, siteId, dimensionId).DomainKey);
        }

        /// <summary>
        /// Returns a new collection and leaves this one unchanged.
        /// </summary>
        public override BlobValueCollection<FormulaProjectMaterialConstraint> WithoutEmpty()
        {
            // Keeps entries whose HasValue is true, so constraints with Use false stay in, and
            // only used constraints with neither limit set are removed.
            return new FormulaProjectMaterialConstraintCollection(this.Where(x => x.HasValue));
        }
    }
}
