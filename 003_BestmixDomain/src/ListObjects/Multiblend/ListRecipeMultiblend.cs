/*
 * Represents a multiblend recipe project in list form, identified by code plus customer and
 * secured by folder, customer and project template. A customer id of -1 stands for a general
 * project with no customer, and both labels drop their customer part in that case. The customer id
 * also drives the permission version name, so its setter announces many derived properties. Type
 * and sub-type are stored as name strings, and typed values are resolved from them on each read.
 * Related items such as template, forecast list, customers and site are looked up from their ids
 * each time they are read.
 */
namespace Bestmix.Domain.ListObjects.Multiblend
{
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes;
    using Norrorel.Framework.Attributes.DomainPropertyAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;
    using Bestmix.Domain.NorrorelEnums;
    using Norrorel.Framework.Core;
    using Bestmix.Domain.DomainObjectInterfaces;
    using Bestmix.Domain.DomainObjects.Multiblend;
    using Bestmix.Domain.Helpers;
    using Bestmix.Domain.ListObjects.Formulas;
    using Bestmix.Domain.TranslateTokens;
    using Newtonsoft.Json;

    public sealed class ListRecipeMultiblend : ListObjectWithCodeDescFolder<RecipeMultiblend>, IListFormulaProject, IHasCustomer, IHasReportCustomer, Norrorel.Framework.DomainObjectInterfaces.IHasPermissionVersion, IHasDomainSubType<BestmixFormulaProjectType>
    {
        /// <summary>
        /// Nullable ids mean the link is optional; a null id is passed to GetListObject on lookup.
        /// </summary>
        private int? projectTemplateId;
        private int? forecastListId;
        private string locationCode;
        private string animalGroupCode;
        private int? animalTypeId;
        private int? ingredientPricelistId;
        private double? batchWeight;
        private int customerId;
        private int? reportCustomerId;
        private string domainSubTypeName;
        private string projectTypeName;
        private int? siteId;
        
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code, CustomerId);
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId, CustomerId, ProjectTemplateId);

        [JsonIgnore]
        public override string DisplayValue => Code + " - " + DescriptionOrNoDescription +
                                               (CustomerId == -1
                                                   ? ""
                                                   : " - " + BestmixToken.Field_Customer.TokenTranslatedValue + " " + Customer?.DescriptionOrNoDescription);

        [JsonIgnore]
        public override string ListViewDisplayValue => Code + " - " + DescriptionOrNoDescription +
                                                       (CustomerId == -1
                                                           ? ""
                                                           : " (" + Customer?.DescriptionOrNoDescription + ")");

        public int? ProjectTemplateId { get => this.projectTemplateId;
            set
            {
                // Equality guard: an unchanged template id raises no notifications.
                if (this.projectTemplateId != value)
                {
                    this.projectTemplateId = value;
                    this.NotifyOfPropertyChange("SecurityKey");
                    this.NotifyOfPropertyChange(nameof (RecipeProjectTemplate));
                    this.NotifyOfPropertyChange(nameof (ProjectTemplateId));
                }
            }
        }
        [JsonIgnore]
        public ListRecipeProjectTemplate RecipeProjectTemplate => this.GetListObject<ListRecipeProjectTemplate>(this.ProjectTemplateId);
        public int? ForecastListId { get => this.forecastListId;
            set
            {
                if (this.forecastListId != value)
                {
                    this.forecastListId = value;
                    this.NotifyOfPropertyChange(nameof (ForecastList));
                    this.NotifyOfPropertyChange(nameof (ForecastListId));
                }
            }
        }
        [JsonIgnore]
        public ListForecastList ForecastList => this.GetListObject<ListForecastList>(this.ForecastListId);
        public string LocationCode { get => this.locationCode;
            set
            {
                // Plain values without derived properties announce only themselves.
                if (this.locationCode != value)
                {
                    this.locationCode = value;
                    this.NotifyOfPropertyChange(nameof (LocationCode));
                }
            }
        }
        public string AnimalGroupCode { get => this.animalGroupCode;
            set
            {
                if (this.animalGroupCode != value)
                {
                    this.animalGroupCode = value;
                    this.NotifyOfPropertyChange(nameof (AnimalGroupCode));
                }
            }
        }
        public int? AnimalTypeId { get => this.animalTypeId;
            set
            {
                if (this.animalTypeId != value)
                {
                    this.animalTypeId = value;
                    this.NotifyOfPropertyChange(nameof (AnimalTypeId));
                }
            }
        }
        public int? IngredientPricelistId { get => this.ingredientPricelistId;
            set
            {
                if (this.ingredientPricelistId != value)
                {
                    this.ingredientPricelistId = value;
                    this.NotifyOfPropertyChange(nameof (IngredientPricelistId));
                }
            }
        }
        public double? BatchWeight { get => this.batchWeight;
            set
            {
                if (this.batchWeight != value)
                {
                    this.batchWeight = value;
                    this.NotifyOfPropertyChange(nameof (BatchWeight));
                }
            }
        }
        public int CustomerId { get => this.customerId;
            set
            {
                // Every property that reads CustomerId is announced here, including the labels,
                // the security scope and the three permission-version properties, so none go stale
                // after a customer change.
                if (this.customerId != value)
                {
                    this.customerId = value;
                    this.NotifyOfPropertyChange(nameof (DomainKey));
                    this.NotifyOfPropertyChange("SecurityKey");
                    this.NotifyOfPropertyChange(nameof (DisplayValue));
                    this.NotifyOfPropertyChange(nameof (ListViewDisplayValue));
                    this.NotifyOfPropertyChange(nameof (Customer));
                    this.NotifyOfPropertyChange(nameof (CustomerDescription));
                    this.NotifyOfPropertyChange(nameof (CustomerForReport));
                    this.NotifyOfPropertyChange(nameof (CustomerPermissionVersionName));
                    this.NotifyOfPropertyChange(nameof (CustomerPermissionVersion));
                    this.NotifyOfPropertyChange(nameof (PermissionVersionName));
                    this.NotifyOfPropertyChange(nameof (CustomerId));
                }
            }
        }
        [JsonIgnore]
        public ListCustomer Customer => this.GetListObject<ListCustomer>(this.CustomerId);
        [JsonIgnore]
        public string CustomerDescription => this.CustomerId != -1 ? this.Customer?.DescriptionOrNoDescription ?? "" : "";
        public int? ReportCustomerId { get => this.reportCustomerId;
            set
            {
                // The report customer overrides the main customer for reporting, so
                // CustomerForReport is announced along with it.
                if (this.reportCustomerId != value)
                {
                    this.reportCustomerId = value;
                    this.NotifyOfPropertyChange(nameof (ReportCustomer));
                    this.NotifyOfPropertyChange(nameof (CustomerForReport));
                    this.NotifyOfPropertyChange(nameof (ReportCustomerId));
                }
            }
        }
        [JsonIgnore]
        public ListCustomer ReportCustomer => this.GetListObject<ListCustomer>(this.ReportCustomerId);
        [JsonIgnore]
        public ListCustomer CustomerForReport => DomainReportHelper.GetCustomerForReport(this.ReportCustomer ?? this.Customer);

        [EnumNameField(nameof (DomainSubType))]
        [FieldToken(nameof (BestmixToken.Field_Type))]
        public string DomainSubTypeName { get => this.domainSubTypeName;
            set
            {
                // Returns early when the name is unchanged; otherwise stores it and announces the
                // typed sub-type derived from it.
                if (!(this.domainSubTypeName != value))
                    return;
                this.domainSubTypeName = value;
                this.NotifyOfPropertyChange(nameof (DomainSubType));
                this.NotifyOfPropertyChange(nameof (DomainSubTypeName));
            }
        }
        [JsonIgnore]
        public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(this.DomainSubTypeName);
        [JsonIgnore]
        public string CustomerPermissionVersionName => this.CustomerId != 0 && this.CustomerId != -1 ? NorrorelEnums.PermissionVersions.HasCustomerPermissionVersion.Customer.Name : (this.CustomerId == -1 ? NorrorelEnums.PermissionVersions.HasCustomerPermissionVersion.General.Name : null);
        [JsonIgnore]
        public NorrorelEnums.PermissionVersions.HasCustomerPermissionVersion CustomerPermissionVersion => NorrorelEnums.PermissionVersions.HasCustomerPermissionVersion.GetByName(this.CustomerPermissionVersionName);
        [JsonIgnore]
        public string PermissionVersionName => this.CustomerPermissionVersionName;

        [EnumNameField(nameof (ProjectType))]
        public string ProjectTypeName { get => this.projectTypeName;
            set
            {
                // Same early-return guard as the sub-type name; the typed ProjectType is announced
                // with the name.
                if (!(this.projectTypeName != value))
                    return;
                this.projectTypeName = value;
                this.NotifyOfPropertyChange(nameof (ProjectType));
                this.NotifyOfPropertyChange(nameof (ProjectTypeName));
            }
        }
        [JsonIgnore]
        public BestmixFormulaProjectSpecificType ProjectType => BestmixFormulaProjectSpecificType.GetByName(this.ProjectTypeName);
        
        public int? SiteId { get => this.siteId;
            set
            {
                // Site is optional and only feeds the resolved Site, so nothing else is announced.
                if (this.siteId != value)
                {
                    this.siteId = value;
                    this.NotifyOfPropertyChange(nameof (Site));
                    this.NotifyOfPropertyChange(nameof (SiteId));
                }
            }
        }
        [JsonIgnore]
        public ListSite Site => this.GetListObject<ListSite>(this.SiteId);
    }
}
