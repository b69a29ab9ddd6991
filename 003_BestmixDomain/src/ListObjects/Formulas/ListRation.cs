/*
 * ListRation is the list-level record of a ration formula. It holds the ids, codes and settings a
 * list or grid shows, and computes display strings, keys and related lookups from them. Each
 * setter compares the new value with its backing field and returns early when they are equal.
 * Otherwise it stores the value and raises change notifications for itself and for every computed
 * property that reads it. Computed properties are marked JsonIgnore and rebuilt on each read, so
 * serialization writes only the settable values, minus the two copy-description texts, which are
 * also ignored.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Newtonsoft.Json;
using System.Linq;
using Norrorel.Framework.Extensions;

namespace Bestmix.Domain.ListObjects.Formulas
{
    /// <summary>
    /// Sealed list object for Ration. Code, FolderId and DescriptionOrNoDescription are used below
    /// but not declared here; they come from the base class. Related entities such as site,
    /// customer and status are looked up by id through GetListObject, never stored as objects.
    /// </summary>
    public sealed class ListRation : ListObjectWithCodeDescFolder<Ration>, IHasDomainSubType<BestmixRationSubType>, IListFormula, Norrorel.Framework.DomainObjectInterfaces.IHasPermissionVersion, IHasSite, IHasCustomer, IHasStatus, IHasAnimalType, IHasCopyDescriptions
    {
        /// <summary>
        /// Backing fields for the notifying properties below; no member writes them except the
        /// matching setter and the constructor.
        /// </summary>
        private string domainSubTypeName;
        private int customerId;
        private int? reportCustomerId;
        private int siteId;
        private int version;
        private int? templateId;
        private bool activeVersion;
        private bool ignoreStatusPermissions;
        private MultiLanguageTextDto versionInformation;
        private string locationCode;
        private string animalGroupCode;
        private int animalTypeId;
        private int? livestockStageId;
        private int? formulaIngredientPricelistId;
        private double? batchWeight;
        private int? referenceNutrientId;
        private double? referenceNutrientValue;
        private bool optimizeMinPricePerRefNutr;
        private string modelAnimalGroupName;
        private int? sequence;
        private double? addedCost;
        private double? productionCost;
        private double? margin;
        private bool autocorrectHighestAmount;
        private bool formulateAsConcentrate;
        private double? totalWeight;
        private string evaporationMethodName;
        private double? evaporation;
        private double? evaporationTill;
        private string descriptionTextForCopy;
        private string extendedDescriptionTextForCopy;
        private int? statusId;

        /// <summary>
        /// Before this assignment the field is null, so the ordinal comparison fails and the
        /// default is stored. EvaporationMethod can then be resolved for a freshly created row.
        /// </summary>
        public ListRation()
        {
            EvaporationMethodName = BestmixFormulaEvaporationMethod.NoEvaporation.Name;
        }
        
        /// <summary>
        /// Null when Formula.UseRecipeVersions is off. For example, Version 3 with versions
        /// disabled yields null, which in turn makes VersionAbbreviation empty.
        /// </summary>
        [JsonIgnore]
        public int? DisplayVersion => Formula.UseRecipeVersions ? Version : (int?)null;

        /// <summary>
        /// Built from Code, SiteId, CustomerId and Version. The setters of the last three raise
        /// DomainKey so bound views refresh when the key changes.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code, SiteId, CustomerId, Version);

        /// <summary>
        /// Combines folder, site, customer, animal type and template. The SiteId, CustomerId,
        /// AnimalTypeId and TemplateId setters all notify SecurityKey for this reason.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId, SiteId, CustomerId, AnimalTypeId, TemplateId);

        /// <summary>
        /// Starts with its own " - " separator so it can be appended straight after the
        /// description. With versions on and Version 2 it reads " - &lt;translated Version&gt; 2".
        /// </summary>
        [JsonIgnore]
        public string VersionDisplayValue => Formula.UseRecipeVersions ? $" - {NorrorelTranslateToken.Field_Version.TokenTranslatedValue} {Version}" : string.Empty;

        /// <summary>
        /// The customer part is left out when CustomerId is -1. Site and customer are
        /// null-conditional, so a failed lookup leaves an empty name instead of throwing. For
        /// example, code R1, description Pig, versions off, site Main and customer -1 gives "R1 -
        /// Pig - &lt;Site&gt; Main".
        /// </summary>
        [JsonIgnore]
        public override string DisplayValue => Code + " - " + DescriptionOrNoDescription + VersionDisplayValue + " - " + BestmixToken.Field_Site.TokenTranslatedValue + " " + Site?.DescriptionOrNoDescription + (CustomerId == -1 ? "" : " - " + BestmixToken.Field_Customer.TokenTranslatedValue + " " + Customer?.DescriptionOrNoDescription);

        [JsonIgnore]
        public override string ListViewDisplayValue
        {
            get
            {
                // retval is the empty string used as the Join separator. The pieces are therefore
                // concatenated directly, and each piece carries its own " - ", " | " or
                // parentheses. For example, R1, Pig, versions on with Version 2, site Main and
                // customer Farm gives "R1 - Pig - <abbr>2 | Main (Farm)".
                var retval = string.Empty;

                return string.Join(retval, new[]
                {
                    Code + " - " + DescriptionOrNoDescription,
                    Formula.UseRecipeVersions ? $" - {BestmixToken.Field_VersionAbbreviation.TokenTranslatedValue}{Version}" : string.Empty,
                    " | " + Site?.DescriptionOrNoDescription,
                    (CustomerId == -1 ? "" : " (" + Customer?.DescriptionOrNoDescription + ")")

                });
            }
        }
        

        /// <summary>
        /// Ordinal comparison, so names differing only in case count as a change. Changing the name
        /// notifies every property derived from the subtype.
        /// </summary>
        public string DomainSubTypeName
        {
            get => domainSubTypeName;
            set
            {
                if (string.Equals(domainSubTypeName, value, StringComparison.Ordinal))
                    return;
                domainSubTypeName = value;
                NotifyOfPropertyChange(nameof(DomainSubType));
                NotifyOfPropertyChange(nameof(DomainSubTypeShort));
                NotifyOfPropertyChange(nameof(HasAbsoluteComposition));
                NotifyOfPropertyChange(nameof(IsPercentual));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Resolved from the name on every read rather than cached.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

        /// <summary>
        /// Any name other than the percentual one, including null, shows the Absolute label.
        /// </summary>
        [JsonIgnore]
        public string DomainSubTypeShort => DomainSubTypeName == BestmixRationSubType.PercentualRation.Name ? BestmixToken.UiLabel_Percentual.TokenTranslatedValue : BestmixToken.UiLabel_Absolute.TokenTranslatedValue;

        /// <summary>
        /// CustomerId -1 is treated as general: no customer appears in the displays, and the
        /// permission version is General. The setter notifies every display, key and permission
        /// property that reads it.
        /// </summary>
        public int CustomerId
        {
            get => customerId;
            set
            {
                if (customerId == value)
                    return;
                customerId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(ListViewDisplayValue));
                NotifyOfPropertyChange(nameof(Customer));
                NotifyOfPropertyChange(nameof(CustomerForReport));
                NotifyOfPropertyChange(nameof(CustomerPermissionVersionName));
                NotifyOfPropertyChange(nameof(CustomerPermissionVersion));
                NotifyOfPropertyChange(nameof(PermissionVersionName));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public ListCustomer Customer => GetListObject<ListCustomer>(CustomerId, true);

        /// <summary>
        /// Also notifies CustomerForReport, because that property prefers the report customer over
        /// the regular one.
        /// </summary>
        public int? ReportCustomerId
        {
            get => reportCustomerId;
            set
            {
                if (reportCustomerId == value)
                    return;
                reportCustomerId = value;
                NotifyOfPropertyChange(nameof(ReportCustomer));
                NotifyOfPropertyChange(nameof(CustomerForReport));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public ListCustomer ReportCustomer => GetListObject<ListCustomer>(ReportCustomerId, true);

        /// <summary>
        /// Falls back to the regular Customer when ReportCustomer resolves to null, for example
        /// when ReportCustomerId is null. The chosen customer is then passed through
        /// DomainReportHelper.
        /// </summary>
        [JsonIgnore]
        public ListCustomer CustomerForReport => DomainReportHelper.GetCustomerForReport(ReportCustomer ?? Customer);

        public int SiteId
        {
            get => siteId;
            set
            {
                if (siteId == value)
                    return;
                siteId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(Site));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(ListViewDisplayValue));
                NotifyOfPropertyChange(nameof(SiteDescription));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public ListSite Site => GetListObject<ListSite>(SiteId, true);

        /// <summary>
        /// Returns an empty string instead of null when the site lookup finds nothing, so callers
        /// can concatenate it directly.
        /// </summary>
        [JsonIgnore]
        public string SiteDescription => Site?.DescriptionOrNoDescription ?? "";
        
        /// <summary>
        /// Read from GetTypedId on each access; it has no setter or notification.
        /// </summary>
        [JsonIgnore]
        public string MaterialTypeName => GetTypedId().DomainTypeName;

        /// <summary>
        /// Notifies both version display forms and DomainKey. A change to Formula.UseRecipeVersions
        /// raises nothing here, so version displays only refresh on other notifications.
        /// </summary>
        public int Version
        {
            get => version;
            set
            {
                if (version == value)
                    return;
                version = value;
                NotifyOfPropertyChange(nameof(DisplayVersion));
                NotifyOfPropertyChange(nameof(VersionAbbreviation));
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(VersionDisplayValue));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(ListViewDisplayValue));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Token and number are joined with no space. With versions on and Version 4 this gives
        /// "&lt;abbr&gt;4"; with versions off it is empty.
        /// </summary>
        [JsonIgnore]
        public string VersionAbbreviation => DisplayVersion.HasValue ? $"{BestmixToken.Field_VersionAbbreviation.TokenTranslatedValue}{DisplayVersion}" : string.Empty;

        /// <summary>
        /// Part of SecurityKey, so the setter notifies it alongside the template lookup.
        /// </summary>
        public int? TemplateId
        {
            get => templateId;
            set
            {
                if (templateId == value)
                    return;
                templateId = value;
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(RationTemplate));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public ListRationTemplate RationTemplate => GetListObject<ListRationTemplate>(TemplateId, true);

        /// <summary>
        /// Plain flag; no derived property reads it, so only its own change is raised.
        /// </summary>
        public bool ActiveVersion
        {
            get => activeVersion;
            set
            {
                if (activeVersion == value)
                    return;
                activeVersion = value;
                NotifyOfPropertyChange();
            }
        }

        public bool IgnoreStatusPermissions
        {
            get => ignoreStatusPermissions;
            set
            {
                if (ignoreStatusPermissions == value)
                    return;
                ignoreStatusPermissions = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Uses object.Equals, so whether two distinct text objects count as equal depends on
        /// MultiLanguageTextDto. The setter also refreshes the text shown for the current data
        /// language.
        /// </summary>
        public MultiLanguageTextDto VersionInformation
        {
            get => versionInformation;
            set
            {
                if (Equals(versionInformation, value))
                    return;
                versionInformation = value;
                NotifyOfPropertyChange(nameof(VersionInformationText));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Null when no version information is set.
        /// </summary>
        [JsonIgnore]
        public string VersionInformationText => VersionInformation?.GetCurrentDataLanguageText();

        public string LocationCode
        {
            get => locationCode;
            set
            {
                if (string.Equals(locationCode, value, StringComparison.Ordinal))
                    return;
                locationCode = value;
                NotifyOfPropertyChange();
            }
        }

        public string AnimalGroupCode
        {
            get => animalGroupCode;
            set
            {
                if (string.Equals(animalGroupCode, value, StringComparison.Ordinal))
                    return;
                animalGroupCode = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Feeds SecurityKey as well as the animal type lookup.
        /// </summary>
        public int AnimalTypeId
        {
            get => animalTypeId;
            set
            {
                if (animalTypeId == value)
                    return;
                animalTypeId = value;
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(AnimalType));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public ListAnimalType AnimalType => GetListObject<ListAnimalType>(AnimalTypeId, true);

        /// <summary>
        /// Nullable id; a null id is still passed to GetListObject by LivestockStage.
        /// </summary>
        public int? LivestockStageId
        {
            get => livestockStageId;
            set
            {
                if (livestockStageId == value)
                    return;
                livestockStageId = value;
                NotifyOfPropertyChange(nameof(LivestockStage));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public ListLivestockStage LivestockStage => GetListObject<ListLivestockStage>(LivestockStageId, true);

        public int? FormulaIngredientPricelistId
        {
            get => formulaIngredientPricelistId;
            set
            {
                if (formulaIngredientPricelistId == value)
                    return;
                formulaIngredientPricelistId = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Nullable.Equals treats two nulls as equal and null against a number as a change. The
        /// other nullable doubles below use the same rule.
        /// </summary>
        public double? BatchWeight
        {
            get => batchWeight;
            set
            {
                if (Nullable.Equals(batchWeight, value))
                    return;
                batchWeight = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Constant false with no setter; list rations never report a historical price.
        /// </summary>
        [JsonIgnore]
        public bool HasHistoricalPrice => false;
        
        /// <summary>
        /// The setter refreshes ReferenceNutrient, which is looked up from this id.
        /// </summary>
        public int? ReferenceNutrientId
        {
            get => referenceNutrientId;
            set
            {
                if (referenceNutrientId == value)
                    return;
                referenceNutrientId = value;
                NotifyOfPropertyChange(nameof(ReferenceNutrient));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public ListNutrient ReferenceNutrient => GetListObject<ListNutrient>(ReferenceNutrientId, true);

        public double? ReferenceNutrientValue
        {
            get => referenceNutrientValue;
            set
            {
                if (Nullable.Equals(referenceNutrientValue, value))
                    return;
                referenceNutrientValue = value;
                NotifyOfPropertyChange();
            }
        }

        public bool OptimizeMinPricePerRefNutr
        {
            get => optimizeMinPricePerRefNutr;
            set
            {
                if (optimizeMinPricePerRefNutr == value)
                    return;
                optimizeMinPricePerRefNutr = value;
                NotifyOfPropertyChange();
            }
        }

        public string ModelAnimalGroupName
        {
            get => modelAnimalGroupName;
            set
            {
                if (string.Equals(modelAnimalGroupName, value, StringComparison.Ordinal))
                    return;
                modelAnimalGroupName = value;
                NotifyOfPropertyChange();
            }
        }

        public int? Sequence
        {
            get => sequence;
            set
            {
                if (sequence == value)
                    return;
                sequence = value;
                NotifyOfPropertyChange();
            }
        }

        public double? AddedCost
        {
            get => addedCost;
            set
            {
                if (Nullable.Equals(addedCost, value))
                    return;
                addedCost = value;
                NotifyOfPropertyChange();
            }
        }

        public double? ProductionCost
        {
            get => productionCost;
            set
            {
                if (Nullable.Equals(productionCost, value))
                    return;
                productionCost = value;
                NotifyOfPropertyChange();
            }
        }

        public double? Margin
        {
            get => margin;
            set
            {
                if (Nullable.Equals(margin, value))
                    return;
                margin = value;
                NotifyOfPropertyChange();
            }
        }

        public bool AutocorrectHighestAmount
        {
            get => autocorrectHighestAmount;
            set
            {
                if (autocorrectHighestAmount == value)
                    return;
                autocorrectHighestAmount = value;
                NotifyOfPropertyChange();
            }
        }

        public bool FormulateAsConcentrate
        {
            get => formulateAsConcentrate;
            set
            {
                if (formulateAsConcentrate == value)
                    return;
                formulateAsConcentrate = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Notifies HasAbsoluteComposition because, for percutual rations, that result depends on
        /// whether a total weight is present.
        /// </summary>
        public double? TotalWeight
        {
            get => totalWeight;
            set
            {
                if (Nullable.Equals(totalWeight, value))
                    return;
                totalWeight = value;
                NotifyOfPropertyChange(nameof(HasAbsoluteComposition));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Ordinal comparison. The setter refreshes EvaporationMethod, which is resolved from this
        /// name.
        /// </summary>
        public string EvaporationMethodName
        {
            get => evaporationMethodName;
            set
            {
                if (string.Equals(evaporationMethodName, value, StringComparison.Ordinal))
                    return;
                evaporationMethodName = value;
                NotifyOfPropertyChange(nameof(EvaporationMethod));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Looked up by name on each read; the constructor's default makes the initial value
        /// NoEvaporation.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaEvaporationMethod EvaporationMethod => BestmixFormulaEvaporationMethod.GetByName(EvaporationMethodName);

        public double? Evaporation
        {
            get => evaporation;
            set
            {
                if (Nullable.Equals(evaporation, value))
                    return;
                evaporation = value;
                NotifyOfPropertyChange();
            }
        }

        public double? EvaporationTill
        {
            get => evaporationTill;
            set
            {
                if (Nullable.Equals(evaporationTill, value))
                    return;
                evaporationTill = value;
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public bool HasAbsoluteComposition
        {
            // Absolute always yields true. Percentual with TotalWeight 1000 yields true,
            // percentual with a null weight yields false, and any other or null subtype name
            // yields false.
            get
            {
                // The percentual versions have an absolute composition when the total weight is filled in.
                if (DomainSubTypeName == BestmixRationSubType.AbsoluteRation.Name)
                {
                    return true;
                }
                return DomainSubTypeName == BestmixRationSubType.PercentualRation.Name && TotalWeight.HasValue;
            }
        }

        /// <summary>
        /// Same name comparison as DomainSubTypeShort; a null name is not percentual.
        /// </summary>
        [JsonIgnore]
        public bool IsPercentual => DomainSubTypeName == BestmixRationSubType.PercentualRation.Name;

        /// <summary>
        /// Maps CustomerId 0 to null, -1 to General, and any other value, including other
        /// negatives, to Customer.
        /// </summary>
        [JsonIgnore]
        public string CustomerPermissionVersionName => CustomerId == 0 ? null : CustomerId == -1 ? HasCustomerPermissionVersion.General.Name : HasCustomerPermissionVersion.Customer.Name;

        /// <summary>
        /// Resolves the enumeration from the name above, so it changes only when CustomerId
        /// changes.
        /// </summary>
        [JsonIgnore]
        public HasCustomerPermissionVersion CustomerPermissionVersion => HasCustomerPermissionVersion.GetByName(CustomerPermissionVersionName);

        /// <summary>
        /// Mirrors the customer permission name; the CustomerId setter therefore notifies all three
        /// permission properties.
        /// </summary>
        [JsonIgnore]
        public string PermissionVersionName => CustomerPermissionVersionName;

        /// <summary>
        /// Excluded from JSON, so this text lives only in memory for copy operations and is lost on
        /// serialization.
        /// </summary>
        [JsonIgnore]
        public string DescriptionTextForCopy
        {
            get => descriptionTextForCopy;
            set
            {
                if (string.Equals(descriptionTextForCopy, value, StringComparison.Ordinal))
                    return;
                descriptionTextForCopy = value;

                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Same as DescriptionTextForCopy: ordinal check, not serialized, and it notifies only
        /// itself.
        /// </summary>
        [JsonIgnore]
        public string ExtendedDescriptionTextForCopy
        {
            get => extendedDescriptionTextForCopy;
            set
            {
                if (string.Equals(extendedDescriptionTextForCopy, value, StringComparison.Ordinal))
                    return;
                extendedDescriptionTextForCopy = value;

                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// The setter also refreshes Status, which is resolved from this id through GetListObject.
        /// </summary>
        public int? StatusId
        {
            get => statusId;
            set
            {
                if (statusId == value)
                    return;
                statusId = value;
                NotifyOfPropertyChange(nameof(Status));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public ListStatus Status => GetListObject<ListStatus>(StatusId, true);
    }
}
