/*
 * Holds the list-level view of a product formula. Each stored value lives in a private backing
 * field whose setter returns early on an equal value. Otherwise it stores the value and raises
 * change notifications for the derived properties that read it, then for itself. The [JsonIgnore]
 * properties are all derived: referenced objects are resolved from ids through the inherited
 * GetListObject on every read, stored names are mapped to enumeration instances with GetByName,
 * and display strings, domain and security keys are assembled from the ids and translated tokens.
 */
using System;
using Norrorel.Framework.Extensions;
using System.ComponentModel;
using Norrorel.Framework.Attributes.DomainClassAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects.Formulas
{
    /// <summary>
    /// Code, DescriptionOrNoDescription, FolderId, GetTypedId, GetListObject and
    /// NotifyOfPropertyChange are used here without being declared, so they come from the
    /// ListObjectWithCodeDescFolder&lt;Product&gt; base. The class is sealed, so every derived
    /// value is defined in this body.
    /// </summary>
    [CustomGetByIdsAttribute("CustomCacheListProductsByIds")]
    public sealed class ListProduct : ListObjectWithCodeDescFolder<Product>, IHasDomainSubType<BestmixRecipeSubType>, IListFormula, IMultiblendListFormula,
        IHasArticle,
        IPermissionNoneAllowed,
        IHasPermissionVersion,
        IHasSiteDescription,
        IHasAnimalType,
        IHasCustomerIdDescription,
        IHasVersionInformation,
        IHasScrap,
        IHasStatus
    {
        /// <summary>
        /// Holds the sub-type name as a plain string. DomainSubType, DomainSubTypeShort,
        /// HasAbsoluteComposition and IsPercentual all compare against or look up this one value.
        /// </summary>
        private string _domainSubType;

        public string DomainSubTypeName
        {
            get { return _domainSubType; }
            set
            {
                // string.Equals is ordinal and null-aware here, so names that differ only in case
                // count as a change and raise notifications. The same early-return guard in every
                // setter below keeps bindings from seeing an event when nothing changed.
                if (string.Equals(_domainSubType, value))
                    return;
                _domainSubType = value;
                // Any new property that reads DomainSubTypeName needs its own notification added
                // to this list, or bound views will keep its stale value.
                NotifyOfPropertyChange(() => DomainSubType);
                NotifyOfPropertyChange(() => DomainSubTypeShort);
                NotifyOfPropertyChange(() => HasAbsoluteComposition);
                NotifyOfPropertyChange(() => IsPercentual);
                NotifyOfPropertyChange(() => DomainSubTypeName);
            }
        }

        [JsonIgnore] public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

        /// <summary>
        /// Only the exact percentual recipe name yields the Percentual label. Any other value,
        /// including null, an unknown name or the absolute recipe name, falls through to the
        /// Absolute label.
        /// </summary>
        [JsonIgnore]
        public string DomainSubTypeShort => DomainSubTypeName == BestmixRecipeSubType.PercentualRecipe.Name
            ? BestmixToken.UiLabel_Percentual.TokenTranslatedValue
            : BestmixToken.UiLabel_Absolute.TokenTranslatedValue;

        /// <summary>
        /// Version is a non-nullable int, so this conversion to int? always produces a value. It
        /// equals whatever Version holds, including 0.
        /// </summary>
        [JsonIgnore] public int? DisplayVersion => Version;

        /// <summary>
        /// A value of -1 marks a product with no specific customer: HasCustomer is false, the
        /// customer parts of the display strings are left out, and the permission version is
        /// General. A value of 0 is handled separately by CustomerPermissionVersionName.
        /// </summary>
        private int _customerId;

        public int CustomerId
        {
            get { return _customerId; }
            set
            {
                // CustomerId feeds DomainKey, SecurityKey, both display strings, the customer
                // lookups and the permission-version properties, so all of them are notified here.
                if (_customerId == value)
                    return;
                _customerId = value;
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => SecurityKey);
                NotifyOfPropertyChange(() => DisplayValue);
                NotifyOfPropertyChange(() => RecipeDisplayValue);
                NotifyOfPropertyChange(() => ListViewDisplayValue);
                NotifyOfPropertyChange(() => Customer);
                NotifyOfPropertyChange(() => CustomerForReport);
                NotifyOfPropertyChange(() => CustomerDescription);
                NotifyOfPropertyChange(() => HasCustomer);
                NotifyOfPropertyChange(() => CustomerPermissionVersionName);
                NotifyOfPropertyChange(() => CustomerPermissionVersion);
                NotifyOfPropertyChange(() => PermissionVersionName);
                NotifyOfPropertyChange(() => CustomerId);
            }
        }

        /// <summary>
        /// Resolved through GetListObject on every read rather than held in a field, so it follows
        /// CustomerId without any extra bookkeeping.
        /// </summary>
        [JsonIgnore] public ListCustomer Customer => GetListObject<ListCustomer>(CustomerId, true);
        /// <summary>
        /// Only -1 counts as no customer. An id of 0 still reports true here even though
        /// CustomerPermissionVersionName returns null for it.
        /// </summary>
        [JsonIgnore] public bool HasCustomer => CustomerId != -1;

        /// <summary>
        /// Optional customer used in place of Customer when CustomerForReport is built. It does not
        /// take part in DomainKey, SecurityKey or any display string.
        /// </summary>
        private int? _reportCustomerId;

        public int? ReportCustomerId
        {
            get { return _reportCustomerId; }
            set
            {
                if (_reportCustomerId == value)
                    return;
                _reportCustomerId = value;
                // CustomerForReport reads both ReportCustomer and Customer, so it is notified from
                // this setter and from the CustomerId setter.
                NotifyOfPropertyChange(() => ReportCustomer);
                NotifyOfPropertyChange(() => CustomerForReport);
                NotifyOfPropertyChange(() => ReportCustomerId);
            }
        }

        [JsonIgnore] public ListCustomer ReportCustomer => GetListObject<ListCustomer>(ReportCustomerId, true);

        /// <summary>
        /// When ReportCustomer resolves to null, the null-coalescing operator falls back to
        /// Customer. The chosen object is then passed through
        /// DomainReportHelper.GetCustomerForReport, which produces the final result.
        /// </summary>
        [JsonIgnore]
        public ListCustomer CustomerForReport => DomainReportHelper.GetCustomerForReport(ReportCustomer ?? Customer);

        /// <summary>
        /// Customer is only looked up when an id other than -1 is set. A lookup that returns no
        /// object gives an empty description.
        /// </summary>
        [JsonIgnore] public string CustomerDescription => CustomerId == -1 ? "" : Customer?.DescriptionOrNoDescription ?? "";

        /// <summary>
        /// The site id takes part in both DomainKey and SecurityKey and appears in both display
        /// strings.
        /// </summary>
        private int _siteId;


        public int SiteId
        {
            get { return _siteId; }
            set
            {
                // Every property that reads SiteId is notified here, including the key properties,
                // so bindings and anything keyed on DomainKey or SecurityKey see the new site.
                if (_siteId == value)
                    return;
                _siteId = value;
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => SecurityKey);
                NotifyOfPropertyChange(() => Site);
                NotifyOfPropertyChange(() => DisplayValue);
                NotifyOfPropertyChange(() => RecipeDisplayValue);
                NotifyOfPropertyChange(() => ListViewDisplayValue);
                NotifyOfPropertyChange(() => SiteDescription);
                NotifyOfPropertyChange(() => SiteId);
            }
        }

        /// <summary>
        /// Resolved from SiteId on each access, the same way as Customer.
        /// </summary>
        [JsonIgnore] public ListSite Site => GetListObject<ListSite>(SiteId, true);

        /// <summary>
        /// When GetListObject returns no object for SiteId, the description is empty.
        /// </summary>
        [JsonIgnore] public string SiteDescription => Site?.DescriptionOrNoDescription ?? "";

        /// <summary>
        /// Taken from the typed id that the base class supplies, so it reflects the object's domain
        /// type rather than any field stored here.
        /// </summary>
        [JsonIgnore] public string MaterialTypeName => GetTypedId().DomainTypeName;

        private int _version;

        /// <summary>
        /// The version number is part of DomainKey and is shown in DisplayValue, in
        /// ListViewDisplayValue (after the abbreviation token) and in VersionAbbreviation.
        /// </summary>
        public int Version
        {
            get { return _version; }
            set
            {
                if (_version == value)
                    return;
                _version = value;
                NotifyOfPropertyChange(() => DisplayVersion);
                NotifyOfPropertyChange(() => VersionAbbreviation);
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => DisplayValue);
                NotifyOfPropertyChange(() => RecipeDisplayValue);
                NotifyOfPropertyChange(() => ListViewDisplayValue);
                NotifyOfPropertyChange(() => Version);
            }
        }

        /// <summary>
        /// The translated abbreviation and the number are joined with no separator. With version 3
        /// the result is the abbreviation immediately followed by 3. Because DisplayVersion always
        /// has a value, the result is never the empty string.
        /// </summary>
        [JsonIgnore]
        public string VersionAbbreviation =>
            !DisplayVersion.HasValue
                ? string.Empty
                : $"{BestmixToken.Field_VersionAbbreviation.TokenTranslatedValue}{DisplayVersion}";

        private int _productMasterId;

        /// <summary>
        /// Nothing derived reads this id, so only its own notification is raised.
        /// </summary>
        public int ProductMasterId
        {
            get { return _productMasterId; }
            set
            {
                if (_productMasterId == value)
                    return;
                _productMasterId = value;
                NotifyOfPropertyChange(() => ProductMasterId);
            }
        }

        private int? _templateId;

        /// <summary>
        /// ProductMasterTemplate is resolved from this nullable id, so clearing it changes what
        /// that lookup receives.
        /// </summary>
        public int? TemplateId
        {
            get { return _templateId; }
            set
            {
                if (_templateId == value)
                    return;
                _templateId = value;
                NotifyOfPropertyChange(() => ProductMasterTemplate);
                NotifyOfPropertyChange(() => TemplateId);
            }
        }

        [JsonIgnore]
        public ListProductMasterTemplate ProductMasterTemplate =>
            GetListObject<ListProductMasterTemplate>(TemplateId, true);

        private bool _activeVersion;

        public bool ActiveVersion
        {
            get { return _activeVersion; }
            set
            {
                if (_activeVersion == value)
                    return;
                _activeVersion = value;
                NotifyOfPropertyChange(() => ActiveVersion);
            }
        }

        private bool _ignoreStatusPermissions;

        public bool IgnoreStatusPermissions
        {
            get { return _ignoreStatusPermissions; }
            set
            {
                if (_ignoreStatusPermissions == value)
                    return;
                _ignoreStatusPermissions = value;
                NotifyOfPropertyChange(() => IgnoreStatusPermissions);
            }
        }

        private MultiLanguageTextDto _versionInformation;

        /// <summary>
        /// object.Equals returns true when both values are null or are the same reference.
        /// Otherwise it defers to the instance Equals of MultiLanguageTextDto, so whether a new
        /// instance with equal content counts as a change depends on that type.
        /// </summary>
        public MultiLanguageTextDto VersionInformation
        {
            get { return _versionInformation; }
            set
            {
                if (Equals(_versionInformation, value))
                    return;
                _versionInformation = value;
                NotifyOfPropertyChange(() => VersionInformationText);
                NotifyOfPropertyChange(() => VersionInformation);
            }
        }

        /// <summary>
        /// Null when no version information is set. Otherwise it is the text for the current data
        /// language, recomputed on each read.
        /// </summary>
        [JsonIgnore] public string VersionInformationText => VersionInformation?.GetCurrentDataLanguageText();

        private string _locationCode;

        public string LocationCode
        {
            get { return _locationCode; }
            set
            {
                if (string.Equals(_locationCode, value))
                    return;
                _locationCode = value;
                NotifyOfPropertyChange(() => LocationCode);
            }
        }

        private string _animalGroupCode;

        public string AnimalGroupCode
        {
            get { return _animalGroupCode; }
            set
            {
                if (string.Equals(_animalGroupCode, value))
                    return;
                _animalGroupCode = value;
                NotifyOfPropertyChange(() => AnimalGroupCode);
            }
        }

        private int _animalTypeId;

        /// <summary>
        /// AnimalTypeId is part of SecurityKey but not of DomainKey, so changing it alters access
        /// checks without changing the product's identity key.
        /// </summary>
        public int AnimalTypeId
        {
            get { return _animalTypeId; }
            set
            {
                if (_animalTypeId == value)
                    return;
                _animalTypeId = value;
                NotifyOfPropertyChange(() => SecurityKey);
                NotifyOfPropertyChange(() => AnimalType);
                NotifyOfPropertyChange(() => AnimalTypeId);
            }
        }

        [JsonIgnore] public ListAnimalType AnimalType => GetListObject<ListAnimalType>(AnimalTypeId, true);

        private int? _recipeId;

        /// <summary>
        /// Both Recipe and RecipeDisplayValue depend on this id and are notified before the id
        /// itself.
        /// </summary>
        public int? RecipeId
        {
            get { return _recipeId; }
            set
            {
                if (_recipeId == value)
                    return;
                _recipeId = value;
                NotifyOfPropertyChange(() => Recipe);
                NotifyOfPropertyChange(() => RecipeDisplayValue);
                NotifyOfPropertyChange(() => RecipeId);
            }
        }

        [JsonIgnore] public ListRecipe Recipe => GetListObject<ListRecipe>(RecipeId, true);

        private string _usePriceOption;

        /// <summary>
        /// Holds the price-use option as its name. UsePriceOption maps it to the enumeration
        /// instance and HasHistoricalPrice compares it directly, so both are notified here.
        /// </summary>
        public string UsePriceOptionName
        {
            get { return _usePriceOption; }
            set
            {
                if (string.Equals(_usePriceOption, value))
                    return;
                _usePriceOption = value;
                NotifyOfPropertyChange(() => HasHistoricalPrice);
                NotifyOfPropertyChange(() => UsePriceOption);
                NotifyOfPropertyChange(() => UsePriceOptionName);
            }
        }

        /// <summary>
        /// An ordinal string comparison against the Historical option name. A null or unrecognised
        /// name gives false.
        /// </summary>
        [JsonIgnore]
        public bool HasHistoricalPrice =>
            UsePriceOptionName == BestmixProductMasterUseOption.Historical.Name;

        [JsonIgnore]
        public BestmixProductMasterUseOption UsePriceOption =>
            BestmixProductMasterUseOption.GetByName(UsePriceOptionName);

        private string _useAnalysisOption;

        public string UseAnalysisOptionName
        {
            get { return _useAnalysisOption; }
            set
            {
                if (string.Equals(_useAnalysisOption, value))
                    return;
                _useAnalysisOption = value;
                NotifyOfPropertyChange(() => UseAnalysisOption);
                NotifyOfPropertyChange(() => UseAnalysisOptionName);
            }
        }

        /// <summary>
        /// Mapped from the stored name on each read, like UsePriceOption. UseAnalysisOptionName is
        /// the value that is stored and serialized.
        /// </summary>
        [JsonIgnore]
        public BestmixProductMasterUseOption UseAnalysisOption => BestmixProductMasterUseOption.GetByName(UseAnalysisOptionName);


        /// <summary>
        /// Null when RecipeId is unset or the recipe does not resolve, because of the
        /// null-conditional access.
        /// </summary>
        [JsonIgnore] public string RecipeDisplayValue => Recipe?.DisplayValue;

        private int? _formulaIngredientPricelistId;

        public int? FormulaIngredientPricelistId
        {
            get { return _formulaIngredientPricelistId; }
            set
            {
                if (_formulaIngredientPricelistId == value)
                    return;
                _formulaIngredientPricelistId = value;
                NotifyOfPropertyChange(() => FormulaIngredientPricelistId);
            }
        }

        private double? _batchWeight;

        /// <summary>
        /// For nullable doubles, == is false when either side is NaN, so assigning NaN raises a
        /// notification each time. The same holds for the other double? setters in this class.
        /// </summary>
        public double? BatchWeight
        {
            get { return _batchWeight; }
            set
            {
                if (_batchWeight == value)
                    return;
                _batchWeight = value;
                NotifyOfPropertyChange(() => BatchWeight);
            }
        }

        private int? _referenceNutrientId;

        public int? ReferenceNutrientId
        {
            get { return _referenceNutrientId; }
            set
            {
                // Both validity flags read this id, so they are notified together with
                // ReferenceNutrient.
                if (_referenceNutrientId == value)
                    return;
                _referenceNutrientId = value;
                NotifyOfPropertyChange(() => ReferenceNutrient);
                NotifyOfPropertyChange(() => HasInvalidReferenceNutrientAndValue);
                NotifyOfPropertyChange(() => HasValidReferenceNutrientAndValue);
                NotifyOfPropertyChange(() => ReferenceNutrientId);
            }
        }

        [JsonIgnore] public ListNutrient ReferenceNutrient => GetListObject<ListNutrient>(ReferenceNutrientId, true);

        private double? _referenceNutrientValue;

        public double? ReferenceNutrientValue
        {
            get { return _referenceNutrientValue; }
            set
            {
                if (_referenceNutrientValue == value)
                    return;
                _referenceNutrientValue = value;
                NotifyOfPropertyChange(() => HasInvalidReferenceNutrientAndValue);
                NotifyOfPropertyChange(() => HasValidReferenceNutrientAndValue);
                NotifyOfPropertyChange(() => ReferenceNutrientValue);
            }
        }

        /// <summary>
        /// True when either the nutrient id or its value is missing. For example, id 5 with a null
        /// value gives true. Only presence is checked, not whether the nutrient resolves to an
        /// object.
        /// </summary>
        [JsonIgnore]
        public bool HasInvalidReferenceNutrientAndValue => !ReferenceNutrientId.HasValue || !ReferenceNutrientValue.HasValue;

        /// <summary>
        /// Defined as the negation of HasInvalidReferenceNutrientAndValue, so the two can never
        /// disagree. Both are notified by each of the two setters they read.
        /// </summary>
        [JsonIgnore]
        public bool HasValidReferenceNutrientAndValue => !HasInvalidReferenceNutrientAndValue;

        private bool _optimizeMinPricePerRefNutr;

        /// <summary>
        /// A plain flag with no derived properties, so it only notifies itself.
        /// </summary>
        public bool OptimizeMinPricePerRefNutr
        {
            get { return _optimizeMinPricePerRefNutr; }
            set
            {
                if (_optimizeMinPricePerRefNutr == value)
                    return;
                _optimizeMinPricePerRefNutr = value;
                NotifyOfPropertyChange(() => OptimizeMinPricePerRefNutr);
            }
        }

        private bool _premix;

        public bool Premix
        {
            get { return _premix; }
            set
            {
                if (_premix == value)
                    return;
                _premix = value;
                NotifyOfPropertyChange(() => Premix);
            }
        }

        private string _modelAnimalGroupName;

        public string ModelAnimalGroupName
        {
            get { return _modelAnimalGroupName; }
            set
            {
                if (string.Equals(_modelAnimalGroupName, value))
                    return;
                _modelAnimalGroupName = value;
                NotifyOfPropertyChange(() => ModelAnimalGroupName);
            }
        }

        private int? _sequence;

        public int? Sequence
        {
            get { return _sequence; }
            set
            {
                if (_sequence == value)
                    return;
                _sequence = value;
                NotifyOfPropertyChange(() => Sequence);
            }
        }



        private double? _totalPriceOnProduct;

        /// <summary>
        /// Stored independently of VisualTotalPriceOnProduct. Neither is computed from the other,
        /// so callers must set both.
        /// </summary>
        public double? TotalPriceOnProduct
        {
            get { return _totalPriceOnProduct; }
            set
            {
                if (_totalPriceOnProduct == value)
                    return;
                _totalPriceOnProduct = value;
                NotifyOfPropertyChange(() => TotalPriceOnProduct);
            }
        }

        private double? _overlayPrice;

        public double? OverlayPrice
        {
            get { return _overlayPrice; }
            set
            {
                if (_overlayPrice == value)
                    return;
                _overlayPrice = value;
                NotifyOfPropertyChange(() => OverlayPrice);
            }
        }

        private double? _addedCost;

        public double? AddedCost
        {
            get { return _addedCost; }
            set
            {
                if (_addedCost == value)
                    return;
                _addedCost = value;
                NotifyOfPropertyChange(() => AddedCost);
            }
        }

        private double? _productionCost;

        public double? ProductionCost
        {
            get { return _productionCost; }
            set
            {
                if (_productionCost == value)
                    return;
                _productionCost = value;
                NotifyOfPropertyChange(() => ProductionCost);
            }
        }

        private double? _margin;

        public double? Margin
        {
            get { return _margin; }
            set
            {
                if (_margin == value)
                    return;
                _margin = value;
                NotifyOfPropertyChange(() => Margin);
            }
        }

        private double? _inclusionRate;

        /// <summary>
        /// Both VisualInclusionRate and InclusionRateForOverview scale this value, so both are
        /// notified when it changes.
        /// </summary>
        public double? InclusionRate
        {
            get { return _inclusionRate; }
            set
            {
                if (_inclusionRate == value)
                    return;
                _inclusionRate = value;
                NotifyOfPropertyChange(() => VisualInclusionRate);
                NotifyOfPropertyChange(() => InclusionRateForOverview);
                NotifyOfPropertyChange(() => InclusionRate);
            }
        }

        /// <summary>
        /// Scales the stored fraction by 100; for example, 0.025 becomes 2.5. Lifted arithmetic
        /// keeps a null rate as null.
        /// </summary>
        [JsonIgnore]
        public double? VisualInclusionRate => InclusionRate * 100;

        private int? _currencyId;

        public int? CurrencyId
        {
            get { return _currencyId; }
            set
            {
                if (_currencyId == value)
                    return;
                _currencyId = value;
                NotifyOfPropertyChange(() => CurrencyId);
            }
        }

        private bool _autocorrectHighestAmount;

        public bool AutocorrectHighestAmount
        {
            get { return _autocorrectHighestAmount; }
            set
            {
                if (_autocorrectHighestAmount == value)
                    return;
                _autocorrectHighestAmount = value;
                NotifyOfPropertyChange(() => AutocorrectHighestAmount);
            }
        }

        private string _evaporationMethod;

        /// <summary>
        /// EvaporationMethod is resolved from this name, so it is notified before the name itself.
        /// </summary>
        public string EvaporationMethodName
        {
            get { return _evaporationMethod; }
            set
            {
                if (string.Equals(_evaporationMethod, value))
                    return;
                _evaporationMethod = value;
                NotifyOfPropertyChange(() => EvaporationMethod);
                NotifyOfPropertyChange(() => EvaporationMethodName);
            }
        }

        [JsonIgnore]
        public BestmixFormulaEvaporationMethod EvaporationMethod =>
            BestmixFormulaEvaporationMethod.GetByName(EvaporationMethodName);

        private double? _evaporation;

        public double? Evaporation
        {
            get { return _evaporation; }
            set
            {
                if (_evaporation == value)
                    return;
                _evaporation = value;
                NotifyOfPropertyChange(() => Evaporation);
            }
        }

        private double? _evaporationTill;

        public double? EvaporationTill
        {
            get { return _evaporationTill; }
            set
            {
                if (_evaporationTill == value)
                    return;
                _evaporationTill = value;
                NotifyOfPropertyChange(() => EvaporationTill);
            }
        }

        private double _formulaEvaporationFactor;

        /// <summary>
        /// Non-nullable, so it defaults to 0 until it is set. This differs from Evaporation and
        /// EvaporationTill, which stay null when unset.
        /// </summary>
        public double FormulaEvaporationFactor
        {
            get { return _formulaEvaporationFactor; }
            set
            {
                if (_formulaEvaporationFactor == value)
                    return;
                _formulaEvaporationFactor = value;
                NotifyOfPropertyChange(() => FormulaEvaporationFactor);
            }
        }

        /// <summary>
        /// Fixed at false for every list product. It has no backing field and is never notified.
        /// </summary>
        [JsonIgnore] public bool FormulateAsConcentrate => false;

        /// <summary>
        /// HasAbsoluteComposition and IsPercentual are both false when the name is null or matches
        /// neither recipe sub-type, so they are not simple opposites.
        /// </summary>
        [JsonIgnore]
        public bool HasAbsoluteComposition => DomainSubTypeName == BestmixRecipeSubType.AbsoluteRecipe.Name;

        [JsonIgnore] public bool IsPercentual => DomainSubTypeName == BestmixRecipeSubType.PercentualRecipe.Name;

        /// <summary>
        /// Maps the customer id in three cases. An id of 0 gives null, -1 gives the General name,
        /// and any other id gives the Customer name; for example, 42 gives Customer.
        /// </summary>
        [JsonIgnore]
        public string CustomerPermissionVersionName =>
            CustomerId == 0 ? null : CustomerId == -1 ? HasCustomerPermissionVersion.General.Name : HasCustomerPermissionVersion.Customer.Name;

        /// <summary>
        /// Looked up from the name chosen above on each read. It is notified by the CustomerId
        /// setter together with the name.
        /// </summary>
        [JsonIgnore]
        public HasCustomerPermissionVersion CustomerPermissionVersion =>
            HasCustomerPermissionVersion.GetByName(CustomerPermissionVersionName);

        /// <summary>
        /// Returns the same value as CustomerPermissionVersionName, so it is also notified from the
        /// CustomerId setter.
        /// </summary>
        [JsonIgnore] public string PermissionVersionName => CustomerPermissionVersionName;

        /// <summary>
        /// Built from Code, SiteId, CustomerId and Version. The setters of the last three each
        /// raise a DomainKey notification. AnimalTypeId and FolderId are not included.
        /// </summary>
        [JsonIgnore] public override string DomainKey => OverwritableObject.CreateDomainKey(Code, SiteId, CustomerId, Version);

        /// <summary>
        /// Built from FolderId, SiteId, CustomerId and AnimalTypeId. It differs from DomainKey by
        /// using folder and animal type instead of code and version.
        /// </summary>
        [JsonIgnore] public override string SecurityKey => OverwritableObject.CreateSecurityKey(FolderId, SiteId, CustomerId, AnimalTypeId);

        /// <summary>
        /// Produces code, description, translated version label with the number, and translated
        /// site label with the site description, separated by " - ". The customer part is appended
        /// unless CustomerId is -1. An unresolved site or customer leaves an empty text after its
        /// label.
        /// </summary>
        [JsonIgnore]
        public override string DisplayValue =>
            $"{Code} - {DescriptionOrNoDescription} - {NorrorelTranslateToken.Field_Version.TokenTranslatedValue} {Version} - {BestmixToken.Field_Site.TokenTranslatedValue} {Site?.DescriptionOrNoDescription}" +
            (CustomerId == -1
                ? ""
                : " - " + BestmixToken.Field_Customer.TokenTranslatedValue + " " + Customer?.DescriptionOrNoDescription);


        /// <summary>
        /// A shorter form: the version abbreviation is joined directly to the number, the site
        /// follows " | ", and the customer is shown in parentheses unless CustomerId is -1. The
        /// status description is appended only when Status resolves, which is why the StatusId
        /// setter notifies this property.
        /// </summary>
        [JsonIgnore]
        public override string ListViewDisplayValue =>
            $"{Code} - {DescriptionOrNoDescription} - {BestmixToken.Field_VersionAbbreviation.TokenTranslatedValue}{Version} | {Site?.DescriptionOrNoDescription}" +
            (CustomerId == -1
                ? ""
                : " (" + Customer?.DescriptionOrNoDescription + ")") + (Status != null ? " " + Status.DescriptionOrNoDescription : "");

        private DateTime? _validFrom;

        /// <summary>
        /// Stored as the universal-time value. ValidFromLocal converts in both directions, and
        /// ValidFrom is the property that is serialized.
        /// </summary>
        public DateTime? ValidFrom
        {
            get { return _validFrom; }
            set
            {
                if (_validFrom == value)
                    return;
                _validFrom = value;
                NotifyOfPropertyChange(() => ValidFromLocal);
                NotifyOfPropertyChange(() => ValidFrom);
            }
        }

        [JsonIgnore]
        public DateTime? ValidFromLocal
        {
            // ToLocalTime treats an Unspecified kind as UTC and leaves a Local kind unchanged, so
            // the result depends on the DateTimeKind of the stored value.
            get { return ValidFrom?.ToLocalTime(); }
            set
            {
                // The comparison is made against the current local view, so assigning the local
                // value already shown does not write anything. Assigning ValidFrom already
                // notifies ValidFromLocal; the call below raises that notification a second time.
                if (ValidFromLocal == value)
                    return;
                ValidFrom = value == null ? (DateTime?)null : value.Value.ToUniversalTime();
                NotifyOfPropertyChange(() => ValidFromLocal);
            }
        }

        private DateTime? _validTill;

        /// <summary>
        /// Acts as the exclusive upper bound in IsValidOnDate and is kept in universal time like
        /// ValidFrom.
        /// </summary>
        public DateTime? ValidTill
        {
            get { return _validTill; }
            set
            {
                if (_validTill == value)
                    return;
                _validTill = value;
                NotifyOfPropertyChange(() => ValidTillLocal);
                NotifyOfPropertyChange(() => ValidTill);
            }
        }

        [JsonIgnore]
        public DateTime? ValidTillLocal
        {
            get { return ValidTill?.ToLocalTime(); }
            set
            {
                // Converts a local value back to universal time before storing it. ToUniversalTime
                // treats an Unspecified kind as local time. A null value clears ValidTill.
                if (ValidTillLocal == value)
                    return;
                ValidTill = value == null ? (DateTime?)null : value.Value.ToUniversalTime();
                NotifyOfPropertyChange(() => ValidTillLocal);
            }
        }

        /// <summary>
        /// Checks the half-open range from ValidFrom (inclusive) to ValidTill (exclusive). A null
        /// date or a null bound does not restrict the result. DateTime comparison uses ticks and
        /// ignores Kind, so the date must be in the same time basis as the stored bounds.
        /// </summary>
        public bool IsValidOnDate(DateTime? date)
        {
            if (date == null)
                return true;
            if (ValidFrom != null && date.Value < ValidFrom.Value)
                return false;
            // A date exactly equal to ValidTill is rejected, while one exactly equal to ValidFrom
            // passes the check above. Because of this, back-to-back ranges do not overlap.
            if (ValidTill != null && date.Value >= ValidTill.Value)
                return false;
            return true;
        }

        private string _communicationStatus;

        /// <summary>
        /// CommunicationStatus is resolved by name from this field, so it is notified before the
        /// name itself.
        /// </summary>
        public string CommunicationStatusName
        {
            get { return _communicationStatus; }
            set
            {
                if (string.Equals(_communicationStatus, value))
                    return;
                _communicationStatus = value;
                NotifyOfPropertyChange(() => CommunicationStatus);
                NotifyOfPropertyChange(() => CommunicationStatusName);
            }
        }

        [JsonIgnore]
        public BestmixProductCommunicationStatus CommunicationStatus =>
            BestmixProductCommunicationStatus.GetByName(CommunicationStatusName);

        private bool _blockedRecipe;

        public bool BlockedRecipe
        {
            get { return _blockedRecipe; }
            set
            {
                if (_blockedRecipe == value)
                    return;
                _blockedRecipe = value;
                NotifyOfPropertyChange(() => BlockedRecipe);
            }
        }

        /// <summary>
        /// Both composition-state names are constants set to the Fixed state and never change for a
        /// list product.
        /// </summary>
        [JsonIgnore] public string CompositionStateName => BestmixFormulaCompositionState.Fixed.Name;

        [JsonIgnore] public string CompositionStateIncName => BestmixFormulaCompositionState.Fixed.Name;

        private int? _articleId;

        /// <summary>
        /// Article, ArticleCode and ArticleDescription all derive from this id and are notified
        /// before it.
        /// </summary>
        public int? ArticleId
        {
            get { return _articleId; }
            set
            {
                if (_articleId == value)
                    return;
                _articleId = value;
                NotifyOfPropertyChange(() => Article);
                NotifyOfPropertyChange(() => ArticleCode);
                NotifyOfPropertyChange(() => ArticleDescription);
                NotifyOfPropertyChange(() => ArticleId);
            }
        }

        [JsonIgnore] public ListArticle Article => GetListObject<ListArticle>(ArticleId, true);
        [JsonIgnore] public string ArticleCode => Article?.Code;
        /// <summary>
        /// Null when the article does not resolve or has no description. Otherwise it is the string
        /// form of the Description object.
        /// </summary>
        [JsonIgnore] public string ArticleDescription => Article?.Description?.ToString();

        private string _approvalStatus;

        /// <summary>
        /// ApprovalStatus is looked up from this name on each read.
        /// </summary>
        public string ApprovalStatusName
        {
            get { return _approvalStatus; }
            set
            {
                if (string.Equals(_approvalStatus, value))
                    return;
                _approvalStatus = value;
                NotifyOfPropertyChange(() => ApprovalStatus);
                NotifyOfPropertyChange(() => ApprovalStatusName);
            }
        }

        [JsonIgnore]
        public BestmixApprovalStatus ApprovalStatus =>
            BestmixApprovalStatus.GetByName(ApprovalStatusName);

        /// <summary>
        /// Uses the same scaling as VisualInclusionRate. Both are notified together by the
        /// InclusionRate setter.
        /// </summary>
        [JsonIgnore] public double? InclusionRateForOverview => InclusionRate * 100;

        private bool pushPullData;

        /// <summary>
        /// A plain flag with no dependents. Its backing field follows a different naming style from
        /// the other fields.
        /// </summary>
        public bool HasPushPullData
        {
            get { return pushPullData; }
            set
            {
                if (pushPullData == value)
                    return;
                pushPullData = value;
                NotifyOfPropertyChange(() => HasPushPullData);
            }
        }

        private int? _statusId;

        /// <summary>
        /// Status and ListViewDisplayValue read this id, so both are notified when it changes.
        /// </summary>
        public int? StatusId
        {
            get { return _statusId; }
            set
            {
                if (_statusId == value)
                    return;
                _statusId = value;
                NotifyOfPropertyChange(() => Status);
                NotifyOfPropertyChange(() => ListViewDisplayValue);
                NotifyOfPropertyChange(() => StatusId);
            }
        }

        [JsonIgnore] public ListStatus Status => GetListObject<ListStatus>(StatusId, true);

        private double? _visualTotalPriceOnProduct;

        /// <summary>
        /// Stored as its own value rather than derived from TotalPriceOnProduct. Setting one does
        /// not update or notify the other.
        /// </summary>
        public double? VisualTotalPriceOnProduct
        {
            get { return _visualTotalPriceOnProduct; }
            set
            {
                if (_visualTotalPriceOnProduct == value)
                    return;
                _visualTotalPriceOnProduct = value;
                NotifyOfPropertyChange(() => VisualTotalPriceOnProduct);
            }
        }

        private int? _allergenPortionId;
        /// <summary>
        /// AllergenPortion is resolved from this nullable id through GetListObject on each read.
        /// </summary>
        public int? AllergenPortionId
        {
            get { return _allergenPortionId; }
            set
            {
                if (_allergenPortionId == value)
                    return;
                _allergenPortionId = value;
                NotifyOfPropertyChange(() => AllergenPortion);
                NotifyOfPropertyChange(() => AllergenPortionId);
            }
        }

        [JsonIgnore] public ListPortion AllergenPortion => GetListObject<ListPortion>(AllergenPortionId, true);

        private double? _scrap;
        /// <summary>
        /// VisualScrap scales this value, so it is notified before Scrap itself.
        /// </summary>
        public double? Scrap
        {
            get { return _scrap; }
            set
            {
                if (_scrap == value)
                    return;
                _scrap = value;
                NotifyOfPropertyChange(() => VisualScrap);
                NotifyOfPropertyChange(() => Scrap);
            }
        }
        /// <summary>
        /// Scales the stored fraction by 100, so 0.05 becomes 5. A null Scrap stays null.
        /// </summary>
        [JsonIgnore]
        public double? VisualScrap => Scrap * 100;
    }
}
