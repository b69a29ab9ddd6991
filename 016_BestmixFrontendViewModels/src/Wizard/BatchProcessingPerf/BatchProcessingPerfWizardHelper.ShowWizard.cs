/*
 * Opens the batch-processing dialogs and wizards for recipes and product masters, working on the
 * helper's current selection (_selectedItemIds, _selectedItems). Each entry method builds its
 * filters, configuration and pages, and often starts an entity lock group first. It then closes
 * the calling view model (_viewModelBase) and shows the dialog or wizard over _wizardOwner. The
 * ShowWizard variants differ only in what follows a finished wizard: saving a processing page,
 * clearing _viewModelBase and _wizardOwner, or neither. After a clearing variant has run, both
 * fields must be assigned again before a path that uses them without a null check is called.
 */
using System.Linq.Expressions;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Builders;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Norrorel.Framework.SharedFunctions;
using Norrorel.Framework.UserSettings;
using Autofac;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.FormulaCostConstraints;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.ProductMasterDetail;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf;

public partial class BatchProcessingPerfWizardHelper
{
    #region Wizards

    /// <summary>
    /// Only works without an active dimension in the working data set; with a dimension it shows an
    /// error message and does nothing else. Otherwise it locks, closes the caller, shows the
    /// remove-framework dialog and then releases the lock group.
    /// </summary>
    private async Task ShowRemoveFrameworkScreen()
    {
        if (_bestmixSharedBusinessServices.WorkingDataSet.DimensionId.HasValue)
        {
            _wizardOwner.DialogProvider.ShowMessageBox(_wizardOwner, BestmixToken.ErrMsg_BPRemoveFrameworkDimensionNotPossible);
        }
        else
        {
            ValidateSelectedItemIds();

            var entityLockHelper = new EntityLockHelper();
            // The lock task is started but not awaited yet, so the filter and the user setting key
            // are built while the lock step runs. An empty id list is passed, so no particular
            // entities are named to the lock group here.
            var tryCreateLockGroupTask = entityLockHelper.CreateLockGroupOrShowMdc(EntityLockActionType.BatchProcessing, [], _viewModelBase);

            var recipeFilter = FilterHelper.CreateFilter<ListRecipe>(EntityPermission.Read, true);

            // The key uses only the recipe type name, as the material and nutrient cost constraint
            // wizards do. The label wizard instead adds the dimension name to its key.
            var userSettingKey = UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.Recipe.Name);

            // The dialog needs the lock helper, so the lock group must be in place before it is
            // constructed. As in the refresh wizard, a cancel result from the lock step stops here
            // before anything is closed or shown.
            if (await tryCreateLockGroupTask == LockResult.CancelCurrentAction)
                return;

            var removeFrameworkDialog = new FormulaRemoveFrameworkDialogViewModel<ListRecipe>(userSettingKey, recipeFilter, _selectedItemIds, entityLockHelper);
            // The caller is closed only after the lock step succeeded, so a cancelled lock leaves
            // the original view open.
            await _viewModelBase.TryCloseAsync();
            await DialogProvider.ShowDialog(removeFrameworkDialog, _wizardOwner);
            // Runs after the dialog has closed, whatever its result, so the lock group is released
            // on both confirm and cancel.
            await entityLockHelper.UnlockEntityGroup();
        }
    }

    /// <summary>
    /// The command's can-execute check always returns true. Visibility is a plain bool computed
    /// once when the button is built, so a later permission change does not update an existing
    /// button.
    /// </summary>
    private NorrorelMenuButton GetAssignLabelSelectionButton()
    {
        return new NorrorelMenuButton(BestmixToken.Button_AssignLabelSelection, BestmixImage.Label, CommandBuilder.CreateAsync(ShowRecipeAssignLabelSelectionsWizard),
            () => true)
            .WithIsVisible(
                Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_BpAssignLabelSelections, false));
    }

    /// <summary>
    /// The wizard has four pages: configuration choice, recipe list, action settings and label
    /// assignment, all sharing _sharedState. It finishes through ShowWizardThatFinishes, so no
    /// page's Save is called here after the wizard closes.
    /// </summary>
    private async Task ShowRecipeAssignLabelSelectionsWizard()
    {
        var configurations = await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.BatchProcessingRecipesAssignLabelSelections);

        var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(_selectedItemIds, null, false);
        var defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.BatchProcessingRecipesAssignLabelSelections, selectedEntitiesForConfiguration);

        // Unlike the other recipe filters in this helper, this one requires update permission,
        // because the wizard changes the listed recipes.
        var additionalFilterRecipes = FilterHelper.CreateFilter<ListRecipe>(EntityPermission.Update, true);

        // With an active dimension, an extra AND condition on PushPullFrameworkId narrows the
        // recipe list.
        if (_bestmixSharedBusinessServices.WorkingDataSet.DimensionId.HasValue)
            additionalFilterRecipes.AddFilterField(NorrorelBooleanOperator.And, nameof(ListRecipe.PushPullFrameworkId), NorrorelFilterOperator.Equal, true, NorrorelFilterFieldParenthesisMode.None);

        // When recipe versions are in use, only rows whose ActiveVersion is true are offered, so
        // each recipe appears through its active version.
        if (ApplicationSettings.UseRecipeVersions)
            additionalFilterRecipes.AddFilterField(NorrorelBooleanOperator.And, x => x.ActiveVersion, NorrorelFilterOperator.Is, true, NorrorelFilterFieldParenthesisMode.None);

        var wizardPages = new List<IWizardPageViewModel>
        {
            new SelectConfigurationPerfViewModel(_sharedState, defaultConfiguration, configurations, selectedEntitiesForConfiguration,
                UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(BestmixDomainType.Recipe.Name, BestmixDomainType.Dimension.Name), _wizardOwner.TabManager),
            new SelectWithListControlPerfViewModel<ListRecipe>(_sharedState, ConfigurationObjectIndex.Main, EntityPermission.Update, true, null, additionalFilterRecipes),
            new ConfigurationSettingsPerfViewModel(_sharedState, BestmixToken.UILabel_SetTheActions),
            new AssignLabelSelectionViewModel(_sharedState)
        };

        // The user setting key combines the recipe and dimension type names, matching the keys
        // given to the configuration page above.
        await ShowWizardThatFinishes(wizardPages, BestmixConfigurationComposedType.BatchProcessingRecipesAssignLabelSelections.DisplayToken,
            UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.Recipe.Name, BestmixDomainType.Dimension.Name));
    }

    /// <summary>
    /// Each run builds its own RecipeChangeMaterialCostConstraintsSharedState from a
    /// non-working-copy default configuration instead of using _sharedState. There is no
    /// configuration page; the three pages are recipe list, material choice and processing.
    /// </summary>
    private async Task ShowRecipeMaterialCostConstraintsWizard()
    {
        var entityLockHelper = new EntityLockHelper();
        var tryCreateLockGroupTask = entityLockHelper.CreateLockGroupOrShowMdc(EntityLockActionType.BatchProcessing, [], _viewModelBase);

        var selectedEntities = new SelectedEntitiesForConfiguration(_selectedItemIds, null, false);
        var configuration = await ConfigurationHelper.GetDefaultConfigurationNonWorkingCopy(_viewModelBase, BestmixConfigurationComposedType.BatchProcessingRecipeChangeMaterialCostConstraints, selectedEntities);
        var sharedState = new RecipeChangeMaterialCostConstraintsSharedState(configuration);
        var recipeFilter = FilterHelper.CreateFilter<ListRecipe>(EntityPermission.Read, true);

        if (_bestmixSharedBusinessServices.WorkingDataSet.DimensionId.HasValue)
            recipeFilter.AddFilterField(NorrorelBooleanOperator.And, nameof(ListRecipe.PushPullFrameworkId), NorrorelFilterOperator.Equal, true, NorrorelFilterFieldParenthesisMode.None);

        // Only waits for the lock step to complete; its LockResult is not inspected, so a cancel
        // from the lock step still leads on to the wizard.
        await tryCreateLockGroupTask;

        var pages = new List<IWizardPageViewModel>
        {
            new SelectWithListControlPerfViewModel<ListRecipe>(sharedState, ConfigurationObjectIndex.Main, EntityPermission.Read, true, null, recipeFilter, null, null, true, false, entityLockHelper),
            new SelectMaterialsForCostConstraintsViewModel(sharedState),
            new RecipeMaterialCostConstraintsProcessingViewModel(sharedState)
        };

        await ShowWizardWithoutConfiguration<RecipeMaterialCostConstraintsProcessingViewModel>(pages, BestmixToken.UILabel_BatchProcessingRecipesChangeRecipeMaterialCostConstraints,
            UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.Recipe.Name));

        // Released after the wizard has closed and any save has finished, whether or not the
        // wizard was confirmed.
        await entityLockHelper.UnlockEntityGroup();
    }

    /// <summary>
    /// Mirrors the material cost constraint wizard step for step, but uses the nutrient
    /// configuration type, shared state and pages.
    /// </summary>
    private async Task ShowRecipeNutrientCostConstraintsWizard()
    {
        var entityLockHelper = new EntityLockHelper();
        var tryCreateLockGroupTask = entityLockHelper.CreateLockGroupOrShowMdc(EntityLockActionType.BatchProcessing, [], _viewModelBase);

        var selectedEntities = new SelectedEntitiesForConfiguration(_selectedItemIds, null, false);
        var configuration = await ConfigurationHelper.GetDefaultConfigurationNonWorkingCopy(_viewModelBase, BestmixConfigurationComposedType.BatchProcessingRecipeChangeNutrientCostConstraints, selectedEntities);
        var sharedState = new RecipeChangeNutrientCostConstraintsSharedState(configuration);
        var recipeFilter = FilterHelper.CreateFilter<ListRecipe>(EntityPermission.Read, true);

        if (_bestmixSharedBusinessServices.WorkingDataSet.DimensionId.HasValue)
            recipeFilter.AddFilterField(NorrorelBooleanOperator.And, nameof(ListRecipe.PushPullFrameworkId), NorrorelFilterOperator.Equal, true, NorrorelFilterFieldParenthesisMode.None);

        await tryCreateLockGroupTask;

        var pages = new List<IWizardPageViewModel>
        {
            new SelectWithListControlPerfViewModel<ListRecipe>(sharedState, ConfigurationObjectIndex.Main, EntityPermission.Read, true, null, recipeFilter, null, null, true, false, entityLockHelper),
            new SelectRecipeNutrientCostConstraintsToChangeViewModel(sharedState),
            new RecipeNutrientCostConstraintsProcessingViewModel(sharedState)
        };

        await ShowWizardWithoutConfiguration<RecipeNutrientCostConstraintsProcessingViewModel>(pages, BestmixToken.UILabel_BatchProcessingRecipesChangeRecipeNutrientCostConstraints,
            UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.Recipe.Name));

        await entityLockHelper.UnlockEntityGroup();
    }

    /// <summary>
    /// Returns silently, without any message, when the refresh permission is missing.
    /// </summary>
    private async Task BatchProcessingRefresh()
    {
        if (!Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_BatchProcessingRefreshRecipes, false))
            return;

        // Overwrites the field itself, so recipes without update permission are dropped from the
        // selection for all later use of this helper, not just for this dialog.
        _selectedItems = _selectedItems.Where(x => x.HasUpdatePermission).ToList();

        var entityLockHelper = new EntityLockHelper();

        // Unlike the other locks here, this one lists the filtered recipe ids explicitly and uses
        // _wizardOwner as the context.
        var lockResult = await entityLockHelper.CreateLockGroupOrShowMdc(EntityLockActionType.RefreshingRecipe, _selectedItems.Select(x => x.GetTypedId()).ToList(), _wizardOwner);

        // A cancel returns before the caller is closed, leaving the current view untouched.
        if (lockResult == LockResult.CancelCurrentAction)
            return;

        await _viewModelBase.TryCloseAsync();

        var dialog = new RecipeBatchProcessingRefreshDialogViewModel(entityLockHelper);
        // Cast throws InvalidCastException if any remaining item is not a ListRecipe.
        dialog.Initialize(_selectedItems.Cast<ListRecipe>());
        var result = await DialogProvider.ShowDialog(dialog, _wizardOwner);

        // The lock group is released here only when the dialog returns false; on true it is left
        // in place by this method.
        if (!result)
            await entityLockHelper.UnlockEntityGroup();
    }

    /// <summary>
    /// Public entry point; the executor is used only to load the default configuration. The second
    /// argument to CreateFilter is false here, while the recipe filters pass true. The wizard pages
    /// share _sharedState, and ShowWizard's bool result is ignored.
    /// </summary>
    public async Task ShowProductMasterDetailWizard(ICanExecuteSharedFunction sharedFunctionExecutor)
    {
        var configurations = await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.BatchProcessingProductMastersDetail);
        var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(_selectedItemIds, null, false);
        var defaultConfiguration = await ConfigurationHelper.GetDefaultConfigurationNonWorkingCopy(sharedFunctionExecutor, BestmixConfigurationComposedType.BatchProcessingProductMastersDetail, selectedEntitiesForConfiguration);
        var additionalFilter = FilterHelper.CreateFilter<ListProductMaster>(EntityPermission.Read, false);

        var wizardPages = new List<IWizardPageViewModel>
        {
            new SelectConfigurationPerfViewModel(_sharedState, defaultConfiguration, configurations, selectedEntitiesForConfiguration,
                UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(BestmixDomainType.ProductMaster.Name), _wizardOwner.TabManager),
            new SelectWithListControlPerfViewModel<ListProductMaster>(_sharedState, ConfigurationObjectIndex.Main, EntityPermission.Read, true, null, additionalFilter),
            new ConfigurationSettingsPerfViewModel(_sharedState, BestmixToken.UILabel_SetTheActions),
            new ProductMasterDetailProcessingViewModel(_sharedState)
        };

        await ShowWizard<ProductMasterDetailProcessingViewModel>(wizardPages, BestmixToken.UiLabel_BatchProcessingProductMastersDetail, UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.ProductMaster.Name));
    }

    /// <summary>
    /// Returns true only when the wizard was confirmed and the TViewModel page's Save returned
    /// true. Example: the user cancels, so DialogProvider.ShowWizard yields false, Save is never
    /// called and false is returned. This is the only variant that checks _viewModelBase for null
    /// before closing it.
    /// </summary>
    public async Task<bool> ShowWizard<TViewModel>(List<IWizardPageViewModel> wizardPages, NorrorelTranslateToken displayToken, NorrorelUserSettingKey userSettingKey, bool isConfigurationStepDisplayed = true)
        where TViewModel : class, ICanSave, IWizardPageViewModel
    {
        var wizardContext = CreateWizardContext(wizardPages, displayToken, userSettingKey, isConfigurationStepDisplayed);

        var saved = false;

        if (_viewModelBase != null)
            await _viewModelBase.TryCloseAsync();

        // GetPage must find a page of type TViewModel in wizardPages; each caller includes its
        // processing view model in the list for this reason.
        if (await DialogProvider.ShowWizard(wizardContext, _wizardOwner))
            saved = await wizardContext.GetPage<TViewModel>().Save();

        // Both references are cleared whether or not the wizard was saved, so the helper no longer
        // points at the closed view or its owner.
        _viewModelBase = null;
        _wizardOwner = null;

        return saved;
    }

    /// <summary>
    /// Same flow as ShowWizard without saving a page, and _viewModelBase is dereferenced without a
    /// null check, so it must be set on entry.
    /// </summary>
    private async Task ShowWizardThatFinishes(List<IWizardPageViewModel> wizardPages, NorrorelTranslateToken displayToken, NorrorelUserSettingKey userSettingKey, bool isConfigurationStepDisplayed = true)
    {
        var wizardContext = CreateWizardContext(wizardPages, displayToken, userSettingKey, isConfigurationStepDisplayed);

        await _viewModelBase.TryCloseAsync();
        await DialogProvider.ShowWizard(wizardContext, _wizardOwner);

        _viewModelBase = null;
        _wizardOwner = null;
    }

    /// <summary>
    /// Unlike ShowWizardThatFinishes, it leaves _viewModelBase and _wizardOwner set after the
    /// wizard closes.
    /// </summary>
    private async Task ShowQueuedTaskWizardThatFinishes(List<IWizardPageViewModel> wizardPages, NorrorelTranslateToken displayToken, NorrorelUserSettingKey userSettingKey, bool isConfigurationStepDisplayed = true)
    {
        var wizardContext = CreateWizardContext(wizardPages, displayToken, userSettingKey, isConfigurationStepDisplayed);

        await _viewModelBase.TryCloseAsync();
        await DialogProvider.ShowWizard(wizardContext, _wizardOwner);
    }

    /// <summary>
    /// Builds its own WizardSettings instead of using CreateWizardContext, with the
    /// batch-processing image, a window setting looked up by userSettingKey with 1400 and 800
    /// passed in, and the progress bar collapse key. It saves the processing page only on confirm,
    /// ignores Save's result and does not clear the owner fields.
    /// </summary>
    private async Task ShowWizardWithoutConfiguration<TProcessingViewModel>(List<IWizardPageViewModel> wizardPages, NorrorelTranslateToken displayToken, NorrorelUserSettingKey userSettingKey)
        where TProcessingViewModel : class, ICanSave, IWizardPageViewModel
    {
        var wizardSettings = new WizardSettings(displayToken, BestmixImage.BatchProcessing, UserSettingsService.Controls.GetOrCreateUserSettingForWindow(userSettingKey, 1400, 800),
            UserSettingKey.WizardProgressBarIsCollapsed);

        var wizardContext = new WizardContext(wizardPages, wizardSettings);

        await _viewModelBase.TryCloseAsync();

        if (await DialogProvider.ShowWizard(wizardContext, _wizardOwner))
        {
            await wizardContext.GetPage<TProcessingViewModel>().Save();
        }
    }

    #endregion
}
