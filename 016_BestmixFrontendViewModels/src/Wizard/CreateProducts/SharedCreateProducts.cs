/*
 * Holds the state that the product-creation wizard steps share for one recipe-based entity: action
 * rows, product master configurations, flags for which steps exist, validity dates, and a map from
 * each product's domain key to the ingredient that product is saved as. GenerateDefaultIngredients
 * fills that map from the action rows flagged SaveAsIngredient, either opening an ingredient the
 * product already links to or creating a new one through the API client. DiscardIngredientChanges,
 * UpdateIngredient and CreateIngredient then replace single entries. Several products can share
 * one opened Ingredient instance, so closing is skipped while another entry still refers to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Bestmix.Domain;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.PostProcessing;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.ProductMasters;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Dtos.PostProcessing;
using Bestmix.Frontend.ViewModels.Wizard.CreateLabels;
using Bestmix.Frontend.ViewModels.Wizard.CreateProducts.ProductIngredients;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.ProductProcessing;
using Jaldatia.Shared;
using PropertyChanged;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.FunctionArguments.Ingredients;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts;

/// <summary>
/// Wizard-wide shared state; the action rows and ProductMasterConfigurations must be filled before
/// GenerateDefaultIngredients or PostProcessingApplySettingsForAllProducts run, since both read
/// them.
/// </summary>
public class SharedCreateProducts : SharedConfiguration, ISharedCreateProducts
{
    private readonly PermissionSet _permissions;

    private readonly ApplicationSettings _applicationSettings;

    private INorrorelApiClient _apiClient { get; }

    public RecipeBase Entity { get; }

    public bool IsRecipePostProcessing { get; }

    public bool IsMultipleSitesPostProcessing { get; }

    public bool IsEntityReadonly { get; }

    [AlsoNotifyFor(nameof(MaterialTree))]
    public MaterialTree? MaterialTree { get; set; }

    [AlsoNotifyFor(nameof(ParticipatingRecipeNodeIds))]
    public HashSet<int>? ParticipatingRecipeNodeIds { get; set; }

    [AlsoNotifyFor(nameof(ParticipatingProductNodeIds))]
    public HashSet<int>? ParticipatingProductNodeIds { get; set; }

    [AlsoNotifyFor(nameof(MainLevelActionRows))]
    public NorrorelObservableCollection<PostProcessingActionRow> MainLevelActionRows { get; set; } = [];

    [AlsoNotifyFor(nameof(SubLevelActionRows))]
    public NorrorelObservableCollection<PostProcessingActionRow> SubLevelActionRows { get; set; } = [];

    [AlsoNotifyFor(nameof(PostProcessingReportConfigurationRows))]
    public OverwritableCollection<PostProcessingReportConfigurationRow> PostProcessingReportConfigurationRows { get; set; } = [];

    [AlsoNotifyFor(nameof(ProductMasterConfigurations))]
    public List<Configuration> ProductMasterConfigurations { get; set; }

    [AlsoNotifyFor(nameof(HasComplianceStep))]
    public bool HasComplianceStep { get; set; }

    [AlsoNotifyFor(nameof(ComplianceIsInitialized))]
    public bool ComplianceIsInitialized { get; set; }

    [AlsoNotifyFor(nameof(ProductComplianceRecords))]
    public List<ProductComplianceRecord> ProductComplianceRecords { get; set; }

    [AlsoNotifyFor(nameof(HasReportSteps))]
    public bool HasReportSteps { get; set; }

    [AlsoNotifyFor(nameof(HasLabelStep))]
    public bool HasLabelStep { get; set; }

    [AlsoNotifyFor(nameof(HasIngredientsStep))]
    public bool HasIngredientsStep { get; set; }

    [AlsoNotifyFor(nameof(LabelProductMasterInfos))]
    public HashSet<LabelProductMasterInfo> LabelProductMasterInfos { get; set; } = [];

    [AlsoNotifyFor(nameof(Labels))]
    public List<IPreviewLabel> Labels { get; set; } = [];

    [AlsoNotifyFor(nameof(SendProductProductMasterIds))]
    public HashSet<int> SendProductProductMasterIds { get; set; } = [];

    [AlsoNotifyFor(nameof(SaveAsIngredientProductMasterIds))]
    public HashSet<int> SaveAsIngredientProductMasterIds { get; set; } = [];

    [AlsoNotifyFor(nameof(SaveProductPriceProductMasterIds))]
    public HashSet<int> SaveProductPriceProductMasterIds { get; set; } = [];

    [AlsoNotifyFor(nameof(IsReportConfigurationChanged))]
    public bool IsReportConfigurationChanged { get; set; }

    [AlsoNotifyFor(nameof(ReportConfigurations))]
    public Dictionary<int, Configuration> ReportConfigurations { get; set; } = [];

    [AlsoNotifyFor(nameof(ProductsWithIngredients))]
    public Dictionary<string, Ingredient?> ProductsWithIngredients { get; set; }

    [AlsoNotifyFor(nameof(ProductsWithIngredientToCreateOrUpdate))]
    public Dictionary<string, ProductIngredientsCreateOrUpdateViewModel> ProductsWithIngredientToCreateOrUpdate { get; set; }

    [AlsoNotifyFor(nameof(ProductMasterIdsWithConfigurations))]
    public Dictionary<int, Configuration> ProductMasterIdsWithConfigurations { get; set; } = [];

    [AlsoNotifyFor(nameof(UsedCompendiumRulesToSave))]
    public List<ProductMasterCompendiumRuleRow> UsedCompendiumRulesToSave { get; set; }

    [AlsoNotifyFor(nameof(IsExistingIngredient))]
    public bool IsExistingIngredient { get; set; }

    [AlsoNotifyFor(nameof(RecipePriceListId))]
    public int RecipePriceListId { get; set; }

    [AlsoNotifyFor(nameof(RecipePriceList))]
    public ListRecipePricelist? RecipePriceList { get; set; }

    [AlsoNotifyFor(nameof(SelfReferencingLoopDetected))]
    public bool SelfReferencingLoopDetected { get; set; }

    [AlsoNotifyFor(nameof(ProductMastersSequence))]
    public Dictionary<int, int> ProductMastersSequence { get; set; } = [];

    [AlsoNotifyFor(nameof(SharedProductTags))]
    public SharedProductTagsViewModelHelper SharedProductTags { get; set; } = new();

    [AlsoNotifyFor(nameof(AddRecipeLinksPerProduct))]
    public Dictionary<string, bool> AddRecipeLinksPerProduct { get; set; } = [];

    /// <summary>
    /// Stored in UTC; ValidFromLocal is the local-time view used for editing, and both raise change
    /// notifications together.
    /// </summary>
    [AlsoNotifyFor(nameof(ValidFromLocal), nameof(ValidFrom))]
    public DateTime? ValidFrom { get; set; }

    /// <summary>
    /// Reads convert the stored UTC value to local time, and writes convert back to UTC, so
    /// ValidFrom always keeps the UTC form.
    /// </summary>
    [DependsOn(nameof(ValidFrom))]
    public DateTime? ValidFromLocal
    {
        get => ValidFrom?.ToLocalTime();
        set
        {
            ValidFrom = value?.ToUniversalTime();
        }
    }

    [AlsoNotifyFor(nameof(ValidTillLocal), nameof(ValidTill))]
    public DateTime? ValidTill { get; set; }

    /// <summary>
    /// Same local/UTC pairing as ValidFromLocal, applied to ValidTill.
    /// </summary>
    [DependsOn(nameof(ValidTill))]
    public DateTime? ValidTillLocal
    {
        get => ValidTill?.ToLocalTime();
        set
        {
            ValidTill = value?.ToUniversalTime();
        }
    }

    [AlsoNotifyFor(nameof(SetValidTillDateForPreviousProductVersion))]
    public bool SetValidTillDateForPreviousProductVersion { get; set; }

    [AlsoNotifyFor(nameof(VersionInformation))]
    public MultiLanguageText? VersionInformation { get; set; }

    public SharedCreateProducts(
        INorrorelApiClient apiClient,
        RecipeBase entity,
        bool isMultipleSitesPostProcessing,
        bool isEntityReadOnly,
        PermissionSet permissions,
        ApplicationSettings applicationSettings)
    {
        _permissions = permissions;
        _applicationSettings = applicationSettings;

        _apiClient = apiClient;
        Entity = entity;
        // Whether post-processing runs on a recipe is taken from the entity's typed id, not from a
        // constructor argument.
        IsRecipePostProcessing = entity.GetTypedId().IsRecipe();
        IsMultipleSitesPostProcessing = isMultipleSitesPostProcessing;
        IsEntityReadonly = isEntityReadOnly;
        IsReportConfigurationChanged = false;
        // Goes through the local setter, so ValidFrom ends up holding the current time converted
        // to UTC.
        ValidFromLocal = DateTime.Now;
    }

    public async Task GenerateDefaultIngredients()
    {
        // Keys are product master ids from rows that are not sub products and are flagged
        // SaveAsIngredient; sub-level rows must also not be rejected. ToDictionary throws if the
        // same product master id appears twice, and SingleOrDefault gives a null configuration
        // when no configuration matches the row's id.
        ProductMasterIdsWithConfigurations =
            MainLevelActionRows.Where(x => x is {IsSubProduct: false, SaveAsIngredient: true})
                .Select(x => (x.ProductMasterId, ProductMasterConfigurations.SingleOrDefault(y => y.Id == x.ConfigurationId)))
                .Concat(SubLevelActionRows.Where(x => x is {IsSubProduct: false, IsRejected: false, SaveAsIngredient: true})
                        .Select(x => (x.ProductMasterId, ProductMasterConfigurations.SingleOrDefault(y => y.Id == x.ConfigurationId))))
                .ToDictionary(x => x.Item1, x => x.Item2);
        // The map is rebuilt from scratch on every call, so entries from earlier calls are dropped
        // without being closed here.
        ProductsWithIngredients = [];

        foreach (var (productMasterId, configuration) in ProductMasterIdsWithConfigurations)
        {
            // Single throws unless exactly one product of the entity has this product master id.
            var product = Entity.Products.Single(x => x.ProductMasterId == productMasterId);

            if (product.SaveAsIngredientId != null)
            {
                // Without read permission on both the ingredient and its template, the product
                // gets no entry at all, unlike the null entry added below when update permission
                // is missing.
                if (product.SaveAsIngredient.HasReadPermission && product.SaveAsIngredient.IngredientTemplate.HasReadPermission)
                {
                    // Reuses an instance already opened for another product that links to the same
                    // ingredient, so both keys point at one object and DiscardIngredientChanges
                    // can see the sharing.
                    var existingIngredient = ProductsWithIngredients
                        .FirstOrDefault(x => x.Value?.Id == product.SaveAsIngredientId).Value;

                    if (existingIngredient == null)
                    {
                        var ingredient = await _apiClient.Open<Ingredient>(product.SaveAsIngredientId.Value);
                        ProductsWithIngredients.Add(product.DomainKey, ingredient);
                    }
                    else
                    {
                        ProductsWithIngredients.Add(product.DomainKey, existingIngredient);
                    }
                }
            }
            else
            {
                // Without update permission on ingredients, no new ingredient is created; a null
                // entry still records the product key.
                if (!_permissions.HasPermissionForGivenDomainType(BestmixDomainType.Ingredient, EntityPermission.Update))
                {
                    ProductsWithIngredients.Add(product.DomainKey, null);
                    continue;
                }

                // Creates the ingredient in one chained call: code from the product, template from
                // the configuration's SaveAsIngredientTemplateId (null when no configuration
                // matched), and the product's customer as a foreign key.
                var newIngredient = await _apiClient.Create<Ingredient>(new ApiFunctionWithArgumentCollection
                {
                    new ApiFunctionWithArgument(NorrorelApiFunction.SetCode,
                        new FunctionArgument().WithString(product.Code)),
                    new ApiFunctionWithArgument(ApiFunction.IngredientSetTemplate,
                        new IngredientSetTemplateArg(configuration?.Settings.SaveAsIngredientTemplateId)),
                    new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey,
                        new FunctionArgument {String = "CustomerId", Int = product.CustomerId}),
                }.ComposeChainedFunctionArgument());

                // Descriptions are copied onto the new ingredient only when this application
                // setting is on.
                if (_applicationSettings.UpdateIngredientDecriptions)
                {
                    newIngredient.Description = product.Description;
                    newIngredient.ExtendedDescription = product.ExtendedDescription;
                }

                ProductsWithIngredients.Add(product.DomainKey, newIngredient);
            }
        }
    }

    public async Task DiscardIngredientChanges(string productDomainKey)
    {
        // The indexer throws KeyNotFoundException if GenerateDefaultIngredients never added this
        // product key.
        var ingredientToClose = ProductsWithIngredients[productDomainKey];
        if (ingredientToClose != null)
        {
            // Closes the ingredient only if no other entry shares it. Example: two products both
            // mapped to ingredient 42 give a count of 2, so nothing is closed and only this entry
            // is cleared. An ingredient with Id 0 is excluded from the count, giving 0, so it is
            // always closed.
            if (ProductsWithIngredients.Count(x => x.Value?.Id == ingredientToClose.Id && x.Value?.Id != 0) <= 1)
            {
                await _apiClient.Close(ingredientToClose);
            }

            // The key stays in the map with a null value rather than being removed, so later
            // indexer reads still succeed.
            ProductsWithIngredients[productDomainKey] = null;
        }
    }

    public async Task<Ingredient?> UpdateIngredient(string productDomainKey, int? listIngredientId)
    {
        // Clears the current entry first, closing its ingredient if unshared, before the new
        // choice is assigned.
        await DiscardIngredientChanges(productDomainKey);
        Ingredient? result = null;

        // A null list id leaves the entry null and returns null.
        if (listIngredientId != null)
        {
            // Prefers an instance already open for another product, so the same ingredient is not
            // opened twice.
            var existingIngredient =
                ProductsWithIngredients.FirstOrDefault(x => x.Value?.Id == listIngredientId).Value;
            result = existingIngredient ?? await _apiClient.Open<Ingredient>(listIngredientId.Value);

            ProductsWithIngredients[productDomainKey] = result;
        }

        return result;
    }

    public async Task<Ingredient?> CreateIngredient(string productDomainKey, int ingredientTemplateId,
        bool isCustomerSpecific, int workingDataSetCustomerId)
    {
        // Single throws unless exactly one product has this domain key.
        var productCode = Entity.Products.Single(x => x.DomainKey == productDomainKey).Code;

        // Sets the template through the TemplateId foreign key directly; CustomerId is -1 when the
        // ingredient is not customer specific, otherwise the value from GetCustomerId.
        var apiFunctions = new ApiFunctionWithArgumentCollection
        {
            new ApiFunctionWithArgument(NorrorelApiFunction.SetCode,
                new FunctionArgument().WithString(productCode)),
            new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey,
                new FunctionArgument {String = "TemplateId", Int = ingredientTemplateId}),
            new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey,
                new FunctionArgument {String = "CustomerId", Int = isCustomerSpecific ? GetCustomerId(workingDataSetCustomerId) : -1}),
        };

        var ingredientArguments = apiFunctions.ComposeChainedFunctionArgument();

        var newIngredient = await _apiClient.Create<Ingredient>(ingredientArguments);
        // The indexer adds the entry or replaces an existing one; the replaced ingredient is not
        // closed here.
        ProductsWithIngredients[productDomainKey] = newIngredient;

        return newIngredient;
    }

    /// <summary>
    /// Prefers the entity's own customer, then a positive working-data-set customer, else 0.
    /// Example: Entity.CustomerId -1 with workingDataSetCustomerId 7 gives 7; with 0 it gives 0;
    /// Entity.CustomerId 3 gives 3 regardless of the argument.
    /// </summary>
    private int GetCustomerId(int workingDataSetCustomerId)
    {
        var customerId = 0;
        if (Entity.CustomerId != -1)
        {
            customerId = Entity.CustomerId;
        }
        else if (workingDataSetCustomerId > 0)
        {
            customerId = workingDataSetCustomerId;
        }

        return customerId;
    }

    /// <summary>
    /// True if any main-level row whose SaveProductsIsFalse is false uses a configuration with
    /// PostProcessingApplySettingsForAllProducts set; no such rows gives false.
    /// </summary>
    public bool PostProcessingApplySettingsForAllProducts()
    {
        var configurationIds = MainLevelActionRows.Where(x => x.SaveProductsIsFalse == false).Select(x => x.ConfigurationId).ToList();
        return ProductMasterConfigurations.Where(x => configurationIds.Contains(x.Id)).Any(x => x.Settings.PostProcessingApplySettingsForAllProducts);
    }
}
