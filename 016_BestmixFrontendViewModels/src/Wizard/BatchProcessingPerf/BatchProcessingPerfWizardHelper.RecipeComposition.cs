/*
 * Opens wizards that change the composition of recipes in bulk: adding materials to sub-recipes,
 * replacing materials, removing materials and changing material constraints. Each wizard method
 * takes the same path: create an entity lock group, load a default configuration, wrap it in a
 * shared state that all of its pages read and write, build a recipe list filter, assemble the
 * pages, show the wizard, then unregister enum helpers and release the lock group. Except for the
 * add-to-sub-recipes wizard, the lock request is started without awaiting, runs while the
 * configuration and filter are prepared, and is awaited before the pages are built. The
 * add-to-sub-recipes wizard also stores its shared state in the _sharedState field, which
 * GetSubRecipesFromRecipeSelection reads and updates when the wizard needs the sub-recipes of the
 * chosen recipes.
 */
using Norrorel.Framework.ApiClient;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.BatchProcessingPerf.ChangeComposition.RecipeComposition;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.ChangeComposition;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.ChangeComposition.RecipeComposition;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Jaldatia.Launcher.Shared;
using Microsoft.ApplicationInsights;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Bestmix.Domain;
using static Norrorel.Framework.Constants;


namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf
{
    public partial class BatchProcessingPerfWizardHelper
    {
        #region Recipe composition
        /// <summary>
        /// Four pages: choose recipes, choose their sub-recipes, choose materials, then process.
        /// Unlike the other wizards, the lock group is awaited before the configuration is loaded.
        /// </summary>
        async Task ShowRecipeCompositionAddToSubRecipesWizard()
        {
            EntityLockHelper entityLockHelper = new EntityLockHelper();
            // The group starts with an empty id list; the same helper goes to the recipe and
            // material pages and is released after the wizard closes.
            await entityLockHelper.CreateLockGroupOrShowMdc(EntityLockActionType.BatchProcessing, new List<NorrorelTypedId>(), _viewModelBase);
            var defaultConfiguration = await SetDefaultConfigurationForChangeSubRecipeCompositionBatchProcessing();

            var commonSharedState = new RecipeChangeSubEntityCompositionSharedState(defaultConfiguration);
            // Must be assigned before the wizard runs, because GetSubRecipesFromRecipeSelection,
            // handed to the sub-recipe page, reads the selection from _sharedState and writes
            // sub-recipe data back into it.
            _sharedState = commonSharedState;

            NorrorelFilter<ListRecipe> listRecipeFilter = FilterHelper.CreateFilter<ListRecipe>(EntityPermission.Read);
            // With a dimension set on the working data set, only recipes whose PushPullFrameworkId
            // field equals true are listed; otherwise only the read-permission restriction
            // applies.
            if (_bestmixSharedBusinessServices.WorkingDataSet.DimensionId != null)
            {
                listRecipeFilter.AddFilterField(NorrorelBooleanOperator.And, nameof(ListRecipe.PushPullFrameworkId),
                    NorrorelFilterOperator.Equal, true);
            }

            // Recipes are selected under the Main index; the sub-recipe, material and processing
            // pages all work on Index2.
            List<IWizardPageViewModel> wizardPages = new List<IWizardPageViewModel>
            {
                new SelectWithListControlPerfViewModel<ListRecipe>(commonSharedState,
                     ConfigurationObjectIndex.Main,
                     EntityPermission.Read, true, null, listRecipeFilter, null, null, true, false, entityLockHelper),
                new SelectSubEntityWithListControlPerfViewModel<ListRecipe>(commonSharedState,
                    ConfigurationObjectIndex.Index2, EntityPermission.Read, null, listRecipeFilter,
                    null, BestmixToken.Navigation_SubRecipes, true, false, null, null, false,
                    BestmixToken.UILabel_SelectTheItems.WithParamsToLower(BestmixToken.Navigation_SubRecipes), GetSubRecipesFromRecipeSelection),
                new SelectCompositionMaterialsToChangeViewModel(ConfigurationObjectIndex.Index2,
                    commonSharedState, entityLockHelper, false, true, true, false, true),

                    new AddToSubRecipesProcessingViewModel(ConfigurationObjectIndex.Index2, commonSharedState,
                    UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.Recipe.Name))
            };

            // Awaiting here keeps the enum helper and the lock group in place until the wizard
            // closes; the cleanup below only runs afterwards.
            await ShowWizardWithoutConfiguration<AddMaterialsProcessingViewModel>(wizardPages,
                BestmixToken.UILabel_BatchProcessingRecipesAddToSubRecipes, UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(
                    BestmixDomainType.Recipe.Name), defaultConfiguration);

            // Null-conditional because no enum helper is set on this state in this method.
            commonSharedState.FormulaTranslatedEnumHelper?.UnRegister();
            await entityLockHelper.UnlockEntityGroup();
        }

        /// <summary>
        /// Expands the recipes selected in ObjectCollection1 into their sub-recipes for the current
        /// dimension. The server returns parent/child pairs, which are grouped by sub-recipe id.
        /// For example, pairs (MaterialId 7, RecipeId 1), (7, 2) and (9, 1) become {7: [1, 2], 9:
        /// [1]}. The map is stored on the shared state, ids 7 and 9 are added to ObjectCollection2,
        /// and their list objects are returned.
        /// </summary>
        private async Task<List<ListRecipe>> GetSubRecipesFromRecipeSelection()
        {
            // The dimension id comes from a new WorkingDataSet built on ClientContext, not from
            // the shared business services instance used for the filter.
            var workingDataSet = new WorkingDataSet(ClientContext);
            var functionArgument = new FunctionArgument()
                .WithIntList(_sharedState.Configuration.Selections.ObjectCollection1.EntityIds)
                .WithInt(workingDataSet.DimensionId);
            var resultAction = await _viewModelBase.ExecuteFunction(ApiFunction.GetSubRecipeIdsForRecipesByParentsWithDimension, new Recipe(), functionArgument);
            // The null-forgiving operator below means a null deserialization result throws there
            // instead of producing an empty list.
            List<MaterialWithParent>? result = resultAction.Result.Json.FromJson<List<MaterialWithParent>>();
            ISharedSubEntitySharedState? subSharedState = _sharedState as ISharedSubEntitySharedState;
            // Grouping makes each sub-recipe id a single key even when several selected recipes
            // contain it; the value lists every parent recipe id in result order.
            var mainEntityIdsBySubEntityId = result!.GroupBy(o => o.MaterialId)
                .ToDictionary(g => g.Key, g => g.Select(o => o.RecipeId).ToList());

            var subRecipeIds = mainEntityIdsBySubEntityId.Keys;
            // Looks up list objects for the keys only, so each sub-recipe appears once in the
            // returned list.
            var listRecipes = ApiClient!.ListObjectCache.Get<ListRecipe>(subRecipeIds);
            // The cast result is dereferenced directly, so _sharedState must implement
            // ISharedSubEntitySharedState when this runs.
            subSharedState!.MainEntityIdsBySubEntityId = mainEntityIdsBySubEntityId;
            // AddRange appends to whatever ids ObjectCollection2 already holds.
            subSharedState.Configuration!.Selections.ObjectCollection2.EntityIds.AddRange(subRecipeIds);
            return listRecipes;
        }

        /// <summary>
        /// Three pages: choose recipes, choose materials to replace, then process. The
        /// configuration is a non-working-copy default loaded through _viewModelBase, and the
        /// processing page gets a replace-composition helper built on the same shared state.
        /// </summary>
        async Task ShowRecipeCompositionReplaceMaterialsWizard()
        {
            EntityLockHelper entityLockHelper = new EntityLockHelper();
            // Not awaited here, so the lock request overlaps with loading the configuration.
            var tryCreateLockGroupTask = entityLockHelper.CreateLockGroupOrShowMdc(EntityLockActionType.BatchProcessing, new List<NorrorelTypedId>(), _viewModelBase);
            SelectedEntitiesForConfiguration selectedEntitiesForConfiguration =
                new SelectedEntitiesForConfiguration(_selectedItemIds);

            var defaultConfiguration = await ConfigurationHelper.GetDefaultConfigurationNonWorkingCopy(
                _viewModelBase,
                BestmixConfigurationComposedType.BatchProcessingRecipeChangeComposition,
                selectedEntitiesForConfiguration);

            var commonSharedState = new SharedBatchProcessingFormulaComposition(defaultConfiguration);
            NorrorelFilter<ListRecipe> listRecipeFilter = FilterHelper.CreateFilter<ListRecipe>(EntityPermission.Read);
            if (_bestmixSharedBusinessServices.WorkingDataSet.DimensionId != null)
            {
                listRecipeFilter.AddFilterField(NorrorelBooleanOperator.And, nameof(ListRecipe.PushPullFrameworkId),
                    NorrorelFilterOperator.Equal, true);
            }

            await tryCreateLockGroupTask!;
            // Runs after the lock is obtained and before the pages are created, so the enum
            // helpers are set on the state before any page receives it.
            await SetFormulaTranslatedEnumHelper(commonSharedState);

            List<IWizardPageViewModel> wizardPages = new List<IWizardPageViewModel>
            {
                new SelectWithListControlPerfViewModel<ListRecipe>(commonSharedState,
                    ConfigurationObjectIndex.Main, EntityPermission.Read, true, null, listRecipeFilter, null, null, true, false, entityLockHelper),
                new SelectRecipeCompositionMaterialsToReplaceViewModel(commonSharedState, entityLockHelper),
                new RecipeProcessingReplaceMaterialsViewModel( commonSharedState, new BatchProcessingRecipeReplaceCompositionHelper(_bestmixSharedBusinessServices, commonSharedState, UserSettingsService))

            };

            // The type argument matches the last page, RecipeProcessingReplaceMaterialsViewModel.
            await ShowWizardWithoutConfiguration<RecipeProcessingReplaceMaterialsViewModel>(wizardPages,
                BestmixToken.UILabel_BatchProcessingRecipesReplaceMaterials,
                UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.Recipe.Name),
                defaultConfiguration);
            // This wizard sets both the plain and the percent enum helpers, so both are
            // unregistered.
            commonSharedState.FormulaTranslatedEnumHelper?.UnRegister();
            commonSharedState.FormulaTranslatedInPercentEnumHelper?.UnRegister();
            await entityLockHelper.UnlockEntityGroup();
        }

        /// <summary>
        /// Three pages: choose recipes, choose materials to remove, then process. Selection uses
        /// SelectWithListControlViewModel, and materials are chosen under the Main index rather
        /// than a second collection.
        /// </summary>
        async Task ShowRecipeCompositionRemoveMaterialsWizard()
        {
            EntityLockHelper entityLockHelper = new EntityLockHelper();
            var tryCreateLockGroupTask = entityLockHelper.CreateLockGroupOrShowMdc(EntityLockActionType.BatchProcessing, new List<NorrorelTypedId>(), _viewModelBase);
            SelectedEntitiesForConfiguration selectedEntitiesForConfiguration =
                new SelectedEntitiesForConfiguration(_selectedItemIds);
            var defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(
                BestmixConfigurationComposedType.BatchProcessingRecipeChangeComposition, selectedEntitiesForConfiguration);
            var commonSharedState = new RecipeChangeCompositionSharedState(defaultConfiguration);
            // Assigns the configuration again through the property after passing it to the
            // constructor.
            commonSharedState.Configuration = defaultConfiguration;
            NorrorelFilter<ListRecipe> listRecipeFilter = FilterHelper.CreateFilter<ListRecipe>(EntityPermission.Read);
            if (_bestmixSharedBusinessServices.WorkingDataSet.DimensionId != null)
            {
                listRecipeFilter.AddFilterField(NorrorelBooleanOperator.And, nameof(ListRecipe.PushPullFrameworkId),
                    NorrorelFilterOperator.Equal, true);
            }

            // The lock must be held before the pages that receive entityLockHelper are created.
            await tryCreateLockGroupTask!;

            List<IWizardPageViewModel> wizardPages = new List<IWizardPageViewModel>
            {
                new SelectWithListControlViewModel<ListRecipe>(commonSharedState, ConfigurationObjectIndex.Main,
                    EntityPermission.Read, true, null, listRecipeFilter, null, true, null, false, entityLockHelper),
                new SelectCompositionMaterialsToChangeViewModel(ConfigurationObjectIndex.Main, commonSharedState,
                    entityLockHelper, true, false, false, true, true),
                new RemoveMaterialsProcessingViewModel(commonSharedState,
                    UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.Recipe.Name))

            };

            await ShowWizardWithoutConfiguration<RemoveMaterialsProcessingViewModel>(wizardPages,
                BestmixToken.UILabel_BatchProcessingRecipesRemoveMaterials,
                UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.Recipe.Name),
                defaultConfiguration);
            commonSharedState.FormulaTranslatedEnumHelper?.UnRegister();
            await entityLockHelper.UnlockEntityGroup();
        }


        /// <summary>
        /// Three pages: choose recipes, choose materials, then a processing page chosen by a
        /// ChangeConstraintsProcessingPageManager instead of a fixed type.
        /// </summary>
        async Task ShowRecipeCompositionChangeMaterialConstraintsWizard()
        {
            EntityLockHelper entityLockHelper = new EntityLockHelper();
            var tryCreateLockGroupTask = entityLockHelper.CreateLockGroupOrShowMdc(EntityLockActionType.BatchProcessing, new List<NorrorelTypedId>(), _viewModelBase);
            SelectedEntitiesForConfiguration selectedEntitiesForConfiguration =
                new SelectedEntitiesForConfiguration(_selectedItemIds);
            var defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(
                BestmixConfigurationComposedType.BatchProcessingRecipeChangeComposition,
                selectedEntitiesForConfiguration);
            // One processing settings key is shared by both candidate processing pages.
            var processingUserSettingKey = UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.Recipe.Name);

            var commonSharedState = new RecipeChangeCompositionSharedState(defaultConfiguration) { Configuration = defaultConfiguration };
            // Both candidate finishers are created up front on the same shared state, keyed by
            // view model type name.
            var changeConstraintsProcessingPageEntries = new Dictionary<string, IWizardDynamicFinisher>
            {
                { nameof(ChangeMaterialConstraintsProcessingViewModel), new ChangeMaterialConstraintsProcessingViewModel(commonSharedState, processingUserSettingKey) },
                { nameof(ChangeConsolidatedCompositionProcessingViewModel), new ChangeConsolidatedMaterialConstraintsProcessingViewModel(commonSharedState, processingUserSettingKey) }
            };

            // Receives the candidates and the Composition option name; its ActiveFinisher supplies
            // the third page.
            var processingManager = new ChangeConstraintsProcessingPageManager(changeConstraintsProcessingPageEntries,
                BestmixChangeConstraintsForOption.Composition.Name);


            NorrorelFilter<ListRecipe> listRecipeFilter = FilterHelper.CreateFilter<ListRecipe>(EntityPermission.Read);
            if (_bestmixSharedBusinessServices.WorkingDataSet.DimensionId != null)
            {
                listRecipeFilter.AddFilterField(NorrorelBooleanOperator.And, nameof(ListRecipe.PushPullFrameworkId),
                  NorrorelFilterOperator.Equal, true);
            }

            await tryCreateLockGroupTask!;

            // ActiveFinisher is read once while this list is built, and the manager is also passed
            // to the material page.
            var wizardPages = new List<IWizardPageViewModel>
            {
                new SelectWithListControlViewModel<ListRecipe>(commonSharedState, ConfigurationObjectIndex.Main,
                    EntityPermission.Read, true, null, listRecipeFilter, null, true, null, false, entityLockHelper),
                new SelectCompositionMaterialsToChangeViewModel(ConfigurationObjectIndex.Main, commonSharedState,
                   entityLockHelper, true, true, true, false, false, processingManager: processingManager),
                processingManager.ActiveFinisher
            };

            // Typed as IWizardDynamicFinisher because the concrete final page depends on the
            // manager.
            await ShowWizardWithoutConfiguration<IWizardDynamicFinisher>(wizardPages,
                BestmixToken.UILabel_BatchProcessingRecipesChangeMaterialConstraints,
                UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.Recipe.Name), defaultConfiguration);
            commonSharedState.FormulaTranslatedEnumHelper?.UnRegister();
            // The lock group is released only after the wizard has closed and the enum helper has
            // been unregistered.
            await entityLockHelper.UnlockEntityGroup();
        }
        #endregion Recipe composition
    }
}
