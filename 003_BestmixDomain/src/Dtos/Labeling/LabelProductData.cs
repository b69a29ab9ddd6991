/*
 * Holds the data printed on a product label. The second constructor fills identity, descriptions,
 * versions, rates and validity dates from a Product, an optional ListRecipe and the print
 * settings. Other code then sets the value collections, the export data and the layout component
 * details through the properties. Each setter compares the new value with the stored one and
 * returns early when they are equal; otherwise it stores the value and raises
 * NotifyOfPropertyChange with the property's name. Some setters also raise notifications for
 * computed properties that read them, such as AlwaysAvailableParameterValues, ValidFromLocal,
 * ValidTillLocal and LayoutComponentDataCacheIsRequiredAndFilled, so listeners see those change
 * too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Dtos.Labeling.ExportData;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Domain.Dtos.Labeling;

/// <summary>
/// The class has no methods of its own. Its behaviour is the guarded setter pattern, the two
/// constructors and three computed members, each of which is rebuilt from stored state on every
/// read.
/// </summary>
public class LabelProductData : Norrorel.Framework.Core.OverwritableObjectWithListObjects, Norrorel.Framework.DomainObjectInterfaces.IMetaModelObject
{
    /// <summary>
    /// The four value collections start as null and stay null until a setter assigns them. Neither
    /// constructor fills them.
    /// </summary>
    private LabelAnalysisValueCollection _analysis;
    private LabelServingValueCollection _servings;
    private LabelParameterValueCollection _parameterValues;
    private LabelTableParameterCollection _tableParameterValues;

    /// <summary>
    /// For the nullable numbers and dates, null means no value. Nullable.Equals in their setters
    /// treats two nulls as equal, and a null and a value as different.
    /// </summary>
    private double? _batchWeight;
    private int _productId;
    private int _unitSystemId;
    /// <summary>
    /// Backs the Code property; the field and the property have different names.
    /// </summary>
    private string _productCode;
    private LabelLocaleValues _description;
    private LabelLocaleValues _extendedDescription;
    private double? _inclusionRate;
    private double? _inclusionRateOnDM;
    private double? _totalBatch;
    private double? _totalPrice;
    private string _totalPricePerPriceWeightUnit;
    private string _totalReferenceNutrientPrice;
    private double? _totalWeight;
    private DateTime? _validFrom;
    private LabelLocaleValues _packagingSetDescription;
    private double? _packagingSetProductWeight;
    private LabelLocaleValues _packagingSetWeightUnitDescription;
    private DateTime? _validTill;
    private string _uniqueFormulaIdentifier;
    private string _tenantName;

    /// <summary>
    /// Version and RecipeVersion default to 0. RecipeVersion stays 0 when the constructor gets no
    /// ListRecipe.
    /// </summary>
    private int _version;
    private LabelLocaleValues _versionInformation;

    private int _recipeVersion;
    private LabelLocaleValues _recipeVersionInformation;

    /// <summary>
    /// Starts as an empty dictionary keyed by int, so it is never null unless a caller assigns null
    /// through the setter.
    /// </summary>
    private Dictionary<int, LayoutComponent> _layoutComponents = new Dictionary<int, LayoutComponent>();
    private LayoutComponentDataCache _layoutComponentDataCache;
    /// <summary>
    /// Together with LayoutComponentDataCache, decides the value of
    /// LayoutComponentDataCacheIsRequiredAndFilled.
    /// </summary>
    private bool _hasLayoutComponents;

    private AnimalTypeExportData _animalTypeData;
    private SiteExportData _siteData;
    private CustomerExportData _customerData;
    private ArticleExportData _articleData;
    private LabelDeclaration _labelDeclaration;
    private LabelPrintSettings _printSettings;
    /// <summary>
    /// The pictogram, library and missing-component lists start empty rather than null.
    /// </summary>
    private List<LabelPictogramInfo> _labelPictogramInfo = new List<LabelPictogramInfo>();
    private List<LabelLibraryInfo> _labelLibraryInfo = new List<LabelLibraryInfo>();
    private List<string> _missingLayoutComponents = new List<string>();

    /// <summary>
    /// Defaults to false, and neither constructor sets it.
    /// </summary>
    private bool _savedAsRecipeLabel;

    /// <summary>
    /// Leaves every field at its default except the initialised dictionary and lists. The value
    /// collections, descriptions and settings therefore stay null until assigned.
    /// </summary>
    public LabelProductData()
    {
    }

    /// <summary>
    /// product and printSettings are dereferenced at once, so both must be non-null. listRecipe may
    /// be null, which only skips the recipe version fields. Every assignment goes through a
    /// property setter, so each value that differs from its default raises a change notification
    /// during construction.
    /// </summary>
    public LabelProductData(Product product, ListRecipe listRecipe, string tenantName, int unitSystemId,
        LabelDeclaration labelDeclaration, LabelPrintSettings printSettings)
    {
        ProductId = product.Id;
        Code = product.Code;
        // Each locale text is built by passing the product's text through
        // printSettings.CreateMultiLanguage and wrapping the result in LabelLocaleValues.
        Description = new LabelLocaleValues(printSettings.CreateMultiLanguage(product.Description));
        ExtendedDescription = new LabelLocaleValues(printSettings.CreateMultiLanguage(product.ExtendedDescription));
        BatchWeight = product.VisualBatchWeight;
        Version = product.Version;
        VersionInformation = new LabelLocaleValues(printSettings.CreateMultiLanguage(product.VersionInformation));
        TotalPrice = product.VisualTotalPrice;

        // Without a recipe, RecipeVersion stays 0 and RecipeVersionInformation stays null.
        if (listRecipe is not null)
        {
            RecipeVersion = listRecipe.Version;
            // When the product has its own post-processing recipe version text, that text takes
            // precedence over the recipe's VersionInformation.
            if (product.PostProcessingReportRecipeVersionInformation.IsNotNullOrEmpty())
            {
                RecipeVersionInformation =
                    new LabelLocaleValues(
                        printSettings.CreateMultiLanguage(
                            product.PostProcessingReportRecipeVersionInformation));
            }
            else
            {
                RecipeVersionInformation =
                    new LabelLocaleValues(printSettings.CreateMultiLanguage(listRecipe.VersionInformation));
            }
        }

        // Both rates are scaled by 100, so 0.025 becomes 2.5. If the source rate is a nullable
        // null, the lifted multiplication keeps it null.
        InclusionRate = product.InclusionRate * 100;
        InclusionRateOnDM = product.InclusionRateDM * 100;
        ValidFrom = product.ValidFrom;
        ValidTill = product.ValidTill;
        // Taken from the product's GhsUfiCode.
        UniqueFormulaIdentifier = product.GhsUfiCode;

        // These four values are stored exactly as passed in, with no null checks.
        LabelDeclaration = labelDeclaration;
        PrintSettings = printSettings;
        UnitSystemId = unitSystemId;
        TenantName = tenantName;
    }

    public LabelAnalysisValueCollection Analysis
    {
        get => _analysis;
        set
        {
            // The static Equals handles nulls on either side. It uses the type's own Equals
            // override, or reference identity if the type has none. The same guard appears in
            // every reference-typed setter below.
            if (Equals(_analysis, value))
            {
                return;
            }

            _analysis = value;
            NotifyOfPropertyChange(nameof(Analysis));
        }
    }

    public LabelServingValueCollection Servings
    {
        get => _servings;
        set
        {
            if (Equals(_servings, value))
            {
                return;
            }

            _servings = value;
            NotifyOfPropertyChange(nameof(Servings));
        }
    }

    public LabelParameterValueCollection ParameterValues
    {
        get => _parameterValues;
        set
        {
            if (Equals(_parameterValues, value))
            {
                return;
            }

            _parameterValues = value;
            // AlwaysAvailableParameterValues is derived from this collection, so its notification
            // is raised here as well.
            NotifyOfPropertyChange(nameof(AlwaysAvailableParameterValues));
            NotifyOfPropertyChange(nameof(ParameterValues));
        }
    }

    public LabelTableParameterCollection TableParameterValues
    {
        get => _tableParameterValues;
        set
        {
            if (Equals(_tableParameterValues, value))
            {
                return;
            }

            _tableParameterValues = value;
            NotifyOfPropertyChange(nameof(TableParameterValues));
        }
    }

    /// <summary>
    /// Builds a new collection on every read by filtering ParameterValues on IsAlwaysAvailable.
    /// Adding items to the result does not change ParameterValues. Reading it while ParameterValues
    /// is null throws from Where. The JsonIgnore attribute keeps it out of Newtonsoft
    /// serialisation.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public LabelParameterValueCollection AlwaysAvailableParameterValues => new(ParameterValues
        .Where(x => x.IsAlwaysAvailable));

    public double? BatchWeight
    {
        get => _batchWeight;
        set
        {
            if (Nullable.Equals(_batchWeight, value))
            {
                return;
            }

            _batchWeight = value;
            NotifyOfPropertyChange(nameof(BatchWeight));
        }
    }

    public int ProductId
    {
        get => _productId;
        set
        {
            // Value comparison on int: assigning the same id again raises nothing.
            if (_productId == value)
            {
                return;
            }

            _productId = value;
            NotifyOfPropertyChange(nameof(ProductId));
        }
    }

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
            NotifyOfPropertyChange(nameof(UnitSystemId));
        }
    }

    public string Code
    {
        get => _productCode;
        set
        {
            // Ordinal comparison is case-sensitive, so changing "abc" to "ABC" counts as a change
            // and notifies. null and null count as equal.
            if (string.Equals(_productCode, value, StringComparison.Ordinal))
            {
                return;
            }

            _productCode = value;
            NotifyOfPropertyChange(nameof(Code));
        }
    }

    public LabelLocaleValues Description
    {
        get => _description;
        set
        {
            if (Equals(_description, value))
            {
                return;
            }

            _description = value;
            NotifyOfPropertyChange(nameof(Description));
        }
    }

    public LabelLocaleValues ExtendedDescription
    {
        get => _extendedDescription;
        set
        {
            if (Equals(_extendedDescription, value))
            {
                return;
            }

            _extendedDescription = value;
            NotifyOfPropertyChange(nameof(ExtendedDescription));
        }
    }

    public double? InclusionRate
    {
        get => _inclusionRate;
        set
        {
            if (Nullable.Equals(_inclusionRate, value))
            {
                return;
            }

            _inclusionRate = value;
            NotifyOfPropertyChange(nameof(InclusionRate));
        }
    }

    public double? InclusionRateOnDM
    {
        get => _inclusionRateOnDM;
        set
        {
            if (Nullable.Equals(_inclusionRateOnDM, value))
            {
                return;
            }

            _inclusionRateOnDM = value;
            NotifyOfPropertyChange(nameof(InclusionRateOnDM));
        }
    }

    /// <summary>
    /// Neither constructor sets this value or the other totals except TotalPrice.
    /// </summary>
    public double? TotalBatch
    {
        get => _totalBatch;
        set
        {
            if (Nullable.Equals(_totalBatch, value))
            {
                return;
            }

            _totalBatch = value;
            NotifyOfPropertyChange(nameof(TotalBatch));
        }
    }

    public double? TotalPrice
    {
        get => _totalPrice;
        set
        {
            if (Nullable.Equals(_totalPrice, value))
            {
                return;
            }

            _totalPrice = value;
            NotifyOfPropertyChange(nameof(TotalPrice));
        }
    }

    public string TotalPricePerPriceWeightUnit
    {
        get => _totalPricePerPriceWeightUnit;
        set
        {
            if (string.Equals(_totalPricePerPriceWeightUnit, value, StringComparison.Ordinal))
            {
                return;
            }

            _totalPricePerPriceWeightUnit = value;
            NotifyOfPropertyChange(nameof(TotalPricePerPriceWeightUnit));
        }
    }

    public string TotalReferenceNutrientPrice
    {
        get => _totalReferenceNutrientPrice;
        set
        {
            if (string.Equals(_totalReferenceNutrientPrice, value, StringComparison.Ordinal))
            {
                return;
            }

            _totalReferenceNutrientPrice = value;
            NotifyOfPropertyChange(nameof(TotalReferenceNutrientPrice));
        }
    }

    public double? TotalWeight
    {
        get => _totalWeight;
        set
        {
            if (Nullable.Equals(_totalWeight, value))
            {
                return;
            }

            _totalWeight = value;
            NotifyOfPropertyChange(nameof(TotalWeight));
        }
    }

    public DateTime? ValidFrom
    {
        get => _validFrom;
        set
        {
            // The stored value is what gets serialised. ValidFromLocal is only a converted view of
            // it.
            if (Nullable.Equals(_validFrom, value))
            {
                return;
            }

            _validFrom = value;
            // ValidFromLocal reads this field, so it is announced before ValidFrom itself.
            NotifyOfPropertyChange(nameof(ValidFromLocal));
            NotifyOfPropertyChange(nameof(ValidFrom));
        }
    }

    /// <summary>
    /// The attribute ties this property and the other two packaging properties to the application
    /// setting key EnablePackaging.
    /// </summary>
    [ReportPropertyApplicationSettingKey("EnablePackaging")]
    public LabelLocaleValues PackagingSetDescription
    {
        get => _packagingSetDescription;
        set
        {
            if (Equals(_packagingSetDescription, value))
            {
                return;
            }

            _packagingSetDescription = value;
            NotifyOfPropertyChange(nameof(PackagingSetDescription));
        }
    }

    [ReportPropertyApplicationSettingKey("EnablePackaging")]
    public double? PackagingSetProductWeight
    {
        get => _packagingSetProductWeight;
        set
        {
            if (Nullable.Equals(_packagingSetProductWeight, value))
            {
                return;
            }

            _packagingSetProductWeight = value;
            NotifyOfPropertyChange(nameof(PackagingSetProductWeight));
        }
    }

    [ReportPropertyApplicationSettingKey("EnablePackaging")]
    public LabelLocaleValues PackagingSetWeightUnitDescription
    {
        get => _packagingSetWeightUnitDescription;
        set
        {
            if (Equals(_packagingSetWeightUnitDescription, value))
            {
                return;
            }

            _packagingSetWeightUnitDescription = value;
            NotifyOfPropertyChange(nameof(PackagingSetWeightUnitDescription));
        }
    }

    /// <summary>
    /// Reading converts the stored value with ToLocalTime. Writing converts with ToUniversalTime
    /// and routes through ValidFrom, so the stored value is treated as UTC.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public DateTime? ValidFromLocal
    {
        get => ValidFrom is null ? null : ValidFrom.GetValueOrDefault().ToLocalTime();
        set
        {
            // The comparison is made in local terms, so assigning a time equal to the current
            // local view is a no-op.
            if (Nullable.Equals(ValidFromLocal, value))
            {
                return;
            }

            // Assigning null clears ValidFrom. Going through the ValidFrom setter raises both date
            // notifications there.
            ValidFrom = value?.ToUniversalTime();
            NotifyOfPropertyChange(nameof(ValidFromLocal));
        }
    }

    public DateTime? ValidTill
    {
        get => _validTill;
        set
        {
            if (Nullable.Equals(_validTill, value))
            {
                return;
            }

            _validTill = value;
            // ValidTillLocal depends on this field, in the same way as ValidFrom and
            // ValidFromLocal.
            NotifyOfPropertyChange(nameof(ValidTillLocal));
            NotifyOfPropertyChange(nameof(ValidTill));
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public DateTime? ValidTillLocal
    {
        // Same conversion as ValidFromLocal: a null value stays null, otherwise it is shifted to
        // local time on each read.
        get => ValidTill is null ? null : ValidTill.GetValueOrDefault().ToLocalTime();
        set
        {
            if (Nullable.Equals(ValidTillLocal, value))
            {
                return;
            }

            // Setting a local time stores its UTC equivalent through the ValidTill setter.
            ValidTill = value?.ToUniversalTime();
            NotifyOfPropertyChange(nameof(ValidTillLocal));
        }
    }

    public string UniqueFormulaIdentifier
    {
        get => _uniqueFormulaIdentifier;
        set
        {
            if (string.Equals(_uniqueFormulaIdentifier, value, StringComparison.Ordinal))
            {
                return;
            }

            _uniqueFormulaIdentifier = value;
            NotifyOfPropertyChange(nameof(UniqueFormulaIdentifier));
        }
    }

    /// <summary>
    /// Set from the constructor's tenantName argument and compared ordinally, like the other
    /// strings.
    /// </summary>
    public string TenantName
    {
        get => _tenantName;
        set
        {
            if (string.Equals(_tenantName, value, StringComparison.Ordinal))
            {
                return;
            }

            _tenantName = value;
            NotifyOfPropertyChange(nameof(TenantName));
        }
    }

    public int Version
    {
        get => _version;
        set
        {
            if (_version == value)
            {
                return;
            }

            _version = value;
            NotifyOfPropertyChange(nameof(Version));
        }
    }

    public LabelLocaleValues VersionInformation
    {
        get => _versionInformation;
        set
        {
            if (Equals(_versionInformation, value))
            {
                return;
            }

            _versionInformation = value;
            NotifyOfPropertyChange(nameof(VersionInformation));
        }
    }

    /// <summary>
    /// Tied to the application setting key UseRecipeVersions, as is RecipeVersionInformation.
    /// </summary>
    [ReportPropertyApplicationSettingKey("UseRecipeVersions")]
    public int RecipeVersion
    {
        get => _recipeVersion;
        set
        {
            if (_recipeVersion == value)
            {
                return;
            }

            _recipeVersion = value;
            NotifyOfPropertyChange(nameof(RecipeVersion));
        }
    }

    [ReportPropertyApplicationSettingKey("UseRecipeVersions")]
    public LabelLocaleValues RecipeVersionInformation
    {
        get => _recipeVersionInformation;
        set
        {
            if (Equals(_recipeVersionInformation, value))
            {
                return;
            }

            _recipeVersionInformation = value;
            NotifyOfPropertyChange(nameof(RecipeVersionInformation));
        }
    }

    /// <summary>
    /// Dictionary does not override Equals, so the guard compares references. Assigning a new
    /// dictionary with the same entries still notifies, while adding to or removing from the
    /// current dictionary raises nothing.
    /// </summary>
    public Dictionary<int, LayoutComponent> LayoutComponents
    {
        get => _layoutComponents;
        set
        {
            if (Equals(_layoutComponents, value))
            {
                return;
            }

            _layoutComponents = value;
            NotifyOfPropertyChange(nameof(LayoutComponents));
        }
    }

    public LayoutComponentDataCache LayoutComponentDataCache
    {
        get => _layoutComponentDataCache;
        set
        {
            if (Equals(_layoutComponentDataCache, value))
            {
                return;
            }

            _layoutComponentDataCache = value;
            // The computed cache flag reads this property, so it is announced before the property
            // itself.
            NotifyOfPropertyChange(nameof(LayoutComponentDataCacheIsRequiredAndFilled));
            NotifyOfPropertyChange(nameof(LayoutComponentDataCache));
        }
    }

    /// <summary>
    /// When no layout components are defined (no pictogram or library components) then the calculation should not be done
    /// as this is considered an unnecessary action. For example in the front-end the calculations should not be updated as a
    /// product is given.
    /// </summary>
    public bool HasLayoutComponents
    {
        get => _hasLayoutComponents;
        set
        {
            if (_hasLayoutComponents == value)
            {
                return;
            }

            _hasLayoutComponents = value;
            // The computed cache flag also depends on this value, so it is notified along with the
            // property.
            NotifyOfPropertyChange(nameof(LayoutComponentDataCacheIsRequiredAndFilled));
            NotifyOfPropertyChange(nameof(HasLayoutComponents));
        }
    }

    /// <summary>
    /// True when there are no layout components. Otherwise it is true only if the cache exists and
    /// GetAllUsedLayoutComponentData returns something that is not null or empty. Example:
    /// HasLayoutComponents is true and the cache is null, so the null-conditional gives null, null
    /// == true is false, and the result is false.
    /// </summary>
    public bool LayoutComponentDataCacheIsRequiredAndFilled => !HasLayoutComponents ||
                                                                LayoutComponentDataCache?
                                                                    .GetAllUsedLayoutComponentData().IsNotNullOrEmpty() == true;

    public AnimalTypeExportData AnimalTypeData
    {
        get => _animalTypeData;
        set
        {
            if (Equals(_animalTypeData, value))
            {
                return;
            }

            _animalTypeData = value;
            NotifyOfPropertyChange(nameof(AnimalTypeData));
        }
    }

    public SiteExportData SiteData
    {
        get => _siteData;
        set
        {
            if (Equals(_siteData, value))
            {
                return;
            }

            _siteData = value;
            NotifyOfPropertyChange(nameof(SiteData));
        }
    }

    public CustomerExportData CustomerData
    {
        get => _customerData;
        set
        {
            if (Equals(_customerData, value))
            {
                return;
            }

            _customerData = value;
            NotifyOfPropertyChange(nameof(CustomerData));
        }
    }

    /// <summary>
    /// Tied to the application setting key UseArticles.
    /// </summary>
    [ReportPropertyApplicationSettingKey("UseArticles")]
    public ArticleExportData ArticleData
    {
        get => _articleData;
        set
        {
            if (Equals(_articleData, value))
            {
                return;
            }

            _articleData = value;
            NotifyOfPropertyChange(nameof(ArticleData));
        }
    }

    public LabelDeclaration LabelDeclaration
    {
        get => _labelDeclaration;
        set
        {
            // Uses the == operator rather than Equals. For a class with no operator overload this
            // is a reference comparison.
            if (_labelDeclaration == value)
            {
                return;
            }

            _labelDeclaration = value;
            NotifyOfPropertyChange(nameof(LabelDeclaration));
        }
    }

    public LabelPrintSettings PrintSettings
    {
        get => _printSettings;
        set
        {
            // Same static Equals guard as the other reference-typed setters.
            if (Equals(_printSettings, value))
            {
                return;
            }

            _printSettings = value;
            NotifyOfPropertyChange(nameof(PrintSettings));
        }
    }

    /// <summary>
    /// Lists are compared by reference here and in the next two setters. Changing the contents of
    /// the current list does not raise a notification; only assigning a different list does.
    /// </summary>
    public List<LabelPictogramInfo> LabelPictogramInfo
    {
        get => _labelPictogramInfo;
        set
        {
            if (Equals(_labelPictogramInfo, value))
            {
                return;
            }

            _labelPictogramInfo = value;
            NotifyOfPropertyChange(nameof(LabelPictogramInfo));
        }
    }

    /// <summary>
    /// The property name LabelLibraryData differs from its backing field _labelLibraryInfo.
    /// </summary>
    public List<LabelLibraryInfo> LabelLibraryData
    {
        get => _labelLibraryInfo;
        set
        {
            if (Equals(_labelLibraryInfo, value))
            {
                return;
            }

            _labelLibraryInfo = value;
            NotifyOfPropertyChange(nameof(LabelLibraryData));
        }
    }

    /// <summary>
    /// A list of strings that starts empty; nothing in this class adds to it.
    /// </summary>
    public List<string> MissingLayoutComponents
    {
        get => _missingLayoutComponents;
        set
        {
            if (Equals(_missingLayoutComponents, value))
            {
                return;
            }

            _missingLayoutComponents = value;
            NotifyOfPropertyChange(nameof(MissingLayoutComponents));
        }
    }

    /// <summary>
    /// Not set by either constructor, so it stays false until assigned.
    /// </summary>
    public bool SavedAsRecipeLabel
    {
        get => _savedAsRecipeLabel;
        set
        {
            if (_savedAsRecipeLabel == value)
            {
                return;
            }

            _savedAsRecipeLabel = value;
            NotifyOfPropertyChange(nameof(SavedAsRecipeLabel));
        }
    }
}
