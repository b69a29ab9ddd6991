/*
 * Holds the bindable, list-level data of a recipe: ids, flags, amounts and names that lists and
 * pickers show without loading the full Recipe. Stored values sit in private fields behind setters
 * that return early on an unchanged value; otherwise they store it, raise NotifyOfPropertyChange
 * for the computed members built from it, and notify the property itself last. Computed members
 * resolve related list objects by id through GetListObject, build key and label strings from Code,
 * Site, Customer and Version, or map stored names to typed values through GetByName. They carry
 * JsonIgnore, so Json.NET skips them, as it also skips a few stored values such as the copy texts
 * and code-generation state. The Formula.UseRecipeVersions flag decides whether version text
 * appears in labels, and the static ForecastValues dictionary is shared by all instances.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;


namespace Bestmix.Domain.ListObjects.Formulas;

/// <summary>
/// Sealed list object for Recipe, extending the code, description and folder support of
/// ListObjectWithCodeDescFolder. Its identity is the DomainKey built from Code, SiteId, CustomerId
/// and Version, so one code can exist for several sites, customers and versions. Its SecurityKey is
/// built from FolderId, SiteId, CustomerId, AnimalTypeId and TemplateId. The setters of the ids in
/// these keys notify DomainKey and SecurityKey, so bindings that read the keys stay current.
/// </summary>
public sealed class ListRecipe : ListObjectWithCodeDescFolder<Recipe>,
    IHasDomainSubType<BestmixRecipeSubType>,
    IListFormula,
    IMultiblendListFormula,
    IHasArticle, Norrorel.Framework.DomainObjectInterfaces.IHasPermissionVersion, IHasAnimalType, IHasCopyDescriptions, IHasStatus
{
    /// <summary>
    /// Name of a BestmixRecipeSubType; the getters compare it with PercentualRecipe.Name and
    /// AbsoluteRecipe.Name. With any other name, including null, both HasAbsoluteComposition and
    /// IsPercentual are false, while DomainSubTypeShort still returns the absolute label.
    /// </summary>
    private string _domainSubTypeName;
    /// <summary>
    /// -1 means no customer in the labels and selects the General permission version; 0 gives no
    /// permission version name at all; HasCustomer is true only above zero.
    /// </summary>
    private int _customerId;
    /// <summary>
    /// Optional override that CustomerForReport prefers over the customer of CustomerId.
    /// </summary>
    private int? _reportCustomerId;
    private int _siteId;
    /// <summary>
    /// Always part of DomainKey, but shown in labels only when Formula.UseRecipeVersions is set.
    /// </summary>
    private int _version;
    private int? _templateId;
    /// <summary>
    /// Name looked up with BestmixFormulaCompositionState.GetByName and compared with the Fixed and
    /// Manual names.
    /// </summary>
    private string _compositionStateName;
    /// <summary>
    /// Second composition state, parallel to _compositionStateName, with its own Inc set of derived
    /// members.
    /// </summary>
    private string _compositionStateIncName;
    private bool _blockedRecipe;
    private bool _activeVersion;
    /// <summary>
    /// Multi-language text; only the current data-language text is read, through
    /// VersionInformationText.
    /// </summary>
    private MultiLanguageTextDto _versionInformation;
    private string _locationCode;
    private string _animalGroupCode;
    private int _animalTypeId;
    private int? _formulaIngredientPricelistId;
    /// <summary>
    /// Nullable, so "no batch weight" can be told apart from a weight of 0.
    /// </summary>
    private double? _batchWeight;
    private int? _referenceNutrientId;
    private double? _referenceNutrientValue;
    private bool _optimizeMinPricePerRefNutr;
    private bool _premix;
    private string _modelAnimalGroupName;
    private int? _sequence;
    private double? _overlayPrice;
    /// <summary>
    /// Stored as a fraction; the two percentage views multiply it by 100.
    /// </summary>
    private double? _inclusionRate;
    private double? _addedCost;
    private double? _productionCost;
    private double? _margin;
    private bool _autocorrectHighestAmount;
    /// <summary>
    /// Name of a BestmixFormulaEvaporationMethod; together with _evaporation and _evaporationTill
    /// it feeds EvaporationValueHelper.
    /// </summary>
    private string _evaporationMethodName;
    private double? _evaporation;
    private double? _evaporationTill;
    private int? _currencyId;
    /// <summary>
    /// Not nullable, so it starts at 0 until a value is assigned.
    /// </summary>
    private double _formulaEvaporationFactor;

    // Product master
    private int? _productMasterTemplateId;
    private int? _productMasterFolderId;
    private int? _productMasterConfigurationId;
    private int? _activeProductProductMasterId;

    private string _descriptionTextForCopy;
    private string _extendedDescriptionTextForCopy;
    /// <summary>
    /// Raw byte behind EntityCodeOrigin, which casts it to and from the CodeOrigin enum.
    /// </summary>
    private byte _codeOrigin;
    /// <summary>
    /// Its negation is exposed as IsManualSelected.
    /// </summary>
    private bool _isAutoGenerationSelected;
    private bool _generationInProgress;
    private string _generatedCode;
    private bool _hasPushPullData;
    private int? _pushPullFrameworkId;

    private string _initialCode;
    private int? _articleId;
    /// <summary>
    /// Nullable Guid; null means no value has been assigned.
    /// </summary>
    private Guid? _formulaMasterGuid;
    private int? _statusId;
    private bool _ignoreStatusPermissions;
    private DateTime? _validFrom;
    private DateTime? _validTill;
    private bool _allowManualAnalysis;
    private bool _liquidRecipe;
    private int? _workflowId;
    private int? _referenceRecipeId;
    private string _whenUsedInMultiblend;
    private int? _allergenPortionId;
    private double? _scrap;
    private int? _materialPriceListId;
    /// <summary>
    /// The only nullable field with an initializer: it starts as true, and null stays a distinct
    /// third value.
    /// </summary>
    private bool? _allowUpdateAsSubDuringCopy = true;

    /// <summary>
    /// Display Version
    /// </summary>
    [JsonIgnore] public int? DisplayVersion => Formula.UseRecipeVersions ? Version : null;

    /// <summary>
    /// Domain key
    /// </summary>
    [JsonIgnore]
    public override string DomainKey => CreateDomainKey(Code, SiteId, CustomerId, Version);

    /// <summary>
    /// Security key
    /// </summary>
    [JsonIgnore]
    public override string SecurityKey => CreateSecurityKey(FolderId, SiteId, CustomerId, AnimalTypeId, TemplateId);

    /// <summary>
    /// Gets a string with the version display value
    /// </summary>
    [JsonIgnore]
    public string VersionDisplayValue =>
        Formula.UseRecipeVersions ? $@" - {NorrorelTranslateToken.Field_Version.TokenTranslatedValue} {Version}" : string.Empty;

    /// <summary>
    /// Display Value
    /// </summary>
    [JsonIgnore]
    public override string DisplayValue =>
        $@"{Code} - {DescriptionOrNoDescription}{VersionDisplayValue} - {BestmixToken.Field_Site.TokenTranslatedValue} {Site?.DescriptionOrNoDescription}" +
        $@"{(CustomerId == -1 ? "" : " - " + BestmixToken.Field_Customer.TokenTranslatedValue + " " + Customer?.DescriptionOrNoDescription)}";

    /// <summary>
    /// Joins four parts with no extra separator: code and description, then " - " plus the version
    /// abbreviation and number when versions are used, then " | " and the site, then the customer
    /// in brackets unless CustomerId is -1. Example: code R1, description Feed, version 3 with an
    /// abbreviation translating to V, site Main and customer 10 named Farm give "R1 - Feed - V3 |
    /// Main (Farm)"; with customer -1 the bracket part is empty.
    /// </summary>
    [JsonIgnore]
    public override string ListViewDisplayValue => string.Join(string.Empty, [
        $"{Code} - {DescriptionOrNoDescription}",
        Formula.UseRecipeVersions ? $@" - {BestmixToken.Field_VersionAbbreviation.TokenTranslatedValue}{Version}" : string.Empty,
        $" | {Site?.DescriptionOrNoDescription}",
        $"{(CustomerId == -1 ? "" : " (" + Customer?.DescriptionOrNoDescription + ")")}"
    ]);

    /// <summary>
    /// Version number alone, or number and text when the current-language version information is
    /// not blank; version 4 with text Summer gives "4 - Summer".
    /// </summary>
    [JsonIgnore] public string VersionListDisplayValue => VersionInformationText.IsNotNullOrWhiteSpace() ? $@"{Version} - {VersionInformationText}" : $@"{Version}";
    /// <summary>
    /// Leaves out description and version and reads the site through SiteDescription, so a site
    /// that does not resolve leaves an empty string after the translated site label.
    /// </summary>
    [JsonIgnore] public string VersionManagementDisplayValue => $@"{Code} - {BestmixToken.Field_Site.TokenTranslatedValue} {SiteDescription}{(CustomerId == -1 ? "" : " - " + BestmixToken.Field_Customer.TokenTranslatedValue + " " + Customer?.DescriptionOrNoDescription)}";

    /// <summary>
    /// Same layout as DisplayValue without VersionDisplayValue, so its text does not depend on
    /// Version or Formula.UseRecipeVersions.
    /// </summary>
    [JsonIgnore]
    public string DisplayValueWithoutVersion =>
        $@"{Code} - {DescriptionOrNoDescription} - {BestmixToken.Field_Site.TokenTranslatedValue} {Site?.DescriptionOrNoDescription}" +
        $@"{(CustomerId == -1 ? "" : " - " + BestmixToken.Field_Customer.TokenTranslatedValue + " " + Customer?.DescriptionOrNoDescription)}";

    /// <summary>
    /// Logging display value
    /// </summary>
    [JsonIgnore]
    public string LoggingDisplayValue =>
        $@"{Code}{VersionDisplayValue} - {BestmixToken.Field_Site.TokenTranslatedValue} {Site?.Code}" +
        $@"{(CustomerId == -1 ? string.Empty : " - " + BestmixToken.Field_Customer.TokenTranslatedValue + " " + Customer?.Code)}";

    /// <summary>
    /// The name of the domain sub type
    /// </summary>
    public string DomainSubTypeName
    {
        get => _domainSubTypeName;
        set
        {
            // Ordinal comparison, so a change of letter case alone counts as a change and raises
            // notifications.
            if (string.Equals(_domainSubTypeName, value, StringComparison.Ordinal)) return;

            _domainSubTypeName = value;
            // DomainSubType, the short label and both composition flags are all computed from the
            // name, so each is refreshed before the name itself.
            NotifyOfPropertyChange(() => DomainSubType);
            NotifyOfPropertyChange(() => DomainSubTypeShort);
            NotifyOfPropertyChange(() => HasAbsoluteComposition);
            NotifyOfPropertyChange(() => IsPercentual);
            NotifyOfPropertyChange(() => DomainSubTypeName);
        }
    }

    /// <summary>
    /// The domain sub type
    /// </summary>
    [JsonIgnore]
    public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

    /// <summary>
    /// The domain subtype as short text
    /// </summary>
    [JsonIgnore]
    public string DomainSubTypeShort => DomainSubTypeName == BestmixRecipeSubType.PercentualRecipe.Name ? BestmixToken.UiLabel_Percentual.TokenTranslatedValue : BestmixToken.UiLabel_Absolute.TokenTranslatedValue;

    /// <summary>
    /// Customer id
    /// </summary>
    public int CustomerId
    {
        get => _customerId;
        set
        {
            // Returning on an equal id skips the long notification list below.
            if (_customerId == value) return;
            _customerId = value;
            // CustomerId feeds both keys, every label that shows a customer, the report customer
            // and the three permission-version members, so all of them are refreshed.
            NotifyOfPropertyChange(() => DomainKey);
            NotifyOfPropertyChange(() => SecurityKey);
            NotifyOfPropertyChange(() => DisplayValue);
            NotifyOfPropertyChange(() => ListViewDisplayValue);
            NotifyOfPropertyChange(() => VersionManagementDisplayValue);
            NotifyOfPropertyChange(() => DisplayValueWithoutVersion);
            NotifyOfPropertyChange(() => LoggingDisplayValue);
            NotifyOfPropertyChange(() => Customer);
            NotifyOfPropertyChange(() => CustomerDescription);
            NotifyOfPropertyChange(() => CustomerForReport);
            NotifyOfPropertyChange(() => HasCustomer);
            NotifyOfPropertyChange(() => CustomerPermissionVersionName);
            NotifyOfPropertyChange(() => CustomerPermissionVersion);
            NotifyOfPropertyChange(() => PermissionVersionName);
            NotifyOfPropertyChange(() => CustomerId);
        }
    }

    /// <summary>
    /// Customer
    /// </summary>
    [JsonIgnore]
    public ListCustomer Customer => GetListObject<ListCustomer>(CustomerId);

    /// <summary>
    /// Has customer
    /// </summary>
    [JsonIgnore]
    public bool HasCustomer => CustomerId > 0;

    /// <summary>
    /// Customer description
    /// </summary>
    [JsonIgnore]
    public string CustomerDescription => CustomerId != -1 ? Customer?.DescriptionOrNoDescription ?? "" : "";

    /// <summary>
    /// Report customer
    /// </summary>
    public int? ReportCustomerId
    {
        get => _reportCustomerId;
        set
        {
            // Lifted comparison of int?: two nulls are equal, while null and a number differ and
            // pass through.
            if (_reportCustomerId == value) return;

            _reportCustomerId = value;
            NotifyOfPropertyChange(() => ReportCustomer);
            // CustomerForReport prefers ReportCustomer, so it can change here even when CustomerId
            // does not.
            NotifyOfPropertyChange(() => CustomerForReport);
            NotifyOfPropertyChange(() => ReportCustomerId);

        }
    }

    /// <summary>
    /// Report customer
    /// </summary>
    [JsonIgnore]
    public ListCustomer ReportCustomer => GetListObject<ListCustomer>(ReportCustomerId);

    /// <summary>
    /// Gets the customer for report
    /// </summary>
    [JsonIgnore]
    public ListCustomer CustomerForReport => DomainReportHelper.GetCustomerForReport(ReportCustomer ?? Customer);

    /// <summary>
    /// Site id
    /// </summary>
    public int SiteId
    {
        get => _siteId;
        set
        {
            // only notify at change
            if (_siteId == value) return;
            // SiteId feeds DomainKey, SecurityKey and the site labels;
            // VersionManagementDisplayValue is included because it reads SiteDescription.
            _siteId = value;
            NotifyOfPropertyChange(() => DomainKey);
            NotifyOfPropertyChange(() => SecurityKey);
            NotifyOfPropertyChange(() => Site);
            NotifyOfPropertyChange(() => DisplayValue);
            NotifyOfPropertyChange(() => ListViewDisplayValue);
            NotifyOfPropertyChange(() => DisplayValueWithoutVersion);
            NotifyOfPropertyChange(() => LoggingDisplayValue);
            NotifyOfPropertyChange(() => SiteDescription);
            NotifyOfPropertyChange(() => VersionManagementDisplayValue);
            NotifyOfPropertyChange(() => SiteId);
        }
    }

    /// <summary>
    /// Site
    /// </summary>
    [JsonIgnore]
    public ListSite Site => GetListObject<ListSite>(SiteId);
    
    /// <summary>
    /// Gets the formula site description
    /// </summary>
    [JsonIgnore]
    public string SiteDescription => Site?.DescriptionOrNoDescription ?? ""; 

    /// <summary>
    /// Gets the type name of the domain type of the id
    /// </summary>
    [JsonIgnore]
    public string MaterialTypeName => GetTypedId().DomainTypeName;

    /// <summary>
    /// Recipe version
    /// </summary>
    public int Version
    {
        get => _version;
        set
        {
            if (_version == value) return;
            // Only members that read Version are refreshed; VersionManagementDisplayValue and
            // DisplayValueWithoutVersion do not read it and are left out.
            _version = value;
            NotifyOfPropertyChange(() => DisplayVersion);
            NotifyOfPropertyChange(() => VersionAbbreviation);
            NotifyOfPropertyChange(() => DomainKey);
            NotifyOfPropertyChange(() => VersionDisplayValue);
            NotifyOfPropertyChange(() => DisplayValue);
            NotifyOfPropertyChange(() => LoggingDisplayValue);
            NotifyOfPropertyChange(() => ListViewDisplayValue);
            NotifyOfPropertyChange(() => VersionListDisplayValue);
            NotifyOfPropertyChange(() => Version);
        }
    }

    /// <summary>
    /// Gets the version abbreviation
    /// </summary>
    [JsonIgnore] public string VersionAbbreviation => DisplayVersion == null ? "" : $@"{BestmixToken.Field_VersionAbbreviation.TokenTranslatedValue}{DisplayVersion.Value}";

    /// <summary>
    /// Template id
    /// </summary>
    public int? TemplateId
    {
        get => _templateId;
        set
        {
            if (_templateId == value) return;
            _templateId = value;
            // TemplateId is the last part of SecurityKey, so the key is refreshed along with the
            // resolved RecipeTemplate.
            NotifyOfPropertyChange(() => SecurityKey);
            NotifyOfPropertyChange(() => RecipeTemplate);
            NotifyOfPropertyChange(() => TemplateId);
        }
    }

    /// <summary>
    /// Recipe template
    /// </summary>
    [JsonIgnore]
    public ListRecipeTemplate RecipeTemplate => GetListObject<ListRecipeTemplate>(TemplateId);

    /// <summary>
    /// Composition state name
    /// </summary>
    public string CompositionStateName
    {
        get => _compositionStateName;
        set
        {
            if (string.Equals(_compositionStateName, value, StringComparison.Ordinal)) return;

            _compositionStateName = value;
            // IsFixed, IsManual, the image and the translated token are all derived from this
            // name.
            NotifyOfPropertyChange(() => CompositionState);
            NotifyOfPropertyChange(() => IsFixed);
            NotifyOfPropertyChange(() => CompositionStateImage);
            NotifyOfPropertyChange(() => IsManual);
            NotifyOfPropertyChange(() => CompositionStateToken);
            NotifyOfPropertyChange(() => CompositionStateName);
        }
    }

    /// <summary>
    /// Gets the composition state
    /// </summary>
    [JsonIgnore]
    public BestmixFormulaCompositionState CompositionState => BestmixFormulaCompositionState.GetByName(CompositionStateName);

    /// <summary>
    /// Composition state inc name
    /// </summary>
    public string CompositionStateIncName
    {
        get => _compositionStateIncName;
        set
        {
            if (string.Equals(_compositionStateIncName, value, StringComparison.Ordinal)) return;

            _compositionStateIncName = value;
            // These Inc members read only the Inc name, so a change here does not refresh the
            // members of CompositionStateName, and the reverse is also true.
            NotifyOfPropertyChange(() => CompositionStateInc);
            NotifyOfPropertyChange(() => IsFixedInc);
            NotifyOfPropertyChange(() => CompositionStateIncImage);
            NotifyOfPropertyChange(() => IsManualInc);
            NotifyOfPropertyChange(() => CompositionStateIncToken);
            NotifyOfPropertyChange(() => CompositionStateIncName);
        }
    }

    /// <summary>
    /// Gets the composition state inc
    /// </summary>
    [JsonIgnore]
    public BestmixFormulaCompositionState CompositionStateInc => BestmixFormulaCompositionState.GetByName(CompositionStateIncName);

    /// <summary>
    /// Gets if the composition state is fixed
    /// </summary>
    [JsonIgnore]
    public bool IsFixed => CompositionStateName == BestmixFormulaCompositionState.Fixed.Name;

    /// <summary>
    /// Gets if the composition state is fixed
    /// </summary>
    [JsonIgnore]
    public bool IsFixedInc => CompositionStateIncName == BestmixFormulaCompositionState.Fixed.Name;

    /// <summary>
    /// Gets if the composition state is manual
    /// </summary>
    [JsonIgnore]
    public bool IsManual => CompositionStateName == BestmixFormulaCompositionState.Manual.Name;

    /// <summary>
    /// Gets if the composition state is inc manual
    /// </summary>
    [JsonIgnore]
    public bool IsManualInc => CompositionStateIncName == BestmixFormulaCompositionState.Manual.Name;

    /// <summary>
    /// Gets the composition state token value
    /// </summary>
    [JsonIgnore]
    public string CompositionStateToken => (string)BestmixFormulaCompositionState.GetByName(CompositionStateName).TranslateToken;

    /// <summary>
    /// Gets the composition state inc token value
    /// </summary>
    [JsonIgnore]
    public string CompositionStateIncToken => (string)BestmixFormulaCompositionState.GetByName(CompositionStateIncName).TranslateToken;

    /// <summary>
    /// Composition state image
    /// </summary>
    [JsonIgnore]
    public NorrorelImage CompositionStateImage
    {
        get
        {
            // Fixed is tested first; otherwise Manual gets the manual image, and any other name,
            // including null, falls through to the plain recipe image.
            if (IsFixed) return BestmixImage.FixedRecipe;

            return IsManual ? BestmixImage.RecipeManual : BestmixImage.Recipe;
        }
    }

    /// <summary>
    /// Composition state inc image
    /// </summary>
    [JsonIgnore]
    public NorrorelImage CompositionStateIncImage
    {
        get
        {
            // Same three-way choice as CompositionStateImage, driven by the Inc name.
            if (IsFixedInc) return BestmixImage.FixedRecipe;

            return IsManualInc ? BestmixImage.RecipeManual : BestmixImage.Recipe;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether or not the Formula is Blocked
    /// </summary>
    public bool BlockedRecipe
    {
        get => _blockedRecipe;
        set
        {
            // Equal values return early; a real change raises only this property's notification.
            if (_blockedRecipe == value) return;

            _blockedRecipe = value;
            NotifyOfPropertyChange(() => BlockedRecipe);
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether or not the Formula is the active Version
    /// </summary>
    public bool ActiveVersion
    {
        get => _activeVersion;
        set
        {
            if (_activeVersion == value) return;

            _activeVersion = value;
            NotifyOfPropertyChange(() => ActiveVersion);
        }
    }

    /// <summary>
    /// Version information
    /// </summary>
    public MultiLanguageTextDto VersionInformation
    {
        get => _versionInformation;
        set
        {
            // Static object.Equals treats two nulls as equal and otherwise uses the Equals of the
            // stored value, so an equal but separate instance causes no notification when that
            // type overrides Equals.
            if (Equals(_versionInformation, value)) return;
            _versionInformation = value;
            // VersionListDisplayValue reads the text, so it is refreshed together with it.
            NotifyOfPropertyChange(() => VersionInformationText);
            NotifyOfPropertyChange(() => VersionListDisplayValue);
            NotifyOfPropertyChange(() => VersionInformation);
        }
    }

    /// <summary>
    /// Gets the version information text
    /// </summary>
    [JsonIgnore]
    public string VersionInformationText => VersionInformation?.GetCurrentDataLanguageText();

    /// <summary>
    /// Location code
    /// </summary>
    public string LocationCode
    {
        get => _locationCode;
        set
        {
            if (string.Equals(_locationCode, value, StringComparison.Ordinal)) return;

            _locationCode = value;
            NotifyOfPropertyChange(() => LocationCode);
        }
    }

    /// <summary>
    /// Animal group code
    /// </summary>
    public string AnimalGroupCode
    {
        get => _animalGroupCode;
        set
        {
            // Ordinal comparison, matching the other string-backed setters.
            if (string.Equals(_animalGroupCode, value, StringComparison.Ordinal)) return;

            _animalGroupCode = value;
            NotifyOfPropertyChange(() => AnimalGroupCode);
        }
    }

    /// <summary>
    /// Animal type id
    /// </summary>
    public int AnimalTypeId
    {
        get => _animalTypeId;
        set
        {
            if (_animalTypeId == value) return;
            _animalTypeId = value;
            // AnimalTypeId is part of SecurityKey, so the key is refreshed along with the resolved
            // AnimalType.
            NotifyOfPropertyChange(() => SecurityKey);
            NotifyOfPropertyChange(() => AnimalType);
            NotifyOfPropertyChange(() => AnimalTypeId);
        }
    }

    /// <summary>
    /// Animal type
    /// </summary>
    [JsonIgnore]
    public ListAnimalType AnimalType => GetListObject<ListAnimalType>(AnimalTypeId);

    /// <summary>
    /// Formula ingredient pricelist id
    /// </summary>
    public int? FormulaIngredientPricelistId
    {
        get => _formulaIngredientPricelistId;
        set
        {
            if (_formulaIngredientPricelistId == value) return;
            _formulaIngredientPricelistId = value;
            NotifyOfPropertyChange(() => FormulaIngredientPricelistId);
        }
    }


    /// <summary>
    /// Constant false, so it needs no backing field or notification.
    /// </summary>
    [JsonIgnore] public bool HasHistoricalPrice => false; // Recipe has no historical price

    /// <summary>
    /// Batch weight
    /// </summary>
    public double? BatchWeight
    {
        get => _batchWeight;
        set
        {
            // Lifted double? comparison: null and a number differ, and NaN never equals itself, so
            // assigning NaN again still passes this check.
            if (_batchWeight == value) return;

            _batchWeight = value;
            NotifyOfPropertyChange(() => BatchWeight);
        }
    }

    /// <summary>
    /// Default reference nutrient id
    /// </summary>
    public int? ReferenceNutrientId
    {
        get => _referenceNutrientId;
        set
        {
            if (_referenceNutrientId == value) return;
            _referenceNutrientId = value;
            // Both the resolved nutrient and the validity flag depend on this id.
            NotifyOfPropertyChange(() => ReferenceNutrient);
            NotifyOfPropertyChange(() => HasValidReferenceNutrientAndValue);
            NotifyOfPropertyChange(() => ReferenceNutrientId);
        }
    }

    /// <summary>
    /// Reference nutrient
    /// </summary>
    [JsonIgnore]
    public ListNutrient ReferenceNutrient => GetListObject<ListNutrient>(ReferenceNutrientId);

    /// <summary>
    /// Default reference nutrient value
    /// </summary>
    public double? ReferenceNutrientValue
    {
        get => _referenceNutrientValue;
        set
        {
            if (_referenceNutrientValue == value) return;
            _referenceNutrientValue = value;
            // The validity flag needs both id and value, so it is refreshed from either setter.
            NotifyOfPropertyChange(() => HasValidReferenceNutrientAndValue);
            NotifyOfPropertyChange(() => ReferenceNutrientValue);
        }
    }

    /// <summary>
    /// Optimize minimum price per reference nutrient
    /// </summary>
    public bool OptimizeMinPricePerRefNutr
    {
        get => _optimizeMinPricePerRefNutr;
        set
        {
            if (_optimizeMinPricePerRefNutr == value) return;

            _optimizeMinPricePerRefNutr = value;
            NotifyOfPropertyChange(() => OptimizeMinPricePerRefNutr);
        }
    }

    /// <summary>
    /// If recipe is a premix
    /// </summary>
    public bool Premix
    {
        get => _premix;
        set
        {
            // Plain flag; no computed member in this class reads it, so only Premix is notified.
            if (_premix == value) return;

            _premix = value;
            NotifyOfPropertyChange(() => Premix);
        }
    }

    /// <summary>
    /// The animal group used when the formula is a model
    /// </summary>
    public string ModelAnimalGroupName
    {
        get => _modelAnimalGroupName;
        set
        {
            if (string.Equals(_modelAnimalGroupName, value, StringComparison.Ordinal)) return;

            _modelAnimalGroupName = value;
            NotifyOfPropertyChange(() => ModelAnimalGroupName);
        }
    }

    /// <summary>
    /// Sequence
    /// </summary>
    public int? Sequence
    {
        get => _sequence;
        set
        {
            if (_sequence == value) return;

            _sequence = value;
            NotifyOfPropertyChange(() => Sequence);
        }
    }

    /// <summary>
    /// Overlay price
    /// </summary>
    public double? OverlayPrice
    {
        get => _overlayPrice;
        set
        {
            if (_overlayPrice == value) return;

            _overlayPrice = value;
            NotifyOfPropertyChange(() => OverlayPrice);
        }
    }

    /// <summary>
    /// Inclusion rate
    /// </summary>
    public double? InclusionRate
    {
        get => _inclusionRate;
        set
        {
            // A null rate and a rate of 0 are distinct values here, so switching between them
            // notifies.
            if (_inclusionRate == value) return;

            _inclusionRate = value;
            // Both percentage views scale this fraction, so both are refreshed.
            NotifyOfPropertyChange(() => VisualInclusionRate);
            NotifyOfPropertyChange(() => InclusionRateForOverview);
            NotifyOfPropertyChange(() => InclusionRate);
        }
    }

    /// <summary>
    /// Lifted multiplication keeps null as null rather than 0; 0.125 becomes 12.5.
    /// </summary>
    [JsonIgnore] public double? VisualInclusionRate => InclusionRate * 100;

    /// <summary>
    /// Added costs
    /// </summary>
    public double? AddedCost
    {
        get => _addedCost;
        set
        {
            if (_addedCost == value) return;

            _addedCost = value;
            NotifyOfPropertyChange(() => AddedCost);
        }
    }

    /// <summary>
    /// Production costs
    /// </summary>
    public double? ProductionCost
    {
        get => _productionCost;
        set
        {
            if (_productionCost == value) return;

            _productionCost = value;
            NotifyOfPropertyChange(() => ProductionCost);
        }
    }

    /// <summary>
    /// Margin
    /// </summary>
    public double? Margin
    {
        get => _margin;
        set
        {
            if (_margin == value) return;

            _margin = value;
            NotifyOfPropertyChange(() => Margin);
        }
    }

    /// <summary>
    /// Autocorrect highest amount
    /// </summary>
    public bool AutocorrectHighestAmount
    {
        get => _autocorrectHighestAmount;
        set
        {
            if (_autocorrectHighestAmount == value) return;

            _autocorrectHighestAmount = value;
            NotifyOfPropertyChange(() => AutocorrectHighestAmount);
        }
    }

    /// <summary>
    /// Evaporation method
    /// </summary>
    public string EvaporationMethodName
    {
        get => _evaporationMethodName;
        set
        {
            if (string.Equals(_evaporationMethodName, value, StringComparison.Ordinal)) return;

            _evaporationMethodName = value;
            // EvaporationValue depends on the method as well as on Evaporation and
            // EvaporationTill, so a change of method alone recomputes it.
            NotifyOfPropertyChange(() => EvaporationMethod);
            NotifyOfPropertyChange(() => EvaporationValue);
            NotifyOfPropertyChange(() => EvaporationMethodName);
        }
    }

    /// <summary>
    /// Evaporation method
    /// </summary>
    [JsonIgnore]
    public BestmixFormulaEvaporationMethod EvaporationMethod => BestmixFormulaEvaporationMethod.GetByName(EvaporationMethodName);

    /// <summary>
    /// Evaporation value
    /// </summary>
    [JsonIgnore]
    public double? EvaporationValue => EvaporationValueHelper.GetEvaporationValue(EvaporationMethodName, Evaporation, EvaporationTill);

    /// <summary>
    /// Evaporation
    /// </summary>
    public double? Evaporation
    {
        get => _evaporation;
        set
        {
            if (_evaporation == value) return;

            _evaporation = value;
            // Recomputed through EvaporationValueHelper with the current method name and both
            // bounds.
            NotifyOfPropertyChange(() => EvaporationValue);
            NotifyOfPropertyChange(() => Evaporation);
        }
    }


    /// <summary>
    /// Evaporation till value
    /// </summary>
    public double? EvaporationTill
    {
        get => _evaporationTill;
        set
        {
            if (_evaporationTill == value)
                return;

            _evaporationTill = value;
            // Same dependency as Evaporation, since the helper reads both bounds.
            NotifyOfPropertyChange(() => EvaporationValue);
            NotifyOfPropertyChange(() => EvaporationTill);
        }
    }

    /// <summary>
    /// Currency id
    /// </summary>
    public int? CurrencyId
    {
        get => _currencyId;
        set
        {
            if (_currencyId == value) return;
            _currencyId = value;
            // Currency is resolved as a ListUnit from this id.
            NotifyOfPropertyChange(() => Currency);
            NotifyOfPropertyChange(() => CurrencyId);
        }
    }

    /// <summary>
    /// Currency
    /// </summary>
    [JsonIgnore]
    public ListUnit Currency => GetListObject<ListUnit>(CurrencyId);

    /// <summary>
    /// A number used to calculate the formula evaporation factor
    /// </summary>
    public double FormulaEvaporationFactor
    {
        get => _formulaEvaporationFactor;
        set
        {
            // Plain double equality, so 0.1 and a value differing only in its last bit count as
            // different.
            if (_formulaEvaporationFactor == value) return;

            _formulaEvaporationFactor = value;
            NotifyOfPropertyChange(() => FormulaEvaporationFactor);
        }
    }

    /// <summary>
    /// Constant false; recipes here do not report concentrate formulation.
    /// </summary>
    [JsonIgnore] public bool FormulateAsConcentrate => false;

    /// <summary>
    /// True only when the stored name equals AbsoluteRecipe's name; IsPercentual is the matching
    /// test for PercentualRecipe, and both are refreshed by the DomainSubTypeName setter.
    /// </summary>
    [JsonIgnore] public bool HasAbsoluteComposition => DomainSubTypeName == BestmixRecipeSubType.AbsoluteRecipe.Name;

    /// <summary>
    /// Gets if the default reference nutrient and value are present
    /// </summary>
    [JsonIgnore] public bool HasValidReferenceNutrientAndValue => ReferenceNutrientId != null && ReferenceNutrientValue != null;

    [JsonIgnore] public bool IsPercentual => DomainSubTypeName == BestmixRecipeSubType.PercentualRecipe.Name;

    /// <summary>
    /// Product master template id
    /// </summary>
    public int? ProductMasterTemplateId
    {
        get => _productMasterTemplateId;
        set
        {
            // The product master ids are plain values; none of them feeds a computed member here.
            if (_productMasterTemplateId == value) return;

            _productMasterTemplateId = value;
            NotifyOfPropertyChange(() => ProductMasterTemplateId);
        }
    }

    /// <summary>
    /// Product master folder id
    /// </summary>
    public int? ProductMasterFolderId
    {
        get => _productMasterFolderId;
        set
        {
            if (_productMasterFolderId == value) return;

            _productMasterFolderId = value;
            NotifyOfPropertyChange(() => ProductMasterFolderId);
        }
    }

    /// <summary>
    /// Product master configuration id
    /// </summary>
    public int? ProductMasterConfigurationId
    {
        get => _productMasterConfigurationId;
        set
        {
            if (_productMasterConfigurationId == value) return;

            _productMasterConfigurationId = value;
            NotifyOfPropertyChange(() => ProductMasterConfigurationId);
        }
    }

    /// <summary>
    /// Active product product master id id
    /// </summary>
    public int? ActiveProductProductMasterId
    {
        get => _activeProductProductMasterId;
        set
        {
            if (_activeProductProductMasterId == value) return;

            _activeProductProductMasterId = value;
            NotifyOfPropertyChange(() => ActiveProductProductMasterId);
        }
    }

    /// <summary>
    /// Derived only from CustomerId and refreshed by its setter, together with
    /// CustomerPermissionVersion and PermissionVersionName.
    /// </summary>
    [JsonIgnore]
    public string CustomerPermissionVersionName
    {
        get
        {
            // 0 yields null rather than one of the two version names.
            if (CustomerId == 0) return null;
            // -1 maps to General; any other value, whether a positive id or another negative
            // number, maps to Customer.
            return CustomerId != -1 ? HasCustomerPermissionVersion.Customer.Name : HasCustomerPermissionVersion.General.Name;
        }
    }

    /// <summary>
    /// With CustomerId 0 the name is null, and the lookup result depends on
    /// HasCustomerPermissionVersion.GetByName.
    /// </summary>
    [JsonIgnore] public HasCustomerPermissionVersion CustomerPermissionVersion => HasCustomerPermissionVersion.GetByName(CustomerPermissionVersionName);
    /// <summary>
    /// Same value as CustomerPermissionVersionName.
    /// </summary>
    [JsonIgnore] public string PermissionVersionName => CustomerPermissionVersionName;

    /// <summary>
    /// Gets the actual description for copy feature
    /// </summary>
    [JsonIgnore]
    public string DescriptionTextForCopy
    {
        get => _descriptionTextForCopy;
        set
        {
            // Not serialized; holds the description text used when copying.
            if (string.Equals(_descriptionTextForCopy, value, StringComparison.Ordinal)) return;

            _descriptionTextForCopy = value;
            NotifyOfPropertyChange(() => DescriptionTextForCopy);
        }
    }

    /// <summary>
    /// Gets the actual extended description for copy feature
    /// </summary>
    [JsonIgnore]
    public string ExtendedDescriptionTextForCopy
    {
        get => _extendedDescriptionTextForCopy;
        set
        {
            // Ordinal comparison, as for the plain description copy text.
            if (string.Equals(_extendedDescriptionTextForCopy, value, StringComparison.Ordinal)) return;

            _extendedDescriptionTextForCopy = value;
            NotifyOfPropertyChange(() => ExtendedDescriptionTextForCopy);
        }
    }

    #region Production Master

    /// <summary>
    /// Code origin
    /// </summary>
    [JsonIgnore]
    public byte CodeOrigin
    {
        get => _codeOrigin;
        set
        {
            if (_codeOrigin == value)
                return;

            _codeOrigin = value;
            // EntityCodeOrigin is only a cast of this byte, so it changes whenever the byte does.
            NotifyOfPropertyChange(() => EntityCodeOrigin);
            NotifyOfPropertyChange(() => CodeOrigin);
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether or not the code is auto generated or manual
    /// </summary>
    [JsonIgnore]
    public bool IsAutoGenerationSelected
    {
        get => _isAutoGenerationSelected;
        set
        {
            if (_isAutoGenerationSelected == value) return;

            _isAutoGenerationSelected = value;
            // IsManualSelected is the negation of this flag and is refreshed with it.
            NotifyOfPropertyChange(() => IsManualSelected);
            NotifyOfPropertyChange(() => IsAutoGenerationSelected);
        }
    }

    [JsonIgnore] public bool IsManualSelected => !IsAutoGenerationSelected;

    [JsonIgnore]
    public CodeOrigin EntityCodeOrigin
    {
        // Casts the stored byte; a byte with no named CodeOrigin member still casts without error.
        get => (CodeOrigin)CodeOrigin;
        set
        {
            // Compares through the getter, so an equal enum value leaves the byte untouched.
            if (EntityCodeOrigin == value)
                return;

            // Setting CodeOrigin already notifies EntityCodeOrigin, so this line notifies it a
            // second time.
            CodeOrigin = (byte)value;
            NotifyOfPropertyChange(() => EntityCodeOrigin);
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether or not the code is currently generating
    /// </summary>
    [JsonIgnore]
    public bool GenerationInProgress
    {
        get => _generationInProgress;
        set
        {
            // Not serialized; tracks code generation for the current instance only.
            if (_generationInProgress == value) return;

            _generationInProgress = value;
            NotifyOfPropertyChange(() => GenerationInProgress);
        }
    }

    /// <summary>
    /// Gets or sets the generated code of the entity
    /// </summary>
    [JsonIgnore]
    public string GeneratedCode
    {
        get => _generatedCode;
        set
        {
            // Ordinal comparison, like the other string-backed setters.
            if (string.Equals(_generatedCode, value, StringComparison.Ordinal)) return;

            _generatedCode = value;
            NotifyOfPropertyChange(() => GeneratedCode);
        }
    }
        
    /// <summary>
    /// Gets or sets the initial code of the entity
    /// </summary>
    [JsonIgnore]
    public string InitialCode
    {
        get => _initialCode;
        set
        {
            // Not serialized, so the initial code is not part of the JSON form.
            if (string.Equals(_initialCode, value, StringComparison.Ordinal)) return;

            _initialCode = value;
            NotifyOfPropertyChange(() => InitialCode);
        }
    }

    #endregion


    /// <summary>
    /// Article id
    /// </summary>
    public int? ArticleId
    {
        get => _articleId;
        set
        {
            if (_articleId == value) return;
            _articleId = value;
            // Article, ArticleCode and ArticleDescription all resolve from this id, so they are
            // refreshed together.
            NotifyOfPropertyChange(() => Article);
            NotifyOfPropertyChange(() => ArticleCode);
            NotifyOfPropertyChange(() => ArticleDescription);
            NotifyOfPropertyChange(() => ArticleId);
        }
    }

    /// <summary>
    /// Article
    /// </summary>
    [JsonIgnore]
    public ListArticle Article => GetListObject<ListArticle>(ArticleId);

    /// <summary>
    /// Article code
    /// </summary>
    [JsonIgnore]
    public string ArticleCode => Article?.Code;

    /// <summary>
    /// Article description
    /// </summary>
    [JsonIgnore]
    public string ArticleDescription => Article?.Description?.ToString();

    /// <summary>
    /// Serialized flag with change notification only.
    /// </summary>
    public bool HasPushPullData
    {
        get => _hasPushPullData;
        set
        {
            if (_hasPushPullData == value) return;

            _hasPushPullData = value;
            NotifyOfPropertyChange(() => HasPushPullData);
        }
    }

    public int? PushPullFrameworkId
    {
        get => _pushPullFrameworkId;
        set
        {
            // Lifted int? comparison; PushPullFramework resolves from this id and is refreshed
            // with it.
            if (_pushPullFrameworkId == value) return;

            _pushPullFrameworkId = value;
            NotifyOfPropertyChange(() => PushPullFramework);
            NotifyOfPropertyChange(() => PushPullFrameworkId);
        }
    }

    /// <summary>
    /// Push pull framework
    /// </summary>
    [JsonIgnore]
    public ListPushPullFramework PushPullFramework => GetListObject<ListPushPullFramework>(PushPullFrameworkId);

    /// <summary>
    /// Formula master guid
    /// </summary>
    public Guid? FormulaMasterGuid
    {
        get => _formulaMasterGuid;
        set
        {
            // Nullable Guid equality; two nulls are equal and cause no notification.
            if (_formulaMasterGuid == value)
                return;
            _formulaMasterGuid = value;
            NotifyOfPropertyChange(() => FormulaMasterGuid);
        }
    }


    /// <summary>
    /// Inclusion rate for overview
    /// </summary>
    [JsonIgnore] public double? InclusionRateForOverview => InclusionRate * 100;

    /// <summary>
    /// Static, so one dictionary serves every ListRecipe: assigning it replaces the forecasts for
    /// all instances, and it raises no change notification.
    /// </summary>
    [JsonIgnore] public static Dictionary<int, double?> ForecastValues { get; set; }

    /// <summary>
    /// Looks up this recipe's Id in the shared dictionary; the null-conditional operator gives null
    /// while the dictionary is unset.
    /// </summary>
    [JsonIgnore] public double? ForecastValue => ForecastValues?.GetValueForKey(Id);

    /// <summary>
    /// Status id
    /// </summary>
    public int? StatusId
    {
        get => _statusId;
        set
        {
            if (_statusId == value)
                return;
            _statusId = value;
            // Status resolves from this id through GetListObject.
            NotifyOfPropertyChange(() => Status);
            NotifyOfPropertyChange(() => StatusId);
        }
    }

    public bool IgnoreStatusPermissions
    {
        get => _ignoreStatusPermissions;
        set
        {
            // Plain flag; nothing in this class reads it.
            if (_ignoreStatusPermissions == value)
                return;
            _ignoreStatusPermissions = value;
            NotifyOfPropertyChange(() => IgnoreStatusPermissions);
        }
    }


    /// <summary>
    /// Status
    /// </summary>
    [JsonIgnore]
    public ListStatus Status => GetListObject<ListStatus>(StatusId);

    /// <summary>
    /// Formula valid from
    /// </summary>
    public DateTime? ValidFrom
    {
        get => _validFrom;
        set
        {
            if (_validFrom == value)
                return;
            _validFrom = value;
            // ValidFromLocal converts this stored value, so it is refreshed with it.
            NotifyOfPropertyChange(() => ValidFromLocal);
            NotifyOfPropertyChange(() => ValidFrom);
        }
    }

    /// <summary>
    /// Formula valid from local
    /// </summary>
    [JsonIgnore]
    public DateTime? ValidFromLocal
    {
        // ToLocalTime treats a Utc or Unspecified kind as UTC and converts it, while a Local kind
        // value is returned as it is.
        get => ValidFrom?.ToLocalTime();
        set
        {
            // Compares with the converted current value, so re-entering the same local time does
            // not write.
            if (ValidFromLocal == value)
                return;

            // Stores the UTC form; ToUniversalTime treats an Unspecified kind as local. At UTC+2,
            // local 10:00 is stored as 08:00. ValidFrom's setter already notifies ValidFromLocal,
            // so it is notified twice.
            ValidFrom = value?.ToUniversalTime();
            NotifyOfPropertyChange(() => ValidFromLocal);
        }
    }

    /// <summary>
    /// Formula valid till
    /// </summary>
    public DateTime? ValidTill
    {
        get => _validTill;
        set
        {
            if (_validTill == value)
                return;
            _validTill = value;
            // ValidTillLocal converts this stored value, so it is refreshed with it.
            NotifyOfPropertyChange(() => ValidTillLocal);
            NotifyOfPropertyChange(() => ValidTill);
        }
    }

    /// <summary>
    /// Formula valid till local
    /// </summary>
    [JsonIgnore]
    public DateTime? ValidTillLocal
    {
        // Same conversion as ValidFromLocal, applied to ValidTill.
        get => ValidTill?.ToLocalTime();
        set
        {
            if (ValidTillLocal == value)
                return;

            // Stores the UTC form through ValidTill, whose setter already notifies ValidTillLocal.
            ValidTill = value?.ToUniversalTime();
            NotifyOfPropertyChange(() => ValidTillLocal);
        }
    }

    public bool AllowManualAnalysis
    {
        get => _allowManualAnalysis;
        set
        {
            // Plain flag with notification only.
            if (_allowManualAnalysis == value)
                return;
            _allowManualAnalysis = value;
            NotifyOfPropertyChange(() => AllowManualAnalysis);
        }
    }

    public bool LiquidRecipe
    {
        get => _liquidRecipe;
        set
        {
            // Plain flag with notification only.
            if (_liquidRecipe == value)
                return;
            _liquidRecipe = value;
            NotifyOfPropertyChange(() => LiquidRecipe);
        }
    }

    /// <summary>
    /// Workflow id
    /// </summary>
    public int? WorkflowId
    {
        get => _workflowId;
        set
        {
            if (_workflowId == value)
                return;
            _workflowId = value;
            // Workflow resolves from this id and is refreshed with it.
            NotifyOfPropertyChange(() => Workflow);
            NotifyOfPropertyChange(() => WorkflowId);
        }
    }

    /// <summary>
    /// Reference recipe id
    /// </summary>
    public int? ReferenceRecipeId
    {
        get => _referenceRecipeId;
        set
        {
            // Plain id; no resolved member in this class reads it.
            if (_referenceRecipeId == value) return;

            _referenceRecipeId = value;
            NotifyOfPropertyChange(() => ReferenceRecipeId);
        }
    }

    /// <summary>
    /// Workflow
    /// </summary>
    [JsonIgnore]
    public ListWorkflow Workflow => GetListObject<ListWorkflow>(WorkflowId);

    /// <summary>
    /// When used in multiblend name
    /// </summary>
    public string WhenUsedInMultiblendName
    {
        get => _whenUsedInMultiblend;
        set
        {
            if (string.Equals(_whenUsedInMultiblend, value, StringComparison.Ordinal)) return;

            // Stores the name that WhenUsedInMultiblend resolves through
            // BestmixMultiblendOptimizationType.GetByName.
            _whenUsedInMultiblend = value;
            NotifyOfPropertyChange(() => WhenUsedInMultiblend);
            NotifyOfPropertyChange(() => WhenUsedInMultiblendName);
        }
    }

    /// <summary>
    /// When used in multiblend
    /// </summary>
    [JsonIgnore]
    public BestmixMultiblendOptimizationType WhenUsedInMultiblend => BestmixMultiblendOptimizationType.GetByName(WhenUsedInMultiblendName);

    /// <summary>
    /// Allergen portion id
    /// </summary>
    public int? AllergenPortionId
    {
        get => _allergenPortionId;
        set
        {
            if (_allergenPortionId == value) return;

            _allergenPortionId = value;
            // AllergenPortion resolves as a ListPortion from this id.
            NotifyOfPropertyChange(() => AllergenPortion);
            NotifyOfPropertyChange(() => AllergenPortionId);
        }
    }

    /// <summary>
    /// Allergen portion
    /// </summary>
    [JsonIgnore]
    public ListPortion AllergenPortion => GetListObject<ListPortion>(AllergenPortionId);

    /// <summary>
    /// Scrap
    /// </summary>
    public double? Scrap
    {
        get => _scrap;
        set
        {
            if (_scrap == value) return;

            _scrap = value;
            // VisualScrap scales this fraction, so it is refreshed too.
            NotifyOfPropertyChange(() => VisualScrap);
            NotifyOfPropertyChange(() => Scrap);
        }
    }

    /// <summary>
    /// Lifted multiplication: null stays null and 0.02 shows as 2.
    /// </summary>
    [JsonIgnore] public double? VisualScrap => Scrap * 100;


    public int? MaterialPriceListId
    {
        get => _materialPriceListId;
        set
        {
            // Plain id; no computed member in this class reads it.
            if (_materialPriceListId == value) return;

            _materialPriceListId = value;
            NotifyOfPropertyChange(() => MaterialPriceListId);
        }
    }

    /// <summary>
    /// Three-state flag starting at true; null and false are distinct values for the equality check
    /// below.
    /// </summary>
    public bool? AllowUpdateAsSubDuringCopy
    {
        get => _allowUpdateAsSubDuringCopy;
        set
        {
            if (_allowUpdateAsSubDuringCopy == value) return;

            _allowUpdateAsSubDuringCopy = value;
            NotifyOfPropertyChange(() => AllowUpdateAsSubDuringCopy);
        }
    }
}
