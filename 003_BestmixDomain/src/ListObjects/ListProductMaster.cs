/*
 * Represents one product master as a list item: a code, description and folder record tied to a
 * site and optionally a customer. It holds foreign-key ids for a template, animal type, two
 * configurations, a recipe, an article, a status and a packaging set, plus pricing, scrap and
 * batch options. Each stored id or name has a private field whose setter records the value,
 * returns early when nothing changed, and otherwise raises change notifications for every derived
 * member that reads it, ending with the property itself. Navigation members such as Customer or
 * Site resolve their ids through GetListObject on each read and are excluded from JSON, so only
 * ids and names are serialized. Keys, display strings and permission-version names are computed on
 * demand, which is why a SiteId or CustomerId change fans out to many notifications.
 */
using Norrorel.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Bestmix.Domain.DomainObjectInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using System.ComponentModel;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Bestmix.Domain.Helpers;
using Norrorel.Framework.Enums;
using Bestmix.Domain.Attributes;
using System.ComponentModel.DataAnnotations;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Bestmix.Domain.Services;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Attributes;

namespace Bestmix.Domain.ListObjects
{
    /// <summary>
    /// The class attributes register the retrieve service, a default order of folder description
    /// then code, a tiled default view, ListFolder as parent list type, the browse-combination item
    /// type and the advanced search filter used for browsing.
    /// </summary>
    [DomainObject("ListProductMaster", "NorrorelProductMaster", NorrorelDomainBaseType.Bestmix, RetrieveServiceType = typeof(ProductMasterService),
        DefaultSearchOrder = "Folder.Description ASC,Code ASC", DefaultViewType = DefaultViewSetting.Defaultview_TiledView, ParentListObjectType = typeof(ListFolder),
        BrowseCombinationItemsType = typeof(NorrorelBrowseCombinationItem),
        DefaultClientFilterOptions = DefaultClientFilterOption.ShowCustomerToUsers)]
    [ListObject("P49CEE14D-C1C1-4F2B-A58C-E7CE09A5A066")]
    [BrowseCombination(typeof(ListProductMasterAdvancedSearchFilter))]
    public sealed class ListProductMaster : ListObjectWithCodeDescFolder<Bestmix.Domain.DomainObjects.ProductMaster>, IMaterial, IListProductMaster, IHasDomainSubType<BestmixProductMasterSubType>,
        IHasSite, IHasCustomer, IHasHistoricalPrice, IHasPermissionVersion, IHasCustomerIdDescription, IHasSiteDescription, IHasArticle, IPermissionNoneAllowed, IHasScrap, ISupportPreviousSelection
    {

        /// <summary>
        /// Backing field for DomainSubTypeName; DomainSubType is looked up from it on every read
        /// rather than cached.
        /// </summary>
        private string domainSubTypeName;

        /// <summary>
        /// Built from Code, SiteId and CustomerId; the SiteId and CustomerId setters below raise
        /// its notification so bound views do not keep a stale key.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code, SiteId, CustomerId);

        /// <summary>
        /// Combines FolderId with SiteId, CustomerId, TemplateId and AnimalTypeId; each of those
        /// four setters in this class notifies SecurityKey, so a new input added here also needs a
        /// notification from its own setter.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId, SiteId, CustomerId, TemplateId, AnimalTypeId);

        /// <summary>
        /// Joins code, description, the translated site label and site description, and a
        /// CustomerId of -1 drops the whole customer segment. Example: code P1, description Feed,
        /// site North and CustomerId -1 give "P1 - Feed - &lt;site label&gt; North"; CustomerId 7
        /// for customer Farm appends " - &lt;customer label&gt; Farm". A Site or Customer that does
        /// not resolve leaves its description empty through the null-conditional reads.
        /// </summary>
        [JsonIgnore]
        public override string DisplayValue => Code + " - " + DescriptionOrNoDescription + " - " + BestmixToken.Field_Site.TokenTranslatedValue + " " + Site?.DescriptionOrNoDescription + 
            (CustomerId == -1 ? "" : " - " + BestmixToken.Field_Customer.TokenTranslatedValue + " " + Customer?.DescriptionOrNoDescription);

        /// <summary>
        /// Shorter list-view form: code P1, description Feed, site North and CustomerId 7 for
        /// customer Farm give "P1 - Feed | North (Farm)"; CustomerId -1 leaves out the
        /// parenthesized part.
        /// </summary>
        [JsonIgnore]
        public override string ListViewDisplayValue => Code + " - " + DescriptionOrNoDescription + " | " + Site?.DescriptionOrNoDescription +
            (CustomerId == -1 ? "" : " (" + Customer?.DescriptionOrNoDescription + ")");

        /// <summary>
        /// Underscore-joined form: code P1 at site code S1 with CustomerId -1 gives "P1_S1_Feed",
        /// and with customer code C2 gives "P1_S1_C2_Feed". Site, and Customer when CustomerId is
        /// not -1, are read without null checks, so they must resolve for this getter to return.
        /// </summary>
        [JsonIgnore]
        public string DisplayProductMasterDetails => string.Join("_", new[] { Code, Site.Code }) + (CustomerId == -1 ? string.Empty : "_" + Customer.Code) + "_" + DescriptionOrNoDescription;

        [Required]
        [DomainPropertyType(NorrorelDomainPropertyType.Domain)]
        [FieldToken("Field_DomainSubType")]
        [TableColumnWidth(50)]
        public string DomainSubTypeName
        {
            get => domainSubTypeName;
            set
            {
                // Ordinal comparison, so names that differ only in case count as a change and
                // raise notifications.
                if (string.Equals(domainSubTypeName, value, StringComparison.Ordinal)) return;
                domainSubTypeName = value;
                // DomainSubType is computed from this name, so it is announced together with the
                // name itself.
                NotifyOfPropertyChange(nameof(DomainSubType));
                NotifyOfPropertyChange(nameof(DomainSubTypeName));
            }
        }
        /// <summary>
        /// Resolved by name through GetByName on each read; it has no setter, so the sub-type only
        /// changes through DomainSubTypeName.
        /// </summary>
        [Required]
        [JsonIgnore]
        public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName) ;

        #region Customer

        /// <summary>
        /// Backing field for CustomerId. The getters below treat -1 as no specific customer (the
        /// general case) and 0 as unset, for which CustomerPermissionVersionName returns null.
        /// </summary>
        private int customerId;

        [ForeignKeyId(nameof(Customer), NorrorelForeignKeyDeleteAction.Ignore)]
        [DomainPropertyType(NorrorelDomainPropertyType.Domain)]
        [FieldToken("Field_Domain_Customer")]
        [ApplyToProperties("ListCustomerId")]
        [ShowCheckBox]
        [ShowCheckBoxes(false)]
        [SortOrder(1002)]
        [SetterParameters(SetValueAlways = true)]
        [FkConstraint(FkConstraintAttribute.FkType.MustBeSameSite, typeof(IHasSite), DisplayValueToken = nameof(BestmixToken.Field_Site))]
        public int CustomerId
        {
            get =>customerId;
            set
            {
                // The field is written before the comparison, so an equal value is stored again
                // but raises no notifications; the other id setters follow the same order.
                int previousValue = customerId;
                customerId = value;
                if (Equals(previousValue, value)) return;
                // Every member listed here reads CustomerId directly or through Customer,
                // including both permission-version names, so each must be notified or bound views
                // show stale text; CustomerId itself is announced last, after its dependents.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(RecipeDisplayValue));
                NotifyOfPropertyChange(nameof(ListViewDisplayValue));
                NotifyOfPropertyChange(nameof(DisplayProductMasterDetails));
                NotifyOfPropertyChange(nameof(Customer));
                NotifyOfPropertyChange(nameof(CustomerDescription));
                NotifyOfPropertyChange(nameof(CustomerForReport));
                NotifyOfPropertyChange(nameof(CustomerPermissionVersionName));
                NotifyOfPropertyChange(nameof(CustomerPermissionVersion));
                NotifyOfPropertyChange(nameof(PermissionVersionName));
                NotifyOfPropertyChange(nameof(CustomerId));
            }
        }

        /// <summary>
        /// Resolved from CustomerId through GetListObject on each read and not serialized, so
        /// CustomerId alone carries the relation.
        /// </summary>
        [JsonIgnore]
        [BmxObject(typeof(ListCustomer))]
        [DomainPropertyType(NorrorelDomainPropertyType.Object)]
        [SortOrder(1003)]
        public ListCustomer Customer => GetListObject<ListCustomer>(CustomerId);

        /// <summary>
        /// Returns an empty string rather than null both for the general customer (-1) and when
        /// Customer does not resolve.
        /// </summary>
        [JsonIgnore]
        public string CustomerDescription => CustomerId == -1 ? "" : Customer?.DescriptionOrNoDescription ?? "";

        #endregion

        #region ReportCustomer

        /// <summary>
        /// Optional separate customer for reports; while it is null or does not resolve,
        /// CustomerForReport falls back to Customer.
        /// </summary>
        private int? reportCustomerId;

        [ForeignKeyId(nameof(ReportCustomer), NorrorelForeignKeyDeleteAction.Ignore)]
        [DomainPropertyType(NorrorelDomainPropertyType.Domain)]
        [FieldToken("Field_Domain_CustomerForReport")]
        [ClientOnlyEditControl(ClientOnlyEditValue.HideWhenNoCustomer)]
        [FkConstraint(FkConstraintAttribute.FkType.MustBeSameSite, typeof(IHasSite), DisplayValueToken = nameof(BestmixToken.Field_Site))]
        public int? ReportCustomerId
        {
            get => reportCustomerId;
            set
            {
                int? previousValue = reportCustomerId;
                reportCustomerId = value;
                // Nullable.Equals treats two nulls as equal, so clearing an already empty id
                // raises nothing.
                if (Nullable.Equals(previousValue, value)) return;
                // CustomerForReport reads ReportCustomer, so both are refreshed here; the
                // CustomerId setter also refreshes CustomerForReport because the fallback reads
                // Customer.
                NotifyOfPropertyChange(nameof(ReportCustomer));
                NotifyOfPropertyChange(nameof(CustomerForReport));
                NotifyOfPropertyChange(nameof(ReportCustomerId));
            }
        }

        [JsonIgnore]
        [BmxObject(typeof(ListCustomer))]
        [DomainPropertyType(NorrorelDomainPropertyType.Object)]
        public ListCustomer ReportCustomer => GetListObject<ListCustomer>(ReportCustomerId);

        /// <summary>
        /// Picks ReportCustomer when it resolves to an object, otherwise Customer, and returns
        /// whatever DomainReportHelper.GetCustomerForReport makes of that choice. Example:
        /// ReportCustomerId null and CustomerId 7 pass customer 7 to the helper.
        /// </summary>
        [JsonIgnore]
        [DomainPropertyType(NorrorelDomainPropertyType.DeliveredObject)]
        public ListCustomer CustomerForReport => DomainReportHelper.GetCustomerForReport(ReportCustomer ?? Customer);

        #endregion

        #region Site

        /// <summary>
        /// Backing field for the required SiteId. SiteId, CustomerId, ReportCustomerId, TemplateId,
        /// both configuration ids, RecipeId and ArticleId carry a MustBeSameSite constraint against
        /// IHasSite; AnimalTypeId, StatusId and PackagingSetId do not.
        /// </summary>
        private int siteId;

        [Required]
        [ForeignKeyId(nameof(Site), NorrorelForeignKeyDeleteAction.Ignore)]
        [DomainPropertyType(NorrorelDomainPropertyType.Domain)]
        [FieldToken("Field_Domain_Site")]
        [ApplyToProperties("ListSiteId")]
        [ShowCheckBox]
        [ShowCheckBoxes(false)]
        [SortOrder(1001)]
        [SetterParameters(SetValueAlways = true)]
        [FkConstraint(FkConstraintAttribute.FkType.MustBeSameSite, typeof(IHasSite), DisplayValueToken = nameof(BestmixToken.Field_Site))]
        public int SiteId
        {
            get => siteId;
            set
            {
                int previousValue = siteId;
                siteId = value;
                if (Equals(previousValue, value)) return;
                // Notifies both keys, Site, every display string and SiteDescription before
                // announcing SiteId itself.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(Site));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(RecipeDisplayValue));
                NotifyOfPropertyChange(nameof(ListViewDisplayValue));
                NotifyOfPropertyChange(nameof(DisplayProductMasterDetails));
                NotifyOfPropertyChange(nameof(SiteDescription));
                NotifyOfPropertyChange(nameof(SiteId));
            }
        }

        /// <summary>
        /// Resolved from SiteId on each read and kept out of JSON like the other navigation
        /// properties.
        /// </summary>
        [JsonIgnore]
        [BmxObject(typeof(ListSite))]
        [DomainPropertyType(NorrorelDomainPropertyType.Object)]
        [SortOrder(1003)]
        public ListSite Site => GetListObject<ListSite>(SiteId);

        /// <summary>
        /// Null, not empty, when Site does not resolve, unlike CustomerDescription.
        /// </summary>
        [JsonIgnore]
        [DomainPropertyType(NorrorelDomainPropertyType.Object)]
        [ListviewField(11, ListViewFormatSetting.AutomizedAsReferenceField_DontShowIfZero)]
        public string SiteDescription => Site?.DescriptionOrNoDescription;

        #endregion

        #region Template

        /// <summary>
        /// Backing field for the optional template id that feeds SecurityKey.
        /// </summary>
        private int? templateId;

        [ForeignKeyId(nameof(ProductMasterTemplate), NorrorelForeignKeyDeleteAction.Ignore)]
        [DomainPropertyType(NorrorelDomainPropertyType.Domain)]
        [FieldToken("Field_Domain_ProductMasterTemplate")]
        [FkConstraint(FkConstraintAttribute.FkType.MustBeSameSite, typeof(IHasSite), DisplayValueToken = nameof(BestmixToken.Field_Site))]
        public int? TemplateId
        {
            get => templateId;
            set
            {
                int? previousValue = templateId;
                templateId = value;
                if (Nullable.Equals(previousValue, value)) return;
                // TemplateId is part of SecurityKey, so that key is refreshed along with the
                // template object.
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(ProductMasterTemplate));
                NotifyOfPropertyChange(nameof(TemplateId));
            }
        }

        [JsonIgnore]
        [BmxObject(typeof(ListProductMasterTemplate))]
        [DomainPropertyType(NorrorelDomainPropertyType.Object)]
        public ListProductMasterTemplate ProductMasterTemplate => GetListObject<ListProductMasterTemplate>(TemplateId);

        /// <summary>
        /// Backing field for AnimalTypeId, which has no field token and no same-site constraint,
        /// unlike TemplateId, yet also feeds SecurityKey.
        /// </summary>
        private int? animalTypeId;

        [ForeignKeyId(nameof(AnimalType), NorrorelForeignKeyDeleteAction.Ignore)]
        [DomainPropertyType(NorrorelDomainPropertyType.Domain)]
        public int? AnimalTypeId
        {
            get => animalTypeId;
            set
            {
                int? previousValue = animalTypeId;
                animalTypeId = value;
                if (Nullable.Equals(previousValue, value)) return;
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(AnimalType));
                NotifyOfPropertyChange(nameof(AnimalTypeId));
            }
        }

        [JsonIgnore]
        [BmxObject(typeof(ListAnimalType))]
        [DomainPropertyType(NorrorelDomainPropertyType.Object)]
        public ListAnimalType AnimalType => GetListObject<ListAnimalType>(AnimalTypeId);

        #endregion

        #region ProductMasterConfiguration

        /// <summary>
        /// Plain optional id with no ForeignKeyId attribute and no navigation property, so its
        /// setter notifies only itself.
        /// </summary>
        private int? ingredientPricelistId;

        [DomainPropertyType(NorrorelDomainPropertyType.Domain)]
        public int? IngredientPricelistId
        {
            get => ingredientPricelistId;
            set
            {
                int? previousValue = ingredientPricelistId;
                ingredientPricelistId = value;
                if (Nullable.Equals(previousValue, value)) return;
                NotifyOfPropertyChange(nameof(IngredientPricelistId));
            }
        }

        /// <summary>
        /// The main and sub configuration ids both point at ListConfiguration; each setter
        /// refreshes only its own navigation property and id.
        /// </summary>
        private int? productMasterConfigurationMainId;

        [ForeignKeyId(nameof(ProductMasterConfigurationMain), NorrorelForeignKeyDeleteAction.Ignore)]
        [DomainPropertyType(NorrorelDomainPropertyType.Domain)]
        [FieldToken("Field_Domain_ProductMasterConfigurationMain")]
        [DomainFieldTooltip("Field_Domain_ProductMasterConfigurationMain_Tooltip")]
        [FkConstraint(FkConstraintAttribute.FkType.MustBeSameSite, typeof(IHasSite), DisplayValueToken = nameof(BestmixToken.Field_Site))]
        public int? ProductMasterConfigurationMainId
        {
            get => productMasterConfigurationMainId;
            set
            {
                int? previousValue = productMasterConfigurationMainId;
                productMasterConfigurationMainId = value;
                if (Nullable.Equals(previousValue, value)) return;
                NotifyOfPropertyChange(nameof(ProductMasterConfigurationMain));
                NotifyOfPropertyChange(nameof(ProductMasterConfigurationMainId));
            }
        }

        [JsonIgnore]
        [BmxObject(typeof(ListConfiguration))]
        [DomainPropertyType(NorrorelDomainPropertyType.Object)]
        public ListConfiguration ProductMasterConfigurationMain => GetListObject<ListConfiguration>(ProductMasterConfigurationMainId);

        /// <summary>
        /// Backing field for the sub configuration id; it follows the same pattern as the main one
        /// above.
        /// </summary>
        private int? productMasterConfigurationSubId;

        [ForeignKeyId(nameof(ProductMasterConfigurationSub), NorrorelForeignKeyDeleteAction.Ignore)]
        [DomainPropertyType(NorrorelDomainPropertyType.Domain)]
        [FieldToken("Field_Domain_ProductMasterConfigurationSub")]
        [DomainFieldTooltip("Field_Domain_ProductMasterConfigurationSub_Tooltip")]
        [FkConstraint(FkConstraintAttribute.FkType.MustBeSameSite, typeof(IHasSite), DisplayValueToken = nameof(BestmixToken.Field_Site))]
        public int? ProductMasterConfigurationSubId
        {
            get => productMasterConfigurationSubId;
            set
            {
                int? previousValue = productMasterConfigurationSubId;
                productMasterConfigurationSubId = value;
                if (Nullable.Equals(previousValue, value)) return;
                NotifyOfPropertyChange(nameof(ProductMasterConfigurationSub));
                NotifyOfPropertyChange(nameof(ProductMasterConfigurationSubId));
            }
        }

        [JsonIgnore]
        [BmxObject(typeof(ListConfiguration))]
        [DomainPropertyType(NorrorelDomainPropertyType.Object)]
        public ListConfiguration ProductMasterConfigurationSub => GetListObject<ListConfiguration>(ProductMasterConfigurationSubId);

        #endregion

        #region Recipe

        /// <summary>
        /// Backing field for the optional recipe id, exposed under the domain field name Base.
        /// </summary>
        private int? recipeId;

        [ForeignKeyId(nameof(Recipe), NorrorelForeignKeyDeleteAction.Ignore)]
        [DomainPropertyType(NorrorelDomainPropertyType.Domain)]
        [DomainFieldName("Base")]
        [FieldToken("Field_Domain_Recipe")]
        [DomainFieldTooltip("Field_Domain_ProductMaster_Tooltip_Recipe")]
        [FkConstraint(FkConstraintAttribute.FkType.MustBeSameSite, typeof(IHasSite), DisplayValueToken = nameof(BestmixToken.Field_Site))]
        public int? RecipeId
        {
            get => recipeId; 
            set
            {
                int? previousValue = recipeId;
                recipeId = value;
                if (Nullable.Equals(previousValue, value)) return;
                NotifyOfPropertyChange(nameof(Recipe));
                // RecipeDisplayValue reads Recipe, so it is refreshed with it.
                NotifyOfPropertyChange(nameof(RecipeDisplayValue));
                NotifyOfPropertyChange(nameof(RecipeId));
            }
        }

        /// <summary>
        /// Short-circuits to null when RecipeId has no value, so GetListObject is only called with
        /// a real id, unlike the other navigation properties, which pass nullable ids straight
        /// through.
        /// </summary>
        [JsonIgnore]
        [BmxObject(typeof(ListRecipe), LookUpRequestType = typeof(ListProductMaster), LookUpOperator = Operators.GreaterOrEqual)]
        [DomainPropertyType(NorrorelDomainPropertyType.Object)]
        public ListRecipe Recipe => RecipeId.HasValue ? GetListObject<ListRecipe>(RecipeId) : null;

        /// <summary>
        /// Marked Dummy. The setter's Equals is reference equality for List&lt;int&gt;, so
        /// assigning a different list with the same contents still replaces it and notifies, while
        /// assigning the same instance again does nothing.
        /// </summary>
        private List<int> recipeIds;
        [DomainPropertyType(NorrorelDomainPropertyType.Dummy)]
        public List<int> RecipeIds
        {
            get => recipeIds;
            set
            {
                if (Equals(recipeIds, value)) return;
                recipeIds = value;
                NotifyOfPropertyChange(nameof(RecipeIds));
            }
        }

        /// <summary>
        /// Shares its field token and tooltip with RecipeId; null when no recipe resolves.
        /// </summary>
        [DomainPropertyType(NorrorelDomainPropertyType.Delivered)]
        [FieldToken("Field_Domain_Recipe")]
        [DomainFieldTooltip("Field_Domain_ProductMaster_Tooltip_Recipe")]
        [JsonIgnore]
        public string RecipeDisplayValue => Recipe?.DisplayValue;


        #endregion

        #region Use option

        /// <summary>
        /// The price and analysis options are stored as names and resolved to
        /// BestmixProductMasterUseOption through GetByName on each read, in the same way as the
        /// domain sub-type.
        /// </summary>
        private string usePriceOptionName;

        [Required]
        [DomainPropertyType(NorrorelDomainPropertyType.Domain)]
        [TableColumnWidth(300)]
        [FieldToken("Field_Domain_ProductMaster_UsePriceOption")]
        [DomainFieldTooltip("Field_Domain_ProductMaster_UsePriceOption_Tooltip")]
        public string UsePriceOptionName
        {
            get => usePriceOptionName;
            set
            {
                // Ordinal comparison, as for DomainSubTypeName; the derived option is notified
                // before the name.
                if (string.Equals(usePriceOptionName, value, StringComparison.Ordinal)) return;
                usePriceOptionName = value;
                NotifyOfPropertyChange(nameof(UsePriceOption));
                NotifyOfPropertyChange(nameof(UsePriceOptionName));
            }
        }
        [JsonIgnore]
        public BestmixProductMasterUseOption UsePriceOption => BestmixProductMasterUseOption.GetByName(UsePriceOptionName);

        private string useAnalysisOptionName;

        [Required]
        [DomainPropertyType(NorrorelDomainPropertyType.Domain)]
        [TableColumnWidth(300)]
        [FieldToken("Field_Domain_ProductMaster_UseAnalysisOption")]
        [DomainFieldTooltip("Field_Domain_ProductMaster_UseAnalysisOption_Tooltip")]
        public string UseAnalysisOptionName
        {
            get => useAnalysisOptionName;
            set
            {
                if (string.Equals(useAnalysisOptionName, value, StringComparison.Ordinal)) return;
                useAnalysisOptionName = value;
                NotifyOfPropertyChange(nameof(UseAnalysisOption));
                NotifyOfPropertyChange(nameof(UseAnalysisOptionName));
            }
        }
        [JsonIgnore]
        public BestmixProductMasterUseOption UseAnalysisOption => BestmixProductMasterUseOption.GetByName(UseAnalysisOptionName);

        #endregion

        #region IHasCustomerPermissionVersion
        /// <summary>
        /// Maps CustomerId to a permission version name: 0 gives null, -1 gives the General name,
        /// and any other value, other negatives included, gives the Customer name. Example:
        /// CustomerId 12 yields HasCustomerPermissionVersion.Customer.Name.
        /// </summary>
        [JsonIgnore]
        [DomainPropertyType(NorrorelDomainPropertyType.Delivered), DomainFieldHidden]
        public string CustomerPermissionVersionName => CustomerId == 0 ? null : CustomerId == -1 ? HasCustomerPermissionVersion.General.Name : HasCustomerPermissionVersion.Customer.Name;
        /// <summary>
        /// Looked up from the name above, so a CustomerId of 0 passes null to GetByName.
        /// </summary>
        [JsonIgnore]
        [DomainPropertyType(NorrorelDomainPropertyType.Delivered), DomainFieldHidden]
        public HasCustomerPermissionVersion CustomerPermissionVersion => HasCustomerPermissionVersion.GetByName(CustomerPermissionVersionName);
        /// <summary>
        /// Mirrors CustomerPermissionVersionName, which is why the CustomerId setter notifies both.
        /// </summary>
        [JsonIgnore]
        [DomainPropertyType(NorrorelDomainPropertyType.Delivered), DomainFieldHidden]
        public string PermissionVersionName => CustomerPermissionVersionName;
        #endregion IHasCustomerPermissionVersion



        /// <summary>
        /// Boolean flags like this one compare before assigning, so an unchanged value is neither
        /// written nor announced.
        /// </summary>
        private bool performGhsClassification;

        [DomainPropertyType(NorrorelDomainPropertyType.Domain)]
        public bool PerformGhsClassification
        {
            get => performGhsClassification;
            set
            {
                if (performGhsClassification == value) return;
                performGhsClassification = value;
                NotifyOfPropertyChange(nameof(PerformGhsClassification));
            }
        }

        #region Article

        /// <summary>
        /// Backing field for the optional article id; Article, ArticleCode and ArticleDescription
        /// all derive from it.
        /// </summary>
        private int? articleId;

        [ForeignKeyId(nameof(Article), NorrorelForeignKeyDeleteAction.Ignore)]
        [DomainPropertyType(NorrorelDomainPropertyType.Domain)]
        [FieldToken("Field_Domain_Article")]
        [DomainFieldTooltip("Field_Domain_ProductMaster_Tooltip_Article")]
        [FkConstraint(FkConstraintAttribute.FkType.MustBeSameSite, typeof(IHasSite), DisplayValueToken = nameof(BestmixToken.Field_Site))]
        public int? ArticleId
        {
            get => articleId;
            set
            {
                int? previousValue = articleId;
                articleId = value;
                if (Nullable.Equals(previousValue, value)) return;
                // ArticleCode and ArticleDescription both read Article, so they are refreshed with
                // it.
                NotifyOfPropertyChange(nameof(Article));
                NotifyOfPropertyChange(nameof(ArticleCode));
                NotifyOfPropertyChange(nameof(ArticleDescription));
                NotifyOfPropertyChange(nameof(ArticleId));
            }
        }

        [JsonIgnore]
        [BmxObject(typeof(ListArticle))]
        [DomainPropertyType(NorrorelDomainPropertyType.Object)]
        public ListArticle Article => GetListObject<ListArticle>(ArticleId);

        [JsonIgnore]
        [DomainPropertyType(NorrorelDomainPropertyType.DeliveredObject)]
        public string ArticleCode => Article?.Code;

        /// <summary>
        /// Null-conditional reads give null when either Article or its Description is null;
        /// otherwise Description is turned into text with ToString.
        /// </summary>
        [JsonIgnore]
        [DomainPropertyType(NorrorelDomainPropertyType.DeliveredObject)]
        public string ArticleDescription => Article?.Description?.ToString();
            #endregion

        #region Status

        /// <summary>
        /// Backing field for the optional status id, which carries no same-site constraint.
        /// </summary>
        private int? statusId;

        [DomainPropertyType(NorrorelDomainPropertyType.Domain)]
        [ForeignKeyId(nameof(Status), NorrorelForeignKeyDeleteAction.Ignore)]
        public int? StatusId
        {
            get => statusId;
            set
            {
                int? previousValue = statusId;
                statusId = value;
                if (Nullable.Equals(previousValue, value)) return;
                NotifyOfPropertyChange(nameof(Status));
                NotifyOfPropertyChange(nameof(StatusDescription));
                NotifyOfPropertyChange(nameof(StatusId));
            }
        }

        /// <summary>
        /// The lookup attribute names CustomerId as its LookUpUserIdPropertyName; nameof keeps this
        /// reference in step with any rename of CustomerId.
        /// </summary>
        [JsonIgnore]
        [BmxObject(typeof(ListStatus), LookUpRequestType = typeof(ListProductMaster), LookUpUserIdPropertyName = nameof(CustomerId))]
        [DomainPropertyType(NorrorelDomainPropertyType.Object)]
        public ListStatus Status => GetListObject<ListStatus>(StatusId);

        /// <summary>
        /// Null when Status does not resolve; refreshed by the StatusId setter.
        /// </summary>
        [JsonIgnore]
        [DomainPropertyType(NorrorelDomainPropertyType.DeliveredObject)]
        public string StatusDescription => Status?.DescriptionOrNoDescription;
        #endregion

        /// <summary>
        /// Backing field for the optional sequence number.
        /// </summary>
        private int? sequence;

        [DomainPropertyType(NorrorelDomainPropertyType.Domain)]
        [TableColumnWidth(80)]
        public int? Sequence
        {
            get => sequence;
            set
            {
                // Unlike the id setters, this compares before assigning, so an equal value is
                // never written.
                if (Nullable.Equals(sequence, value)) return;
                sequence = value;
                NotifyOfPropertyChange(nameof(Sequence));
            }
        }

        /// <summary>
        /// Taken from the domain type name of GetTypedId's result, so it depends on the object's
        /// type rather than on any stored field and needs no notifications.
        /// </summary>
        [JsonIgnore]
        [DomainPropertyType(NorrorelDomainPropertyType.DeliveredObject)]
        [DomainFieldHidden]
        public string MaterialTypeName => GetTypedId().DomainTypeName;

        /// <summary>
        /// Backing field for the historical-price flag.
        /// </summary>
        private bool hasHistoricalPrice;

        [DomainPropertyType(NorrorelDomainPropertyType.Domain)]
        [FieldToken("Field_Domain_HasHistoricalPrice")]
        [DomainFieldTooltip("Field_Domain_HasHistoricalPrice_Tooltip")]
        public bool HasHistoricalPrice
        {
            get => hasHistoricalPrice;
            set
            {
                if (hasHistoricalPrice == value) return;
                hasHistoricalPrice = value;
                NotifyOfPropertyChange(nameof(HasHistoricalPrice));
            }
        }

        /// <summary>
        /// Fraction that the Range attribute bounds to 0 through 1; VisualScrap shows it as a
        /// percentage.
        /// </summary>
        private  double? scrap;

        [DomainPropertyType(NorrorelDomainPropertyType.Domain)]
        [FieldToken("Field_Domain_ProductMaster_Scrap")]
        [DomainFieldTooltip("Field_Domain_ProductMaster_Scrap_Tooltip")]
        [Double5Format]
        [DomainPropertyBaseStructureAttribute("Float")]
        [Range(0, 1)]
        public double? Scrap
        {
            get { return scrap; }
            set
            {
                
                if (Nullable.Equals(scrap, value)) return;

                scrap = value;
                // VisualScrap is computed from Scrap, so it is announced before Scrap itself.
                NotifyOfPropertyChange(nameof(VisualScrap));
                NotifyOfPropertyChange(nameof(Scrap));

            }
        }

        /// <summary>
        /// Lifted multiplication: Scrap 0.25 gives 25, Scrap 0.125 gives 12.5, and a null Scrap
        /// stays null.
        /// </summary>
        [JsonIgnore]
        [DomainPropertyType(NorrorelDomainPropertyType.Delivered)]
        [FieldToken("Field_Domain_ProductMaster_Scrap")]
        [DomainFieldTooltip("Field_Domain_ProductMaster_Scrap_Tooltip")]
        [Double0Format]
        [TableColumnWidth(120)]
        public double? VisualScrap => Scrap * 100;

        /// <summary>
        /// Optional weight that nothing else in this class reads, so its setter notifies only
        /// itself.
        /// </summary>
        private double? batchWeight;
        [DomainPropertyType(NorrorelDomainPropertyType.Domain)]
        [DomainPropertyBaseStructure("Float")]
        [Double5Format()]

        public double? BatchWeight
        {
            get { return batchWeight; }
            set
            {

                if (Nullable.Equals(batchWeight, value)) return;

                batchWeight = value;
                NotifyOfPropertyChange(nameof(BatchWeight));

            }
        }

        /// <summary>
        /// Backing field for the new-product activation flag.
        /// </summary>
        private bool activateNewProduct;

        [DomainPropertyType(NorrorelDomainPropertyType.Domain)]
        [FieldToken("Field_Domain_ActivateNewProduct")]
        [DomainFieldTooltip("Field_Domain_ActivateNewProduct_Tooltip")]
        public bool ActivateNewProduct
        {
            get => activateNewProduct;
            set
            {
                if (activateNewProduct == value) return;
                activateNewProduct = value;
                NotifyOfPropertyChange(nameof(ActivateNewProduct));
            }
        }

        #region PackagingSet 

        /// <summary>
        /// Backing field for the optional packaging set id; the setter refreshes PackagingSet and
        /// then the id, and this key has no same-site constraint.
        /// </summary>
        private int? packagingSetId;

        [ForeignKeyId(nameof(PackagingSet), NorrorelForeignKeyDeleteAction.Ignore)]
        [DomainPropertyType(NorrorelDomainPropertyType.Domain)]
        [FieldToken("Field_Domain_PackagingSet")]
        public int? PackagingSetId
        {
            get => packagingSetId;
            set
            {
                int? previousValue = packagingSetId;
                packagingSetId = value;
                if (Nullable.Equals(previousValue, value)) return;
                NotifyOfPropertyChange(nameof(PackagingSet));
                NotifyOfPropertyChange(nameof(PackagingSetId));
            }
        }

        [JsonIgnore]
        [BmxObject(typeof(ListPackagingSet))]
        [DomainPropertyType(NorrorelDomainPropertyType.Object)]
        public ListPackagingSet PackagingSet => GetListObject<ListPackagingSet>(PackagingSetId);

        #endregion PackagingSet

    }
}
