/*
 * Holds the state that the steps of a product-creation wizard share for one recipe-based entity:
 * step flags, post-processing action rows, report and product master configurations, label data,
 * ingredient links per product and validity dates. Every property setter returns early on an
 * unchanged value and otherwise raises PropertyChanged, so bound views refresh only on real
 * changes. Product master templates are cached in one dictionary keyed by template id, guarded by
 * locks, and filled by CacheProductMasterTemplates or on demand. The ingredient methods keep
 * ProductsWithIngredients, keyed by product DomainKey, in step with Ingredient objects opened,
 * created or closed through the API client. GenerateDefaultIngredients reads the action rows and
 * ProductMasterConfigurations, so those must be assigned before it runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Security;
using Bestmix.Domain;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.Dtos.PostProcessing;
using Bestmix.Domain.Dtos.ProductMasters;
using Bestmix.Domain.FunctionArguments.Ingredients;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Dtos.PostProcessing;
using Bestmix.Frontend.ViewModels.Wizard.CreateLabels;
using Bestmix.Frontend.ViewModels.Wizard.CreateProducts.ProductIngredients;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.ProductProcessing;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts.Legacy;

/// <summary>
/// Several backing fields start as null! and stay null until assigned. ProductMasterConfigurations,
/// ProductsWithIngredients and the others like them must be set before code that enumerates or
/// indexes them runs.
/// </summary>
public class SharedCreateLegacyProducts : SharedConfiguration, ISharedCreateLegacyProducts
{
    private readonly PermissionSet _permissions;
    private readonly ApplicationSettings _applicationSettings;
    /// <summary>
    /// This dictionary instance is never replaced. The ProductMasterTemplates setter copies entries
    /// into it, and every lock in the template-caching methods locks on this same object.
    /// </summary>
    private readonly Dictionary<int, ProductMasterTemplate> _productMasterTemplates = new();

    private NorrorelObservableCollection<PostProcessingActionRow> mainLevelActionRows = new();
    private NorrorelObservableCollection<PostProcessingActionRow> subLevelActionRows = new();
    private OverwritableCollection<PostProcessingReportConfigurationRow> postProcessingReportConfigurationRows = new();
    /// <summary>
    /// Both GenerateDefaultIngredients and PostProcessingApplySettingsForAllProducts enumerate this
    /// list, so it must be assigned before either is called.
    /// </summary>
    private List<Configuration> productMasterConfigurations = null!;
    private bool hasComplianceStep;
    private bool complianceIsInitialized;
    private List<ProductComplianceRecord> productComplianceRecords = null!;
    private bool hasReportSteps;
    private bool hasLabelStep;
    private bool hasIngredientsStep;
    private HashSet<LabelProductMasterInfo> labelProductMasterInfos = new();
    private List<IPreviewLabel> labels = new();
    private HashSet<int> sendProductProductMasterIds = new();
    private HashSet<int> saveAsIngredientProductMasterIds = new();
    private HashSet<int> saveProductPriceProductMasterIds = new();
    private bool isReportConfigurationChanged;
    private Dictionary<int, Configuration> reportConfigurations = new();
    /// <summary>
    /// Maps a product DomainKey to its linked ingredient. A null value means the product has no
    /// ingredient, for example because Ingredient create permission is missing or after
    /// DiscardIngredientChanges. Several keys can point to one shared Ingredient instance.
    /// </summary>
    private Dictionary<string, Ingredient?> productsWithIngredients = null!;
    private Dictionary<string, ProductIngredientsCreateOrUpdateViewModel> productsWithIngredientToCreateOrUpdate = null!;
    /// <summary>
    /// Maps a product master id to the configuration matched by the row's ConfigurationId. The
    /// value is null when no configuration has that id.
    /// </summary>
    private Dictionary<int, Configuration?> productMasterIdsWithConfigurations = new();
    private List<ProductMasterCompendiumRuleRow> usedCompendiumRulesToSave = null!;
    private bool isExistingIngredient;
    private int recipePriceListId;
    private ListRecipePricelist? recipePriceList;
    private bool selfReferencingLoopDetected;
    private Dictionary<int, int> productMastersSequence = new();
    private SharedProductTagsViewModelHelper sharedProductTags = new();
    private Dictionary<string, bool> addRecipeLinksPerProduct = new();
    /// <summary>
    /// Stored in UTC. The ValidFromLocal and ValidTillLocal wrappers convert to and from local time
    /// for the UI.
    /// </summary>
    private DateTime? validFrom;
    private DateTime? validTill;
    private MultiLanguageText? versionInformation;

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// The getter always returns the same dictionary, so callers that hold a reference to it see
    /// changes made through the setter.
    /// </summary>
    public Dictionary<int, ProductMasterTemplate> ProductMasterTemplates
    {
        get => _productMasterTemplates;
        set
        {
            // For dictionaries, Equals is reference equality. Assigning the cached dictionary to
            // itself therefore does nothing, which also keeps the Clear below from emptying the
            // source before it is copied.
            if (Equals(_productMasterTemplates, value))
            {
                return;
            }

            // Clearing first drops any cached template whose key is missing from the new value.
            // The indexer assignment below then overwrites rather than throwing when a key is
            // added again.
            _productMasterTemplates.Clear();

            foreach (KeyValuePair<int, ProductMasterTemplate> cachedTemplate in value)
            {
                _productMasterTemplates[cachedTemplate.Key] = cachedTemplate.Value;
            }

            OnPropertyChanged(nameof(ProductMasterTemplates));
        }
    }

    /// <summary>
    /// Used for every template fetch and every ingredient open, create and close in this class.
    /// </summary>
    private INorrorelApiClient _apiClient { get; }

    public RecipeBase Entity { get; }

    /// <summary>
    /// Computed once in the constructor from the entity's typed id. It does not follow later
    /// changes to Entity.
    /// </summary>
    public bool IsRecipePostProcessing { get; }

    public NorrorelObservableCollection<PostProcessingActionRow> MainLevelActionRows
    {
        get => mainLevelActionRows;
        set
        {
            // NorrorelObservableCollection, List, HashSet and Dictionary properties compare with
            // Equals. Reassigning the same instance after changing its contents therefore raises
            // no PropertyChanged.
            if (Equals(mainLevelActionRows, value))
            {
                return;
            }

            mainLevelActionRows = value;
            OnPropertyChanged(nameof(MainLevelActionRows));
        }
    }

    public NorrorelObservableCollection<PostProcessingActionRow> SubLevelActionRows
    {
        get => subLevelActionRows;
        set
        {
            if (Equals(subLevelActionRows, value))
            {
                return;
            }

            subLevelActionRows = value;
            OnPropertyChanged(nameof(SubLevelActionRows));
        }
    }

    public OverwritableCollection<PostProcessingReportConfigurationRow> PostProcessingReportConfigurationRows
    {
        get => postProcessingReportConfigurationRows;
        set
        {
            if (Equals(postProcessingReportConfigurationRows, value))
            {
                return;
            }

            postProcessingReportConfigurationRows = value;
            // With no argument, CallerMemberName supplies "PostProcessingReportConfigurationRows"
            // as the property name.
            OnPropertyChanged();
        }
    }

    public List<Configuration> ProductMasterConfigurations
    {
        get => productMasterConfigurations;
        set
        {
            if (Equals(productMasterConfigurations, value))
            {
                return;
            }

            productMasterConfigurations = value;
            OnPropertyChanged(nameof(ProductMasterConfigurations));
        }
    }

    public bool HasComplianceStep
    {
        get => hasComplianceStep;
        set
        {
            if (hasComplianceStep == value)
            {
                return;
            }

            hasComplianceStep = value;
            OnPropertyChanged(nameof(HasComplianceStep));
        }
    }

    public bool ComplianceIsInitialized
    {
        get => complianceIsInitialized;
        set
        {
            if (complianceIsInitialized == value)
            {
                return;
            }

            complianceIsInitialized = value;
            OnPropertyChanged(nameof(ComplianceIsInitialized));
        }
    }

    public List<ProductComplianceRecord> ProductComplianceRecords
    {
        get => productComplianceRecords;
        set
        {
            if (Equals(productComplianceRecords, value))
            {
                return;
            }

            productComplianceRecords = value;
            OnPropertyChanged(nameof(ProductComplianceRecords));
        }
    }

    public bool HasReportSteps
    {
        get => hasReportSteps;
        set
        {
            if (hasReportSteps == value)
            {
                return;
            }

            hasReportSteps = value;
            OnPropertyChanged(nameof(HasReportSteps));
        }
    }

    public bool HasLabelStep
    {
        get => hasLabelStep;
        set
        {
            if (hasLabelStep == value)
            {
                return;
            }

            hasLabelStep = value;
            OnPropertyChanged(nameof(HasLabelStep));
        }
    }

    public bool HasIngredientsStep
    {
        get => hasIngredientsStep;
        set
        {
            if (hasIngredientsStep == value)
            {
                return;
            }

            hasIngredientsStep = value;
            OnPropertyChanged(nameof(HasIngredientsStep));
        }
    }

    public HashSet<LabelProductMasterInfo> LabelProductMasterInfos
    {
        get => labelProductMasterInfos;
        set
        {
            if (Equals(labelProductMasterInfos, value))
            {
                return;
            }

            labelProductMasterInfos = value;
            OnPropertyChanged(nameof(LabelProductMasterInfos));
        }
    }

    public List<IPreviewLabel> Labels
    {
        get => labels;
        set
        {
            if (Equals(labels, value))
            {
                return;
            }

            labels = value;
            OnPropertyChanged(nameof(Labels));
        }
    }

    public HashSet<int> SendProductProductMasterIds
    {
        get => sendProductProductMasterIds;
        set
        {
            if (Equals(sendProductProductMasterIds, value))
            {
                return;
            }

            sendProductProductMasterIds = value;
            OnPropertyChanged(nameof(SendProductProductMasterIds));
        }
    }

    public HashSet<int> SaveAsIngredientProductMasterIds
    {
        get => saveAsIngredientProductMasterIds;
        set
        {
            if (Equals(saveAsIngredientProductMasterIds, value))
            {
                return;
            }

            saveAsIngredientProductMasterIds = value;
            OnPropertyChanged(nameof(SaveAsIngredientProductMasterIds));
        }
    }

    public HashSet<int> SaveProductPriceProductMasterIds
    {
        get => saveProductPriceProductMasterIds;
        set
        {
            if (Equals(saveProductPriceProductMasterIds, value))
            {
                return;
            }

            saveProductPriceProductMasterIds = value;
            OnPropertyChanged(nameof(SaveProductPriceProductMasterIds));
        }
    }

    public bool IsReportConfigurationChanged
    {
        get => isReportConfigurationChanged;
        set
        {
            if (isReportConfigurationChanged == value)
            {
                return;
            }

            isReportConfigurationChanged = value;
            OnPropertyChanged(nameof(IsReportConfigurationChanged));
        }
    }

    public Dictionary<int, Configuration> ReportConfigurations
    {
        get => reportConfigurations;
        set
        {
            if (Equals(reportConfigurations, value))
            {
                return;
            }

            reportConfigurations = value;
            OnPropertyChanged(nameof(ReportConfigurations));
        }
    }

    public Dictionary<string, Ingredient?> ProductsWithIngredients
    {
        get => productsWithIngredients;
        set
        {
            if (Equals(productsWithIngredients, value))
            {
                return;
            }

            productsWithIngredients = value;
            OnPropertyChanged(nameof(ProductsWithIngredients));
        }
    }

    public Dictionary<string, ProductIngredientsCreateOrUpdateViewModel> ProductsWithIngredientToCreateOrUpdate
    {
        get => productsWithIngredientToCreateOrUpdate;
        set
        {
            if (Equals(productsWithIngredientToCreateOrUpdate, value))
            {
                return;
            }

            productsWithIngredientToCreateOrUpdate = value;
            OnPropertyChanged(nameof(ProductsWithIngredientToCreateOrUpdate));
        }
    }

    public Dictionary<int, Configuration?> ProductMasterIdsWithConfigurations
    {
        get => productMasterIdsWithConfigurations;
        set
        {
            if (Equals(productMasterIdsWithConfigurations, value))
            {
                return;
            }

            productMasterIdsWithConfigurations = value;
            OnPropertyChanged(nameof(ProductMasterIdsWithConfigurations));
        }
    }

    public List<ProductMasterCompendiumRuleRow> UsedCompendiumRulesToSave
    {
        get => usedCompendiumRulesToSave;
        set
        {
            if (Equals(usedCompendiumRulesToSave, value))
            {
                return;
            }

            usedCompendiumRulesToSave = value;
            OnPropertyChanged(nameof(UsedCompendiumRulesToSave));
        }
    }

    public bool IsExistingIngredient
    {
        get => isExistingIngredient;
        set
        {
            if (isExistingIngredient == value)
            {
                return;
            }

            isExistingIngredient = value;
            OnPropertyChanged(nameof(IsExistingIngredient));
        }
    }

    public int RecipePriceListId
    {
        get => recipePriceListId;
        set
        {
            if (recipePriceListId == value)
            {
                return;
            }

            recipePriceListId = value;
            OnPropertyChanged(nameof(RecipePriceListId));
        }
    }

    public ListRecipePricelist? RecipePriceList
    {
        get => recipePriceList;
        set
        {
            if (Equals(recipePriceList, value))
            {
                return;
            }

            recipePriceList = value;
            OnPropertyChanged(nameof(RecipePriceList));
        }
    }

    public bool SelfReferencingLoopDetected
    {
        get => selfReferencingLoopDetected;
        set
        {
            if (selfReferencingLoopDetected == value)
            {
                return;
            }

            selfReferencingLoopDetected = value;
            OnPropertyChanged(nameof(SelfReferencingLoopDetected));
        }
    }

    public Dictionary<int, int> ProductMastersSequence
    {
        get => productMastersSequence;
        set
        {
            if (Equals(productMastersSequence, value))
            {
                return;
            }

            productMastersSequence = value;
            OnPropertyChanged(nameof(ProductMastersSequence));
        }
    }

    public SharedProductTagsViewModelHelper SharedProductTags { get => sharedProductTags; set
        {
            if (Equals(sharedProductTags, value))
            {
                return;
            }

            sharedProductTags = value;
            OnPropertyChanged(nameof(SharedProductTags));
        }}

    public Dictionary<string, bool> AddRecipeLinksPerProduct
    {
        get => addRecipeLinksPerProduct;
        set
        {
            if (Equals(addRecipeLinksPerProduct, value))
            {
                return;
            }

            addRecipeLinksPerProduct = value;
            OnPropertyChanged(nameof(AddRecipeLinksPerProduct));
        }
    }

    /// <summary>
    /// A change raises ValidFromLocal as well as ValidFrom, so views bound to either form refresh.
    /// </summary>
    public DateTime? ValidFrom
    {
        get => validFrom;
        set
        {
            if (validFrom == value)
            {
                return;
            }

            validFrom = value;
            OnPropertyChanged(nameof(ValidFromLocal));
            OnPropertyChanged(nameof(ValidFrom));
        }
    }

    public DateTime? ValidFromLocal
    {
        // Converts the stored UTC value to local time. For example, with a local offset of +01:00,
        // a stored 09:00 UTC reads as 10:00.
        get => ValidFrom?.ToLocalTime();
        set
        {
            // Compares in local terms, so assigning the local time that is already shown returns
            // without touching ValidFrom.
            if (ValidFromLocal == value)
            {
                return;
            }

            // Goes through the ValidFrom setter, which stores UTC and raises both notifications.
            // On a change, listeners therefore see ValidFromLocal raised twice.
            ValidFrom = value?.ToUniversalTime();
            OnPropertyChanged(nameof(ValidFromLocal));
        }
    }

    /// <summary>
    /// Same pattern as ValidFrom: the value is stored in UTC and both the raw and the local
    /// property names are raised on a change.
    /// </summary>
    public DateTime? ValidTill
    {
        get => validTill;
        set
        {
            if (validTill == value)
            {
                return;
            }

            validTill = value;
            OnPropertyChanged(nameof(ValidTillLocal));
            OnPropertyChanged(nameof(ValidTill));
        }
    }

    public DateTime? ValidTillLocal
    {
        get => ValidTill?.ToLocalTime();
        set
        {
            if (ValidTillLocal == value)
            {
                return;
            }

            // A null local value stays null. Otherwise the value is converted to UTC and routed
            // through ValidTill, so both names are notified.
            ValidTill = value?.ToUniversalTime();
            OnPropertyChanged(nameof(ValidTillLocal));
        }
    }

    public MultiLanguageText? VersionInformation
    {
        get => versionInformation;
        set
        {
            if (versionInformation == value)
            {
                return;
            }

            versionInformation = value;
            OnPropertyChanged(nameof(VersionInformation));
        }
    }

    /// <summary>
    /// For a Product entity, the version information and validity dates are copied from the
    /// product. For any other entity, ValidFrom starts at the current time and ValidTill stays
    /// null.
    /// </summary>
    public SharedCreateLegacyProducts(
        INorrorelApiClient apiClient,
        RecipeBase entity,
        PermissionSet permissions,
        ApplicationSettings applicationSettings)
    {
        this._permissions = permissions;
        this._applicationSettings = applicationSettings;
        this._apiClient = apiClient;
        this.Entity = entity;
        this.IsRecipePostProcessing = entity.GetTypedId().IsRecipe();
        this.IsReportConfigurationChanged = false;

        if (this.Entity is Product product)
        {
            this.VersionInformation = product.VersionInformation;
            this.ValidFromLocal = product.ValidFromLocal;
            this.ValidTillLocal = product.ValidTillLocal;
        }
        else
        {
            // DateTime.Now has Kind Local, so ToUniversalTime inside ValidFromLocal converts it
            // correctly to the stored UTC value.
            this.ValidFromLocal = DateTime.Now;
        }
    }

    /// <summary>
    /// Runs in two sequential phases. First the template of the first product, if that product is
    /// selected, is loaded through the cache. Then every other distinct template id is loaded,
    /// excluding the first one.
    /// </summary>
    public async Task CacheProductMasterTemplates()
    {
        int? templateId = await CacheFirstProductMasterTemplate();

        await CacheOtherProductMasterTemplates(templateId);
    }

    private async Task<int?> CacheFirstProductMasterTemplate()
    {
        // Stays null when there are no products or the first product is not selected. In that case
        // the next phase excludes nothing.
        int? templateId = null;
        var firstProduct = Entity.Products.FirstOrDefault();

        if (firstProduct != null && firstProduct.IsSelected)
        {
            templateId = firstProduct.TemplateId;
        }

        if (templateId != null)
        {
            await GetProductMasterTemplateCache(templateId.Value);
        }

        return templateId;
    }

    private async Task CacheOtherProductMasterTemplates(int? excludeTemplateId)
    {
        // Example: products with template ids 5, 5 and 7, where the first is selected with id 5,
        // give the list [7]. If excludeTemplateId is null, the lifted != comparison with an int is
        // always true, so all distinct ids (5 and 7) are kept.
        var products = Entity.Products.Select(x => x.TemplateId).Where(x => x != excludeTemplateId).Distinct();

        foreach (var templateId in products)
        {
            // The fetch happens outside the lock because await is not allowed inside a lock body.
            // As a result, an id that is already cached is still requested from the API before the
            // check below.
            var template = await GetProductMasterTemplate(templateId);

            lock (_productMasterTemplates)
            {  
                // An entry that is already present wins and the freshly fetched template is
                // dropped. The continue leaves the lock and moves on to the next id.
                if(_productMasterTemplates.ContainsKey(templateId))
                {
                    continue;
                }

                _productMasterTemplates.Add(templateId, template);
            }
        } 
    }

    /// <summary>
    /// Returns the cached ProductMasterTemplate for the given templateId
    /// if not yet cached it will fetch it from the api
    /// </summary>
    /// <param name="templateId"></param>
    /// <returns name="ProductMasterTemplate"></returns>
    public async Task<ProductMasterTemplate> GetProductMasterTemplateCache(int templateId)
    {
        // Reads under the lock, fetches from the API only on a miss, then stores under a second
        // lock. The lock is released during the await, so another caller can store the same id in
        // between.
        ProductMasterTemplate? template = null;

        //why a lock for reading is needed
        //https://stackoverflow.com/a/40738502 
        lock (_productMasterTemplates)
        {
            _productMasterTemplates.TryGetValue(templateId, out template);
        }

        if (template == null)
        {
            template = await GetProductMasterTemplate(templateId);
        }

        lock (_productMasterTemplates)
        {
            // The fetched template is handed to GetOrAddValueForKey through a lambda. The method
            // returns its own local template rather than reading back the dictionary entry.
            _productMasterTemplates.GetOrAddValueForKey(templateId, () => template);
        }
        
        return template;
    }

    /// <summary>
    /// No caching here: every call issues an API request.
    /// </summary>
    private async Task<ProductMasterTemplate> GetProductMasterTemplate(int templateId)
    {
        return await _apiClient.Get<ProductMasterTemplate>(templateId);
    }

    public async Task GenerateDefaultIngredients()
    {
        // Collects, per product master id, the matching configuration. Main-level rows count when
        // they are not sub-products and are marked SaveAsIngredient; sub-level rows must also not
        // be rejected. SingleOrDefault throws if two configurations share an id and yields null if
        // none matches. ToDictionary throws ArgumentException if the same product master id
        // appears in more than one selected row.
        this.ProductMasterIdsWithConfigurations = this.MainLevelActionRows.Where(x => !x.IsSubProduct && x.SaveAsIngredient).Select(x => (x.ProductMasterId, ProductMasterConfigurations.SingleOrDefault(y => y.Id == x.ConfigurationId))).Concat(
            this.SubLevelActionRows.Where(x => !x.IsSubProduct && !x.IsRejected && x.SaveAsIngredient).Select(x => (x.ProductMasterId, ProductMasterConfigurations.SingleOrDefault(y => y.Id == x.ConfigurationId)))).ToDictionary(x => x.Item1, x => x.Item2);

        // Each run starts from a new, empty map, so the results of any earlier run are no longer
        // reachable through this property.
        this.ProductsWithIngredients = new Dictionary<string, Ingredient?>();

        foreach (var (productMasterId, productConfiguration) in this.ProductMasterIdsWithConfigurations)
        {
            // Single requires exactly one product in Entity.Products with this product master id.
            // Otherwise it throws InvalidOperationException.
            var product = this.Entity.Products.Single(x => x.ProductMasterId == productMasterId);

            // A product already linked to an ingredient reuses that ingredient instead of creating
            // one. Without read permission on the ingredient or on its template, the product gets
            // no entry at all. Indexing that DomainKey later, as DiscardIngredientChanges does,
            // then throws KeyNotFoundException.
            if (product.SaveAsIngredientId != null)
            {
                if (!product.SaveAsIngredient.HasReadPermission ||
                    !product.SaveAsIngredient.IngredientTemplate.HasReadPermission)
                {
                    continue;
                }

                // If another product earlier in this loop already opened the same ingredient, that
                // instance is shared. Two products linked to ingredient 12 then hold one object,
                // which the share counting in DiscardIngredientChanges relies on.
                var ingredient = this.ProductsWithIngredients.FirstOrDefault(x => x.Value?.Id == product.SaveAsIngredientId).Value;

                if (ingredient == null)
                {
                    ingredient = await this._apiClient.Open<Ingredient>(product.SaveAsIngredientId.Value);
                }

                // Add throws if two products being processed share a DomainKey.
                this.ProductsWithIngredients.Add(product.DomainKey, ingredient);

                continue;
            }

            if (!this._permissions.HasPermissionForGivenDomainType(BestmixDomainType.Ingredient, EntityPermission.Create))
            {
                // Without Ingredient create permission the product still gets an entry, with a
                // null value, so its key exists for later UpdateIngredient or
                // DiscardIngredientChanges calls.
                this.ProductsWithIngredients.Add(product.DomainKey, null);

                continue;
            }

            var ingredientCode = product.Code;
            // Falls back to template id 0 when no configuration matched the row.
            var ingredientTemplateId = productConfiguration?.Settings.SaveAsIngredientTemplateId ?? 0;

            var args = new ApiFunctionWithArgumentCollection();
            args.Add(new ApiFunctionWithArgument(NorrorelApiFunction.SetCode, new FunctionArgument().WithString(ingredientCode)));
            args.Add(new ApiFunctionWithArgument(ApiFunction.IngredientSetTemplate,
                new IngredientSetTemplateArg(ingredientTemplateId)));
            args.Add(new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey, new FunctionArgument { String = "CustomerId", Int = product.CustomerId })); // this will create a specific ingredient instead of a general ingredient

            // The code, template and customer settings are combined into one argument that is
            // passed to Create.
            var apiArgument = args.ComposeChainedFunctionArgument();

            var ingredient2 = await this._apiClient.Create<Ingredient>(apiArgument);

            // Descriptions are copied from the product only when the application setting is on.
            // Otherwise the ingredient keeps whatever Create returned.
            if (this._applicationSettings.UpdateIngredientDecriptions)
            {
                ingredient2.Description = product.Description;
                ingredient2.ExtendedDescription = product.ExtendedDescription;
            }

            this.ProductsWithIngredients.Add(product.DomainKey, ingredient2);
        }
    }

    /// <summary>
    /// The indexer throws KeyNotFoundException if the product has no entry. An entry that is
    /// already null is left as it is.
    /// </summary>
    public async Task DiscardIngredientChanges(string productDomainKey)
    {
        var ingredientToClose = this.ProductsWithIngredients[productDomainKey];

        if (ingredientToClose != null)
        {
            // Closes the ingredient only if at most one entry refers to its Id. Example: products
            // A and B both map to Id 12, so discarding A counts 2 and leaves it open, and
            // discarding B afterwards counts 1 and closes it. An ingredient with Id 0 is excluded
            // by the filter, so it counts 0 and is always closed.
            if (this.ProductsWithIngredients.Count(x => x.Value?.Id == ingredientToClose.Id && x.Value?.Id != 0) <= 1)
            {
                await this._apiClient.Close(ingredientToClose);
            }

            // The key is kept with a null value rather than removed, so later UpdateIngredient or
            // CreateIngredient calls can assign it again.
            this.ProductsWithIngredients[productDomainKey] = null!;
        }
    }

    /// <summary>
    /// Always discards the product's current link first, so the key must already exist. A null
    /// listIngredientId leaves the entry null and returns null.
    /// </summary>
    public async Task<Ingredient?> UpdateIngredient(string productDomainKey, int? listIngredientId)
    {
        await this.DiscardIngredientChanges(productDomainKey);

        Ingredient? ingredient = null;

        if (listIngredientId != null)
        {
            // After the discard, this product's own entry is null, so a match here comes from
            // another product sharing that ingredient. Example: if B still holds Id 12, relinking
            // A to 12 reuses B's instance instead of opening it again.
            var ingredient2 =
                this.ProductsWithIngredients.FirstOrDefault(x => x.Value?.Id == listIngredientId).Value;

            if (ingredient2 == null)
            {
                ingredient = await this._apiClient.Open<Ingredient>(listIngredientId!.Value);
            }
            else
            {
                ingredient = ingredient2;
            }

            // The list id is non-null in this branch, so the ingredient was either reused or
            // opened, and it is stored under the product's key.
            this.ProductsWithIngredients[productDomainKey] = ingredient!;
        }

        return ingredient;
    }

    /// <summary>
    /// Creates a new ingredient coded after the product. The customer foreign key is -1 when the
    /// ingredient is not customer-specific, and otherwise comes from GetCustomerId. Single throws
    /// unless exactly one product has this DomainKey.
    /// </summary>
    public async Task<Ingredient> CreateIngredient(string productDomainKey, int ingredientTemplateId, bool isCustomerSpecific, int workingDataSetCustomerId)
    {
        var ingredientCode = this.Entity.Products.Single(x => x.DomainKey == productDomainKey).Code;
        var args = new ApiFunctionWithArgumentCollection();

        args.Add(new ApiFunctionWithArgument(NorrorelApiFunction.SetCode, new FunctionArgument().WithString(ingredientCode)));
        args.Add(new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey, new FunctionArgument { String = "TemplateId", Int = ingredientTemplateId }));
        args.Add(new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey, new FunctionArgument { String = "CustomerId", Int = isCustomerSpecific ? GetCustomerId(workingDataSetCustomerId) : -1 }));

        var apiArgument = args.ComposeChainedFunctionArgument();

        var ingredient = await this._apiClient.Create<Ingredient>(apiArgument);

        // The indexer assignment adds the key or replaces an existing value. Any ingredient
        // previously stored here is not closed by this method.
        this.ProductsWithIngredients[productDomainKey] = ingredient;

        return ingredient;
    }

    /// <summary>
    /// The entity's own customer wins. Example: entity CustomerId 7 gives 7 whatever the working
    /// set says. An entity CustomerId of -1 with working set 42 gives 42. An entity CustomerId of
    /// -1 with working set 0 gives 0.
    /// </summary>
    private int GetCustomerId(int workingDataSetCustomerId)
    {
        var customerId = 0; //public ingredient

        if (this.Entity.CustomerId != -1)
        {
            customerId = this.Entity.CustomerId;
        }
        else if (workingDataSetCustomerId > 0)
        {
            customerId = workingDataSetCustomerId;
        }

        return customerId;
    }

    /// <summary>
    /// Returns true if any configuration referenced by a main-level row, not flagged
    /// SaveProductsIsFalse, has PostProcessingApplySettingsForAllProducts set. Sub-level rows are
    /// not considered, and no matching rows gives false.
    /// </summary>
    public bool PostProcessingApplySettingsForAllProducts()
    {
        //get configuration ids, but exclude non selected setttings
        var configurationIds = MainLevelActionRows.Where(x => x.SaveProductsIsFalse == false).Select(x => x.ConfigurationId).ToList();

        var configurationsSettings = ProductMasterConfigurations.Where(x => configurationIds.Contains(x.Id));
        var applySettingsForAllProducts = configurationsSettings.Any(x => x.Settings.PostProcessingApplySettingsForAllProducts);

        return applySettingsForAllProducts;
    }

    /// <summary>
    /// When called without an argument, CallerMemberName fills in the calling property's name. The
    /// null-conditional invoke does nothing when there are no subscribers.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
