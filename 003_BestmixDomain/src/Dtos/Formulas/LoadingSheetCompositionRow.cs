using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas;

/// <summary>
/// Represents one row with all nessecary data of a formula composition 
/// </summary>
public class LoadingSheetCompositionRow : BlobValue, IHasDisplaySequence
{
    #region Fields
    private int? _cloneFromId;
    private int _dryMatterNutrientId;
    private int _unitSystemId;
    private int _topLevelFormulaId;
    private string _topLevelFormulaTypeName;
    private Formula _topLevelFormula;
    private int _id;
    private string _materialTypeName;
    private bool _isConcentrate;
    private bool _isEnzyme;
    private bool _isActiveProduct;
    private double? _weightAbsolute;
    private double? _visualWeightAbsolute;
    private double? _weightCalculated;
    private double? _visualWeightCalculated;
    private double? _feedingRate;
    private double? _visualFeedingRate;
    private bool _manualInputByUser;
    private bool _isFloater;
    private string _siteRoundingFactor;
    private string _visualSiteRoundingFactor;
    private string _customerRoundingFactor;
    private string _visualCustomerRoundingFactor;
    private string _formulaRoundingFactor;
    private string _visualFormulaRoundingFactor;
    private int _parentSiteId;
    private int _parentId;
    private string _parentTypeName;
    private int _level;
    private double? _dryMatterValue;
    private double? _visualDryMatterValue;
    private double? _dryMatterRange;
    private double? _visualDryMatterRange;
    private double? _dryMatterStep;
    private double? _visualDryMatterStep;
    private bool _print;
    private string _ingredientOverlayDescription;
    private int? _sequence;
    private int? _reportConcentrateRecipeId;
    #endregion

    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="LoadingSheetCompositionRow"/> class.
    /// </summary>
    public LoadingSheetCompositionRow()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LoadingSheetCompositionRow"/> class.
    /// </summary>
    /// <param name="id">The id of the completion row.</param>
    /// <param name="materialTypeName">The domaintype of the completion row.</param>
    /// <param name="isConcentrate">The concentrate state of the completion row.</param>
    /// <param name="isEnzyme">The enzyme state of the completion row.</param>
    /// <param name="isActiveProduct">The active product state of the completion row.</param>
    public LoadingSheetCompositionRow(int id, string materialTypeName, bool isConcentrate, bool isEnzyme, bool isActiveProduct)
        :this()
    {
        Id = id;
        MaterialTypeName = materialTypeName;
        IsConcentrate = isConcentrate;
        IsEnzyme = isEnzyme;
        IsActiveProduct = isActiveProduct;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LoadingSheetCompositionRow"/> class.
    /// </summary>
    /// <param name="materialTypedId">The TypedId of the completion row.</param>
    /// <param name="isConcentrate">The concentration status of the completion row.</param>
    /// <param name="isEnzyme">The enzyme state of the completion row.</param>
    /// <param name="isActiveProduct">The active product state of the completion row.</param>
    public LoadingSheetCompositionRow(NorrorelTypedId materialTypedId, bool isConcentrate, bool isEnzyme, bool isActiveProduct)
        :this(materialTypedId.Id, materialTypedId.DomainTypeName, isConcentrate, isEnzyme, isActiveProduct)
    {
    }
    #endregion

    #region DomainKeys
    /// <summary>
    /// Gets the DomainKey of the object. 
    /// Properties "Id", "MaterialTypeName", "IsConcentrate" are relevant for 
    /// building the DomainKey.
    /// </summary>
    /// 
    [JsonIgnore]
    public override string DomainKey => CreateDomainKey(Id, MaterialTypeName, IsConcentrate);

    /// <summary>
    /// Gets the domain key of the object that is used for consolidation. 
    /// </summary>
    /// 
    [JsonIgnore]
    public string DomainKeyForConsolidation => CreateDomainKey(CloneFromId ?? Id, MaterialTypeName, IsConcentrate);

    /// <summary>
    /// Gets or sets the original material id of a composition.
    /// </summary>
    /// 
    public int? CloneFromId
    {
        get => _cloneFromId;
        set
        {
            // CloneFromId feeds DomainKeyForConsolidation only; DomainKey keeps using Id, so
            // clones of one material share a consolidation key but keep separate domain keys.
            if (Equals(_cloneFromId, value))
            {
                return;
            }

            _cloneFromId = value;
            NotifyOfPropertyChange(nameof(DomainKeyForConsolidation));
            NotifyOfPropertyChange();
        }
    }
    #endregion
    #region Nutrient and Unit system
    /// <summary>
    /// Gets or sets the id of the <see cref="Nutrient"/> containing the dry matter.
    /// </summary>
    public int DryMatterNutrientId
    {
        get => _dryMatterNutrientId;
        set
        {
            if (_dryMatterNutrientId == value)
            {
                return;
            }

            _dryMatterNutrientId = value;
            NotifyOfPropertyChange(nameof(NutrientDisplayFormatter));
            NotifyOfPropertyChange(nameof(ReportDryMatterValue));
            NotifyOfPropertyChange(nameof(ReportDryMatterRange));
            NotifyOfPropertyChange(nameof(ReportDryMatterStep));
            // Both the dry matter nutrient and the unit system choose the formatter, so every
            // report string built from that formatter is raised again here.
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Gets or sets the id of the <see cref="ListUnitSystem"/>.
    /// </summary>
    public int UnitSystemId
    {
        get => _unitSystemId;
        set
        {
            if (_unitSystemId == value)
            {
                return;
            }

            _unitSystemId = value;
            NotifyOfPropertyChange(nameof(NutrientDisplayFormatter));
            NotifyOfPropertyChange(nameof(ReportDryMatterValue));
            NotifyOfPropertyChange(nameof(ReportDryMatterRange));
            NotifyOfPropertyChange(nameof(ReportDryMatterStep));
            // Same dependent set as DryMatterNutrientId, because the formatter is looked up by
            // unit system and then by nutrient.
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Provides the instance of the <see cref="NutrientDisplayFormatter"/>
    /// </summary>
    [JsonIgnore]
    public NutrientDisplayFormatter NutrientDisplayFormatter
        => GetListObject<ListUnitSystem>(UnitSystemId).GetFormatter(DryMatterNutrientId);
    #endregion

    #region TopLevelFormula
    /// <summary>
    /// Gets or sets the top level formula id.
    /// </summary>
    [JsonProperty(PropertyName = "TLFI")]
    [RequiredField, ProtectedField]
    public int TopLevelFormulaId
    {
        get => _topLevelFormulaId;
        set
        {
            if (_topLevelFormulaId == value)
            {
                return;
            }

            _topLevelFormulaId = value;
            NotifyOfPropertyChange(nameof(TopLevelFormulaTypedId));
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Gets or sets the top level formula typeName.
    /// </summary>
    [JsonProperty(PropertyName = "TLFTN")]
    [RequiredField, ProtectedField]
    public string TopLevelFormulaTypeName
    {
        get => _topLevelFormulaTypeName;
        set
        {
            // Type names compare case-insensitively, so a change in casing alone neither stores
            // the new value nor raises change notifications.
            if (string.Equals(_topLevelFormulaTypeName, value, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            _topLevelFormulaTypeName = value;
            NotifyOfPropertyChange(nameof(TopLevelFormulaTypedId));
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Gets the <see cref="NorrorelTypedId"/> of the TopLevelFormula.
    /// </summary>
    [JsonIgnore]
    public NorrorelTypedId TopLevelFormulaTypedId => NorrorelTypedId.Create(TopLevelFormulaTypeName, TopLevelFormulaId);

    /// <summary>
    /// <para>Gets or sets the top level formula.</para>
    /// <para>
    /// Property is filled, when the object isn't distributed via the interface TAPI.<br />
    /// </para>Property is null, when the object is distributed via the interface TAPI.
    /// </summary>
    [JsonIgnore]
    public Formula TopLevelFormula
    {
        get => _topLevelFormula;
        set
        {
            if (Equals(_topLevelFormula, value))
            {
                return;
            }

            _topLevelFormula = value;
            NotifyOfPropertyChange(nameof(Material));
            NotifyOfPropertyChange(nameof(Image));
            NotifyOfPropertyChange(nameof(Customer));
            NotifyOfPropertyChange(nameof(Site));
            NotifyOfPropertyChange(nameof(Version));
            NotifyOfPropertyChange(nameof(Status));
            NotifyOfPropertyChange(nameof(MaterialDescription));
            NotifyOfPropertyChange(nameof(MaterialSequence));
            NotifyOfPropertyChange(nameof(DisplaySequence));
            // The explicit interface member DisplaySequence is announced under its qualified name,
            // so bindings on either view of the sequence are refreshed.
            NotifyOfPropertyChange($"{nameof(IHasDisplaySequence)}.{nameof(DisplaySequence)}");
            NotifyOfPropertyChange(nameof(MaterialCode));
            NotifyOfPropertyChange(nameof(ReportMaterialDescription));
            NotifyOfPropertyChange(nameof(MaterialExtendedDescription));
            NotifyOfPropertyChange(nameof(MaterialCustomer));
            NotifyOfPropertyChange(nameof(MaterialSite));
            NotifyOfPropertyChange(nameof(MaterialVersion));
            NotifyOfPropertyChange(nameof(IsFixed));
            NotifyOfPropertyChange(nameof(IsManual));
            NotifyOfPropertyChange(nameof(IsBlocked));
            // Every property resolved through Material depends on the top level formula, since
            // recipes are looked up among its included sub-formulas.
            NotifyOfPropertyChange();
        }
    }
    #endregion

    #region Material data
    /// <summary>
    /// Gets or sets the Id of the Ingredient or Recipe.
    /// </summary>
    [JsonProperty(PropertyName = "I")]
    [DomainKeyField(1), ProtectedField]
    public int Id
    {
        get => _id;
        set
        {
            if (_id == value)
            {
                return;
            }

            _id = value;
            // Id is part of both domain keys and of the material lookup, so all material-derived
            // properties are raised again.
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(DomainKeyForConsolidation));
            NotifyOfPropertyChange(nameof(MaterialTypedId));
            NotifyOfPropertyChange(nameof(Material));
            NotifyOfPropertyChange(nameof(Image));
            NotifyOfPropertyChange(nameof(Customer));
            NotifyOfPropertyChange(nameof(Site));
            NotifyOfPropertyChange(nameof(Version));
            NotifyOfPropertyChange(nameof(Status));
            NotifyOfPropertyChange(nameof(MaterialDescription));
            NotifyOfPropertyChange(nameof(MaterialSequence));
            NotifyOfPropertyChange(nameof(DisplaySequence));
            NotifyOfPropertyChange($"{nameof(IHasDisplaySequence)}.{nameof(DisplaySequence)}");
            NotifyOfPropertyChange(nameof(MaterialCode));
            NotifyOfPropertyChange(nameof(ReportMaterialDescription));
            NotifyOfPropertyChange(nameof(MaterialExtendedDescription));
            NotifyOfPropertyChange(nameof(MaterialCustomer));
            NotifyOfPropertyChange(nameof(MaterialSite));
            NotifyOfPropertyChange(nameof(MaterialVersion));
            NotifyOfPropertyChange(nameof(IsFixed));
            NotifyOfPropertyChange(nameof(IsManual));
            NotifyOfPropertyChange(nameof(IsBlocked));
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Gets or sets the domain type name of the Material
    /// </summary>
    [JsonProperty(PropertyName = "MTN")]
    [RequiredField, DomainKeyField(2), ProtectedField]
    public string MaterialTypeName
    {
        get => _materialTypeName;
        set
        {
            // Case-insensitive comparison: a change in casing alone is neither stored nor
            // notified, yet MaterialDescription compares the name with != and so is
            // case-sensitive.
            if (string.Equals(_materialTypeName, value, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            _materialTypeName = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(DomainKeyForConsolidation));
            NotifyOfPropertyChange(nameof(MaterialTypedId));
            NotifyOfPropertyChange(nameof(Material));
            NotifyOfPropertyChange(nameof(Image));
            NotifyOfPropertyChange(nameof(Customer));
            NotifyOfPropertyChange(nameof(Site));
            NotifyOfPropertyChange(nameof(Version));
            NotifyOfPropertyChange(nameof(Status));
            NotifyOfPropertyChange(nameof(MaterialDescription));
            NotifyOfPropertyChange(nameof(MaterialSequence));
            NotifyOfPropertyChange(nameof(DisplaySequence));
            NotifyOfPropertyChange($"{nameof(IHasDisplaySequence)}.{nameof(DisplaySequence)}");
            NotifyOfPropertyChange(nameof(MaterialCode));
            NotifyOfPropertyChange(nameof(ReportMaterialDescription));
            NotifyOfPropertyChange(nameof(MaterialExtendedDescription));
            NotifyOfPropertyChange(nameof(MaterialCustomer));
            NotifyOfPropertyChange(nameof(MaterialSite));
            NotifyOfPropertyChange(nameof(MaterialVersion));
            NotifyOfPropertyChange(nameof(IsFixed));
            NotifyOfPropertyChange(nameof(IsManual));
            NotifyOfPropertyChange(nameof(IsBlocked));
            // Beyond the Id dependents, the type name also drives the type flags and MaterialType.
            NotifyOfPropertyChange(nameof(IsIngredient));
            NotifyOfPropertyChange(nameof(MaterialType));
            NotifyOfPropertyChange(nameof(IsRecipeBase));
            NotifyOfPropertyChange(nameof(IsRecipe));
            NotifyOfPropertyChange(nameof(IsProduct));
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Gets the typed id of the Material
    /// </summary>
    [JsonIgnore]
    public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

    /// <summary>
    /// Gets a value indicating whether this instance is an <see cref="BestmixDomainType.Ingredient"/>.
    /// </summary>
    [JsonIgnore]
    public bool IsIngredient => DomainTypeHelper.IsIngredient(MaterialTypeName);

    /// <summary>
    /// Is Concentrate
    /// </summary>
    [JsonProperty(PropertyName = "IC")]
    [RequiredField, DomainKeyField(3), ProtectedField]
    public bool IsConcentrate
    {
        get => _isConcentrate; set
        {
            if (_isConcentrate == value)
            {
                return;
            }

            _isConcentrate = value;
            // IsConcentrate is the third domain key part, so the same material can appear once as
            // a concentrate and once as a non-concentrate row.
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(DomainKeyForConsolidation));
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Gets the domain type of the Material.
    /// </summary>
    [JsonIgnore]
    public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

    /// <summary>
    /// Gets a value indicating whether this instance is an <see cref="BestmixDomainType.RecipeBase"/>.
    /// </summary>
    [JsonIgnore]
    public bool IsRecipeBase => DomainTypeHelper.IsRecipeBase(MaterialTypeName);

    /// <summary>
    /// Gets a value indicating whether this instance is an <see cref="BestmixDomainType.Recipe"/>.
    /// </summary>
    [JsonIgnore]
    public bool IsRecipe => DomainTypeHelper.IsRecipe(MaterialTypeName);

    /// <summary>
    /// Gets a value indicating whether this instance is an <see cref="BestmixDomainType.Product"/>.
    /// </summary>
    [JsonIgnore]
    public bool IsProduct => DomainTypeHelper.IsProduct(MaterialTypeName);

    /// <summary>
    /// Is Enzyme
    /// </summary>
    public bool IsEnzyme
    {
        get => _isEnzyme; set
        {
            if (_isEnzyme == value)
            {
                return;
            }

            _isEnzyme = value;
            // The enzyme flag takes precedence in Image, so the icon has to refresh.
            NotifyOfPropertyChange(nameof(Image));
            NotifyOfPropertyChange(nameof(IsEnzyme));
        }
    }

    /// <summary>
    /// Is the product changeable by the plant
    /// </summary>
    public bool IsActiveProduct
    {
        get => _isActiveProduct; set
        {
            if (_isActiveProduct == value)
            {
                return;
            }

            _isActiveProduct = value;
            // Active product state selects the active or blocked product icon in Image.
            NotifyOfPropertyChange(nameof(Image));
            NotifyOfPropertyChange(nameof(IsActiveProduct));
        }
    }

    /// <summary>
    /// Gets the instance of the Material (Ingredient or Recipe)
    /// </summary>
    [JsonIgnore]
    public IMaterial Material
    {
        get
        {
            // Ingredients come straight from the ingredient list cache by Id; every other material
            // type is resolved as a recipe, first from the top level formula's included
            // sub-formulas and otherwise from the list cache.
            if (MaterialType != BestmixDomainType.Ingredient)
            {
                return GetRecipeFromIncludedRecipesOrCache(MaterialTypedId) as IMaterial;
            }

            return GetListObject<ListIngredient>(Id);
        }
    }

    /// <summary>
    /// Provides the <see cref="BestmixImage"/> for the
    /// material (raw material, recipe, product, ...) of the composition.
    /// </summary>
    [JsonIgnore]
    public NorrorelImage Image
    {
        get
        {
            // The checks run in priority order: the enzyme icon wins over everything, a blocked
            // active product wins over a plain active product, and blocked wins over fixed and
            // manual. Reordering them changes which icon a row shows.
            if (IsEnzyme)
            {
                return BestmixImage.Enzyme;
            }

            if (IsActiveProduct && IsBlocked)
            {
                return BestmixImage.BlockedProduct;
            }

            if (IsActiveProduct)
            {
                return BestmixImage.ActiveProduct;
            }

            if (IsBlocked)
            {
                return BestmixImage.BlockedRecipe;
            }

            if (IsFixed)
            {
                return BestmixImage.FixedRecipe;
            }

            if (IsManual)
            {
                return BestmixImage.RecipeManual;
            }

            // Falls back to the material's own image, which is null when the material cannot be
            // resolved or has no image.
            return (Material as IHasImage)?.Image;
        }
    }

    /// <summary>
    /// Provides a value indicating whether the material is a fixed composition.
    /// </summary>
    [JsonIgnore]
    private bool IsFixed => IsRecipe && GetRecipeFromIncludedFormulas(MaterialTypedId)?.CompositionStateIncName ==
                            BestmixFormulaCompositionState.Fixed.Name;

    /// <summary>
    /// Provides a value indicating whether the material is a manual composition.
    /// </summary>
    [JsonIgnore]
    private bool IsManual => IsRecipe && GetRecipeFromIncludedFormulas(MaterialTypedId)?.CompositionStateIncName ==
                             BestmixFormulaCompositionState.Manual.Name;

    /// <summary>
    /// Provides a value indicating whether the material is a blocked composition.
    /// </summary>
    [JsonIgnore]
    private bool IsBlocked => IsRecipeBase ? GetRecipeFromIncludedFormulas(MaterialTypedId)?.BlockedRecipe ?? false : false;

    private IMaterial GetRecipeFromIncludedRecipesOrCache(NorrorelTypedId formulaTypedId)
    {
        // Without a loaded top level formula or included sub-formulas the list object cache is
        // used, and a negative id yields null instead of a cache lookup. With included
        // sub-formulas present, the recipe is converted from the in-memory sub-formula.
        return TopLevelFormula?.IncludedSubFormulas == null
            ? (formulaTypedId.Id < 0 ? null : GetListObject(formulaTypedId.DomainType.ListObjectType, formulaTypedId.Id) as IMaterial)
            : GetRecipeFromIncludedFormulas(formulaTypedId).ConvertToListObject() as IMaterial;
    }

    private RecipeBase GetRecipeFromIncludedFormulas(NorrorelTypedId formulaTypedId)
    {
        // Returns null when TopLevelFormula is not set, as is the case when the row arrives
        // through TAPI.
        return TopLevelFormula?.GetSubFormula(formulaTypedId);
    }

    /// <summary>
    /// Gets the instance of the Customer of the Material
    /// </summary>
    [JsonIgnore]
    public ListCustomer Customer
        => (Material as IHasCustomer)?.Customer;

    /// <summary>
    /// Gets the <see cref="ListSite"/> of the <see cref="Material"/>.
    /// </summary>
    [JsonIgnore]
    public ListSite Site
        => (Material as IHasSite)?.Site;

    /// <summary>
    /// Gets the display version of the <see cref="Material"/>.
    /// </summary>
    [JsonIgnore]
    public int? Version
        => (Material as IHasVersion)?.DisplayVersion;

    /// <summary>
    /// Gets the <see cref="ListStatus"/> of the <see cref="Material"/>.
    /// </summary>
    [JsonIgnore]
    public ListStatus Status
        => (Material as IHasStatus)?.Status;

    #endregion

    #region Calculated values

    /// <summary>
    /// Gets or sets the weight absolute.
    /// </summary>
    [JsonProperty(PropertyName = "WA")]
    [ProtectedField]
    public double? WeightAbsolute
    {
        get => _weightAbsolute;
        set
        {
            if (Equals(_weightAbsolute, value))
            {
                return;
            }

            _weightAbsolute = value;
            NotifyOfPropertyChange(nameof(WeightAbsolute));
        }
    }

    /// <summary>
    /// Gets or sets the visual weight absolute.
    /// </summary>
    [JsonProperty(PropertyName = "VWA")]
    [ProtectedField]
    public double? VisualWeightAbsolute
    {
        get => _visualWeightAbsolute;
        set
        {
            if (Equals(_visualWeightAbsolute, value))
            {
                return;
            }

            _visualWeightAbsolute = value;
            NotifyOfPropertyChange(nameof(VisualWeightAbsolute));
        }
    }

    /// <summary>
    /// Gets or sets the calculated weight.
    /// </summary>
    [JsonProperty(PropertyName = "WC")]
    [ProtectedField]
    public double? WeightCalculated
    {
        get => _weightCalculated;
        set
        {
            if (Equals(_weightCalculated, value))
            {
                return;
            }

            _weightCalculated = value;
            NotifyOfPropertyChange(nameof(WeightCalculated));
        }
    }

    /// <summary>
    /// Gets or sets the visual calculated weight.
    /// </summary>
    [JsonProperty(PropertyName = "VWC")]
    public double? VisualWeightCalculated
    {
        get => _visualWeightCalculated;
        set
        {
            if (Equals(_visualWeightCalculated, value))
            {
                return;
            }

            _visualWeightCalculated = value;
            NotifyOfPropertyChange(nameof(VisualWeightCalculated));
        }
    }

    /// <summary>
    /// Gets or sets the feeding rate.
    /// </summary>
    [JsonProperty(PropertyName = "FR")]
    [ProtectedField]
    public double? FeedingRate
    {
        get => _feedingRate;
        set
        {
            if (Equals(_feedingRate, value))
            {
                return;
            }

            _feedingRate = value;
            NotifyOfPropertyChange(nameof(FeedingRate));
        }
    }

    /// <summary>
    /// Gets or sets the visual feeding rate.
    /// </summary>
    [JsonProperty(PropertyName = "VFR")]
    [ProtectedField]
    public double? VisualFeedingRate
    {
        get => _visualFeedingRate;
        set
        {
            if (Equals(_visualFeedingRate, value))
            {
                return;
            }

            _visualFeedingRate = value;
            NotifyOfPropertyChange(nameof(VisualFeedingRate));
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the user changed the weight.
    /// This attribute indicates if a weight was entered by the user and based on that led to a modified feeding rate.
    /// </summary>
    [JsonProperty(PropertyName = "MIBU")]
    [ProtectedField]
    public bool ManualInputByUser
    {
        get => _manualInputByUser; set
        {
            if (_manualInputByUser == value)
            {
                return;
            }

            _manualInputByUser = value;
            NotifyOfPropertyChange(nameof(ManualInputByUser));
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [floater].
    /// </summary>
    [JsonProperty(PropertyName = "IF")]
    public bool IsFloater
    {
        get => _isFloater; set
        {
            if (_isFloater == value)
            {
                return;
            }

            _isFloater = value;
            NotifyOfPropertyChange(nameof(IsFloater));
        }
    }
    #endregion

    #region Rounding factors
    /// <summary>
    /// Gets or sets the rounding factor of the site.
    /// </summary>
    [JsonProperty(PropertyName = "SRF")]
    [ProtectedField]
    public string SiteRoundingFactor
    {
        get => _siteRoundingFactor; set
        {
            if (string.Equals(_siteRoundingFactor, value, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            _siteRoundingFactor = value;
            // Site, customer and formula factors feed the combined RoundingFactor, so each one
            // raises it.
            NotifyOfPropertyChange(nameof(RoundingFactor));
            NotifyOfPropertyChange(nameof(SiteRoundingFactor));
        }
    }

    /// <summary>
    /// Gets or sets the visual rounding factor of the site.
    /// </summary>
    [JsonProperty(PropertyName = "VSRF")]
    [ProtectedField]
    public string VisualSiteRoundingFactor
    {
        get => _visualSiteRoundingFactor; set
        {
            if (string.Equals(_visualSiteRoundingFactor, value, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            _visualSiteRoundingFactor = value;
            // The visual factors feed VisualRoundingFactor only, never RoundingFactor.
            NotifyOfPropertyChange(nameof(VisualRoundingFactor));
            NotifyOfPropertyChange(nameof(VisualSiteRoundingFactor));
        }
    }

    /// <summary>
    /// Gets or sets the rounding factor of the customer.
    /// </summary>
    [JsonProperty(PropertyName = "CRF")]
    [ProtectedField]
    public string CustomerRoundingFactor
    {
        get => _customerRoundingFactor; set
        {
            if (string.Equals(_customerRoundingFactor, value, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            _customerRoundingFactor = value;
            NotifyOfPropertyChange(nameof(RoundingFactor));
            NotifyOfPropertyChange(nameof(CustomerRoundingFactor));
        }
    }

    /// <summary>
    /// Gets or sets the visual rounding factor of the customer.
    /// </summary>
    [JsonProperty(PropertyName = "VCRF")]
    public string VisualCustomerRoundingFactor
    {
        get => _visualCustomerRoundingFactor; set
        {
            if (string.Equals(_visualCustomerRoundingFactor, value, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            _visualCustomerRoundingFactor = value;
            NotifyOfPropertyChange(nameof(VisualRoundingFactor));
            NotifyOfPropertyChange(nameof(VisualCustomerRoundingFactor));
        }
    }

    /// <summary>
    /// Gets or sets the rounding factor of the formula.
    /// </summary>
    [JsonProperty(PropertyName = "FRF")]
    [ProtectedField]
    public string FormulaRoundingFactor
    {
        get => _formulaRoundingFactor; set
        {
            if (string.Equals(_formulaRoundingFactor, value, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            _formulaRoundingFactor = value;
            NotifyOfPropertyChange(nameof(RoundingFactor));
            NotifyOfPropertyChange(nameof(FormulaRoundingFactor));
        }
    }

    /// <summary>
    /// Gets or sets the visual rounding factor of the formula.
    /// </summary>
    [JsonProperty(PropertyName = "VFRF")]
    public string VisualFormulaRoundingFactor
    {
        get => _visualFormulaRoundingFactor; set
        {
            if (string.Equals(_visualFormulaRoundingFactor, value, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            _visualFormulaRoundingFactor = value;
            NotifyOfPropertyChange(nameof(VisualRoundingFactor));
            NotifyOfPropertyChange(nameof(VisualFormulaRoundingFactor));
        }
    }

    /// <summary>
    /// Gets the (current) rounding factor.
    /// </summary>
    [JsonProperty(PropertyName = "RF"), JsonIgnore]
    public string RoundingFactor => string.IsNullOrEmpty(FormulaRoundingFactor)
        ? string.IsNullOrEmpty(CustomerRoundingFactor) ? SiteRoundingFactor : CustomerRoundingFactor
        : FormulaRoundingFactor;

    /// <summary>
    /// Gets the (current) visual rounding factor.
    /// </summary>
    [JsonProperty(PropertyName = "VRF"), JsonIgnore]
    public string VisualRoundingFactor => string.IsNullOrEmpty(VisualFormulaRoundingFactor) ?
        string.IsNullOrEmpty(VisualCustomerRoundingFactor) ? VisualSiteRoundingFactor : VisualCustomerRoundingFactor : VisualFormulaRoundingFactor;
    #endregion

    #region Hierarchy
    /// <summary>
    /// Gets or sets the parent site Id.
    /// </summary>
    [JsonProperty(PropertyName = "PSID")]
    public int ParentSiteId
    {
        get => _parentSiteId;
        set
        {
            if (_parentSiteId == value)
            {
                return;
            }

            _parentSiteId = value;
            NotifyOfPropertyChange(nameof(ParentSiteId));
        }
    }

    /// <summary>
    /// Gets or sets the parent (Recipe|Product) id.
    /// </summary>
    [JsonProperty(PropertyName = "PID")]
    public int ParentId
    {
        get => _parentId;
        set
        {
            if (_parentId == value)
            {
                return;
            }

            _parentId = value;
            NotifyOfPropertyChange(nameof(ParentTypedId));
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Gets or sets the parent (Recipe|Product) domain type.
    /// </summary>
    [JsonProperty(PropertyName = "PTN")]
    public string ParentTypeName
    {
        get => _parentTypeName;
        set
        {
            if (string.Equals(_parentTypeName, value, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            _parentTypeName = value;
            NotifyOfPropertyChange(nameof(ParentTypedId));
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Gets the parent <see cref="NorrorelTypedId"/>.
    /// </summary>
    [JsonIgnore]
    public NorrorelTypedId ParentTypedId => NorrorelTypedId.Create(ParentTypeName, ParentId);

    /// <summary>
    /// Gets or sets the level of the (Ingredient|Recipe).
    /// </summary>
    [JsonProperty(PropertyName = "LVL")]
    public int Level
    {
        get => _level;
        set
        {
            if (_level == value)
            {
                return;
            }

            _level = value;
            NotifyOfPropertyChange(nameof(Level));
        }
    }
    #endregion

    #region Nutrients
    /// <summary>
    /// Gets or sets the value of the dry matter.
    /// </summary>
    [JsonProperty(PropertyName = "DMV")]
    public double? DryMatterValue
    {
        get => _dryMatterValue; set
        {
            if (Equals(_dryMatterValue, value))
            {
                return;
            }

            _dryMatterValue = value;
            NotifyOfPropertyChange(nameof(DryMatterValue));
        }
    }
    
    /// <summary>
    /// Gets or sets the visual value of the dry matter.
    /// </summary>
    [JsonProperty(PropertyName = "VDMV")]
    public double? VisualDryMatterValue
    {
        get => _visualDryMatterValue; set
        {
            if (Equals(_visualDryMatterValue, value))
            {
                return;
            }

            _visualDryMatterValue = value;
            // The report string is formatted from the visual value, not from DryMatterValue, so
            // only the visual setter raises it.
            NotifyOfPropertyChange(nameof(ReportDryMatterValue));
            NotifyOfPropertyChange(nameof(VisualDryMatterValue));
        }
    }

    /// <summary>
    /// Gets the report dry matter value.
    /// </summary>
    [JsonProperty(PropertyName = "RDMV"), JsonIgnore]
    public string ReportDryMatterValue => VisualDryMatterValue.FormatWithNumberOfDecimals(NutrientDisplayFormatter.WeightBaseNumberOfDecimalsOnReport);

    /// <summary>
    /// Gets or sets the value of the dry matter range.
    /// </summary>
    [JsonProperty(PropertyName = "DMR")]
    public double? DryMatterRange
    {
        get => _dryMatterRange; set
        {
            if (Equals(_dryMatterRange, value))
            {
                return;
            }

            _dryMatterRange = value;

            NotifyOfPropertyChange(nameof(DryMatterRange));
        }
    }

    
    /// <summary>
    /// Gets or sets the visual value of the dry matter range.
    /// </summary>
    [JsonProperty(PropertyName = "VDMR")]
    public double? VisualDryMatterRange
    {
        get => _visualDryMatterRange; set
        {
            if (Equals(_visualDryMatterRange, value))
            {
                return;
            }

            _visualDryMatterRange = value;

            // ReportDryMatterRange is built from the visual range only.
            NotifyOfPropertyChange(nameof(ReportDryMatterRange));
            NotifyOfPropertyChange(nameof(VisualDryMatterRange));
        }
    }

    /// <summary>
    /// Gets the report dry matter range.
    /// </summary>
    [JsonProperty(PropertyName = "RDMR"), JsonIgnore]
    public string ReportDryMatterRange => VisualDryMatterRange.FormatWithNumberOfDecimals(NutrientDisplayFormatter.WeightBaseNumberOfDecimalsOnReport);

    /// <summary>
    /// Gets or sets the value of the dry matter step.
    /// </summary>
    [JsonProperty(PropertyName = "DMS")]
    public double? DryMatterStep
    {
        get => _dryMatterStep; set
        {
            if (Equals(_dryMatterStep, value))
            {
                return;
            }

            _dryMatterStep = value;
            NotifyOfPropertyChange(nameof(DryMatterStep));
        }
    }

    
    /// <summary>
    /// Gets or sets the visual value of the dry matter step.
    /// </summary>
    [JsonProperty(PropertyName = "VDMS")]
    public double? VisualDryMatterStep
    {
        get => _visualDryMatterStep; set
        {
            if (Equals(_visualDryMatterStep, value))
            {
                return;
            }

            _visualDryMatterStep = value;
            // ReportDryMatterStep is built from the visual step only.
            NotifyOfPropertyChange(nameof(ReportDryMatterStep));
            NotifyOfPropertyChange(nameof(VisualDryMatterStep));
        }
    }

    /// <summary>
    /// Gets the report dry matter step.
    /// </summary>
    [JsonProperty(PropertyName = "RDMS"), JsonIgnore]
    public string ReportDryMatterStep => VisualDryMatterStep.FormatWithNumberOfDecimals(NutrientDisplayFormatter.WeightBaseNumberOfDecimalsOnReport);
    #endregion

    /// <summary>
    /// Gets or sets a value indicating whether [print].
    /// </summary>
    [JsonProperty(PropertyName = "PR")]
    public bool Print
    {
        get => _print; set
        {
            if (_print == value)
            {
                return;
            }

            _print = value;
            NotifyOfPropertyChange(nameof(Print));
        }
    }

    /// <summary>
    /// Gets whether the row is shown in the ration (moisture) sheet: a printed row with a dry
    /// matter range and step to spread over.
    /// </summary>
    [JsonIgnore]
    public bool? IsVisibleInRationSheet => Print && Math.Abs(DryMatterRange ?? 0) >= 1e-8 && Math.Abs(DryMatterStep ?? 0) >= 1e-8;

    /// <summary>
    /// Gets or sets the analysis name of the row; a concentrate row carries the ingredient info
    /// analysis name after it.
    /// </summary>
    public string AnalysisName { get; set; }

    public string IngredientInfoAnalysisName { get; set; }

    /// <summary>
    /// Gets or sets an ingredient overlay description.
    /// </summary>
    [JsonProperty(PropertyName = "OvlDesc")]
    public string IngredientOverlayDescription
    {
        get => _ingredientOverlayDescription;
        set
        {
            if (string.Equals(_ingredientOverlayDescription, value, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            _ingredientOverlayDescription = value;
            // The overlay text overrides the description only for ingredients, so both description
            // properties are raised again.
            NotifyOfPropertyChange(nameof(MaterialDescription));
            NotifyOfPropertyChange(nameof(ReportMaterialDescription));
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Gets the (present) material description.
    /// </summary>
    [JsonIgnore]
    public string MaterialDescription => MaterialTypeName != BestmixDomainType.Ingredient.Name ||
                                         string.IsNullOrWhiteSpace(IngredientOverlayDescription) ?
        (Material as IHasDescription)?.DescriptionText : IngredientOverlayDescription;

    /// <summary>
    /// Provides a displaySequence that indicates the position in a sorted list
    /// </summary>
    [JsonIgnore]
    [FieldToken("Field_Sequence")]
    public int? DisplaySequence
    {
        // An explicit Sequence wins; without one the material's own sequence is used.
        get => Sequence ?? MaterialSequence;
        set
        {
            // The comparison uses the effective value, so assigning the value already inherited
            // from the material does nothing; any other value, including null, is written to
            // Sequence.
            if (Equals(DisplaySequence, value))
            {
                return;
            }

            Sequence = value;
            NotifyOfPropertyChange($"{nameof(IHasDisplaySequence)}.{nameof(DisplaySequence)}");
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Provides a displaySequence that indicates the position in a sorted list
    /// </summary>
    double? IHasDisplaySequence.DisplaySequence
    {
        get => DisplaySequence;
        set
        {
            // The interface setter never stores its value; it only raises the notification when
            // the value differs from the current sequence.
            if (Nullable.Equals<double>(DisplaySequence, value))
            {
                return;
            }

            NotifyOfPropertyChange($"{nameof(IHasDisplaySequence)}.{nameof(DisplaySequence)}");
        }
    }

    /// <summary>
    /// Gets a value indication the computer sequence of the component (nutrient, ...).
    /// It's possible that the value is null then the listObject is always sorted
    /// </summary>
    [JsonProperty(PropertyName = "CS")]
    public int? Sequence
    {
        get => _sequence;
        set
        {
            if (Equals(_sequence, value))
            {
                return;
            }

            _sequence = value;
            // DisplaySequence is derived from Sequence, so both of its names are raised here.
            NotifyOfPropertyChange(nameof(DisplaySequence));
            NotifyOfPropertyChange($"{nameof(IHasDisplaySequence)}.{nameof(DisplaySequence)}");
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Gets a value indication the displaySequence of the Ingredient or Product.
    /// It's possible that the value is null then the listObject is always sorted
    /// </summary>
    [JsonIgnore]
    public int? MaterialSequence => Material?.Sequence;

    /// <summary>
    /// Gets the material code.
    /// </summary>
    [JsonIgnore]
    public string MaterialCode => (Material as IHasCode)?.Code;

    /// <summary>
    /// Gets the report material description.
    /// </summary>
    [JsonIgnore]
    public IMultiLanguageTextRead ReportMaterialDescription => MaterialTypeName != BestmixDomainType.Ingredient.Name ||
                                                               string.IsNullOrWhiteSpace(IngredientOverlayDescription) ?
        (Material as IHasDescription)?.Description :
        new LanguageIndependentMultiLanguageTextRead(IngredientOverlayDescription);

    /// <summary>
    /// Gets the material extended description.
    /// </summary>
    [JsonIgnore]
    public IMultiLanguageTextRead MaterialExtendedDescription => (Material as IHasExtendedDescription)?.ExtendedDescription;

    /// <summary>
    /// Gets the material customer.
    /// </summary>
    [JsonIgnore]
    public ListCustomer MaterialCustomer => GetListObject<ListCustomer>((Material as IHasCustomer)?.CustomerId);

    /// <summary>
    /// Gets the material site.
    /// </summary>
    [JsonIgnore]
    public ListSite MaterialSite => GetListObject<ListSite>((Material as IHasSite)?.SiteId);

    /// <summary>
    /// Gets the material version.
    /// </summary>
    [JsonIgnore]
    public int? MaterialVersion => (Material as IHasVersion)?.Version;

    /// <summary>
    /// Gets or sets the report concentrate recipe id, on which other content load lines base upon.
    /// </summary>
    public int? ReportConcentrateRecipeId
    {
        get => _reportConcentrateRecipeId;
        set
        {
            if (Equals(_reportConcentrateRecipeId, value))
            {
                return;
            }
            _reportConcentrateRecipeId = value;
            NotifyOfPropertyChange();
        }
    }
}
