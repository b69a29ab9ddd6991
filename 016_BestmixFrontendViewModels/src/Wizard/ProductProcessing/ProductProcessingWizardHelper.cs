/*
 * Builds and runs three product batch-processing wizards: refresh, substitution and recursive
 * update. Each public method creates a fresh shared state and loads the stored configurations and
 * a default configuration for its composed type. It then lists the pages, puts them in a
 * WizardContext, awaits the dialog and closes the configuration before returning the shared state.
 * Every page gets the same shared state, so what one page selects or loads is what later pages
 * read. A recipe page type turns picked recipes into product master ids, and a tag helper rebuilds
 * a linked-tag list from edited tag codes.
 */
using System.Collections;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.ProductMasters;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Wizard.ProductProcessing.Refresh;
using Bestmix.Frontend.ViewModels.Wizard.ProductProcessing.RecursiveUpdate;
using Bestmix.Frontend.ViewModels.Wizard.ProductProcessing.Substitute;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Norrorel.Framework.Extensions;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Wizard.ProductProcessing;

public class ProductProcessingWizardHelper
{
    private readonly IDialogProvider _dialogProvider;
    private readonly IUserSettingsService _userSettingsService;
    private INorrorelApiClient _apiClient;
    private INorrorelClientContext _clientContext;
    /// <summary>
    /// Extra part passed to the user-setting key factories, so the substitution wizard keeps its
    /// settings apart from the other product wizards.
    /// </summary>
    private const string SubstitutionKeyName = "Substitution";

    public ProductProcessingWizardHelper(
        IDialogProvider dialogProvider,
        IUserSettingsService userSettingsService,
        INorrorelApiClient apiClient,
        INorrorelClientContext clientContext)
    {
        _dialogProvider = dialogProvider;
        _userSettingsService = userSettingsService;
        _apiClient = apiClient;
        _clientContext = clientContext;
    }

    public async Task<SharedRefreshProductsInfo> ShowRefreshProductsWizard(ViewModelBase wizardOwner)
    {
        // Create empty sharedState for each page to share the uploaded configuration
        var sharedState = new SharedRefreshProductsInfo();
                
        // Load configurations
        var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration();
        // The full list of saved configurations is handed to the first page to choose from; the
        // default one is loaded separately so it can be opened now and closed after the wizard
        // ends.
        var configurations = await ConfigurationHelper.GetConfigurations(
            BestmixConfigurationComposedType.BatchProcessingProductsRefresh);

        var defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(
            BestmixConfigurationComposedType.BatchProcessingProductsRefresh,
            selectedEntitiesForConfiguration);

        // pages
        var wizardPages = new List<IWizardPageViewModel>
        {
            new SelectConfigurationViewModel(
                sharedState,
                defaultConfiguration,
                configurations,
                UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(
                    BestmixDomainType.Product.Name,
                    BestmixDomainType.IngredientPricelist.Name),
                wizardOwner.TabManager),
            CreateSelectRecipesViewModel(sharedState, EntityPermission.Read),
            CreateSelectProductsViewModel(sharedState, EntityPermission.Read),
            new RefreshProductsSettingsViewModel(sharedState),
            new RefreshProductsProcessingViewModel(
                sharedState,
                UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.Product.Name,
                    BestmixDomainType.IngredientPricelist.Name))
        };

        var wizardContext = CreateWizardContext(wizardPages, BestmixToken.UiLabel_BatchProcessingProductsRefresh,
            BestmixImage.BatchProcessing, UserSettingKey.WizardRefreshProducts);

        // Start wizard
        await _dialogProvider.ShowWizard(wizardContext, wizardOwner);
                
        // Close configuration
        await ConfigurationHelper.CloseConfiguration(sharedState, defaultConfiguration);
        
        // The caller receives the same state object the pages filled in, including whatever the
        // processing page left there.
        return sharedState;
    }

    public async Task<SharedSubstituteProductInfo?> ShowSubstituteProductsWizard(ViewModelBase wizardOwner)
    {
        // Create empty sharedState for each page to share the uploaded configuration
        var sharedState = new SharedSubstituteProductInfo();

        // Load configurations
        var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration();
        var configurations = await ConfigurationHelper.GetConfigurations(
            BestmixConfigurationComposedType.BatchProcessingProductsSubstitution);

        var defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(
            BestmixConfigurationComposedType.BatchProcessingProductsSubstitution,
            selectedEntitiesForConfiguration);

        // pages
        var wizardPages = new List<IWizardPageViewModel>
        {
            new SelectConfigurationViewModel(
                sharedState,
                defaultConfiguration,
                configurations,
                selectedEntitiesForConfiguration,
                UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(
                    BestmixDomainType.Product.Name,
                    null,
                    null,
                    SubstitutionKeyName),
                wizardOwner.TabManager),
            CreateSelectRecipesViewModel(sharedState, EntityPermission.Read),
            CreateSelectProductsViewModel(sharedState, EntityPermission.Read),
            new ProductBatchProcessingCompositionViewModel(sharedState),
            new SubstituteProductsSettingsViewModel(sharedState),
            new SubstituteProductsProcessingViewModel(
                sharedState,
                UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.Product.Name, null, null, SubstitutionKeyName))
        };

        var wizardContext = CreateWizardContext(wizardPages, BestmixToken.UILabel_BatchProcessingProductsSubstitution,
            BestmixImage.BatchProcessing, UserSettingKey.WizardSubstituteProducts);

        // Start wizard
        await _dialogProvider.ShowWizard(wizardContext, wizardOwner);

        // Close configuration
        await ConfigurationHelper.CloseConfiguration(sharedState, defaultConfiguration);

        return sharedState;
    }

    public async Task<SharedRecursiveUpdateProductInfo?> ShowRecursiveUpdateWizard(ViewModelBase wizardOwner)
    {
        // Create empty sharedState for each page to share the uploaded configuration
        var sharedState = new SharedRecursiveUpdateProductInfo();

        // Load configurations
        var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration();
        var configurations = await ConfigurationHelper.GetConfigurations(
            BestmixConfigurationComposedType.BatchProcessingProductsRecursiveUpdate);

        var defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(
            BestmixConfigurationComposedType.BatchProcessingProductsRecursiveUpdate,
            selectedEntitiesForConfiguration);

        // pages
        var wizardPages = new List<IWizardPageViewModel>
        {
            new SelectConfigurationViewModel(
                sharedState,
                defaultConfiguration,
                configurations,
                selectedEntitiesForConfiguration,
                UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(
                    BestmixDomainType.Product.Name, BestmixDomainType.Ingredient.Name), wizardOwner.TabManager),
            CreateSelectIngredientViewModel(sharedState, EntityPermission.Read),
            new RecursiveUpdateProductsSettingsViewModel(sharedState),
            new RecursiveUpdateProductsProcessingViewModel(sharedState),
        };

        var wizardContext = CreateWizardContext(wizardPages, BestmixToken.UILabel_BatchProcessingProductsRecursiveUpdate,
            BestmixImage.BatchProcessing, UserSettingKey.WizardRecursiveUpdateProducts);

        // Start wizard
        await _dialogProvider.ShowWizard(wizardContext, wizardOwner);

        // Close configuration
        await ConfigurationHelper.CloseConfiguration(sharedState, defaultConfiguration);

        return sharedState;
    }

    private SelectWithListControlViewModel<ListIngredient> CreateSelectIngredientViewModel(
        ISharedConfiguration sharedState, EntityPermission minimumIngredientPermission)
    {
        // The ingredient filter is built with the client context and user settings, unlike the
        // product filter, which gets only the permission.
        var ingredientFilter = BatchProcessingWizardHelper.CreateFilter<ListIngredient>(_clientContext, _userSettingsService, minimumIngredientPermission);

        var selectIngredientsViewModel =
            new SelectIngredientWithDifferentCustomersViewModel(
                sharedState,
                ConfigurationObjectIndex.Index2,
                minimumIngredientPermission,
                ingredientFilter,
                BestmixDomainType.Ingredient.TranslateTokenPlural);

        // The header reads the plural ingredient token, lower-cased, into the shared "select the
        // items" label.
        selectIngredientsViewModel.Header =
            BestmixToken.UILabel_SelectTheItems.WithParamsToLower(BestmixDomainType.Ingredient.TranslateTokenPlural);

        return selectIngredientsViewModel;
    }

    private SelectWithListControlViewModel<ListProductMaster> CreateSelectProductsViewModel(
        ISharedConfiguration sharedState, EntityPermission minimumProductPermission)
    {
        // Products are stored under Main, the slot the recipe page also writes its derived product
        // master ids to.
        var productFilter =
            FilterHelper.CreateFilter<ListProductMaster>(minimumProductPermission);

        var selectProductsViewModel =
            new SelectWithListControlViewModel<ListProductMaster>(
                sharedState,
                ConfigurationObjectIndex.Main,
                minimumProductPermission,
                true,
                filter: productFilter,
                domainTypeDisplayTokenOverwrite: BestmixDomainType.Product.TranslateTokenPlural);

        selectProductsViewModel.Header =
            BestmixToken.UILabel_SelectTheItems.WithParamsToLower(BestmixDomainType.Product.TranslateTokenPlural);

        return selectProductsViewModel;
    }

    private SelectWithListControlViewModel<ListRecipe> CreateSelectRecipesViewModel(
        ISharedConfiguration sharedState, EntityPermission minimumRecipePermission)
    {
        // Recipes are selected into the Index2 slot, and the page converts them into product
        // master ids stored under Main, the same slot the product page writes to.
        var recipesFilter = BatchProcessingWizardHelper.CreateFilter<ListRecipe>(
            _clientContext, _userSettingsService, minimumRecipePermission);

        var selectRecipesViewModel = new SelectRecipesWithNoRestrictionsViewModel(
            sharedState,
            ConfigurationObjectIndex.Index2,
            minimumRecipePermission,
            recipesFilter,
            BestmixDomainType.Recipe.TranslateTokenPlural,
            targetObjectIndex: ConfigurationObjectIndex.Main
        );

        selectRecipesViewModel.Header =
            BestmixToken.UILabel_SelectTheItems.WithParamsToLower(BestmixDomainType.Recipe.TranslateTokenPlural);

        return selectRecipesViewModel;
    }

    /// <summary>
    /// Assembles the dialog context shared by all three wizards. The window key stores the window
    /// size per wizard, with 1200 by 600 as the first-use default.
    /// </summary>
    private WizardContext CreateWizardContext(
        List<IWizardPageViewModel> wizardPages,
        NorrorelTranslateToken displayToken,
        NorrorelImage image,
        NorrorelUserSettingKey windowSettingsKey)
    {
        var wizardSettings = new WizardSettings(
            displayToken,
            image,
            _userSettingsService.Controls.GetOrCreateUserSettingForWindow(windowSettingsKey, 1200, 600),
            UserSettingKey.WizardProgressBarIsCollapsed
        );

        // Only pages implementing IHasSelection are watched by the save plugin; pages without a
        // selection, such as the settings and processing pages, are not passed to it.
        var configChangedViewModels = wizardPages.OfType<IHasSelection>().ToList();
        
        // Precondition: the first page must be a SelectConfigurationViewModel, or this cast throws
        // InvalidCastException. All three callers put it first.
        var firstViewModel = (SelectConfigurationViewModel)wizardPages.First();
        var saveConfigurationPlugin = new SaveConfigurationPlugin(firstViewModel, configChangedViewModels);

        // The save-configuration plugin is the only plugin attached, so saving the configuration
        // is tied to the selection page and the watched pages.
        var wizardContext = new WizardContext(wizardPages, [saveConfigurationPlugin], wizardSettings);

        return wizardContext;
    }
}

/// <summary>
/// Reuses the view of the generic list-selection page, so only the behaviour below differs from a
/// normal recipe list.
/// </summary>
[UseViewFrom(typeof(SelectWithListControlViewModel<>))]
public class SelectRecipesWithNoRestrictionsViewModel : SelectWithListControlViewModel<ListRecipe>
{
    /// <summary>
    /// The recipes are picked under objectIndex; on leaving, the product masters linked to them
    /// are stored under targetObjectIndex.
    /// </summary>
    public SelectRecipesWithNoRestrictionsViewModel(ISharedConfiguration sharedState, ConfigurationObjectIndex objectIndex,
        EntityPermission configurationEntitiesDataPermission, NorrorelFilter<ListRecipe> filter,
        NorrorelTranslateToken domainTypeDisplayTokenOverwrite, ConfigurationObjectIndex targetObjectIndex)
        : base(sharedState, objectIndex, configurationEntitiesDataPermission, true, filter: filter,
            domainTypeDisplayTokenOverwrite: domainTypeDisplayTokenOverwrite)
    {
        TargetObjectIndex = targetObjectIndex;
    }

    /// <summary>
    /// Writes the recipe selection into the configuration under ObjectIndex, the recipe slot, not
    /// TargetObjectIndex. The last argument tells the helper whether a list control exists. The
    /// page always reports itself valid.
    /// </summary>
    public override async Task<bool> EvaluatePage()
    {
        await _configurationSelectViaHelper.UpdateConfigurationSelection(_sharedState.Configuration, ObjectIndex,
            GetDomainType().Name, ListControlViewModel != null);

        return true;
    }

    public ConfigurationObjectIndex TargetObjectIndex { get; }

    /// <summary>
    /// Clearing the flag on entry means OnLeave re-queries product masters only if the selection
    /// changed while this page was shown.
    /// </summary>
    public override Task OnActivated()
    {
        _sharedState.HasPendingChanges = false;
        return base.OnActivated();
    }

    /// <summary>
    /// Order: derive product masters if needed, save the list selection on Next, then let the base
    /// class finish leaving.
    /// </summary>
    public override async Task<bool> OnLeave(WizardPageDirection direction)
    {
        // For performance reasons we only re-process the products once the previous changes are not saved
        // => pending changes means that the selection has changed so we need to re-process
        if (_sharedState.HasPendingChanges)
        {
            // Now we need to get the product master id of the formula master ids which are linked to the products
            // to create all possible product combinations
            List<int> productMasterIDs = [];

            // First get the recipes, only one product master id per formula master is required
            var formulaMasterIds = ListControlViewModel.SelectedItems
                .DistinctBy(x => x.FormulaMasterGuid).Select(x => x.Id).ToList();

            // Now get the product master ids by the recipe ids
            if (formulaMasterIds.Any())
            {
                // The response JSON is parsed into a product master list and only the ids are
                // kept. With no recipes selected, the call is skipped and the list stays empty.
                var result = (await ExecuteFunction(ApiFunction.GetListProductMastersByRecipeIds,
                    new ProductMaster(),
                    new FunctionArgument()
                        .WithIntList(formulaMasterIds))).Result;

                var response = result.Json
                    .FromJson<GetListProductMastersByRecipeIdsResponse>()
                    .ListProductMasters.Select(x => x.Id);
                productMasterIDs.AddRange(response);
            }

            // Clear all existing recipe ids and replace with the new product master ids
            var productMasterIdsSelect = _sharedState.Configuration.Selections.GetEntityIds(TargetObjectIndex);
            productMasterIdsSelect.Clear();
            productMasterIdsSelect.AddRange(productMasterIDs);
        }

        // Going back does not store the list selection; only moving forward does.
        if (direction is WizardPageDirection.Next)
        {
            // Save selection in user settings
            ListControlViewModel.SaveSelectionInUserSettings();
        }

        return await base.OnLeave(direction);
    }
}

/// <summary>
/// Holds the tags on offer and the tags linked to one item, for a tag-editing view.
/// </summary>
public class SharedProductTagsViewModelHelper
{
    public IList<ListTag>? AllTags { get; set; }

    /// <summary>
    /// Recomputed and sorted ordinally on every read. It is null while AllTags has not been set.
    /// </summary>
    public IList<string>? AllTagCodes => AllTags?.Select(x => x.Code).OrderBy(x => x).ToList();

    public List<ListTag> LinkedTags { get; set; } = [];

    /// <summary>
    /// Also rebuilt on each read, so changes to LinkedTags show up at once.
    /// </summary>
    public List<string> LinkedTagCodes => LinkedTags.Select(x => x.Code).OrderBy(x => x).ToList();

    /// <summary>
    /// Rebuilds linkedTags from the edited codes. enumerable must be null or an IList of strings;
    /// another type makes the cast throw. Example: allTags Bio (Id 5) and Eco (Id 7), edited
    /// ["bio", " ", "New", "new"]. Blank codes go and case-insensitive duplicates keep the first,
    /// giving ["bio", "New"]. "bio" matches Bio, and "New" becomes a tag with a default Id, so
    /// linkedTags is [Bio/5, New]. The work is synchronous and returns a completed task.
    /// </summary>
    public static Task OnTagEdited(
        IEnumerable enumerable,
        IList<ListTag>? allTags,
        List<ListTag> linkedTags)
    {
        // With no known tags nothing is changed, so linkedTags keeps its old content.
        if (allTags == null) return Task.CompletedTask;
        
        var allTagCodes = allTags?
            .Select(x => x.Code)
            .OrderBy(x => x)
            .ToList();
        
        // A null enumerable gives an empty list, which later clears every linked tag.
        var editedTagCodes = ((IList?)enumerable)?
            .Cast<string>()
            .ToList()
            .Where(x => x.IsNotNullOrWhiteSpace())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList() ?? [];

        var existingTagsCodes = editedTagCodes
            .Where(x => allTagCodes?.Contains(x, StringComparer.OrdinalIgnoreCase) == true)
            .ToList();
            
        // Matched tags come from allTags, so they keep the stored code casing, their Id and the
        // allTags order, not the order they were typed in.
        var existingTags = allTags
            .Where(x => existingTagsCodes.Contains(x.Code, StringComparer.OrdinalIgnoreCase))
            .ToList();
            
        // Codes missing from allTags, compared without case, become new tags carrying only a code.
        var newTags = editedTagCodes
            .Where(x => allTagCodes?.Contains(x, StringComparer.OrdinalIgnoreCase) == false)
            .Select(x => new ListTag { Code = x })
            .ToList();
        
        linkedTags.Clear();
        // Copies are stored rather than the allTags objects, so later edits to linked tags do not
        // reach allTags. Existing tags come first, then new ones.
        linkedTags.AddRange(existingTags.Concat(newTags).Select(x => new ListTag { Id = x.Id, Code = x.Code }));
        
        return Task.CompletedTask;
    }
}
