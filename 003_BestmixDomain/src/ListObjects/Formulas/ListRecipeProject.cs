/*
 * Represents a recipe project as a list row that adds customer, report customer, template, site
 * and type fields to the code, description and folder base. Related objects are not stored: each
 * is looked up by id through GetListObject when read. Setters therefore only store the id and
 * report the names of the derived properties that depend on it. CustomerId carries the most
 * weight, because it feeds the domain key and the security key, decides the display texts and
 * selects the permission version. A CustomerId of -1 marks a general project, and 0 gives no
 * permission version.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects.Formulas
{
    public sealed class ListRecipeProject : ListObjectWithCodeDescFolder<RecipeProject>, IHasDomainSubType<BestmixFormulaProjectType>, IHasProjectType, IListFormulaProject, IHasCustomer, IHasReportCustomer, IHasPermissionVersion, IHasCustomerIdDescription
    {
        /// <summary>
        /// Code and CustomerId both feed the key, which is why the CustomerId setter notifies
        /// DomainKey.
        /// </summary>
        [JsonIgnore] public override string DomainKey => CreateDomainKey(Code, CustomerId);

        /// <summary>
        /// Folder, customer and template all feed the security key, so both the CustomerId and
        /// ProjectTemplateId setters notify SecurityKey.
        /// </summary>
        [JsonIgnore] public override string SecurityKey => CreateSecurityKey(FolderId, CustomerId, ProjectTemplateId);

        /// <summary>
        /// A CustomerId of -1 drops the customer suffix, so code P1 with description Pig gives "P1
        /// - Pig". Any other id appends " - ", the translated customer label and the customer
        /// description. That last part is empty when Customer is null.
        /// </summary>
        [JsonIgnore]
        public override string DisplayValue =>
            Code + " - " + DescriptionOrNoDescription + (CustomerId == -1 ? "" : " - " + BestmixToken.Field_Customer.TokenTranslatedValue + " " + Customer?.DescriptionOrNoDescription);

        /// <summary>
        /// Follows the same -1 rule as DisplayValue, but puts the customer description in
        /// parentheses with no label, e.g. "P1 - Pig (Farm)".
        /// </summary>
        [JsonIgnore]
        public override string ListViewDisplayValue =>
            Code + " - " + DescriptionOrNoDescription + (CustomerId == -1 ? "" : " (" + Customer?.DescriptionOrNoDescription + ")");

        #region Properties

        private int? _projectTemplateId;

        public int? ProjectTemplateId
        {
            get => _projectTemplateId;
            set
            {
                // Unchanged assignments return early, so no dependent property is reported for
                // them; every setter in this class keeps the same guard.
                if (_projectTemplateId == value) return;
                _projectTemplateId = value;
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(RecipeProjectTemplate));
                NotifyOfPropertyChange(nameof(ProjectTemplateId));
            }
        }

        [JsonIgnore] public ListRecipeProjectTemplate RecipeProjectTemplate => GetListObject<ListRecipeProjectTemplate>(ProjectTemplateId);

        private string _locationCode;

        public string LocationCode
        {
            get => _locationCode;
            set
            {
                if (_locationCode == value) return;
                _locationCode = value;
                NotifyOfPropertyChange(nameof(LocationCode));
            }
        }

        private string _animalGroupCode;

        public string AnimalGroupCode
        {
            get => _animalGroupCode;
            set
            {
                if (_animalGroupCode == value) return;
                _animalGroupCode = value;
                NotifyOfPropertyChange(nameof(AnimalGroupCode));
            }
        }

        private int? _animalTypeId;

        public int? AnimalTypeId
        {
            get => _animalTypeId;
            set
            {
                if (_animalTypeId == value) return;
                _animalTypeId = value;
                NotifyOfPropertyChange(nameof(AnimalTypeId));
            }
        }

        private int? _ingredientPricelistId;

        public int? IngredientPricelistId
        {
            get => _ingredientPricelistId;
            set
            {
                if (_ingredientPricelistId == value) return;
                _ingredientPricelistId = value;
                NotifyOfPropertyChange(nameof(IngredientPricelistId));
            }
        }

        private double? _batchWeight;

        public double? BatchWeight
        {
            get => _batchWeight;
            set
            {
                if (_batchWeight == value) return;
                _batchWeight = value;
                NotifyOfPropertyChange(nameof(BatchWeight));
            }
        }

        private int _customerId;

        public int CustomerId
        {
            get => _customerId;
            set
            {
                // Every property here that reads CustomerId is listed below, including the
                // permission version members. A new property that reads CustomerId needs its name
                // added to this list, or it will not be reported when the customer changes.
                if (_customerId == value) return;
                _customerId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(ListViewDisplayValue));
                NotifyOfPropertyChange(nameof(Customer));
                NotifyOfPropertyChange(nameof(CustomerDescription));
                NotifyOfPropertyChange(nameof(CustomerForReport));
                NotifyOfPropertyChange(nameof(CustomerPermissionVersionName));
                NotifyOfPropertyChange(nameof(CustomerPermissionVersion));
                NotifyOfPropertyChange(nameof(PermissionVersionName));
                NotifyOfPropertyChange(nameof(CustomerId));
            }
        }

        [JsonIgnore] public ListCustomer Customer => GetListObject<ListCustomer>(CustomerId);

        /// <summary>
        /// Customer is dereferenced with ?. here, so an id that does not resolve to a customer
        /// gives an empty text.
        /// </summary>
        [JsonIgnore] public string CustomerDescription => CustomerId == -1 ? "" : Customer?.DescriptionOrNoDescription ?? "";


        private int? _reportCustomerId;

        public int? ReportCustomerId
        {
            get => _reportCustomerId;
            set
            {
                // Also reports CustomerForReport, since that property prefers this id's customer.
                if (_reportCustomerId == value) return;
                _reportCustomerId = value;
                NotifyOfPropertyChange(nameof(ReportCustomer));
                NotifyOfPropertyChange(nameof(CustomerForReport));
                NotifyOfPropertyChange(nameof(ReportCustomerId));
            }
        }

        [JsonIgnore] public ListCustomer ReportCustomer => GetListObject<ListCustomer>(ReportCustomerId);

        /// <summary>
        /// Prefers the report customer and falls back to the project customer when ReportCustomer
        /// is null. The chosen customer is then passed to DomainReportHelper.GetCustomerForReport.
        /// </summary>
        [JsonIgnore] public ListCustomer CustomerForReport => DomainReportHelper.GetCustomerForReport(ReportCustomer ?? Customer);

        #endregion

        #region DomainSubType

        private string _domainSubTypeName;

        /// <summary>
        /// EnumNameField points at DomainSubType, which NorrorelDomainSubType.GetByName resolves
        /// from this stored name on each read.
        /// </summary>
        [EnumNameField(nameof(DomainSubType))]
        [FieldToken(nameof(BestmixToken.Field_Type))]
        public string DomainSubTypeName
        {
            get => _domainSubTypeName;
            set
            {
                if (_domainSubTypeName == value) return;
                _domainSubTypeName = value;
                NotifyOfPropertyChange(nameof(DomainSubType));
                NotifyOfPropertyChange(nameof(DomainSubTypeName));
            }
        }


        [JsonIgnore]
        public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

        #endregion

        #region PermissionVersion

        [JsonIgnore]
        public string CustomerPermissionVersionName
        {
            get
            {
                // Maps CustomerId to a permission version name: 0 gives null, -1 gives the General
                // version, and any other id, e.g. 42, gives the Customer version.
                switch (CustomerId)
                {
                    case 0:
                        return null;
                    case -1:
                        return HasCustomerPermissionVersion.General.Name;
                    default:
                        return HasCustomerPermissionVersion.Customer.Name;
                }
            }
        }

        [JsonIgnore] public HasCustomerPermissionVersion CustomerPermissionVersion => HasCustomerPermissionVersion.GetByName(CustomerPermissionVersionName);

        /// <summary>
        /// Mirrors CustomerPermissionVersionName exactly, so the CustomerId setter notifies both
        /// names.
        /// </summary>
        [JsonIgnore] public string PermissionVersionName => CustomerPermissionVersionName;

        #endregion

        #region ProjectType
        private string _projectTypeName;

        [EnumNameField(nameof(ProjectType))]
        public string ProjectTypeName
        {
            get => _projectTypeName;
            set
            {
                if (_projectTypeName == value) return;
                _projectTypeName = value;
                NotifyOfPropertyChange(nameof(ProjectType));
                NotifyOfPropertyChange(nameof(ProjectTypeName));
            }
        }

        /// <summary>
        /// Resolved through BestmixFormulaProjectSpecificType, a different lookup from the one used
        /// for DomainSubTypeName.
        /// </summary>
        [JsonIgnore] public BestmixFormulaProjectSpecificType ProjectType => BestmixFormulaProjectSpecificType.GetByName(ProjectTypeName);
        #endregion

        #region Site

        private int? _siteId;

        public int? SiteId
        {
            get => _siteId;
            set
            {
                if (_siteId == value) return;
                _siteId = value;
                NotifyOfPropertyChange(nameof(Site));
                NotifyOfPropertyChange(nameof(SiteId));
            }
        }

        /// <summary>
        /// Looked up from SiteId on each read; the SiteId setter reports Site so that readers pick
        /// up the new lookup.
        /// </summary>
        [JsonIgnore] public ListSite Site => GetListObject<ListSite>(SiteId);
        #endregion

    }
}
