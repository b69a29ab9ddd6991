/*
 * Holds one material stock-transfer constraint of a formula project and a collection of such
 * constraints addressed by key. An entry is identified by six fields: material id, material type
 * name, site, stock subtype, from dimension and to dimension, which CreateDomainKey joins in that
 * order into DomainKey. The collection's Find rebuilds that key from the same six values to locate
 * an entry. Each setter skips unchanged values and otherwise notifies the derived properties that
 * read it before notifying itself, so bound views refresh. Use, Minimum and Maximum decide
 * HasValue, which WithoutEmpty uses to drop entries that carry no constraint.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// Only the members marked DatabaseField are tagged for storage; the Visual*, cost, price,
    /// consumption and root-bound values carry no such attribute and are held and notified on their
    /// own.
    /// </summary>
    public class FormulaProjectMaterialStockTransferConstraint : BlobValue, IHasDomainSubType<BestmixStockSubType>, IHasMaterialTypedId, IHasSite, IHasConsumption, IHasUseMinMaxLowerUpperLimit, IHasVisualMinMax, IHasRestrictionSensitivity, IHasCostSensitivity, IHasValue, IHasTransfer
    {
        #region fields
        private int _id;
        private string _materialTypeName;
        private int _siteId;
        private string _domainSubTypeName;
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

        /// <summary>
        /// Rebuilt on every read from the six DomainKeyField members, so a change to any one of
        /// them yields a different key; that is why each of their setters notifies DomainKey.
        /// JsonIgnore keeps it out of the serialized form, since it is derived.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Id, MaterialTypeName, SiteId, DomainSubTypeName, FromDimensionId, ToDimensionId);

        #region constructors
        /// <summary>
        /// Used by Json.NET when reading; all key fields hold their defaults, 0 or null, until the
        /// serializer assigns the properties.
        /// </summary>
        [JsonConstructor]
        public FormulaProjectMaterialStockTransferConstraint()
        {
        }

        /// <summary>
        /// Sets the key fields through their properties, so each assignment raises its
        /// notifications; stockType must not be null because its Name is read. The argument order
        /// puts the material type name before the id, the reverse of SetMaterial.
        /// </summary>
        public FormulaProjectMaterialStockTransferConstraint(string materialTypeName, int id, int siteId, BestmixStockSubType stockType, int fromDimensionId, int toDimensionId)
        {
            SetMaterial(id, materialTypeName);
            SiteId = siteId;
            DomainSubTypeName = stockType.Name;
            FromDimensionId = fromDimensionId;
            ToDimensionId = toDimensionId;
        }

        /// <summary>
        /// Changes both parts of the material reference together; each setter notifies on its own,
        /// so DomainKey and Material are notified twice when both values differ.
        /// </summary>
        public void SetMaterial(int id, string materialTypeName)
        {
            Id = id;
            MaterialTypeName = materialTypeName;
        }
        #endregion

        #region properties
        [DomainKeyField(1)]
        [ProtectedField]
        [DatabaseField]
        [JsonProperty("Id")]
        public int Id
        {
            get { return _id; }
            set
            {
                if (_id == value) return;

                _id = value;
                // Dependent properties are notified first, then Id itself; MaterialType reads only
                // the type name, so it is not notified here, unlike in the MaterialTypeName
                // setter.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(Material));

                NotifyOfPropertyChange(nameof(Id));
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
            get { return _materialTypeName; }
            set
            {
                // Ordinal comparison: "Abc" and "abc" count as different and trigger
                // notifications, while two nulls count as equal and return early.
                if (string.Equals(_materialTypeName, value, StringComparison.Ordinal)) return;

                _materialTypeName = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(MaterialType));
                NotifyOfPropertyChange(nameof(Material));

                NotifyOfPropertyChange(nameof(MaterialTypeName));
            }
        }

        /// <summary>
        /// Built fresh on each read from MaterialTypeName and Id, which is why both setters notify
        /// it.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

        /// <summary>
        /// Set only on transfers of an included formula's material; 0 and null on the recipe's own transfers.
        /// </summary>
        [JsonIgnore]
        public int ParentRecipeMultiblendFormulaId { get; set; }

        [JsonIgnore]
        public NorrorelTypedId ParentMaterialTypedId { get; set; }

        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        /// <summary>
        /// The as-cast yields null when the looked-up list object is not an IMaterial, so callers
        /// must allow for a null Material.
        /// </summary>
        [JsonIgnore]
        public IMaterial Material => GetListObject(MaterialType, Id) as IMaterial;

        [RequiredField]
        [DomainKeyField(3)]
        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_Site")]
        [JsonProperty("SI")]
        public int SiteId
        {
            get { return _siteId; }
            set
            {
                if (_siteId == value) return;

                _siteId = value;
                // SiteId is part of the key, so both DomainKey and the Site lookup are notified.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Site));

                NotifyOfPropertyChange(nameof(SiteId));
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Site")]
        public ListSite Site => GetListObject<ListSite>(SiteId, true);

        /// <summary>
        /// Always null for this class.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType DomainType => null;

        [ProtectedField]
        [RequiredField]
        [DomainKeyField(4)]
        [DatabaseField]
        [FieldToken("Field_Type")]
        [EnumNameField("DomainSubType")]
        [JsonProperty("ST")]
        public string DomainSubTypeName
        {
            get { return _domainSubTypeName; }
            set
            {
                if (string.Equals(_domainSubTypeName, value, StringComparison.Ordinal)) return;

                _domainSubTypeName = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(DomainSubType));

                NotifyOfPropertyChange(nameof(DomainSubTypeName));
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Type")]
        public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

        /// <summary>
        /// Both dimensions are key fields in a fixed order, so a transfer from dimension 3 to 7 and
        /// one from 7 to 3 have different keys and are separate entries.
        /// </summary>
        [DomainKeyField(5)]
        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_FromDimension")]
        [JsonProperty("FDim")]
        public int FromDimensionId
        {
            get { return _fromDimensionId; }
            set
            {
                if (_fromDimensionId == value) return;

                _fromDimensionId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(FromDimension));

                NotifyOfPropertyChange(nameof(FromDimensionId));
            }
        }

        [JsonIgnore]
        [FieldToken("Field_FromDimension")]
        public ListDimension FromDimension => GetListObject<ListDimension>(FromDimensionId, true);

        [DomainKeyField(6)]
        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_ToDimension")]
        [JsonProperty("TDim")]
        public int ToDimensionId
        {
            get { return _toDimensionId; }
            set
            {
                if (_toDimensionId == value) return;

                _toDimensionId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(ToDimension));

                NotifyOfPropertyChange(nameof(ToDimensionId));
            }
        }

        [JsonIgnore]
        [FieldToken("Field_ToDimension")]
        public ListDimension ToDimension => GetListObject<ListDimension>(ToDimensionId, true);

        [JsonProperty("Use")]
        [DatabaseField]
        [FieldToken("Field_Use")]
        public bool Use
        {
            get { return _use; }
            set
            {
                if (_use == value) return;

                _use = value;
                // Use feeds HasValue, so toggling it can change whether WithoutEmpty keeps this
                // entry.
                NotifyOfPropertyChange(nameof(HasValue));

                NotifyOfPropertyChange(nameof(Use));
            }
        }

        [JsonProperty("Min")]
        [DatabaseField]
        [FieldToken("Field_Min")]
        public double? Minimum
        {
            get { return _minimum; }
            set
            {
                // Nullable.Equals treats two nulls as equal and null versus 0 as different, so
                // clearing a bound from 0 to null still notifies HasValue.
                if (Nullable.Equals(_minimum, value)) return;

                _minimum = value;
                NotifyOfPropertyChange(nameof(HasValue));
                NotifyOfPropertyChange(nameof(Minimum));
            }
        }

		/// <summary>
		/// Not linked to Minimum or HasValue; changing it leaves both untouched.
		/// </summary>
		public double? VisualMinimum
		{
			get { return _visualMinimum; }
			set
			{
				if (Nullable.Equals(_visualMinimum, value)) return;

				_visualMinimum = value;
				NotifyOfPropertyChange(nameof(VisualMinimum));
			}
			}

        [JsonProperty("Max")]
        [DatabaseField]
        [FieldToken("Field_Max")]
        public double? Maximum
        {
            get { return _maximum; }
            set
            {
                if (Nullable.Equals(_maximum, value)) return;

                _maximum = value;
                NotifyOfPropertyChange(nameof(HasValue));
                NotifyOfPropertyChange(nameof(Maximum));
            }
        }

		public double? VisualMaximum
		{
			get { return _visualMaximum; }
			set
			{
				if (Nullable.Equals(_visualMaximum, value)) return;

				_visualMaximum = value;
				NotifyOfPropertyChange(nameof(VisualMaximum));
			}
			}
        
        /// <summary>
        /// Kept out of JSON and without a DatabaseField attribute, unlike Minimum and Maximum.
        /// </summary>
        [JsonIgnore]
        public double? RootMinimum
        {
            get { return _rootMinimum; }
            set
            {
                if (Nullable.Equals(_rootMinimum, value)) return;

                _rootMinimum = value;
                NotifyOfPropertyChange(nameof(RootMinimum));
            }
        }

        [JsonIgnore]
        public double? RootMaximum
        {
            get { return _rootMaximum; }
            set
            {
                if (Nullable.Equals(_rootMaximum, value)) return;

                _rootMaximum = value;
                NotifyOfPropertyChange(nameof(RootMaximum));
            }
        }

        /// <summary>
        /// True unless the entry is in use with no bound at all. Example: Use true, Minimum null,
        /// Maximum null gives false and WithoutEmpty drops the entry; Use true with Maximum 5 gives
        /// true; Use false gives true whatever the bounds.
        /// </summary>
        [JsonIgnore]
        public bool HasValue => !Use || Minimum != null || Maximum != null;

        /// <summary>
        /// Cost, Price, Consumption and the cost-range values below only store and notify; none of
        /// them affect HasValue or DomainKey.
        /// </summary>
        public double? Cost
        {
            get { return _cost; }
            set
            {
                if (Nullable.Equals(_cost, value)) return;

                _cost = value;
                NotifyOfPropertyChange(nameof(Cost));
            }
        }

        public double? Price
        {
            get { return _price; }
            set
            {
                if (Nullable.Equals(_price, value)) return;

                _price = value;
                NotifyOfPropertyChange(nameof(Price));
            }
        }

		public double? VisualPrice
		{
			get { return _visualPrice; }
			set
			{
				if (Nullable.Equals(_visualPrice, value)) return;

				_visualPrice = value;
				NotifyOfPropertyChange(nameof(VisualPrice));
			}
		}

		public double? Consumption
        {
            get { return _consumption; }
            set
            {
                if (Nullable.Equals(_consumption, value)) return;

                _consumption = value;
                NotifyOfPropertyChange(nameof(Consumption));
            }
        }

		public double? VisualConsumption
		{
			get { return _visualConsumption; }
			set
			{
				if (Nullable.Equals(_visualConsumption, value)) return;

				_visualConsumption = value;
				NotifyOfPropertyChange(nameof(VisualConsumption));
			}
		}

		public double? VisualPreviousSolutionConsumption
		{
			get { return _visualPreviousSolutionConsumption; }
			set
			{
				if (Nullable.Equals(_visualPreviousSolutionConsumption, value)) return;

				_visualPreviousSolutionConsumption = value;
				NotifyOfPropertyChange(nameof(VisualPreviousSolutionConsumption));
			}
		}

		public double? CostUnit
        {
            get { return _costUnit; }
            set
            {
                if (Nullable.Equals(_costUnit, value)) return;

                _costUnit = value;
                NotifyOfPropertyChange(nameof(CostUnit));
            }
        }

        public double? CostFrom
        {
            get { return _costFrom; }
            set
            {
                if (Nullable.Equals(_costFrom, value)) return;

                _costFrom = value;
                NotifyOfPropertyChange(nameof(CostFrom));
            }
        }

        public double? CostTill
        {
            get { return _costTill; }
            set
            {
                if (Nullable.Equals(_costTill, value)) return;

                _costTill = value;
                NotifyOfPropertyChange(nameof(CostTill));
            }
        }

		public double? VisualCostUnit
		{
			get { return _visualCostUnit; }
			set
			{
				if (Nullable.Equals(_visualCostUnit, value)) return;

				_visualCostUnit = value;
				NotifyOfPropertyChange(nameof(VisualCostUnit));
			}
		}

		public double? VisualCostFrom
		{
			get { return _visualCostFrom; }
			set
			{
				if (Nullable.Equals(_visualCostFrom, value)) return;

				_visualCostFrom = value;
				NotifyOfPropertyChange(nameof(VisualCostFrom));
			}
		}

		public double? VisualCostTill
		{
			get { return _visualCostTill; }
			set
			{
				if (Nullable.Equals(_visualCostTill, value)) return;

				_visualCostTill = value;
				NotifyOfPropertyChange(nameof(VisualCostTill));
			}
		}

		/// <summary>
		/// Always reads null. Setting null returns at once; setting any other value raises a
		/// LowerLimit notification, yet nothing is stored, so the next read is null again.
		/// UpperLimit below behaves the same way.
		/// </summary>
		[JsonIgnore]
		public double? LowerLimit
		{
			get { return null; }
			set
			{
				if (Nullable.Equals(LowerLimit, value)) return;

				NotifyOfPropertyChange(nameof(LowerLimit));
			}
		}

		[JsonIgnore]
		public double? UpperLimit
		{
			get { return null;  }
			set
			{
				if (Nullable.Equals(UpperLimit, value)) return;

				NotifyOfPropertyChange(nameof(UpperLimit));
			}
		}

		/// <summary>
		/// Always null, like LowerLimit and UpperLimit, and not serialized.
		/// </summary>
		[JsonIgnore]
		public int? LimitTypeId => null;
		#endregion
	}

    /// <summary>
    /// Holds constraints as BlobValues addressed by their DomainKey; lookups go through
    /// GetByDomainKey.
    /// </summary>
    public class FormulaProjectMaterialStockTransferConstraintCollection : BlobValueCollection<FormulaProjectMaterialStockTransferConstraint>
    {
        #region constructors
        public FormulaProjectMaterialStockTransferConstraintCollection()
        {
        }

        /// <summary>
        /// Adds the given constraints in enumeration order via AddRange; how duplicate keys are
        /// handled is up to the base collection.
        /// </summary>
        public FormulaProjectMaterialStockTransferConstraintCollection(IEnumerable<FormulaProjectMaterialStockTransferConstraint> constraints)
        {
            AddRange(constraints);
        }
        #endregion

        #region methods
        /// <summary>
        /// Builds a temporary constraint only to compute its DomainKey from the six key values,
        /// then looks that key up; the temporary object is not added. The typed id's DomainTypeName
        /// fills the material type name and its Id the id, matching how MaterialTypedId is built.
        /// </summary>
        public FormulaProjectMaterialStockTransferConstraint Find(NorrorelTypedId materialTypedId, int siteId, BestmixStockSubType stockType, int fromDimensionId, int toDimensionId)
        {
            return GetByDomainKey(new FormulaProjectMaterialStockTransferConstraint(materialTypedId.DomainTypeName, materialTypedId.Id, siteId, stockType, fromDimensionId, toDimensionId).DomainKey);
        }

        /// <summary>
        /// Returns a new collection holding only entries whose HasValue is true, in their existing
        /// order; this collection is not changed, and an empty one yields an empty result.
        /// </summary>
        public override BlobValueCollection<FormulaProjectMaterialStockTransferConstraint> WithoutEmpty()
        {
            return new FormulaProjectMaterialStockTransferConstraintCollection(this.Where(x => x.HasValue));
        }
        #endregion
    }
}
