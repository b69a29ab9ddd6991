/*
 * Drives the batch-processing wizards that change recipes inside a multiblend: changing
 * composition (adding materials, adding to sub-recipes, replacing materials, removing materials,
 * material constraints) and changing nutrient constraints. A first menu offers composition or
 * nutrient constraints. Composition swaps in a second set of buttons on the same selection dialog.
 * Each button builds fresh shared state from a default configuration that is preselected with the
 * chosen recipe ids. It loads the current dimension's data and stacks three pages: select recipes,
 * select items, process. ShowWizardWithoutConfiguration closes the calling view model, shows the
 * wizard and saves the processing page. On success, the owner edit view model is told which recipe
 * ids changed.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.Builders;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Security;
using Norrorel.Framework.UserSettings;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Multiblend;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.Multiblend;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic;
using DomainObjectFunctionPermissions = Bestmix.Domain.DomainObjectFunctionPermissions;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Multiblend;

/// <summary>
/// Holds the multiblend, its shared state and the recipe id lists. These are captured once, so
/// every wizard opened from one helper works on the same multiblend and reads the current dimension
/// id at the moment its button runs.
/// </summary>
public class RecipeMultiblendBatchProcessingWizardHelper
{
    private readonly ViewModelBase _viewModelBase;
    private readonly RecipeMultiblend _multiblend;
    /// <summary>
    /// Source of the current dimension id and dimension data. Every wizard reads it when it starts,
    /// so switching dimension later does not affect a wizard that is already open.
    /// </summary>
    private readonly RecipeMultiblendSharedState _multiblendSharedState;
    /// <summary>
    /// Copied to a list in the first constructor. Each wizard uses it to preselect recipes in its
    /// default configuration, except the add-to-sub-recipes wizard, which preselects sub-recipe ids
    /// instead.
    /// </summary>
    private readonly IList<int> _selectedRecipeIds;
    /// <summary>
    /// Kept as the enumerable passed in. It is resolved through the list object cache each time a
    /// wizard builds its recipe selection page, so a deferred query is evaluated again on each use.
    /// </summary>
    private readonly IEnumerable<int> _allRecipeIds;
    /// <summary>
    /// Owner of the shown wizards and of the dialog. It receives the changed recipe ids after a
    /// successful save and is passed to each processing page.
    /// </summary>
    private readonly RecipeMultiblendEditViewModel _wizardOwner;

    /// <summary>
    /// These properties resolve services from ViewModelBase on every access rather than caching
    /// them, so they reflect whatever application services are set at call time.
    /// </summary>
    private INorrorelClientContext? ClientContext                  => ViewModelBase.ApplicationServices?.ClientContext;
    /// <summary>
    /// Without a client context, permissions fall back to PermissionSet.Unauthorized, and every
    /// button visibility check below uses that set.
    /// </summary>
    private PermissionSet       Permissions                       => ClientContext?.Permissions ?? PermissionSet.Unauthorized;
    private ICommandBuilder?    CommandBuilder                    => ViewModelBase.Builders?.CommandBuilder;
    private IUserSettingsService? UserSettingsService => ViewModelBase.ApplicationServices?.UserSettingsService;
    private IDialogProvider? DialogProvider => ViewModelBase.ApplicationServices?.DialogProvider;

    public RecipeMultiblendBatchProcessingWizardHelper(
        RecipeMultiblend multiblend,
        RecipeMultiblendSharedState multiblendSharedState,
        ViewModelBase viewModelBase,
        IEnumerable<int> allRecipeIds,
        IEnumerable<int> selectedRecipeIds,
        RecipeMultiblendEditViewModel wizardOwner)
    {
        // The selected ids are copied with ToList, so later changes to the caller's sequence do
        // not alter the preselection. The all-ids sequence is stored as given.
        _multiblend = multiblend;
        _multiblendSharedState = multiblendSharedState;
        _viewModelBase = viewModelBase;
        _allRecipeIds = allRecipeIds;
        _selectedRecipeIds = selectedRecipeIds.ToList();
        _wizardOwner = wizardOwner;
    }

    /// <summary>
    /// Stores only the view model, owner, multiblend and shared state. The null-forgiving operators
    /// assign the nullable arguments to the non-nullable fields as given.
    /// </summary>
    public RecipeMultiblendBatchProcessingWizardHelper(
        ViewModelBase viewModelBase,
        RecipeMultiblendEditViewModel wizardOwner,
        RecipeMultiblend? multiblend,
        RecipeMultiblendSharedState? multiblendSharedState,
        IBestmixSharedBusinessServices businessServices)
    {
        _viewModelBase = viewModelBase;
        _wizardOwner = wizardOwner;
        _multiblend = multiblend!;
        _multiblendSharedState = multiblendSharedState!;
    }

    /// <summary>
    /// Builds a helper bound to an explicit view model plus the full and selected recipe id lists
    /// used to preselect and offer recipes in the wizards.
    /// </summary>
    public static RecipeMultiblendBatchProcessingWizardHelper CreateInstance(
        RecipeMultiblend multiblend,
        RecipeMultiblendSharedState multiblendSharedState,
        ViewModelBase viewModelBase,
        IEnumerable<int> allRecipeIds,
        IEnumerable<int> selectedRecipeIds,
        RecipeMultiblendEditViewModel wizardOwner)
        => new(
            multiblend,
            multiblendSharedState,
            viewModelBase,
            allRecipeIds,
            selectedRecipeIds,
            wizardOwner);

    /// <summary>
    /// Passes the owner twice, as both the view model used for services and closing and as the
    /// wizard owner, so RecipeMultiblendEditViewModel must be a ViewModelBase.
    /// </summary>
    public static RecipeMultiblendBatchProcessingWizardHelper CreateInstance(
        RecipeMultiblendEditViewModel wizardOwner,
        RecipeMultiblend multiblend,
        RecipeMultiblendSharedState sharedState,
        IBestmixSharedBusinessServices businessServices)
        => new(wizardOwner, wizardOwner, multiblend, sharedState, businessServices);

    #region Generic/Shared

    /// <summary>
    /// Shared by every wizard below. It builds window settings and a wizard context, closes the
    /// calling view model and shows the wizard modally over the owner. It returns true only when
    /// the wizard is confirmed and the processing page's Save reports true.
    /// </summary>
    private async Task<bool> ShowWizardWithoutConfiguration<TProcessingViewModel>(
        List<IWizardPageViewModel> wizardPages,
        NorrorelTranslateToken displayToken,
        NorrorelUserSettingKey userSettingKey,
        Configuration defaultConfiguration)
        where TProcessingViewModel : class, ICanSave, IWizardPageViewModel
    {
        // The 1400 and 800 values are passed to GetOrCreateUserSettingForWindow along with the
        // key, so each wizard key keeps its own stored window setting.
        var wizardSettings = new WizardSettings(
            displayToken,
            BestmixImage.BatchProcessing,
            UserSettingsService!.Controls.GetOrCreateUserSettingForWindow(
                userSettingKey,
                1400d,
                800d),
            UserSettingKey.WizardProgressBarIsCollapsed);

        var wizardContext = new WizardContext(wizardPages, wizardSettings);

        // The calling view model is closed before the wizard opens, so the selection dialog does
        // not stay on screen behind the wizard.
        await _viewModelBase.TryCloseAsync();
        if (await DialogProvider!.ShowWizard(wizardContext, _wizardOwner))
        {
            // Only the page of type TProcessingViewModel is saved, and only when the wizard is
            // confirmed; a cancelled wizard, or a save the page reports as not done, leaves every
            // recipe unchanged and returns false.
            return await wizardContext.GetPage<TProcessingViewModel>().Save();
        }

        return false;
    }

    #endregion

    #region Show Buttons

    /// <summary>
    /// Two top-level buttons. Composition does not open a wizard but replaces the dialog's buttons
    /// with the five composition actions, while nutrient constraints opens its wizard directly.
    /// Each button can always execute and is shown only when its function permission is granted.
    /// </summary>
    public NorrorelMenuItemCollection GetRecipeBatchProcessingButtons()
    {
        var result = new NorrorelMenuItemCollection();

        result.Add(
            new NorrorelMenuButton(
                BestmixToken.Button_Composition,
                BestmixImage.ChangeComposition,
                this.CommandBuilder!.CreateAsync(this.ShowRecipeChangeCompositionSelectionButtons),
                () => true,
                false)
                .WithIsVisible(this.Permissions.HasFunctionPermission(DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeMultiblendFunction_BatchProcessing_Composition)));

        result.Add(
            new NorrorelMenuButton(
                BestmixToken.Button_NutrientConstraints,
                BestmixImage.NutrientConstraints,
                this.CommandBuilder!.CreateAsync(this.ShowRecipeCompositionChangeNutrientConstraintsWizard),
                () => true,
                false)
                .WithIsVisible(this.Permissions.HasFunctionPermission(DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeMultiblendFunction_BatchProcessing_NutrientConstraint)));

        return result;
    }

    /// <summary>
    /// Shows five composition buttons, each gated by its own function permission, on the same
    /// dialog instead of opening a new one. IsSecondPartOfWizard is set before Refresh so the
    /// dialog redraws in its second-step state.
    /// </summary>
    private Task ShowRecipeChangeCompositionSelectionButtons()
    {
        var buttons = new NorrorelMenuItemCollection
        {
            new NorrorelMenuButton(
                BestmixToken.Button_AddMaterials,
                BestmixImage.Add,
                this.CommandBuilder!.CreateAsync(this.ShowRecipeCompositionAddMaterialWizard),
                () => true,
                false)
                .WithIsVisible(this.Permissions.HasFunctionPermission(DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeMultiblendFunction_BatchProcessing_AddMaterial)),
            new NorrorelMenuButton(
                BestmixToken.Button_AddToSubRecipes,
                BestmixImage.AddToSub,
                this.CommandBuilder!.CreateAsync(this.ShowRecipeCompositionAddToSubRecipesWizard),
                () => true,
                false)
                .WithIsVisible(this.Permissions.HasFunctionPermission(DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeMultiblendFunction_BatchProcessing_AddToSubRecipes)),
            new NorrorelMenuButton(
                BestmixToken.Button_ReplaceMaterials,
                NorrorelImage.Replace,
                this.CommandBuilder!.CreateAsync(this.ShowRecipeCompositionReplaceMaterialWizard),
                () => true,
                false)
                .WithIsVisible(this.Permissions.HasFunctionPermission(DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeMultiblendFunction_BatchProcessing_ReplaceMaterial)),
            new NorrorelMenuButton(
                BestmixToken.Button_RemoveMaterialsBatchProcessing,
                NorrorelImage.Delete,
                this.CommandBuilder!.CreateAsync(this.ShowRecipeCompositionRemoveMaterialWizard),
                () => true,
                false)
                .WithIsVisible(this.Permissions.HasFunctionPermission(DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeMultiblendFunction_BatchProcessing_RemoveMaterial)),
            new NorrorelMenuButton(
                BestmixToken.Button_MaterialConstraints,
                BestmixImage.MaterialConstraints,
                this.CommandBuilder!.CreateAsync(this.ShowRecipeCompositionChangeMaterialConstraintsWizard),
                () => true,
                false)
                .WithIsVisible(this.Permissions.HasFunctionPermission(DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeMultiblendFunction_BatchProcessing_MaterialConstraint)),
        };

        // The double cast through object compiles for any ViewModelBase. At run time it throws
        // InvalidCastException unless this helper was built with a
        // MultiblendSelectBatchProcessingViewModel as its view model.
        var selectBatchProcessingViewModel = (MultiblendSelectBatchProcessingViewModel)(object)_viewModelBase;
        selectBatchProcessingViewModel.Buttons = buttons;
        selectBatchProcessingViewModel.IsSecondPartOfWizard = true;
        selectBatchProcessingViewModel.Refresh();
        return Task.CompletedTask;
    }
    #endregion

    /// <summary>
    /// Nutrient-constraint wizard: select recipes, select the nutrient constraints to change, then
    /// process. The processing helper here is built from dimension data alone, and after a
    /// successful save it supplies the ids of recipes it actually changed.
    /// </summary>
    private async Task ShowRecipeCompositionChangeNutrientConstraintsWizard()
    {
        var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(_selectedRecipeIds);
        // The configuration is a non-working copy preselected with the selected recipe ids, and
        // the shared state is built on it, so the first page starts with those recipes checked.
        var defaultConfiguration = await ConfigurationHelper.GetDefaultConfigurationNonWorkingCopy(
            _viewModelBase,
            BestmixConfigurationComposedType.BatchProcessingMultiblendChangeNutrientConstraints,
            selectedEntitiesForConfiguration);

        var recipeFilter = FilterHelper.CreateFilter<ListRecipe>(EntityPermission.Read);

        var nutrientConstraintSharedState = new RecipeChangeNutrientConstraintsSharedState(defaultConfiguration);

        // Dimension data is fetched for the dimension current at this moment and reused by the
        // processing helper for the whole wizard.
        var dimensionData = await _multiblendSharedState.Dimensions.GetDimensionData(_multiblendSharedState.CurrentDimensionId);

        var processingHelper = new MultiblendBatchProcessingNutrientConstraintsHelper(dimensionData);

        // Every recipe the helper was given is offered on the first page, not just the selected
        // ones. The selection alone decides what is processed.
        var allRecipes = _viewModelBase.ApiClient.ListObjectCache.Get<ListRecipe>(_allRecipeIds);

        var wizardPages = new List<IWizardPageViewModel>
        {
            new SelectWithListControlPerfViewModel<ListRecipe>(
                nutrientConstraintSharedState,
                ConfigurationObjectIndex.Main,
                EntityPermission.Read,
                true,
                allRecipes,
                recipeFilter,
                null,
                null,
                true,
                false,
                null,
                null,
                false,
                false,
                null,
                new SelectGridOptions().WithExcludeHeaders(BestmixToken.Field_Forecast)),
            new SelectNutrientConstraintsToChangeViewModel(nutrientConstraintSharedState, false),

            new RecipeMultiblendChangeNutrientConstraintsViewModel(
                _wizardOwner,

                 processingHelper,

                nutrientConstraintSharedState,

                _multiblendSharedState,
                UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.RecipeMultiblend.Name, BestmixDomainType.Nutrient.Name)),
        };

        // The title takes the multiblend code and description, plus " - " and the customer
        // description when there is a customer, otherwise an empty string. For example, code M1
        // with customer C yields the third parameter " - C description".
        var result = await ShowWizardWithoutConfiguration<RecipeMultiblendChangeNutrientConstraintsViewModel>(
            wizardPages,
            BestmixToken.UILabel_MultiblendBatchProcessingRecipesNutrientConstraints.WithParams(
                _multiblend.Code,
                _multiblend.DescriptionOrNoDescription,
                _multiblend.HasCustomer ? " - " + _multiblend.Customer!.DescriptionOrNoDescription : string.Empty),
            UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.RecipeMultiblend.Name, BestmixDomainType.Nutrient.Name),
            defaultConfiguration);

        // The owner is notified with the helper's changed recipe ids rather than the selected ids.
        // A recipe that was selected but left unchanged is not reported.
        if (result)
        {
            var recipeIds = processingHelper.ChangedRecipeIds.ToList();

            await _wizardOwner.OnAfterBatchProcessingNutrientConstraints(recipeIds);
        }
    }

    /// <summary>
    /// Opens the selection dialog over the owner's multiblend formulas. Only formulas whose visual
    /// optimization status is one of the five listed, whose optimization type is not Production,
    /// and whose recipe type is the domain type named "Recipe" are offered. Those marked Use start
    /// selected.
    /// </summary>
    public Task ShowMultiblendChangeCompositionSelectionButtons()
    {
        // PERF: Creates a view model with "selected formulas" to  which the (Add to sub, etc.) are applied
        var allowedVisualOptimizationStatus = new HashSet<MultiblendFormulaVisualOptimizationStatus> { MultiblendFormulaVisualOptimizationStatus.Infeasible, MultiblendFormulaVisualOptimizationStatus.Optimal,
            MultiblendFormulaVisualOptimizationStatus.Suboptimal, MultiblendFormulaVisualOptimizationStatus.Modified,
            MultiblendFormulaVisualOptimizationStatus.Manual };


        // The filter is a deferred query. allFormulaIds is passed without ToList, so it is
        // evaluated against the Formulas collection whenever the dialog enumerates it, while
        // selectedFormulaIds is fixed now.
        var formulas = _wizardOwner.FormulaMultiblendFormulasViewModel.Formulas.Where(x => allowedVisualOptimizationStatus.Contains(x.VisualOptimizationStatus) && x.OptimizationType != BestmixMultiblendOptimizationType.Production && x.RecipeType == NorrorelDomainType.GetByName("Recipe"));
        var allFormulaIds = formulas.Select(x => x.Id);
        var selectedFormulaIds = formulas.Where(x => x.Use).Select(x => x.Id).ToList();

        var dialog = new MultiblendSelectBatchProcessingViewModel(
            _multiblend,
            _multiblendSharedState,
            allFormulaIds,
            selectedFormulaIds,
            _wizardOwner);

        DialogProvider!.ShowDialog(dialog, _viewModelBase);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Add-materials wizard: select recipes, choose materials, process. On success the owner is
    /// notified with the recipe ids stored in the shared configuration's first object collection,
    /// which holds the recipes selected on the first page.
    /// </summary>
    private async Task ShowRecipeCompositionAddMaterialWizard()
    {
        var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(_selectedRecipeIds);
        var defaultConfiguration = await ConfigurationHelper.GetDefaultConfigurationNonWorkingCopy(
            _viewModelBase,
            BestmixConfigurationComposedType.BatchProcessingMultiblendChangeCompositionAddMaterials,
            selectedEntitiesForConfiguration);

        var recipeFilter = FilterHelper.CreateFilter<ListRecipe>(EntityPermission.Read);

        var sharedState = new RecipeChangeCompositionSharedState(defaultConfiguration);
        // The dimension id is captured once and handed to the processing helper with its data, so
        // the whole wizard operates on this dimension.
        var currentDimension = _multiblendSharedState.CurrentDimensionId;
        var dimensionData = await _multiblendSharedState.Dimensions.GetDimensionData(currentDimension);
        var bestmixSharedBusinessServices = new BestmixSharedBusinessServices(_viewModelBase.SharedBusinessServices);
        var processingHelper = new MultiblendBatchProcessingChangeCompositionHelper(sharedState, _multiblend, _multiblendSharedState, bestmixSharedBusinessServices, currentDimension, dimensionData);
        var allRecipes = _viewModelBase.ApiClient.ListObjectCache.Get<ListRecipe>(_allRecipeIds);
        var wizardPages = new List<IWizardPageViewModel>
        {
            new SelectWithListControlPerfViewModel<ListRecipe>(
                sharedState,
                ConfigurationObjectIndex.Main,
                EntityPermission.Read,
                true,
                allRecipes,
                recipeFilter,
                null,
                null,
                true,
                false,
                null,
                null,
                false,
                false,
                null,
                new SelectGridOptions().WithExcludeHeaders(BestmixToken.Field_Forecast)),
            new MultiblendSelectCompositionMaterialsToChangeViewModel(this, sharedState, false, true, null),
            new RecipeMultiblendAddMaterialViewModel(
                _wizardOwner,
                processingHelper,
                sharedState,
                _multiblendSharedState,
                UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.RecipeMultiblend.Name),
                true,
                false),
        };

        // The page saved on confirmation is looked up by
        // MultiblendChangeCompositionProcessingViewModel, not by the concrete add-material page
        // type.
        var success = await ShowWizardWithoutConfiguration<MultiblendChangeCompositionProcessingViewModel>(
            wizardPages,
            BestmixToken.UILabel_MultiblendBatchProcessingRecipesAddMaterials.WithParams(
                _multiblend.Code,
                _multiblend.DescriptionOrNoDescription,
                _multiblend.HasCustomer ? " - " + _multiblend.Customer!.DescriptionOrNoDescription : string.Empty),
            UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.RecipeMultiblend.Name),
            defaultConfiguration);

        if (success)
        {
            var recipeIds = sharedState.Configuration.Selections.ObjectCollection1.EntityIds.ToList();
            await _wizardOwner.OnAfterBatchProcessingCompositionChanged(recipeIds);
        }
    }

    /// <summary>
    /// Add-to-sub-recipes wizard. It offers sub-recipes included by the multiblend's main recipes
    /// instead of the helper's recipe lists, and afterwards maps the chosen sub-recipes back to
    /// their main recipes for the owner.
    /// </summary>
    private async Task ShowRecipeCompositionAddToSubRecipesWizard()
    {
        var dimensionId = _multiblendSharedState.CurrentDimensionId;
        var dimensionData = await _multiblendSharedState.Dimensions.GetDimensionData(dimensionId);

        // PERF Find sub recipes, represents them as formulas
        var subFormulaIds = dimensionData.DimensionFormulaRelatedData.MainRecipeIdsForIncludedRecipeId
            .Where(kvp => kvp.Value.Any(mainRecipeId =>
                _multiblendSharedState.Dimensions.GetMainFormulaByRecipeIdWithoutSyncData(
                    _multiblend, dimensionId, mainRecipeId)?.IsRecipe ?? false))
            .Select(kvp => kvp.Key)
            .ToList();

        // A List<int> always converts to IList<int>, so the as-cast never yields null here. The
        // preselection is every found sub-recipe, not the helper's selected ids.
        var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(subFormulaIds as IList<int>);
        var defaultConfiguration = await ConfigurationHelper.GetDefaultConfigurationNonWorkingCopy(
            _viewModelBase,
            BestmixConfigurationComposedType.BatchProcessingMultiblendChangeCompositionAddToSubRecipes,
            selectedEntitiesForConfiguration);

        var recipeFilter = FilterHelper.CreateFilter<ListRecipe>(EntityPermission.Read);
        var sharedState = new RecipeChangeCompositionSharedState(defaultConfiguration);

        var processingHelper = new MultiblendBatchProcessingChangeCompositionHelper(
            sharedState,
            _multiblend,
            _multiblendSharedState,
            new BestmixSharedBusinessServices(_viewModelBase.SharedBusinessServices),
            dimensionId,
            dimensionData);

        // Only the found sub-recipes are loaded for the first page, which is titled for
        // sub-recipes and given its own selection label.
        var subRecipes = _viewModelBase.ApiClient.ListObjectCache.Get<ListRecipe>(subFormulaIds);
        var wizardPages = new List<IWizardPageViewModel>
        {
            new SelectWithListControlPerfViewModel<ListRecipe>(
                sharedState,
                ConfigurationObjectIndex.Main,
                EntityPermission.Read,
                true,
                subRecipes,
                recipeFilter,
                null,
                BestmixToken.Navigation_SubRecipes,
                true,
                false,
                null,
                null,
                false,
                false,
                BestmixToken.UiLabel_SelectSubRecipes,
                new SelectGridOptions().WithExcludeHeaders(BestmixToken.Field_Forecast)),
            new MultiblendSelectCompositionMaterialsToChangeViewModel(this, sharedState, false, true, null),
            new RecipeMultiblendAddToSubRecipesViewModel(
            _wizardOwner,
                processingHelper,
                sharedState,
                _multiblendSharedState,
                UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.RecipeMultiblend.Name),
                true,
                false),
        };

        var success = await ShowWizardWithoutConfiguration<MultiblendChangeCompositionProcessingViewModel>(
           wizardPages,
           BestmixToken.UILabel_MultiblendBatchProcessingRecipesAddToSubRecipes.WithParams(
               _multiblend.Code,
               _multiblend.DescriptionOrNoDescription,
               _multiblend.HasCustomer ? " - " + _multiblend.Customer!.DescriptionOrNoDescription : string.Empty),
           UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.RecipeMultiblend.Name),
           defaultConfiguration);

        if (success)
        {
            // Each selected sub-recipe is expanded through the same map it was found in.
            // Duplicates are not removed. For example, selecting [7, 8] with 7→[1, 2] and 8→[2]
            // reports [1, 2, 2].
            var mainRecipeIds = sharedState.Configuration.Selections.ObjectCollection1.EntityIds
                .SelectMany(subRecipeId => dimensionData.DimensionFormulaRelatedData.MainRecipeIdsForIncludedRecipeId[subRecipeId])
                .ToList();
            await _wizardOwner.OnAfterBatchProcessingCompositionChanged(mainRecipeIds);
        }
    }

    /// <summary>
    /// Replace-materials wizard. It also creates an entity lock group for multiblend batch
    /// processing and hands the lock helper to the replacement page, then releases the group once
    /// the wizard closes.
    /// </summary>
    private async Task ShowRecipeCompositionReplaceMaterialWizard()
    {
        var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(_selectedRecipeIds);
        var defaultConfiguration = await ConfigurationHelper.GetDefaultConfigurationNonWorkingCopy(
            _viewModelBase,
            BestmixConfigurationComposedType.BatchProcessingMultiblendChangeCompositionReplaceMaterials,
            selectedEntitiesForConfiguration);

        var recipeFilter = FilterHelper.CreateFilter<ListRecipe>(EntityPermission.Read);

        var entityLockHelper = new EntityLockHelper();
        // The lock group is requested with an empty id list, and its task is only awaited after
        // the dimension data and processing helper are built, so both run concurrently.
        var tryCreateLockGroupTask = entityLockHelper.CreateLockGroupOrShowMdc(EntityLockActionType.MultiblendBatchProcessing, new List<NorrorelTypedId>(), _viewModelBase);

        var multiblendReplaceMaterialSharedState = new RecipeChangeCompositionSharedState(defaultConfiguration);
        var currentDimension = _multiblendSharedState.CurrentDimensionId;
        var dimensionData = await _multiblendSharedState.Dimensions.GetDimensionData(currentDimension);
        var bestmixSharedBusinessServices = new BestmixSharedBusinessServices(_viewModelBase.SharedBusinessServices);
        var processingHelper = new MultiblendBatchProcessingChangeCompositionHelper(multiblendReplaceMaterialSharedState, _multiblend, _multiblendSharedState, bestmixSharedBusinessServices, currentDimension, dimensionData);
        await tryCreateLockGroupTask;
        var allRecipes = _viewModelBase.ApiClient.ListObjectCache.Get<ListRecipe>(_allRecipeIds);
        var wizardPages = new List<IWizardPageViewModel>
        {
            new SelectWithListControlPerfViewModel<ListRecipe>(
                multiblendReplaceMaterialSharedState,
                ConfigurationObjectIndex.Main,
                EntityPermission.Read,
                true,
                allRecipes,
                recipeFilter,
                null,
                null,
                true,
                false,
                null,
                null,
                false,
                false,
                null,
                new SelectGridOptions().WithExcludeHeaders(BestmixToken.Field_Forecast)),
            new MultiblendSelectCompositionMaterialsToReplaceViewModel(this, multiblendReplaceMaterialSharedState, entityLockHelper, true),
            new RecipeMultiblendReplaceMaterialViewModel(
               _wizardOwner,
                processingHelper,
                multiblendReplaceMaterialSharedState,
                _multiblendSharedState,
                UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.RecipeMultiblend.Name),
                true,
                true),
        };

        // This wizard's window setting key is built from the Recipe domain type name, unlike the
        // other composition wizards, so its stored window setting is separate from theirs.
        var needToApplyChanges = await ShowWizardWithoutConfiguration<MultiblendChangeCompositionProcessingViewModel>(
            wizardPages,
            BestmixToken.UILabel_BatchProcessingMulltiblendReplaceMaterials.WithParams(
                _multiblend.Code,
                _multiblend.DescriptionOrNoDescription,
                _multiblend.HasCustomer ? " - " + _multiblend.Customer!.DescriptionOrNoDescription : string.Empty),
            UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.Recipe.Name),
            defaultConfiguration);

        // The group is unlocked after the wizard closes, whether it was confirmed or cancelled,
        // and before the owner is notified.
        await entityLockHelper.UnlockEntityGroup();

        if (needToApplyChanges)
        {
            var recipeIds = multiblendReplaceMaterialSharedState.Configuration.Selections.ObjectCollection1.EntityIds.ToList();
            await _wizardOwner.OnAfterBatchProcessingCompositionChanged(recipeIds);
        }
    }

    /// <summary>
    /// Remove-materials wizard, following the add-materials flow. The processing page takes no
    /// extra flags, and success reports the recipes selected on the first page.
    /// </summary>
    private async Task ShowRecipeCompositionRemoveMaterialWizard()
    {
        var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(_selectedRecipeIds);
        var defaultConfiguration = await ConfigurationHelper.GetDefaultConfigurationNonWorkingCopy(
            _viewModelBase,
            BestmixConfigurationComposedType.BatchProcessingMultiblendChangeCompositionRemoveMaterials,
            selectedEntitiesForConfiguration);

        var recipeFilter = FilterHelper.CreateFilter<ListRecipe>(EntityPermission.Read);

        var sharedState = new RecipeChangeCompositionSharedState(defaultConfiguration);
        var currentDimension = _multiblendSharedState.CurrentDimensionId;
        var dimensionData = await _multiblendSharedState.Dimensions.GetDimensionData(currentDimension);
        var bestmixSharedBusinessServices = new BestmixSharedBusinessServices(_viewModelBase.SharedBusinessServices);
        var processingHelper = new MultiblendBatchProcessingChangeCompositionHelper(sharedState, _multiblend, _multiblendSharedState, bestmixSharedBusinessServices, currentDimension, dimensionData);

        var allRecipes = _viewModelBase.ApiClient.ListObjectCache.Get<ListRecipe>(_allRecipeIds);

        var wizardPages = new List<IWizardPageViewModel>
        {
            new SelectWithListControlPerfViewModel<ListRecipe>(
                sharedState,
                ConfigurationObjectIndex.Main,
                EntityPermission.Read,
                true,
                allRecipes,
                recipeFilter,
                null,
                null,
                true,
                false,
                null,
                null,
                false,
                false,
                null,
                new SelectGridOptions().WithExcludeHeaders(BestmixToken.Field_Forecast)),
            new MultiblendSelectCompositionMaterialsToChangeViewModel(this, sharedState, true, false, null),
            new RecipeMultiblendRemoveMaterialViewModel(
                _wizardOwner,
                processingHelper,
                sharedState,
                _multiblendSharedState,
                UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.RecipeMultiblend.Name)),
        };

        var success = await ShowWizardWithoutConfiguration<MultiblendChangeCompositionProcessingViewModel>(
            wizardPages,
            BestmixToken.UILabel_MultiblendBatchProcessingRecipesRemoveMaterials.WithParams(
                _multiblend.Code,
                _multiblend.DescriptionOrNoDescription,
                _multiblend.HasCustomer ? " - " + _multiblend.Customer!.DescriptionOrNoDescription : string.Empty),
            UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.RecipeMultiblend.Name),
            defaultConfiguration);

        if (success)
        {
            var recipeIds = sharedState.Configuration.Selections.ObjectCollection1.EntityIds.ToList();
            await _wizardOwner.OnAfterBatchProcessingCompositionChanged(recipeIds);
        }
    }

    /// <summary>
    /// Material-constraints wizard. Its final page is chosen at runtime by a page manager holding
    /// two finishers keyed by class name, so the page saved is found through IWizardDynamicFinisher
    /// rather than a concrete type.
    /// </summary>
    private async Task ShowRecipeCompositionChangeMaterialConstraintsWizard()
    {
        var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(_selectedRecipeIds);
        var defaultConfiguration = await ConfigurationHelper.GetDefaultConfigurationNonWorkingCopy(
            _viewModelBase,
            BestmixConfigurationComposedType.BatchProcessingMultiblendChangeCompositionMaterialConstraints,
            selectedEntitiesForConfiguration);

        var recipeFilter = FilterHelper.CreateFilter<ListRecipe>(EntityPermission.Read);

        var sharedState = new RecipeChangeCompositionSharedState(defaultConfiguration);

        var currentDimension = _multiblendSharedState.CurrentDimensionId;
        var dimensionData = await _multiblendSharedState.Dimensions.GetDimensionData(currentDimension);
        var bestmixSharedBusinessServices = new BestmixSharedBusinessServices(_viewModelBase.SharedBusinessServices);
        var processingHelper = new MultiblendBatchProcessingChangeCompositionHelper(sharedState, _multiblend, _multiblendSharedState, bestmixSharedBusinessServices, currentDimension, dimensionData);

        // One user setting key is shared by both finishers, so the composition and consolidated
        // views keep a single processing-page setting.
        var userSettingKey = UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.RecipeMultiblend.Name);

        var allRecipes = _viewModelBase.ApiClient.ListObjectCache.Get<ListRecipe>(_allRecipeIds);

        // Both finishers share one processing helper and shared state. The manager starts on the
        // option named for Composition, and the material selection page receives the manager.
        var pageManager = new MultiblendChangeConstraintsProcessingPageManager(
                new Dictionary<string, IWizardDynamicFinisher?>
                {
                    { nameof(RecipeMultiblendChangeMaterialConstraintsCompositionViewModel), new RecipeMultiblendChangeMaterialConstraintsCompositionViewModel( _wizardOwner,  processingHelper, sharedState, _multiblendSharedState, userSettingKey) },
                    { nameof(RecipeMultiblendChangeMaterialConstraintsConsolidatedCompositionViewModel), new RecipeMultiblendChangeMaterialConstraintsConsolidatedCompositionViewModel( _wizardOwner,  processingHelper, sharedState, _multiblendSharedState, userSettingKey) },
                },
                BestmixChangeConstraintsForOption.Composition.Name);

        // The third page is the manager's ActiveFinisher read while this list is built.
        var wizardPages = new List<IWizardPageViewModel>
        {
            new SelectWithListControlPerfViewModel<ListRecipe>(
                sharedState,
                ConfigurationObjectIndex.Main,
                EntityPermission.Read,
                true,
                allRecipes,
                recipeFilter,
                null,
                null,
                true,
                false,
                null,
                null,
                false,
                false,
                null,
                new SelectGridOptions().WithExcludeHeaders(BestmixToken.Field_Forecast)),
            new MultiblendSelectCompositionMaterialsToChangeViewModel(this, sharedState, true, true, pageManager),
            pageManager.ActiveFinisher
        };

        var result = await ShowWizardWithoutConfiguration<IWizardDynamicFinisher>(
            wizardPages,
            BestmixToken.UILabel_MultiblendBatchProcessingRecipesMaterialConstraints.WithParams(
                _multiblend.Code,
                _multiblend.DescriptionOrNoDescription,
                _multiblend.HasCustomer ? " - " + _multiblend.Customer!.DescriptionOrNoDescription : string.Empty),
            UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.RecipeMultiblend.Name),
            defaultConfiguration);

        if (result)
        {
            // As with nutrient constraints, only recipes the processing helper reports as changed
            // are passed to the owner.
            var recipeIds = processingHelper.ChangedRecipeIds.ToList();
            await _wizardOwner.OnAfterBatchProcessingCompositionChanged(recipeIds);
        }
    }

    /// <summary>
    /// Collects the material ids from the material constraints of each selected recipe's main
    /// formula in the current dimension. The set removes duplicates, and an empty selection yields
    /// an empty set.
    /// </summary>
    public HashSet<NorrorelTypedId> GetMaterialsForCurrentDimension(List<int> selectedRecipeIds)
    {
        var currentDimension = _multiblendSharedState.CurrentDimensionId;
        var mainFormulaByRecipeIdForCurrentDimension =
            _multiblendSharedState.Dimensions.GetMainFormulasByRecipeIdsWithoutSyncData(
                _multiblend,
                currentDimension,
                selectedRecipeIds);

        var materialTypedIds = new HashSet<NorrorelTypedId>();

        foreach (var formula in mainFormulaByRecipeIdForCurrentDimension)
        {
            materialTypedIds.AddRange(formula.MaterialConstraints.Select(x => x.MaterialTypedId));
        }

        return materialTypedIds;
    }

    /// <summary>
    /// Collects ingredient material ids from the material tree of each selected recipe's main
    /// formula in the current dimension, rather than from its constraints. The result is the union
    /// across recipes.
    /// </summary>
    public async Task<HashSet<NorrorelTypedId>> GetConsolidatedMaterialsForCurrentDimension(List<int> selectedRecipeIds)
    {
        var currentDimension = _multiblendSharedState.CurrentDimensionId;

        var mainFormulaByRecipeIdForCurrentDimension =
            _multiblendSharedState.Dimensions.GetMainFormulasByRecipeIdsWithoutSyncData(
                _multiblend,
                currentDimension,
                selectedRecipeIds);

        var materialTypedIdsFromRecipesComposition = new HashSet<NorrorelTypedId>();
        var dimensionData = await _multiblendSharedState.Dimensions.GetDimensionData(currentDimension);
        foreach (var formulaData in mainFormulaByRecipeIdForCurrentDimension)
        {
            // The tree is looked up by the main formula's typed id in the dimension's
            // formula-related data, loaded once before the loop.
            var materialTree = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(formulaData.Model.TypedId);
            var materialTypedIds = materialTree.GetMaterialTypedIds().ToHashSet();

            // Only ids for which IsIngredient holds are kept. The Select and Distinct calls do not
            // change the contents of a set that is already distinct.
            materialTypedIds = materialTypedIds.Where(x => x.IsIngredient()).Select(x => x).Distinct().ToHashSet();

            materialTypedIdsFromRecipesComposition.AddRange(materialTypedIds);
        }

        return materialTypedIdsFromRecipesComposition;
    }

    /// <summary>
    /// Reverse lookup from products to product masters in the current dimension's data. A master is
    /// returned when its active product id is in the list. For example, with {10: P5, 11: P6} and
    /// input [P6], the result is [11].
    /// </summary>
    public async Task<List<int>> GetProductMastersFromProductIds(List<NorrorelTypedId> productIds)
    {
        var currentDimension = _multiblendSharedState.CurrentDimensionId;

        var dimensionData = await _multiblendSharedState.Dimensions.GetDimensionData(currentDimension);

        // Products with no master entry are dropped. List.Contains scans the input for each
        // dictionary entry, so the cost grows with both sizes.
        return dimensionData.ActiveProductTypedIdByProductMasterId.Where(x => productIds.Contains(x.Value)).Select(x => x.Key).ToList();
    }
}
