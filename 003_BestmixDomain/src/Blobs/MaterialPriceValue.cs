/*
 * Holds one material's entry in a price list: current price, fixed cost, minimum and maximum, plus
 * saved copies of those four that give the new, dirty and deleted state. The type name together
 * with an assigned Material decides which typed view (ingredient, recipe, product or packaging
 * material) is non-null, and the display unit, security and site properties read through those
 * views. Each setter returns early on an equal value and otherwise raises change notifications for
 * itself and for every derived property it feeds. After a successful save, MarkAsSaved with the
 * parent list id moves the current values into the saved copies; MarkAsNew clears them.
 */
namespace Bestmix.Domain.Blobs
{
    using System;

    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes;
    using Norrorel.Framework.Attributes.DomainPropertyAttributes;
    using Norrorel.Framework.Blobs;
    using Norrorel.Framework.DomainObjectInterfaces;
    using Norrorel.Framework.DomainObjects;
    using Norrorel.Framework.Enums;
    using Norrorel.Framework.ListObjects;

    using Bestmix.Domain.DomainObjectInterfaces;
    using Bestmix.Domain.ListObjects;
    using Bestmix.Domain.ListObjects.Formulas;
    using Bestmix.Domain.ListObjects.Packaging;

    using Newtonsoft.Json;

    public class MaterialPriceValue : ChildDomainObject, IHasMaterialPriceListPrice, ICloneable, ISecurityItem, ICanBeBlockedBySecurity, IHasSiteAvailabilityFlag, IHasAssignedToSiteFlag
    {
        #region Fields

        /// <summary>
        /// Zero means the value is not attached to a saved price list; IsNew reads exactly that.
        /// </summary>
        private int materialPriceListId;

        /// <summary>
        /// Saved copies of the four price fields; IsDirty compares each with its current
        /// counterpart, and only MarkAsSaved, MarkAsNew, Clone or deserialization set them.
        /// </summary>
        private double? valueInDb;

        private double? fixedCostValueInDb;

        private double? minimumInDb;

        private double? maximumInDb;

        private int materialId;

        private string materialTypeName;

        /// <summary>
        /// Supplied by callers and never serialized; the typed views cast it, so after
        /// deserialization it stays null until assigned.
        /// </summary>
        private IMaterial material;

        /// <summary>
        /// Backing field of IngredientOverlayDescription, not of the computed
        /// IngredientDescription.
        /// </summary>
        private string ingredientDescription;

        private double? value;

        private double? fixedCostValue;

        private double? minimum;

        private double? maximum;

        private PriceVisualValue visualValue;

        /// <summary>
        /// The visual fields take no part in IsDirty or IsDeleted tracking.
        /// </summary>
        private double? visualMinimum;

        private double? visualMaximum;

        private int currencyId;

        private int priceWeightUnitId;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Gives a freshly created value its own PriceVisualValue instead of a null one.
        /// </summary>
        public MaterialPriceValue()
        {
            this.VisualValue = new PriceVisualValue();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Built from the two DomainKeyField members, MaterialId and MaterialTypeName, in that
        /// order; both setters raise a DomainKey change.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(this.MaterialId, this.MaterialTypeName);

        /// <summary>
        /// Gets or sets the material price list id.
        /// </summary>
        /// <value>
        /// The material price list id.
        /// </value>
        public int MaterialPriceListId
        {
            get
            {
                return this.materialPriceListId;
            }
            set
            {
                if (this.materialPriceListId == value)
                {
                    return;
                }
                this.materialPriceListId = value;

                // IsNew is derived from this id, so bound views must be told it may have changed
                // as well.
                this.NotifyOfPropertyChange(nameof(this.IsNew));
                this.NotifyOfPropertyChange(nameof(this.MaterialPriceListId));
            }
        }

        /// <summary>
        /// MarkAsSaved sets the id to the parent id on a dirty save and back to 0 on a deleted
        /// save, which turns IsNew on again.
        /// </summary>
        [JsonIgnore]
        public override bool IsNew => this.MaterialPriceListId == 0;

        /// <summary>
        /// Deletion is no flag: a value counts as deleted when all four price fields are null, so a
        /// new value with nothing entered is deleted as well; setting Minimum to 5 alone makes it
        /// not deleted.
        /// </summary>
        [JsonIgnore]
        public override bool IsDeleted => !this.Value.HasValue && !this.FixedCostValue.HasValue && !this.Minimum.HasValue && !this.Maximum.HasValue;

        /// <summary>
        /// A value differs from its saved copy in any of the four price fields.
        /// </summary>
        [JsonIgnore]
        public override bool IsDirty => !Nullable.Equals(this.Value, this.ValueInDb) || !Nullable.Equals(this.FixedCostValue, this.FixedCostValueInDb) || !Nullable.Equals(this.Minimum, this.MinimumInDb) || !Nullable.Equals(this.Maximum, this.MaximumInDb);

        /// <summary>
        /// Clears only the current fields; the saved copies stay, so a previously saved price now
        /// shows IsDirty until MarkAsSaved runs.
        /// </summary>
        public override void MarkAsDeleted()
        {
            this.Value = null;
            this.FixedCostValue = null;
            this.Minimum = null;
            this.Maximum = null;
        }

        /// <summary>
        /// Call after persisting, with the owning price list id. The deleted check comes first: a
        /// cleared value drops its list id and saved copies. Otherwise a dirty value adopts
        /// parentId and copies current into saved, so Value 2.5 over ValueInDb null becomes
        /// ValueInDb 2.5 and IsDirty false. An unchanged value is left alone, its id included.
        /// </summary>
        public override void MarkAsSaved(int parentId)
        {
            if (this.IsDeleted)
            {
                this.MaterialPriceListId = 0;
                this.ValueInDb = null;
                this.FixedCostValueInDb = null;
                this.MinimumInDb = null;
                this.MaximumInDb = null;
            }
            else if (this.IsDirty)
            {
                this.MaterialPriceListId = parentId;
                this.ValueInDb = this.Value;
                this.FixedCostValueInDb = this.FixedCostValue;
                this.MinimumInDb = this.Minimum;
                this.MaximumInDb = this.Maximum;
            }
        }

        /// <summary>
        /// Forgets all saved state, so any entered price is dirty against nothing: Value 3 then
        /// gives IsDirty true and IsNew true.
        /// </summary>
        public override void MarkAsNew()
        {
            this.ValueInDb = null;
            this.FixedCostValueInDb = null;
            this.MinimumInDb = null;
            this.MaximumInDb = null;
            this.MaterialPriceListId = 0;
        }

        /// <summary>
        /// Saved copies are serialized under short names, so dirty tracking survives a JSON round
        /// trip.
        /// </summary>
        [JsonProperty("DBV")]
        public double? ValueInDb
        {
            get
            {
                return this.valueInDb;
            }
            set
            {
                // Equals on the boxed nullable compares the numbers, and null against null counts
                // as equal, so no notification is raised.
                if (Equals(this.valueInDb, value))
                {
                    return;
                }
                this.valueInDb = value;

                // IsDirty depends on the saved copy too, so its change is announced before the
                // property's own.
                this.NotifyOfPropertyChange(nameof(this.IsDirty));
                this.NotifyOfPropertyChange(nameof(this.ValueInDb));
            }
        }

        [JsonProperty("DBFCV")]
        public double? FixedCostValueInDb
        {
            get
            {
                return this.fixedCostValueInDb;
            }
            set
            {
                if (Equals(this.fixedCostValueInDb, value))
                {
                    return;
                }
                this.fixedCostValueInDb = value;

                this.NotifyOfPropertyChange(nameof(this.IsDirty));
                this.NotifyOfPropertyChange(nameof(this.FixedCostValueInDb));
            }
        }

        [JsonProperty("DBMin")]
        public double? MinimumInDb
        {
            get
            {
                return this.minimumInDb;
            }
            set
            {
                if (Equals(this.minimumInDb, value))
                {
                    return;
                }
                this.minimumInDb = value;

                this.NotifyOfPropertyChange(nameof(this.IsDirty));
                this.NotifyOfPropertyChange(nameof(this.MinimumInDb));
            }
        }

        [JsonProperty("DBMax")]
        public double? MaximumInDb
        {
            get
            {
                return this.maximumInDb;
            }
            set
            {
                if (Equals(this.maximumInDb, value))
                {
                    return;
                }
                this.maximumInDb = value;

                this.NotifyOfPropertyChange(nameof(this.IsDirty));
                this.NotifyOfPropertyChange(nameof(this.MaximumInDb));
            }
        }

        /// <summary>
        /// First domain key part; serialized under the name "Id".
        /// </summary>
        [DatabaseField]
        [DomainKeyField(1)]
        [ProtectedField]
        [JsonProperty("Id")]
        public int MaterialId
        {
            get
            {
                return this.materialId;
            }
            set
            {
                if (this.materialId == value)
                {
                    return;
                }
                this.materialId = value;

                this.NotifyOfPropertyChange(nameof(this.DomainKey));
                this.NotifyOfPropertyChange(nameof(this.MaterialId));
            }
        }

        /// <summary>
        /// Second domain key part, and the sole input to every
        /// IsIngredient/IsRecipe/IsProduct/IsPackagingMaterial flag.
        /// </summary>
        [DatabaseField]
        [DomainKeyField(2)]
        [JsonProperty("MTN")]
        public string MaterialTypeName
        {
            get
            {
                return this.materialTypeName;
            }
            set
            {
                if (string.Equals(this.materialTypeName, value))
                {
                    return;
                }
                this.materialTypeName = value;

                // The type name decides which typed view is non-null, and display unit, security
                // and site flags all read through those views, so each of them is announced here.
                this.NotifyOfPropertyChange(nameof(this.DomainKey));
                this.NotifyOfPropertyChange(nameof(this.MaterialType));
                this.NotifyOfPropertyChange(nameof(this.IsIngredient));
                this.NotifyOfPropertyChange(nameof(this.Ingredient));
                this.NotifyOfPropertyChange(nameof(this.IngredientDescription));
                this.NotifyOfPropertyChange(nameof(this.DisplayUnit));
                this.NotifyOfPropertyChange(nameof(this.BlockedBySecurity));
                this.NotifyOfPropertyChange(nameof(this.Permission));
                this.NotifyOfPropertyChange(nameof(this.HasReadPermission));
                this.NotifyOfPropertyChange(nameof(this.HasUpdatePermission));
                this.NotifyOfPropertyChange(nameof(this.HasDeletePermission));
                this.NotifyOfPropertyChange(nameof(this.IsAvailableForSelectedSite));
                this.NotifyOfPropertyChange(nameof(this.IsAssignedToSelectedSite));
                this.NotifyOfPropertyChange(nameof(this.IsRecipe));
                this.NotifyOfPropertyChange(nameof(this.Recipe));
                this.NotifyOfPropertyChange(nameof(this.IsProduct));
                this.NotifyOfPropertyChange(nameof(this.Product));
                this.NotifyOfPropertyChange(nameof(this.IsPackagingMaterial));
                this.NotifyOfPropertyChange(nameof(this.PackagingMaterial));
                this.NotifyOfPropertyChange(nameof(this.MaterialTypeName));
            }
        }

        /// <summary>
        /// Looked up by name on every read; nothing is cached.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(this.MaterialTypeName);

        [JsonIgnore]
        public IMaterial Material
        {
            get
            {
                return this.material;
            }
            set
            {
                if (Equals(this.material, value))
                {
                    return;
                }
                this.material = value;

                // The Is* flags are not announced here because they depend only on the type name,
                // not on the assigned material.
                this.NotifyOfPropertyChange(nameof(this.Ingredient));
                this.NotifyOfPropertyChange(nameof(this.IngredientDescription));
                this.NotifyOfPropertyChange(nameof(this.DisplayUnit));
                this.NotifyOfPropertyChange(nameof(this.BlockedBySecurity));
                this.NotifyOfPropertyChange(nameof(this.Permission));
                this.NotifyOfPropertyChange(nameof(this.HasReadPermission));
                this.NotifyOfPropertyChange(nameof(this.HasUpdatePermission));
                this.NotifyOfPropertyChange(nameof(this.HasDeletePermission));
                this.NotifyOfPropertyChange(nameof(this.IsAvailableForSelectedSite));
                this.NotifyOfPropertyChange(nameof(this.IsAssignedToSelectedSite));
                this.NotifyOfPropertyChange(nameof(this.Recipe));
                this.NotifyOfPropertyChange(nameof(this.Product));
                this.NotifyOfPropertyChange(nameof(this.PackagingMaterial));
                this.NotifyOfPropertyChange(nameof(this.Material));
            }
        }

        /// <summary>
        /// Decided by the type name alone, so it can be true while Ingredient is still null for
        /// lack of a Material.
        /// </summary>
        [JsonIgnore]
        public bool IsIngredient => DomainTypeHelper.IsIngredient(this.MaterialTypeName);

        /// <summary>
        /// Serialized as "OvlDesc"; when set to a non-blank text it takes precedence in
        /// IngredientDescription.
        /// </summary>
        [JsonProperty("OvlDesc")]
        public string IngredientOverlayDescription
        {
            get
            {
                return this.ingredientDescription;
            }
            set
            {
                if (string.Equals(this.ingredientDescription, value))
                {
                    return;
                }
                this.ingredientDescription = value;

                this.NotifyOfPropertyChange(nameof(this.IngredientDescription));
                this.NotifyOfPropertyChange(nameof(this.IngredientOverlayDescription));
            }
        }

        [JsonIgnore]
        public string IngredientDescription
        {
            get
            {
                // Whitespace-only overlay text counts as absent; the fallback is the ingredient's
                // own description, or null when there is no ingredient view.
                if (!string.IsNullOrWhiteSpace(this.IngredientOverlayDescription))
                {
                    return this.IngredientOverlayDescription;
                }

                return this.Ingredient?.DescriptionText;
            }
        }

        /// <summary>
        /// Non-null only when the type name says ingredient and Material really is a
        /// ListIngredient; the recipe, product and packaging views below follow the same rule.
        /// </summary>
        [JsonIgnore]
        public ListIngredient Ingredient => this.IsIngredient ? this.Material as ListIngredient : null;

        [JsonIgnore]
        public bool IsRecipe => DomainTypeHelper.IsRecipe(this.MaterialTypeName);

        [JsonIgnore]
        public ListRecipe Recipe => this.IsRecipe ? this.Material as ListRecipe : null;

        [JsonIgnore]
        public bool IsProduct => DomainTypeHelper.IsProduct(this.MaterialTypeName);

        [JsonIgnore]
        public ListProduct Product => this.IsProduct ? this.Material as ListProduct : null;

        [JsonIgnore]
        public bool IsPackagingMaterial => DomainTypeHelper.IsPackagingMaterial(this.MaterialTypeName);

        [JsonIgnore]
        public ListPackagingMaterial PackagingMaterial => this.IsPackagingMaterial ? this.Material as ListPackagingMaterial : null;

        /// <summary>
        /// Serialized as "V"; the FieldToken names the column under "Value", while FixedCostValue
        /// uses "Field_FixedCost".
        /// </summary>
        [JsonProperty("V")]
        [DatabaseField()]
        [FieldToken("Value")]
        public double? Value
        {
            get
            {
                return this.value;
            }
            set
            {
                if (Equals(this.value, value))
                {
                    return;
                }
                this.value = value;

                // IsDeleted, IsDirty and HasPrice are all derived from this field, so each is
                // announced on change; FixedCostValue does the same.
                this.NotifyOfPropertyChange(nameof(this.IsDeleted));
                this.NotifyOfPropertyChange(nameof(this.IsDirty));
                this.NotifyOfPropertyChange(nameof(this.HasPrice));
                this.NotifyOfPropertyChange(nameof(this.Value));
            }
        }

        [JsonProperty("FCV")]
        [DatabaseField()]
        [FieldToken("Field_FixedCost")]
        public double? FixedCostValue
        {
            get
            {
                return this.fixedCostValue;
            }
            set
            {
                if (Equals(this.fixedCostValue, value))
                {
                    return;
                }
                this.fixedCostValue = value;

                this.NotifyOfPropertyChange(nameof(this.IsDeleted));
                this.NotifyOfPropertyChange(nameof(this.IsDirty));
                this.NotifyOfPropertyChange(nameof(this.HasPrice));
                this.NotifyOfPropertyChange(nameof(this.FixedCostValue));
            }
        }

        [JsonProperty("Min")]
        [DatabaseField()]
        public double? Minimum
        {
            get
            {
                return this.minimum;
            }
            set
            {
                if (Equals(this.minimum, value))
                {
                    return;
                }
                this.minimum = value;

                // Minimum and Maximum feed HasMinMax instead of HasPrice, besides IsDeleted and
                // IsDirty.
                this.NotifyOfPropertyChange(nameof(this.IsDeleted));
                this.NotifyOfPropertyChange(nameof(this.IsDirty));
                this.NotifyOfPropertyChange(nameof(this.HasMinMax));
                this.NotifyOfPropertyChange(nameof(this.Minimum));
            }
        }

        [JsonProperty("Max")]
        [DatabaseField()]
        public double? Maximum
        {
            get
            {
                return this.maximum;
            }
            set
            {
                if (Equals(this.maximum, value))
                {
                    return;
                }
                this.maximum = value;

                this.NotifyOfPropertyChange(nameof(this.IsDeleted));
                this.NotifyOfPropertyChange(nameof(this.IsDirty));
                this.NotifyOfPropertyChange(nameof(this.HasMinMax));
                this.NotifyOfPropertyChange(nameof(this.Maximum));
            }
        }

        /// <summary>
        /// Changes here raise only their own notification and never make the value dirty.
        /// </summary>
        public PriceVisualValue VisualValue
        {
            get
            {
                return this.visualValue;
            }
            set
            {
                if (Equals(this.visualValue, value))
                {
                    return;
                }

                this.visualValue = value;
                this.NotifyOfPropertyChange(nameof(this.VisualValue));
            }
        }

        public double? VisualMinimum
        {
            get
            {
                return this.visualMinimum;
            }
            set
            {
                if (Equals(this.visualMinimum, value))
                {
                    return;
                }

                this.visualMinimum = value;
                this.NotifyOfPropertyChange(nameof(this.VisualMinimum));
            }
        }

        public double? VisualMaximum
        {
            get
            {
                return this.visualMaximum;
            }
            set
            {
                if (Equals(this.visualMaximum, value))
                {
                    return;
                }

                this.visualMaximum = value;
                this.NotifyOfPropertyChange(nameof(this.VisualMaximum));
            }
        }

        /// <summary>
        /// CurrencyUnit and DisplayUnit are resolved from this id, so both are announced with it.
        /// </summary>
        public int CurrencyId
        {
            get
            {
                return this.currencyId;
            }
            set
            {
                if (this.currencyId == value)
                {
                    return;
                }
                this.currencyId = value;

                this.NotifyOfPropertyChange(nameof(this.CurrencyUnit));
                this.NotifyOfPropertyChange(nameof(this.DisplayUnit));
                this.NotifyOfPropertyChange(nameof(this.CurrencyId));
            }
        }

        /// <summary>
        /// Resolved through the base class lookup on each read; nothing is cached here.
        /// </summary>
        [JsonIgnore]
        public ListUnit CurrencyUnit => this.GetListObject<ListUnit>(this.CurrencyId, true);

        public int PriceWeightUnitId
        {
            get
            {
                return this.priceWeightUnitId;
            }
            set
            {
                if (this.priceWeightUnitId == value)
                {
                    return;
                }
                // PriceWeightUnit and DisplayUnit follow this id, so both are announced after the
                // change.
                this.priceWeightUnitId = value;

                this.NotifyOfPropertyChange(nameof(this.PriceWeightUnit));
                this.NotifyOfPropertyChange(nameof(this.DisplayUnit));
                this.NotifyOfPropertyChange(nameof(this.PriceWeightUnitId));
            }
        }

        [JsonIgnore]
        public ListUnit PriceWeightUnit => this.GetListObject<ListUnit>(this.PriceWeightUnitId, true);

        /// <summary>
        /// Reads as currency, slash, then the packaging material's measure for packaging materials
        /// or the price weight unit otherwise, then the ingredient's price base text. Missing parts
        /// become empty text: currency "EUR", weight unit "kg" and no ingredient give "EUR / kg "
        /// with a trailing space.
        /// </summary>
        [JsonIgnore]
        public string DisplayUnit => $"{this.CurrencyUnit?.DescriptionOrNoDescription} / {(this.IsPackagingMaterial ? this.PackagingMaterial?.Measure?.DescriptionOrNoDescription : this.PriceWeightUnit?.DescriptionOrNoDescription)} {this.Ingredient?.PriceBase?.TranslateToken?.TokenTranslatedValue}";

        /// <summary>
        /// Minimum or maximum alone do not count as a price.
        /// </summary>
        [JsonIgnore]
        public bool HasPrice => this.Value.HasValue || this.FixedCostValue.HasValue;

        [JsonIgnore]
        public bool HasMinMax => this.Minimum.HasValue || this.Maximum.HasValue;

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Copies keys, list id and both current and saved prices, so the clone reports the same
        /// IsNew, IsDirty and IsDeleted. VisualValue gets its own copy; Material is not carried
        /// over, so the clone's typed views stay null until one is assigned.
        /// </summary>
        public MaterialPriceValue Clone()
        {
            return new MaterialPriceValue
                       {
                           MaterialId = this.MaterialId,
                           MaterialTypeName = this.MaterialTypeName,
                           MaterialPriceListId = this.MaterialPriceListId,
                           IngredientOverlayDescription = this.IngredientOverlayDescription,
                           Value = this.Value,
                           FixedCostValue = this.FixedCostValue,
                           Minimum = this.Minimum,
                           Maximum = this.Maximum,
                           ValueInDb = this.ValueInDb,
                           FixedCostValueInDb = this.FixedCostValueInDb,
                           MinimumInDb = this.MinimumInDb,
                           MaximumInDb = this.MaximumInDb,
                           CurrencyId = this.CurrencyId,
                           PriceWeightUnitId = this.PriceWeightUnitId,
                           VisualValue = this.VisualValue?.Clone()
                       };
        }

        /// <summary>
        /// The untyped interface member hands back the typed clone.
        /// </summary>
        object ICloneable.Clone()
        {
            return this.Clone();
        }

        #endregion

        #region ISecurityItem

        /// <summary>
        /// Uses the first non-null typed view in the order ingredient, recipe, product, packaging;
        /// with none, for example before Material is assigned, the value reports itself blocked.
        /// </summary>
        [JsonIgnore]
        public bool BlockedBySecurity
        {
            get => (this.Ingredient as ISecurityItem ?? this.Recipe as ISecurityItem ?? this.Product as ISecurityItem ?? this.PackagingMaterial as ISecurityItem)?.BlockedBySecurity ?? true;
            set
            {
                // The value is derived, so assigning the current value is a no-op and any other
                // value throws.
                if (this.BlockedBySecurity == value) return;
                throw new NotSupportedException();
            }
        }

        [JsonIgnore]
        public EntityPermission Permission
        {
            // Same view order as BlockedBySecurity; with no view the permission falls back to
            // None.
            get => (this.Ingredient as ISecurityItem ?? this.Recipe as ISecurityItem ?? this.Product as ISecurityItem ?? this.PackagingMaterial as ISecurityItem)?.Permission    
                                                                                               ?? EntityPermission.None;
            set
            {
                if (this.Permission == value) return;
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Each permission flag is false when no typed view exists.
        /// </summary>
        [JsonIgnore]
        public bool HasReadPermission => (this.Ingredient as ISecurityItem ?? this.Recipe as ISecurityItem ?? this.Product as ISecurityItem ?? this.PackagingMaterial as ISecurityItem)?.HasReadPermission ?? false;

        [JsonIgnore]
        public bool HasUpdatePermission => (this.Ingredient as ISecurityItem ?? this.Recipe as ISecurityItem ?? this.Product as ISecurityItem ?? this.PackagingMaterial as ISecurityItem)?.HasUpdatePermission ?? false;

        [JsonIgnore]
        public bool HasDeletePermission => (this.Ingredient as ISecurityItem ?? this.Recipe as ISecurityItem ?? this.Product as ISecurityItem ?? this.PackagingMaterial as ISecurityItem)?.HasDeletePermission ?? false;

        #endregion

        #region Availability

        /// <summary>
        /// Only ingredients carry site flags; recipes, products and packaging materials always
        /// report false.
        /// </summary>
        [JsonIgnore]
        public bool IsAvailableForSelectedSite => this.Ingredient?.IsAvailableForSelectedSite ?? false;

        [JsonIgnore]
        public bool IsAssignedToSelectedSite => this.Ingredient?.IsAssignedToSelectedSite ?? false;

        #endregion
    }
}
