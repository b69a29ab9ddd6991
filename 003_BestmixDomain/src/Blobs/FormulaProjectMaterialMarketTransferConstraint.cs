/*
 * Holds one material's transfer constraint for a site, between a from-dimension and a
 * to-dimension, with a use flag, a minimum and maximum, and cost, price and consumption values.
 * Identity comes from five key fields (Id, MaterialTypeName, SiteId, FromDimensionId,
 * ToDimensionId), which DomainKey combines. Each key-field setter raises a DomainKey notice plus
 * notices for the lookup properties that read that field. Every setter returns early on an
 * unchanged value, so notices fire only on real changes. Site, dimension and material objects are
 * not stored; each read fetches them by id through the base class's list lookups.
 */
using System;
using Newtonsoft.Json;
using Norrorel.Framework.Core;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// Key fields serialize under short JSON names (Id, MTN, SI, FDim, TDim) and the constraint
    /// values under Use, Min and Max; members marked JsonIgnore, such as the root limits and the
    /// lookup properties, are left out of the JSON.
    /// </summary>
    public class FormulaProjectMaterialMarketTransferConstraint : BlobValue, IHasVisualMinMax, IHasRestrictionSensitivity, IHasCostSensitivity, IHasDomainKey, IHasValue,
        IHasId, IHasTransfer, IHasMaterialTypedId, IHasMaterialTypeName, IHasSite, IHasSiteId, IHasConsumption,
        IHasUseMinMaxLowerUpperLimit, IHasMinMaxLowerUpperLimit, IHasMinMax

    {
        #region vars
        /// <summary>
        /// Backing fields for the properties below; in the nullable doubles null marks a missing
        /// value, and HasValue reads that for Minimum and Maximum.
        /// </summary>
        private int _id;
        private string _materialTypeName;
        private int _siteId;
        private int _fromDimensionId;
        private int _toDimensionId;
        private bool _use;
        private double? _minimum;
        private double? _visualMinimum;
        private double? _maximum;
        private double? _visualMaximum;
        private double? _rootMinimum;
        private double? _rootMaximum;
        private double? _cost;
        private double? _price;
        private double? _visualPrice;
        private double? _consumption;
        private double? _visualConsumption;
        private double? _visualPreviousSolutionConsumption;
        private double? _costUnit;
        private double? _costFrom;
        private double? _costTill;
        private double? _visualCostUnit;
        private double? _visualCostFrom;
        private double? _visualCostTill;
        #endregion
        #region calczone
        /// <summary>
        /// Recomputed on every read from the five key fields in their DomainKeyField order, so two
        /// constraints with equal id, type name, site and both dimensions give the same key; the
        /// collection's Find builds a throwaway constraint just to get this key.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey { get { return OverwritableObject.CreateDomainKey(Id, MaterialTypeName, SiteId, FromDimensionId, ToDimensionId); } }
        #endregion
        /// <summary>
        /// Parameterless constructor for Json.NET; it leaves the int key fields at 0 and the type
        /// name at null until the serializer fills them.
        /// </summary>
        [JsonConstructor]
        public FormulaProjectMaterialMarketTransferConstraint() { }

        /// <summary>
        /// constructor
        /// </summary>
        public FormulaProjectMaterialMarketTransferConstraint(string materialTypeName, int id, int siteId, int fromDimensionId, int toDimensionId)
        {
            // The material is set first and the other key fields after, each raising its own
            // DomainKey notice; a site or dimension passed as 0 equals the default and raises
            // nothing.
            SetMaterial(id, materialTypeName);
            SiteId = siteId;
            FromDimensionId = fromDimensionId;
            ToDimensionId = toDimensionId;
        }

        /// <summary>
        /// Sets both halves of the material identity; each setter still notifies on its own, so
        /// each part that changed raises its DomainKey, MaterialTypedId and Material notices.
        /// </summary>
        public void SetMaterial(int id, string materialTypeName)
        {
            Id = id;
            MaterialTypeName = materialTypeName;
        }

        #region properties
        [DomainKeyField(1), ProtectedField, DatabaseField, JsonProperty("Id")]
        public int Id
        {
            get { return _id; }
            set
            {
                // Without this guard, every assignment, even of the same Id, would raise the four
                // notices below.
                if (_id == value) { return; }
                _id = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("MaterialTypedId");
                NotifyOfPropertyChange("Material");
                NotifyOfPropertyChange("Id");
            }
        }

        [RequiredField, DomainKeyField(2), ProtectedField, DatabaseField, FieldToken("Field_MaterialType"), JsonProperty("MTN")]
        public string MaterialTypeName
        {
            get { return _materialTypeName; }
            set
            {
                // The static String.Equals compares ordinally and treats two nulls as equal, so
                // assigning null over null raises nothing and a null field does not throw.
                if (String.Equals(_materialTypeName, value)) { return; }
                _materialTypeName = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("MaterialTypedId");
                NotifyOfPropertyChange("MaterialType");
                NotifyOfPropertyChange("Material");
                NotifyOfPropertyChange("MaterialTypeName");
            }
        }

        /// <summary>
        /// Built fresh from MaterialTypeName and Id on each read, so it always matches the current
        /// key fields without a backing field of its own.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId { get { return NorrorelTypedId.Create(MaterialTypeName, Id); } }

        /// <summary>
        /// Set only on transfers of an included formula's material; 0 and null on the recipe's own transfers.
        /// </summary>
        [JsonIgnore]
        public int ParentRecipeMultiblendFormulaId { get; set; }

        [JsonIgnore]
        public NorrorelTypedId ParentMaterialTypedId { get; set; }

        /// <summary>
        /// Resolved by name on each read; only MaterialTypeName's setter raises the MaterialType
        /// notice, since the type depends on the name alone.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType MaterialType { get { return NorrorelDomainType.GetByName(MaterialTypeName); } }

        /// <summary>
        /// The as cast yields null instead of throwing when the looked-up object is not an
        /// IMaterial, including when it is null.
        /// </summary>
        [JsonIgnore]
        public IMaterial Material { get { return GetListObject(MaterialType, Id) as IMaterial; } }

        /// <summary>
        /// SiteId, FromDimensionId and ToDimensionId follow Id's pattern: equality guard, then a
        /// DomainKey notice, then notices for the looked-up object and the id itself.
        /// </summary>
        [RequiredField, DomainKeyField(3), ProtectedField, DatabaseField, FieldToken("Field_Site"), JsonProperty("SI")]
        public int SiteId
        {
            get { return _siteId; }
            set
            {
                if (_siteId == value) { return; }
                _siteId = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("Site");
                NotifyOfPropertyChange("SiteId");
            }
        }

        /// <summary>
        /// Fetched anew on each read from SiteId, so it reflects a SiteId change at once; SiteId's
        /// setter raises the Site notice.
        /// </summary>
        [JsonIgnore, FieldToken("Field_Site")]
        public ListSite Site { get { return GetListObject<ListSite>(SiteId, true); } }

        [DomainKeyField(4), ProtectedField, DatabaseField, FieldToken("Field_FromDimension"), JsonProperty("FDim")]
        public int FromDimensionId
        {
            get { return _fromDimensionId; }
            set
            {
                if (_fromDimensionId == value) { return; }
                _fromDimensionId = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("FromDimension");
                NotifyOfPropertyChange("FromDimensionId");
            }
        }

        [JsonIgnore, FieldToken("Field_FromDimension")]
        public ListDimension FromDimension { get { return GetListObject<ListDimension>(FromDimensionId, true); } }

        [DomainKeyField(5), ProtectedField, DatabaseField, FieldToken("Field_ToDimension"), JsonProperty("TDim")]
        public int ToDimensionId
        {
            get { return _toDimensionId; }
            set
            {
                if (_toDimensionId == value) { return; }
                _toDimensionId = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("ToDimension");
                NotifyOfPropertyChange("ToDimensionId");
            }
        }
        [JsonIgnore, FieldToken("Field_ToDimension")]
        public ListDimension ToDimension { get { return GetListObject<ListDimension>(ToDimensionId, true); } }

        #region transfer
        /// <summary>
        /// Use, Minimum and Maximum are the only setters that also notify HasValue, because
        /// HasValue reads exactly these three.
        /// </summary>
        [JsonProperty("Use"), DatabaseField, FieldToken("Field_Use")]
        public bool Use
        {
            get { return _use; }
            set { if (_use == value) { return; }; _use = value; NotifyOfPropertyChange("HasValue"); NotifyOfPropertyChange("Use"); }
        }

        [JsonProperty("Min"), DatabaseField, FieldToken("Field_Min")]
        public double? Minimum
        {
            get { return _minimum; }
            // Lifted equality on double? treats null against null as equal and null against a
            // number as unequal; NaN assigned over NaN compares unequal and notifies again.
            set { if (_minimum == value) { return; }; _minimum = value; NotifyOfPropertyChange("HasValue"); NotifyOfPropertyChange("Minimum"); }
        }

        /// <summary>
        /// The Visual, Cost, Price and Consumption properties carry no short JSON name or
        /// DatabaseField mark and notify only themselves; they feed neither HasValue nor DomainKey.
        /// </summary>
        public double? VisualMinimum
        {
            get { return _visualMinimum; }
            set { if (_visualMinimum == value) { return; }; _visualMinimum = value; NotifyOfPropertyChange("VisualMinimum"); }
        }

        [JsonProperty("Max"), DatabaseField, FieldToken("Field_Max")]
        public double? Maximum
        {
            get { return _maximum; }
            set { if (_maximum == value) { return; }; _maximum = value; NotifyOfPropertyChange("HasValue"); NotifyOfPropertyChange("Maximum"); }
        }

        public double? VisualMaximum
        {
            get { return _visualMaximum; }
            set { if (_visualMaximum == value) { return; }; _visualMaximum = value; NotifyOfPropertyChange("VisualMaximum"); }
        }

        /// <summary>
        /// Unlike Minimum and Maximum, RootMinimum and RootMaximum are excluded from JSON and lack
        /// the DatabaseField mark.
        /// </summary>
        [JsonIgnore]
        public double? RootMinimum
        {
            get { return _rootMinimum; }
            set { if (_rootMinimum == value) { return; }; _rootMinimum = value; NotifyOfPropertyChange("RootMinimum"); }
        }

        [JsonIgnore]
        public double? RootMaximum
        {
            get { return _rootMaximum; }
            set { if (_rootMaximum == value) { return; }; _rootMaximum = value; NotifyOfPropertyChange("RootMaximum"); }
        }

        /// <summary>
        /// True when the constraint is unused or has a bound. Use false gives true whatever the
        /// bounds; Use true with Minimum 5 and Maximum null gives true; Use true with both null
        /// gives false, and the collection's WithoutEmpty drops such an entry.
        /// </summary>
        [JsonIgnore]
        public bool HasValue { get { return !Use || Minimum.HasValue || Maximum.HasValue; } }

        public double? Cost
        {
            get { return _cost; }
            set { if (_cost == value) { return; }; _cost = value; NotifyOfPropertyChange("Cost"); }
        }

        public double? Price
        {
            get { return _price; }
            set { if (_price == value) { return; }; _price = value; NotifyOfPropertyChange("Price"); }
        }

        public double? VisualPrice
        {
            get { return _visualPrice; }
            set { if (_visualPrice == value) { return; }; _visualPrice = value; NotifyOfPropertyChange("VisualPrice"); }
        }

        public double? Consumption
        {
            get { return _consumption; }
            set { if (_consumption == value) { return; }; _consumption = value; NotifyOfPropertyChange("Consumption"); }
        }

        public double? VisualConsumption
        {
            get { return _visualConsumption; }
            set { if (_visualConsumption == value) { return; }; _visualConsumption = value; NotifyOfPropertyChange("VisualConsumption"); }
        }

        public double? VisualPreviousSolutionConsumption
        {
            get { return _visualPreviousSolutionConsumption; }
            set { if (_visualPreviousSolutionConsumption == value) { return; }; _visualPreviousSolutionConsumption = value; NotifyOfPropertyChange("VisualPreviousSolutionConsumption"); }
        }

        public double? CostUnit
        {
            get { return _costUnit; }
            set { if (_costUnit == value) { return; }; _costUnit = value; NotifyOfPropertyChange("CostUnit"); }
        }

        public double? CostFrom
        {
            get { return _costFrom; }
            set { if (_costFrom == value) { return; }; _costFrom = value; NotifyOfPropertyChange("CostFrom"); }
        }

        public double? CostTill
        {
            get { return _costTill; }
            set { if (_costTill == value) { return; }; _costTill = value; NotifyOfPropertyChange("CostTill"); }
        }

        public double? VisualCostUnit
        {
            get { return _visualCostUnit; }
            set { if (_visualCostUnit == value) { return; }; _visualCostUnit = value; NotifyOfPropertyChange("VisualCostUnit"); }
        }

        public double? VisualCostFrom
        {
            get { return _visualCostFrom; }
            set { if (_visualCostFrom == value) { return; }; _visualCostFrom = value; NotifyOfPropertyChange("VisualCostFrom"); }
        }
        public double? VisualCostTill
        {
            get { return _visualCostTill; }
            set { if (_visualCostTill == value) { return; }; _visualCostTill = value; NotifyOfPropertyChange("VisualCostTill"); }
        }
        #endregion
        #endregion
        #region IHasMinMaxLowerUpperLimit

        /// <summary>
        /// DomainType, LimitTypeId, LowerLimit and UpperLimit always return null; DomainType and
        /// LimitTypeId have no setter.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType DomainType { get { return null; } }

        [JsonIgnore]
        public double? LowerLimit { get { return null; } set { if (LowerLimit == value) { return; }; NotifyOfPropertyChange("LowerLimit"); } }

        [JsonIgnore]
        public double? UpperLimit { get { return null; } set { if (UpperLimit == value) { return; }; NotifyOfPropertyChange("UpperLimit"); } }

        [JsonIgnore]
        public int? LimitTypeId { get { return null; } }
        #endregion
    }
}
