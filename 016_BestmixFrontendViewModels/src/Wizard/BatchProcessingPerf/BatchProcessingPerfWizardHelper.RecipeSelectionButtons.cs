/*
 * Opens recipe batch-processing wizards and swaps the recipe selection view's button set to
 * sub-menus for cost constraints and composition changes. Each wizard method follows one pattern:
 * it starts creating an entity lock group without awaiting it, loads configurations and builds a
 * recipe filter meanwhile, awaits the lock before building the pages, shows the wizard, and then
 * unlocks the group. The button methods cast the shared view model to the recipe selection view,
 * replace its Buttons, set the batch-processing sub-type and refresh it. Configuration lookups
 * read _selectedItemIds, which the entry methods check first with ValidateSelectedItemIds.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.FormulaDetail;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf
{
    public partial class BatchProcessingPerfWizardHelper
    {
        /// <summary>
        /// Builds a five-page wizard on the helper-wide _sharedState: configuration, recipe
        /// selection under the Main object index, site selection under Index2, production parameter
        /// selection, and processing.
        /// </summary>
        private async Task ShowRecipeProductionParametersWizard()
        {
            // Runs before _selectedItemIds is wrapped for the configuration lookup below.
            ValidateSelectedItemIds();

            var entityLockHelper = new EntityLockHelper();
            // The task is only started here, so the configuration, filter and site lookups that
            // follow run while the lock group is being created. The group starts with an empty id
            // list, and the same helper is handed to the recipe selection page.
            Task<LockResult> tryCreateLockGroupTask = entityLockHelper.CreateLockGroupOrShowMdc(EntityLockActionType.BatchProcessing, new List<NorrorelTypedId>(), _viewModelBase);

            SelectedEntitiesForConfiguration selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(_selectedItemIds);
            // The full list feeds the configuration page, while the default below is chosen for
            // the currently selected entities and is also passed to the wizard itself.
            var configurations =
                await ConfigurationHelper.GetConfigurations(Domain.NorrorelEnums.BestmixConfigurationComposedType.BatchProcessingRecipesProductionParameters);
            var defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(Domain.NorrorelEnums.BestmixConfigurationComposedType.BatchProcessingRecipesProductionParameters, selectedEntitiesForConfiguration, null, null);

            var recipeFilter = FilterHelper.CreateFilter<ListRecipe>(EntityPermission.Read, false);
            // With a dimension set on the working data set, recipes are further limited to
            // PushPullFrameworkId equal to true, combined by AND with the read-permission filter.
            if (_bestmixSharedBusinessServices.WorkingDataSet.DimensionId != null)
            {
                recipeFilter.AddFilterField(NorrorelBooleanOperator.AND, "PushPullFrameworkId", NorrorelFilterOperator.Equal, true);
            }

            var sites = await _viewModelBase.ApiClient.GetListObjects<ListSite>(null, false);
            // Keeps readable sites, drops the entry with Id -1, and drops sites that take
            // production parameters from another site. For example, a site whose
            // UseProductionParametersFromSiteId is 5 never appears, while one with no value stays.
            var allowedSites = sites
                .Where(site => site.HasReadPermission && site.Id != -1 && !site.UseProductionParametersFromSiteId.HasValue)
                .ToList();
            // Narrows the list further to sites on which the user may update recipe production
            // properties, checked through the SiteId property.
            allowedSites = _viewModelBase.Permissions.FilterForGivenDomainTypeSecurityProperty<ListSite>(allowedSites, BestmixDomainType.RecipeProductionProperty, "SiteId", EntityPermission.Update, null, true);

            // Awaited before the pages are built, so the recipe page that receives
            // entityLockHelper is created only after the lock attempt has finished.
            await tryCreateLockGroupTask;

            // Page order and object indexes must match: recipes fill ConfigurationObjectIndex.Main
            // and sites fill Index2. The site page receives the pre-filtered allowedSites as its
            // fixed list instead of a filter, and its grid shows only code and description.
            var wizardPages = new List<Norrorel.Framework.Frontend.Classes.Wizard.IWizardPageViewModel>
            {
                new SelectConfigurationViewModel(_sharedState, defaultConfiguration, configurations, selectedEntitiesForConfiguration, UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(BestmixDomainType.Recipe.Name,BestmixDomainType.Site.Name, customTypeName: BestmixConfigurationCustomType.ProductionProperties.Name), _wizardOwner.TabManager),
                new SelectWithListControlViewModel<ListRecipe>(
                    _sharedState,
                    ConfigurationObjectIndex.Main,
                    EntityPermission.Read,
                    true,
                    filter: recipeFilter,
                    entityLockHelper: entityLockHelper),
                new SelectWithListControlViewModel<ListSite>(
                    _sharedState,
                    ConfigurationObjectIndex.Index2,
                    EntityPermission.Update, true,
                    allowedSites, null, null, true, null, false, null, null, false,
                    new Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity.SelectGridOptions().WithOnlyCodeAndDescriptionHeaders()),
                new SelectProductionParametersViewModel(_sharedState),
                new ProductionParametersProcessingViewModel<Recipe>(_sharedState)
            };

            // Runs through _innerWizardHelper with the processing page type as the generic
            // argument and the default configuration from above.
            await _innerWizardHelper.ShowWizard<ProductionParametersProcessingViewModel<Recipe>>(wizardPages, BestmixToken.UILabel_BatchProcessingRecipesProductionParameters, UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.Recipe.Name, BestmixDomainType.Site.Name, customTypeName: BestmixConfigurationCustomType.ProductionProperties.Name), defaultConfiguration);

            // Releases the lock group only after the awaited wizard call has returned.
            await entityLockHelper.UnlockEntityGroup();
        }

        /// <summary>
        /// Opens the recipe detail wizard with the performance variants of the pages. Its
        /// configuration type comes from the Recipe domain type name, and the default configuration
        /// is loaded with the non-working-copy variant.
        /// </summary>
        private async Task ShowRecipeDetailWizard()
        {
            ValidateSelectedItemIds();
            // The three unit converters are built one after another before the lock task starts
            // and are only passed to the processing page.
            var unitConverter = await UnitConverterFactory.BuildUnitConverter(_bestmixSharedBusinessServices);
            var unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(_bestmixSharedBusinessServices);
            var unitConverterNutrient = await UnitConverterFactory.BuildUnitNutrientConverter(_bestmixSharedBusinessServices);

            var entityLockHelper = new EntityLockHelper();
            Task<LockResult> tryCreateLockGroupTask = entityLockHelper.CreateLockGroupOrShowMdc(EntityLockActionType.BatchProcessing, new List<NorrorelTypedId>(), _viewModelBase);

            NorrorelEnum configurationComposedType = BestmixConfigurationComposedType.GetConfigurationComposedTypeFormulaDetail(BestmixDomainType.Recipe.Name);

            SelectedEntitiesForConfiguration selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(_selectedItemIds);
            var configurations = await ConfigurationHelper.GetConfigurations(configurationComposedType);
            var defaultConfiguration = await ConfigurationHelper.GetDefaultConfigurationNonWorkingCopy(_viewModelBase, configurationComposedType, selectedEntitiesForConfiguration, null, null);

            // Unlike the production parameters wizard, this filter is created with Update
            // permission, although the selection page itself is constructed with Read.
            var formulaFilter = FilterHelper.CreateFilter<ListRecipe>(EntityPermission.Update, true);
            if (_bestmixSharedBusinessServices.WorkingDataSet.DimensionId != null)
            {
                formulaFilter.AddFilterField(NorrorelBooleanOperator.AND, "PushPullFrameworkId", NorrorelFilterOperator.Equal, true);
            }

            // Awaited before the pages are built so the recipe selection page gets a lock helper
            // whose creation attempt has completed.
            await tryCreateLockGroupTask;

            // Four pages in order: configuration, recipe selection on the Main index, action
            // settings labelled by UILabel_SetTheActions, and detail processing.
            var pages = new List<Norrorel.Framework.Frontend.Classes.Wizard.IWizardPageViewModel>()
            {
                new SelectConfigurationPerfViewModel(_sharedState, defaultConfiguration, configurations, selectedEntitiesForConfiguration, UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(BestmixDomainType.Recipe.Name), _wizardOwner.TabManager
                ),
                new SelectWithListControlPerfViewModel<ListRecipe>(_sharedState, ConfigurationObjectIndex.Main, EntityPermission.Read, true,
                    filter: formulaFilter, entityLockHelper: entityLockHelper),
                new ConfigurationSettingsPerfViewModel(_sharedState, BestmixToken.UILabel_SetTheActions),
                new RecipeDetailProcessingViewModel(_sharedState, unitConverter, unitConverterNutrient, unitConverterComposition)
            };

            // Uses this class's own ShowWizard with the configuration step displayed, and passes
            // no default configuration argument.
            await ShowWizard<RecipeDetailProcessingViewModel>(pages, BestmixToken.UiLabel_BatchProcessingRecipesDetail, UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.Recipe.Name), isConfigurationStepDisplayed: true);

            await entityLockHelper.UnlockEntityGroup();
        }

        /// <summary>
        /// Opens no wizard. It replaces the selection view's buttons with two buttons, each
        /// starting a cost-constraint wizard. Their can-execute checks always return true, and
        /// visibility comes from function permissions read once when the buttons are built.
        /// </summary>
        private void ShowRecipeCostConstraintsSelectionButtons()
        {
            ValidateSelectedItemIds();

            var constraintButtons = new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuItemCollection
                {
                    new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuButton(BestmixToken.Button_MaterialCostConstraints, BestmixImage.Material,
                        CommandBuilder.CreateAsync(ShowRecipeMaterialCostConstraintsWizard),
                        () => true, noHintInTooltip: false).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_BpMaterialCostConstraints))
                   ,
                    new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuButton(BestmixToken.Button_NutrientCostConstraints, BestmixImage.Nutrient,
                        CommandBuilder.CreateAsync(ShowRecipeNutrientCostConstraintsWizard),
                        () => true, noHintInTooltip: false).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_BpNutrientCostConstraints))
                };
            // The cast throws InvalidCastException if _viewModelBase is any other view model type.
            var viewModelBase = (SelectBatchProcessingViewModel<ListRecipe>)_viewModelBase;
            // Each button goes into its own array, so the view gets two single-item groups.
            // ElementAt(0) and ElementAt(1) rely on the material button being listed before the
            // nutrient button above.
            viewModelBase.Buttons =
                    new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuItemCollection()
                    {
                        new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuItem[] { constraintButtons.ElementAt(0)},
                        new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuItem[] { constraintButtons.ElementAt(1)}
                    };
            // The sub-type is set before Refresh so the view redraws with both the new buttons and
            // the new selection mode.
            viewModelBase.SetSubTypeSelection(EBatchProcessingSubType.ChangeRecipeCostConstraints);
            viewModelBase.Refresh();
        }

        /// <summary>
        /// Builds seven single-button groups for the composition-change wizards, each hidden unless
        /// its matching function permission is granted. All work is synchronous, so it returns
        /// Task.CompletedTask.
        /// </summary>
        private Task ShowRecipeChangeCompositionSelectionButtons()
        {
            ValidateSelectedItemIds();
            var compositionButtonDefinitions = new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuItemCollection()
            {
                new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuItem[]{
                    new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuButton(
                        BestmixToken.Button_AddMaterials,
                        BestmixImage.Add,
                        CommandBuilder.CreateAsync(ShowRecipeCompositionAddMaterialWizard),
                        () => true, noHintInTooltip: false).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_BpChangeCompositionAddMaterials))
                    }
                ,new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuItem[]{
                    new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuButton(
                        BestmixToken.Button_AddToSubRecipes,
                        BestmixImage.AddToSub,
                        CommandBuilder.CreateAsync(ShowRecipeCompositionAddToSubRecipesWizard),
                        () => true, noHintInTooltip: false).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_BpChangeCompositionAddToSubRecipes))
                    }
                ,new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuItem[]{
                    new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuButton(
                        BestmixToken.Button_ReplaceMaterials,
                        NorrorelImage.Replace,
                        CommandBuilder.CreateAsync(ShowRecipeCompositionReplaceMaterialsWizard),
                        () => true, noHintInTooltip: false).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_BpChangeCompositionReplaceMaterials))
                    }
                ,new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuItem[]{
                    new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuButton(
                        BestmixToken.Button_RemoveMaterialsBatchProcessing,
                        NorrorelImage.Delete,
                        CommandBuilder.CreateAsync(ShowRecipeCompositionRemoveMaterialsWizard),
                        () => true, noHintInTooltip: false).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_BpChangeCompositionRemoveMaterials))
                    }
                ,new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuItem[]{
                    new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuButton(
                        BestmixToken.Button_MaterialConstraints,
                        BestmixImage.MaterialConstraints,
                        CommandBuilder.CreateAsync(ShowRecipeCompositionChangeMaterialConstraintsWizard),
                        () => true, noHintInTooltip: false).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_BpChangeCompositionMaterialConstraints))
                    }
                ,new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuItem[]{
                    new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuButton(
                        BestmixToken.Button_ExternalConstraints,
                        BestmixImage.ExternalConstraint,
                        CommandBuilder.CreateAsync(ShowRecipeCompositionChangeExternalMaterialConstraintsWizard),
                        () => true, noHintInTooltip: false).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_BpChangeCompositionExternalConstraints))
                    }
                ,new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuItem[]{
                    new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuButton(
                        BestmixToken.Button_CopyActiveProduct,
                        BestmixImage.SaveActiveProductCompositionToRecipe,
                        CommandBuilder.CreateAsync(ShowRecipeCompositionChangeCopyActiveProductWizard),
                        () => true, noHintInTooltip: false).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_BpChangeCompositionCopyActiveProductComposition))
                    }
            };

            // Same cast and refresh sequence as the cost-constraint buttons, but the whole
            // collection is assigned as built and the sub-type is ChangeRecipeComposition.
            var viewModelBase = (SelectBatchProcessingViewModel<ListRecipe>)_viewModelBase;
            viewModelBase.Buttons = compositionButtonDefinitions;
            viewModelBase.SetSubTypeSelection(EBatchProcessingSubType.ChangeRecipeComposition);
            viewModelBase.Refresh();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Assigns nothing. It only returns the default configuration for recipe composition
        /// changes, chosen for the selected item ids.
        /// </summary>
        private async Task<Configuration> SetDefaultConfigurationForChangeCompositionBatchProcessing()
        {
            SelectedEntitiesForConfiguration selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(_selectedItemIds);
            return await ConfigurationHelper.GetDefaultConfiguration(
                Domain.NorrorelEnums.BestmixConfigurationComposedType.BatchProcessingRecipeChangeComposition,
                selectedEntitiesForConfiguration, null, null);
        }

        /// <summary>
        /// Same lookup as the method above, but for the sub-recipe composition-change configuration
        /// type.
        /// </summary>
        private async Task<Configuration> SetDefaultConfigurationForChangeSubRecipeCompositionBatchProcessing()
        {
            SelectedEntitiesForConfiguration selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(_selectedItemIds);
            return await ConfigurationHelper.GetDefaultConfiguration(
                Domain.NorrorelEnums.BestmixConfigurationComposedType.BatchProcessingSubRecipeChangeComposition,
                selectedEntitiesForConfiguration, null, null);
        }

        /// <summary>
        /// Opens the add-materials wizard. Unlike the other wizards, it creates its own
        /// RecipeChangeCompositionSharedState from the default configuration, and all three pages
        /// work on the Main object index and share one lock helper.
        /// </summary>
        private async Task ShowRecipeCompositionAddMaterialWizard()
        {
            var entityLockHelper = new EntityLockHelper();
            Task<LockResult> tryCreateLockGroupTask = entityLockHelper.CreateLockGroupOrShowMdc(EntityLockActionType.BatchProcessing, new List<NorrorelTypedId>(), _viewModelBase);

            // The default configuration loads while the lock group creation is still pending.
            Configuration defaultConfiguration = await SetDefaultConfigurationForChangeCompositionBatchProcessing();

            // A fresh shared state is created on every call, so each run of this wizard starts
            // from its own state rather than the helper-wide _sharedState.
            var sharedState = new RecipeChangeCompositionSharedState(defaultConfiguration);

            NorrorelFilter<ListRecipe>? recipeFilter = FilterHelper.CreateFilter<ListRecipe>(EntityPermission.Update, true);
            if (_bestmixSharedBusinessServices.WorkingDataSet.DimensionId != null)
            {
                recipeFilter.AddFilterField(NorrorelBooleanOperator.AND, "PushPullFrameworkId", NorrorelFilterOperator.Equal, true);
            }

            // Awaited before the selection and material pages that receive entityLockHelper are
            // constructed.
            await tryCreateLockGroupTask;

            var wizardPages = new List<Norrorel.Framework.Frontend.Classes.Wizard.IWizardPageViewModel>
            {
                new SelectWithListControlViewModel<ListRecipe>(
                    sharedState,
                    ConfigurationObjectIndex.Main,
                    EntityPermission.Read,
                    true,
                    filter: recipeFilter,
                    entityLockHelper: entityLockHelper),
                new SelectCompositionMaterialsToChangeViewModel(
                    ConfigurationObjectIndex.Main,
                    sharedState,
                    entityLockHelper),
                new AddMaterialsProcessingViewModel(ConfigurationObjectIndex.Main, sharedState, UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.Recipe.Name))
            };

            // No configuration page is included, yet the default configuration is still handed to
            // the wizard call.
            await ShowWizardWithoutConfiguration<AddMaterialsProcessingViewModel>(wizardPages, BestmixToken.UILabel_BatchProcessingRecipesAddMaterials, UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.Recipe.Name), defaultConfiguration);

            // The null-conditional call skips unregistering when the shared state holds no
            // FormulaTranslatedEnumHelper. The helper is unregistered before the lock group is
            // released.
            sharedState.FormulaTranslatedEnumHelper?.UnRegister();

            await entityLockHelper.UnlockEntityGroup();
        }
    }
}
