/*
 * Holds one material row of a consolidated multiblend overview, with its identity fields, material
 * descriptors, price data, constraint and consumption values and row colours. The constructor
 * copies identity and material details from a FormulaProjectMaterial. SetPriceData,
 * SetMaterialConstraint and SetProductOnlyMaterial fill in the rest later, and the last two return
 * the row so calls can be chained. Each setter does nothing when the value is unchanged; otherwise
 * it stores the value and notifies for itself and for every computed property read from it. The
 * JsonIgnore properties are recomputed from stored fields on each read, so JSON carries only the
 * stored values.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Linq;

namespace Bestmix.Domain.Dtos.Multiblend.Rows;

public class RecipeMultiblendConsolidatedMaterialOverviewRow : OverwritableObjectWithListObjects, IMultiblendMaterialRowWithPriceData, IHasMultiblendMaterialPriceDecoration, IHasSiteId, IHasDomainKey, INorrorelErrorInfo, IDataErrorInfo, IHasCustomRowColor
{
    /// <summary>
    /// Tolerance for treating a consumption as zero: a magnitude below 1e-06 counts as none. For
    /// example, 5e-07 makes Rejected true and WithConsumption false, while 2e-06 makes
    /// WithConsumption true.
    /// </summary>
    private const double _tol = 1e-06;

    /// <summary>
    /// Used by Json.NET, which fills the stored properties through their setters. Every field
    /// starts at its default, including Id 0, a null type name and SiteId 0.
    /// </summary>
    [JsonConstructor]
    public RecipeMultiblendConsolidatedMaterialOverviewRow() { }

    /// <summary>
    /// Sets identity and material details only. SiteId keeps its default 0 until
    /// SetMaterialConstraint assigns it. Price, constraint and consumption values stay null or
    /// false until the matching setter methods are called.
    /// </summary>
    public RecipeMultiblendConsolidatedMaterialOverviewRow(FormulaProjectMaterial projectMaterial, int? dimensionId)
    {
        Id = projectMaterial.Id;
        MaterialTypeName = projectMaterial.MaterialTypeName;
        DimensionId = dimensionId;

        // Descriptors come from projectMaterial.Material, but the row's MaterialTypeName and Id
        // come from projectMaterial itself.
        SetFormulaProjectMaterial(projectMaterial);
    }

    /// <summary>
    /// Fields are passed in the same order as the DomainKeyField numbers 1 to 4. A null DimensionId
    /// selects the three-argument overload, so Id 12 with site 3 and no dimension gives
    /// CreateDomainKey(12, MaterialTypeName, 3).
    /// </summary>
    [JsonIgnore]
    public string DomainKey => DimensionId.HasValue ? CreateDomainKey(Id, MaterialTypeName, SiteId, DimensionId) : CreateDomainKey(Id, MaterialTypeName, SiteId);

    #region Id

    [DomainKeyField(1)]
    [ProtectedField]
    public int Id
    {
        get => _id;
        set
        {
            // Returning early on an equal value stops repeated notifications. Every setter below
            // follows the same guard.
            if (_id == value)
                return;
            _id = value;
            // DomainKey, MaterialTypedId and Material are all computed from Id, so each is
            // notified along with Id itself.
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(MaterialTypedId));
            NotifyOfPropertyChange(nameof(Material));
            NotifyOfPropertyChange(nameof(Id));
        }
    }
    private int _id;

    #endregion

    #region MaterialTypeName

    [RequiredField]
    [DomainKeyField(2)]
    [ProtectedField]
    public string MaterialTypeName
    {
        get => _materialTypeName;
        set
        {
            // The comparison uses current-culture rules, so two strings that compare equal in that
            // culture count as unchanged. Two nulls count as equal, but null and an empty string
            // do not.
            if (string.Equals(_materialTypeName, value, StringComparison.CurrentCulture))
                return;
            _materialTypeName = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            // MaterialType, and through it Image, are looked up by this name, so they change
            // together with it.
            NotifyOfPropertyChange(nameof(MaterialType));
            NotifyOfPropertyChange(nameof(Image));
            NotifyOfPropertyChange(nameof(MaterialTypedId));
            NotifyOfPropertyChange(nameof(Material));
            NotifyOfPropertyChange(nameof(MaterialTypeName));
        }
    }
    private string _materialTypeName;

    /// <summary>
    /// Looked up by name on every read; nothing is cached in the row.
    /// </summary>
    [JsonIgnore]
    public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

    /// <summary>
    /// Combines the type name and Id. Material and ToString both read it.
    /// </summary>
    [JsonIgnore]
    public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

    #endregion

    #region SiteId

    [RequiredField]
    [DomainKeyField(3)]
    [ProtectedField]
    public int SiteId
    {
        get => _siteId;
        set
        {
            if (_siteId == value)
                return;
            _siteId = value;
            // SiteId is the third key field, so DomainKey is notified. The display text in Site is
            // not part of the key.
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(SiteId));
        }
    }
    private int _siteId;

    private string _site;
    /// <summary>
    /// Display text only. SetMaterialConstraint fills it from the constraint's site description,
    /// separately from SiteId.
    /// </summary>
    public string Site
    {
        get => _site;
        set
        {
            if (string.Equals(_site, value, StringComparison.CurrentCulture))
                return;
            _site = value;
            NotifyOfPropertyChange(nameof(Site));
        }
    }

    #endregion

    #region DimensionId

    /// <summary>
    /// Serialized under the JSON name "Dim". Renaming the property keeps the JSON unchanged, but
    /// changing this attribute would stop existing JSON from reading into DimensionId.
    /// </summary>
    [DomainKeyField(4)]
    [ProtectedField]
    [JsonProperty("Dim")]
    public int? DimensionId
    {
        get => _dimensionId;
        set
        {
            if (_dimensionId == value)
                return;
            _dimensionId = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(DimensionId));
        }
    }
    private int? _dimensionId;

    #endregion

    #region Available Formulas

    /// <summary>
    /// No method in this class sets this flag, so its value comes from whoever creates or
    /// deserializes the row.
    /// </summary>
    public bool HasFormulasForSiteFilter
    {
        get => _hasFormulasForSiteFilter;
        set
        {
            if (_hasFormulasForSiteFilter == value)
                return;
            _hasFormulasForSiteFilter = value;
            NotifyOfPropertyChange(nameof(HasFormulasForSiteFilter));
        }
    }
    private bool _hasFormulasForSiteFilter;

    #endregion

    #region Material

    //Called from Ctor only
    private void SetFormulaProjectMaterial(FormulaProjectMaterial projectMaterial)
    {
        // Description is set after SetMaterial and comes from projectMaterial.MaterialDescription,
        // not from the material object.
        SetMaterial(projectMaterial.Material);

        Description = projectMaterial.MaterialDescription;
    }

    //Called from Ctor only
    private void SetMaterial(IMaterial material)
    {
        // The material fields are copied once here. Later changes to the material object do not
        // reach the row.
        Code = material.Code;
        ExtendedDescription = material.ExtendedDescriptionText;
        // Each optional detail uses an as-cast with null propagation. A material that lacks the
        // interface, or has a null site, customer or status, leaves the text null instead of
        // throwing.
        MaterialSite = (material as IHasSite)?.Site?.DescriptionOrNoDescription;
        MaterialCustomer = (material as IHasCustomer)?.Customer?.DescriptionOrNoDescription;
        MaterialStatusDescription = (material as IHasStatus)?.Status?.DescriptionOrNoDescription;
        MaterialVersion = (material as IHasVersion)?.Version;
        // The three type flags are worked out separately from the material's own type name, not
        // from this row's MaterialTypeName.
        IsIngredient = DomainTypeHelper.IsIngredient(material.MaterialTypeName);
        IsProduct = DomainTypeHelper.IsProduct(material.MaterialTypeName);
        IsRecipeBase = DomainTypeHelper.IsRecipeBase(material.MaterialTypeName);

        // The direct cast runs only when IsIngredient is true. Any material whose type name counts
        // as an ingredient must therefore be a ListIngredient, or an InvalidCastException is
        // thrown. Non-ingredients get a null PriceBaseName.
        PriceBaseName = IsIngredient ? ((ListIngredient)material).PriceBaseName : null;
    }

    #region Code

    public string Code
    {
        get => _code;
        set
        {
            if (string.Equals(_code, value, StringComparison.CurrentCulture))
                return;
            _code = value;
            NotifyOfPropertyChange(nameof(Code));
        }
    }
    private string _code;

    #endregion

    #region Description

    public string Description
    {
        get => _description;
        set
        {
            if (string.Equals(_description, value, StringComparison.CurrentCulture))
                return;
            _description = value;
            NotifyOfPropertyChange(nameof(Description));
        }
    }
    private string _description;

    #endregion

    #region ExtendedDescription

    public string ExtendedDescription
    {
        get => _extendedDescription;
        set
        {
            if (string.Equals(_extendedDescription, value, StringComparison.CurrentCulture))
                return;
            _extendedDescription = value;
            NotifyOfPropertyChange(nameof(ExtendedDescription));
        }
    }
    private string _extendedDescription;

    #endregion

    #region MaterialSite

    public string MaterialSite
    {
        get => _materialSite;
        set
        {
            if (string.Equals(_materialSite, value, StringComparison.CurrentCulture))
                return;
            _materialSite = value;
            NotifyOfPropertyChange(nameof(MaterialSite));
        }
    }
    private string _materialSite;

    #endregion

    #region MaterialCustomer

    public string MaterialCustomer
    {
        get => _materialCustomer;
        set
        {
            if (string.Equals(_materialCustomer, value, StringComparison.CurrentCulture))
                return;
            _materialCustomer = value;
            NotifyOfPropertyChange(nameof(MaterialCustomer));
        }
    }
    private string _materialCustomer;

    #endregion

    #region MaterialStatusDescription

    public string MaterialStatusDescription
    {
        get => _materialStatusDescription;
        set
        {
            if (string.Equals(_materialStatusDescription, value, StringComparison.CurrentCulture))
                return;
            _materialStatusDescription = value;
            NotifyOfPropertyChange(nameof(MaterialStatusDescription));
        }
    }
    private string _materialStatusDescription;

    #endregion

    #region MaterialVersion

    public int? MaterialVersion
    {
        get => _materialVersion;
        set
        {
            if (_materialVersion == value)
                return;
            _materialVersion = value;
            NotifyOfPropertyChange(nameof(MaterialVersion));
        }
    }
    private int? _materialVersion;

    #endregion

    #region IsIngredient

    public bool IsIngredient
    {
        get => _isIngredient;
        set
        {
            if (_isIngredient == value)
                return;
            _isIngredient = value;
            NotifyOfPropertyChange(nameof(IsIngredient));
        }
    }
    private bool _isIngredient;

    #endregion

    #region IsProduct

    public bool IsProduct
    {
        get => _isProduct;
        set
        {
            if (_isProduct == value)
                return;
            _isProduct = value;
            NotifyOfPropertyChange(nameof(IsProduct));
        }
    }
    private bool _isProduct;

    #endregion

    #region IsRecipeBase

    public bool IsRecipeBase
    {
        get => _isRecipeBase;
        set
        {
            if (_isRecipeBase == value)
                return;
            _isRecipeBase = value;
            NotifyOfPropertyChange(nameof(IsRecipeBase));
        }
    }
    private bool _isRecipeBase;

    #endregion

    #region PriceBaseName

    public string PriceBaseName
    {
        get => _priceBaseName;
        set
        {
            if (string.Equals(_priceBaseName, value, StringComparison.CurrentCulture))
                return;
            _priceBaseName = value;
            NotifyOfPropertyChange(nameof(PriceBaseName));
        }
    }
    private string _priceBaseName;

    #endregion

    [JsonIgnore]
    public NorrorelImage Image => MaterialType.Image;

    /// <summary>
    /// Fetched through GetListObject using MaterialTypedId.Id on each read. The result is typed as
    /// ListIngredient whatever IsIngredient says.
    /// </summary>
    [JsonIgnore]
    public ListIngredient Material => GetListObject<ListIngredient>(MaterialTypedId.Id, true);

    #endregion

    #region IMultiblendMaterialRowWithPriceData Members

    /// <summary>
    /// Copies the price display values and flags from the project material. Ids are kept as
    /// numbers, and the site and customer become description text, which is null when the source
    /// object is null. It can be called again to refresh the data, and only the values that change
    /// raise notifications.
    /// </summary>
    public void SetPriceData(FormulaProjectMaterial projectMaterial)
    {
        VisualPrice = projectMaterial.VisualPrice;
        IsPriceOverlay = projectMaterial.IsPriceOverlay;
        IsPriceDefault = projectMaterial.IsPriceDefault;
        IsPriceReadOnly = projectMaterial.IsPriceReadOnly;

        // The ids and their description text are set separately, so both pairs must come from the
        // same projectMaterial to stay consistent.
        IngredientPriceSiteId = projectMaterial.IngredientPriceSiteId;
        IngredientPriceCustomerId = projectMaterial.IngredientPriceCustomerId;

        IngredientPriceSite = projectMaterial.IngredientPriceSite?.DescriptionOrNoDescription;
        IngredientPriceCustomer = projectMaterial.IngredientPriceCustomer?.DescriptionOrNoDescription;
    }

    #region VisualPrice

    public double? VisualPrice
    {
        get => _visualPrice;
        set
        {
            // Nullable comparison is exact, with no tolerance: null equals null, null never equals
            // a number, and 1.0 against 1.0000001 counts as a change.
            if (_visualPrice == value)
                return;
            _visualPrice = value;
            NotifyOfPropertyChange(nameof(VisualPrice));
        }
    }
    private double? _visualPrice;

    #endregion

    #region IsPriceOverlay

    public bool IsPriceOverlay
    {
        get => _isPriceOverlay;
        set
        {
            if (_isPriceOverlay == value)
                return;
            _isPriceOverlay = value;
            NotifyOfPropertyChange(nameof(IsPriceOverlay));
        }
    }
    private bool _isPriceOverlay;

    #endregion

    #region IsPriceDefault

    public bool IsPriceDefault
    {
        get => _isPriceDefault;
        set
        {
            if (_isPriceDefault == value)
                return;
            _isPriceDefault = value;
            NotifyOfPropertyChange(nameof(IsPriceDefault));
        }
    }
    private bool _isPriceDefault;

    #endregion

    #region IsPriceReadOnly

    public bool IsPriceReadOnly
    {
        get => _isPriceReadOnly;
        set
        {
            if (_isPriceReadOnly == value)
                return;
            _isPriceReadOnly = value;
            NotifyOfPropertyChange(nameof(IsPriceReadOnly));
        }
    }
    private bool _isPriceReadOnly;

    #endregion

    #region IngredientPriceSiteId

    public int? IngredientPriceSiteId
    {
        get => _ingredientPriceSiteId;
        set
        {
            if (_ingredientPriceSiteId == value)
                return;
            _ingredientPriceSiteId = value;
            NotifyOfPropertyChange(nameof(IngredientPriceSiteId));
        }
    }
    private int? _ingredientPriceSiteId;

    #endregion

    #region IngredientPriceCustomerId

    public int? IngredientPriceCustomerId
    {
        get => _ingredientPriceCustomerId;
        set
        {
            if (_ingredientPriceCustomerId == value)
                return;
            _ingredientPriceCustomerId = value;
            NotifyOfPropertyChange(nameof(IngredientPriceCustomerId));
        }
    }
    private int? _ingredientPriceCustomerId;

    #endregion

    #region IngredientPriceSite

    public string IngredientPriceSite
    {
        get => _ingredientPriceSite;
        set
        {
            if (string.Equals(_ingredientPriceSite, value, StringComparison.CurrentCulture))
                return;
            _ingredientPriceSite = value;
            NotifyOfPropertyChange(nameof(IngredientPriceSite));
        }
    }
    private string _ingredientPriceSite;

    #endregion

    #region IngredientPriceCustomer

    public string IngredientPriceCustomer
    {
        get => _ingredientPriceCustomer;
        set
        {
            if (string.Equals(_ingredientPriceCustomer, value, StringComparison.CurrentCulture))
                return;
            _ingredientPriceCustomer = value;
            NotifyOfPropertyChange(nameof(IngredientPriceCustomer));
        }
    }
    private string _ingredientPriceCustomer;

    #endregion

    #endregion

    #region IMultiblendMaterialConstraint Members

    /// <summary>
    /// A null constraint leaves every value as it was, and the row is still returned. This allows
    /// chains such as new row(...).SetMaterialConstraint(c).SetProductOnlyMaterial() whether or not
    /// c exists.
    /// </summary>
    public RecipeMultiblendConsolidatedMaterialOverviewRow SetMaterialConstraint(FormulaProjectConsolidatedMaterialConstraint materialConstraint)
    {
        if (materialConstraint != null)
        {
            VisualConsumption = materialConstraint.VisualConsumption;
            VisualPreviousSolutionConsumption = materialConstraint.VisualPreviousSolutionConsumption;
            Use = materialConstraint.Use;
            // This is the only method of this class that assigns SiteId, so DomainKey changes here
            // from the constructor's default site 0.
            SiteId = materialConstraint.SiteId;
            Site = materialConstraint.Site?.DescriptionOrNoDescription;
            VisualMinimum = materialConstraint.VisualMinimum;
            VisualMaximum = materialConstraint.VisualMaximum;
            // The source names differ from the row's names: VisualCostUnit goes to
            // VisualCostPerUnit, VisualCostFrom to VisualFrom and VisualCostTill to VisualTill.
            VisualCostPerUnit = materialConstraint.VisualCostUnit;
            VisualFrom = materialConstraint.VisualCostFrom;
            VisualTill = materialConstraint.VisualCostTill;
        }

        return this;
    }

    /// <summary>
    /// Makes the price read-only and applies the product-only colours; price values are untouched.
    /// SetPriceData reassigns IsPriceReadOnly from the project material, so this must run after
    /// SetPriceData for the read-only flag to hold.
    /// </summary>
    public RecipeMultiblendConsolidatedMaterialOverviewRow SetProductOnlyMaterial()
    {
        IsPriceReadOnly = true;
        ProductOnlyMaterial = true;
        // The colour setters store only the colour's Name in RowColorName and
        // AlternateRowColorName, which is what gets serialized.
        RowColor = BestmixColor.ProductOnlyMaterial;
        AlternateRowColor = BestmixColor.ProductOnlyMaterialAlternate;

        return this;
    }

    #region VisualConsumption

    public double? VisualConsumption
    {
        get => _visualConsumption;
        set
        {
            if (_visualConsumption == value)
                return;
            _visualConsumption = value;
            // VisualConsumptionDiff, WithConsumption, Rejected and VisualProductConsumptionDiff
            // are all computed from this value, so each is notified before the property itself.
            NotifyOfPropertyChange(nameof(VisualConsumptionDiff));
            NotifyOfPropertyChange(nameof(WithConsumption));
            NotifyOfPropertyChange(nameof(Rejected));
            NotifyOfPropertyChange(nameof(VisualProductConsumptionDiff));
            NotifyOfPropertyChange(nameof(VisualConsumption));
        }
    }
    private double? _visualConsumption;

    #endregion

    #region VisualPreviousSolutionConsumption

    public double? VisualPreviousSolutionConsumption
    {
        get => _visualPreviousSolutionConsumption;
        set
        {
            if (_visualPreviousSolutionConsumption == value)
                return;
            _visualPreviousSolutionConsumption = value;
            NotifyOfPropertyChange(nameof(VisualConsumptionDiff));
            NotifyOfPropertyChange(nameof(VisualPreviousSolutionConsumption));
        }
    }
    private double? _visualPreviousSolutionConsumption;

    /// <summary>
    /// Lifted subtraction gives null if either side is null: 12.5 minus 10 gives 2.5, and 12.5
    /// minus null gives null.
    /// </summary>
    [JsonIgnore]
    public double? VisualConsumptionDiff => VisualConsumption - VisualPreviousSolutionConsumption;

    #endregion

    #region Use

    public bool Use
    {
        get => _use;
        set
        {
            if (_use == value)
                return;
            _use = value;
            NotifyOfPropertyChange(nameof(Use));
        }
    }
    private bool _use;

    #endregion

    #region VisualMinimum

    public double? VisualMinimum
    {
        get => _visualMinimum;
        set
        {
            if (_visualMinimum == value)
                return;
            _visualMinimum = value;
            // HasConstraint depends on both bounds, so the setters for VisualMinimum and
            // VisualMaximum each notify it.
            NotifyOfPropertyChange(nameof(HasConstraint));
            NotifyOfPropertyChange(nameof(VisualMinimum));
        }
    }
    private double? _visualMinimum;

    #endregion

    #region VisualMaximum

    public double? VisualMaximum
    {
        get => _visualMaximum;
        set
        {
            if (_visualMaximum == value)
                return;
            _visualMaximum = value;
            NotifyOfPropertyChange(nameof(HasConstraint));
            NotifyOfPropertyChange(nameof(VisualMaximum));
        }
    }
    private double? _visualMaximum;

    #endregion

    #region VisualCostPerUnit

    public double? VisualCostPerUnit
    {
        get => _visualCostPerUnit;
        set
        {
            if (_visualCostPerUnit == value)
                return;
            _visualCostPerUnit = value;
            NotifyOfPropertyChange(nameof(VisualCostPerUnit));
        }
    }
    private double? _visualCostPerUnit;

    #endregion

    #region VisualFrom

    public double? VisualFrom
    {
        get => _visualFrom;
        set
        {
            if (_visualFrom == value)
                return;
            _visualFrom = value;
            NotifyOfPropertyChange(nameof(VisualFrom));
        }
    }
    private double? _visualFrom;

    #endregion

    #region VisualTill

    public double? VisualTill
    {
        get => _visualTill;
        set
        {
            if (_visualTill == value)
                return;
            _visualTill = value;
            NotifyOfPropertyChange(nameof(VisualTill));
        }
    }
    private double? _visualTill;

    #endregion

    #endregion

    #region IMultiblendMaterialConsumption Members

    /// <summary>
    /// Compares the absolute value, so a negative consumption such as -0.5 also counts as used.
    /// WithConsumption and Rejected are exact opposites, and null counts as rejected.
    /// </summary>
    [JsonIgnore]
    public bool WithConsumption => VisualConsumption.HasValue && Math.Abs(VisualConsumption.Value) >= _tol;

    /// <summary>
    /// The product pair mirrors the consumption pair, but it reads VisualProductConsumption, which
    /// no method in this class sets.
    /// </summary>
    [JsonIgnore]
    public bool WithProductConsumption => VisualProductConsumption.HasValue && Math.Abs(VisualProductConsumption.Value) >= _tol;

    [JsonIgnore]
    public bool Rejected => !VisualConsumption.HasValue || Math.Abs(VisualConsumption.Value) < _tol;

    [JsonIgnore]
    public bool RejectedProduct => !VisualProductConsumption.HasValue || Math.Abs(VisualProductConsumption.Value) < _tol;

    /// <summary>
    /// True as soon as either bound is non-null, whatever the number, so a minimum of 0 still
    /// counts.
    /// </summary>
    [JsonIgnore]
    public bool HasConstraint => VisualMinimum.HasValue || VisualMaximum.HasValue;

    #region VisualProductConsumption

    public double? VisualProductConsumption
    {
        get => _visualProductConsumption;
        set
        {
            if (_visualProductConsumption == value)
                return;
            _visualProductConsumption = value;
            // These three computed properties are read from this value and are notified along with
            // it. VisualProductConsumptionDiff is also notified from VisualConsumption's setter.
            NotifyOfPropertyChange(nameof(WithProductConsumption));
            NotifyOfPropertyChange(nameof(RejectedProduct));
            NotifyOfPropertyChange(nameof(VisualProductConsumptionDiff));
            NotifyOfPropertyChange(nameof(VisualProductConsumption));
        }
    }
    private double? _visualProductConsumption;

    #endregion

    /// <summary>
    /// This is VisualConsumption minus VisualProductConsumption, for example 8 minus 5 gives 3. It
    /// is null when either side is null.
    /// </summary>
    [JsonIgnore]
    public double? VisualProductConsumptionDiff => VisualConsumption - VisualProductConsumption;

    #endregion

    #region ProductOnlyMaterial

    /// <summary>
    /// Set to true only by SetProductOnlyMaterial within this class. It is serialized, so the
    /// marking survives a JSON round trip even though RowColor is recomputed from its name.
    /// </summary>
    public bool ProductOnlyMaterial
    {
        get => _productOnlyMaterial;
        set
        {
            if (_productOnlyMaterial == value)
                return;
            _productOnlyMaterial = value;
            NotifyOfPropertyChange(nameof(ProductOnlyMaterial));
        }
    }
    private bool _productOnlyMaterial;

    #endregion

    #region INorrorelErrorInfo Members

    #region Error

    /// <summary>
    /// Holds one entity-level message. It is not serialized, so a deserialized row starts with no
    /// error.
    /// </summary>
    [JsonIgnore]
    public string Error
    {
        get => _error;
        set
        {
            if (string.Equals(_error, value, StringComparison.CurrentCulture))
                return;
            _error = value;
            NotifyOfPropertyChange(nameof(Error));
        }
    }
    private string _error;

    #endregion

    #endregion

    #region IDataErrorInfo Members

    /// <summary>
    /// Always null, so no column ever shows its own error. Only the entity-level Error carries a
    /// message.
    /// </summary>
    [JsonIgnore]
    public string this[string columnName] => null;

    /// <summary>
    /// Stores the translated text of the token. A null message throws a NullReferenceException when
    /// its value is read.
    /// </summary>
    public void SetEntityError(NorrorelTranslateToken message) => Error = message.TokenTranslatedValue;

    #endregion

    #region IHasCustomRowColor Members

    #region RowColorName

    /// <summary>
    /// The stored form of the row colour. RowColor is read back from this name on each access, so a
    /// name that GetByName cannot resolve decides what RowColor returns.
    /// </summary>
    public string RowColorName
    {
        get => _rowColorName;
        set
        {
            if (string.Equals(_rowColorName, value, StringComparison.CurrentCulture))
                return;
            _rowColorName = value;
            NotifyOfPropertyChange(nameof(RowColor));
            NotifyOfPropertyChange(nameof(RowColorName));
        }
    }
    private string _rowColorName;

    [JsonIgnore]
    public NorrorelColor RowColor
    {
        get => NorrorelColor.GetByName(RowColorName);
        set
        {
            // Compares against the colour currently resolved from the stored name. Assigning null
            // stores a null name.
            if (Equals(RowColor, value))
                return;
            RowColorName = value?.Name;
            NotifyOfPropertyChange(nameof(RowColor));
        }
    }

    #endregion

    #region AlternateRowColorName

    /// <summary>
    /// Works the same way as RowColorName: the name is stored and serialized, and AlternateRowColor
    /// is resolved from it on each read.
    /// </summary>
    public string AlternateRowColorName
    {
        get => _alternateRowColorName;
        set
        {
            if (string.Equals(_alternateRowColorName, value, StringComparison.CurrentCulture))
                return;
            _alternateRowColorName = value;
            NotifyOfPropertyChange(nameof(AlternateRowColor));
            NotifyOfPropertyChange(nameof(AlternateRowColorName));
        }
    }
    private string _alternateRowColorName;

    [JsonIgnore]
    public NorrorelColor AlternateRowColor
    {
        get => NorrorelColor.GetByName(AlternateRowColorName);
        set
        {
            if (Equals(AlternateRowColor, value))
                return;
            AlternateRowColorName = value?.Name;
            NotifyOfPropertyChange(nameof(AlternateRowColor));
        }
    }

    #endregion

    #endregion

    /// <summary>
    /// Shows the typed id followed by the material code, separated by " - ". A row with no code
    /// ends in " - ".
    /// </summary>
    public override string ToString() => $"{MaterialTypedId} - {Code}";
}
