/*
 * Runs the batch-processing wizards for recipes: changing external material constraints, copying
 * the active product composition, changing nutrient constraints or nutrient deviations,
 * calculating prices, and executing equations. Most of these methods follow one sequence: open an
 * entity lock group, load a default configuration seeded with the ids selected before the wizard
 * opened, build a recipe filter, assemble pages around one shared-state object, show the wizard,
 * then release the lock group. The recipe filter gains a PushPullFrameworkId condition whenever
 * the working data set has a dimension id. The price calculation wizard takes no lock and keeps
 * its state in the _sharedState field. The equation method hands the wizard to
 * ShowFormulasEquationWizard and then runs the equations itself.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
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
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.FormulasEquationExecution;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.RecipeCalculatePrices;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.FormulaNutrientConstraints;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.FormulaNutrientDeviation;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf;

public partial class BatchProcessingPerfWizardHelper
{
    /// <summary>
    /// Shows the wizard for changing the external constraints of recipes: pick recipes, pick
    /// external constraints, then process the change.
    /// </summary>
    private async Task ShowRecipeCompositionChangeExternalMaterialConstraintsWizard()
    {
        EntityLockHelper entityLockHelper = new EntityLockHelper();
        // The lock group starts with no ids and is awaited before the pages are built, because the
        // recipe selection page receives this same helper.
        await entityLockHelper.CreateLockGroupOrShowMdc(EntityLockActionType.BatchProcessing, new List<NorrorelTypedId>(), _viewModelBase);
        SelectedEntitiesForConfiguration selectedEntities = new SelectedEntitiesForConfiguration(_selectedItemIds);
        
        // The default configuration is loaded for this wizard's composed type. The same object is
        // passed to the shared state here and later as defaultConfiguration to the wizard, so the
        // pages and the wizard work on one instance.
        Configuration configuration = await ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.BatchProcessingRecipeChangeExternalConstraints, selectedEntities);

        RecipeChangeCompositionSharedState sharedState = new RecipeChangeCompositionSharedState(configuration);
        sharedState.Configuration = configuration;

        // Every external constraint list object is fetched once here and handed to the second
        // selection page as its item source.
        var externalConstraints = await ApiClient.GetListObjects<ListExternalConstraint>();
        
        // Audit and folder columns hidden from the external constraint grid through
        // SelectGridOptions below.
        var recipeIgnoreExternalConstraintsExcludedHeaders =
            new List<NorrorelTranslateToken>()
            {
                NorrorelTranslateToken.Field_Folder,
                NorrorelTranslateToken.Field_ModifiedBy,
                NorrorelTranslateToken.Field_ModifiedOn,
                NorrorelTranslateToken.Field_CreatedBy,
                NorrorelTranslateToken.Field_CreatedOn
            };

        // Create permission is required because the selected recipes are changed by this wizard.
        var recipeFilter = FilterHelper.CreateFilter<ListRecipe>(EntityPermission.Create);
        // When the working data set has a dimension id, only recipes with PushPullFrameworkId
        // equal to true are listed; without one the filter is left as created.
        if (_bestmixSharedBusinessServices.WorkingDataSet.DimensionId.HasValue)
        {
            recipeFilter.AddFilterField(NorrorelBooleanOperator.And, nameof(Recipe.PushPullFrameworkId), NorrorelFilterOperator.Equal, true);
        }

        // Page order matters: recipes go to ConfigurationObjectIndex.Main, external constraints
        // (read-only) to Index2, and the processing page comes last with a user-setting key built
        // from the Recipe and ExternalConstraint domain type names.
        List<IWizardPageViewModel> wizardPages =
            new()
            {
                new SelectWithListControlPerfViewModel<ListRecipe>(
                    sharedState,
                    ConfigurationObjectIndex.Main,
                    EntityPermission.Create,
                    true,
                    filter: recipeFilter,
                    entityLockHelper: entityLockHelper),
                new SelectWithListControlPerfViewModel<ListExternalConstraint>(
                    sharedState,
                    ConfigurationObjectIndex.Index2,
                    EntityPermission.Read,
                    false,
                    externalConstraints,
                    null,
                    null,
                    null,
                    true,
                    false,
                    null,
                    null,
                    false,
                    true,
                    null,
                    new SelectGridOptions().WithExcludeHeaders(recipeIgnoreExternalConstraintsExcludedHeaders.ToArray())),
                new ChangeExternalConstraintsProcessingViewModel(sharedState,
                 UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(((NorrorelEnum)BestmixDomainType.Recipe).Name, ((NorrorelEnum)Bestmix.Domain.DomainTypes.BestmixDomainType.ExternalConstraint).Name))
            };

        // The generic argument names the processing page type. The user-setting key is built from
        // the same two domain type names as the processing page key.
        await
            ShowWizardWithoutConfiguration<ChangeExternalConstraintsProcessingViewModel>(  
                wizardPages,
                BestmixToken.UILabel_BatchProcessingRecipesChangeExternalConstraints, 
                UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(((NorrorelEnum)BestmixDomainType.Recipe).Name, ((NorrorelEnum)Bestmix.Domain.DomainTypes.BestmixDomainType.ExternalConstraint).Name),
                defaultConfiguration:configuration); 
        
        // The null-conditional call skips unregistering when the shared state holds no translated
        // enum helper.
        sharedState.FormulaTranslatedEnumHelper?.UnRegister();
        // Runs only after the wizard task has completed, so the lock group covers the whole wizard
        // session.
        await entityLockHelper.UnlockEntityGroup();
    }

    /// <summary>
    /// Shows the wizard that copies the active product composition into the selected recipes. It
    /// uses the same lock, configuration and filter steps as the external constraints wizard, but
    /// has only a recipe selection page and a processing page.
    /// </summary>
    private async Task ShowRecipeCompositionChangeCopyActiveProductWizard()
    {
        EntityLockHelper entityLockHelper = new EntityLockHelper();
        await entityLockHelper.CreateLockGroupOrShowMdc(EntityLockActionType.BatchProcessing, new List<NorrorelTypedId>(), _viewModelBase);
        SelectedEntitiesForConfiguration selectedEntities = new SelectedEntitiesForConfiguration(_selectedItemIds);
        
        Configuration configuration = await ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.BatchProcessingRecipeCopyActiveProduct, selectedEntities);

        RecipeChangeCompositionSharedState sharedState = new RecipeChangeCompositionSharedState(configuration);
        sharedState.Configuration = configuration;

        var recipeFilter = FilterHelper.CreateFilter<ListRecipe>(EntityPermission.Create);
        if (_bestmixSharedBusinessServices.WorkingDataSet.DimensionId.HasValue)
        {
            recipeFilter.AddFilterField(NorrorelBooleanOperator.And, nameof(Recipe.PushPullFrameworkId), NorrorelFilterOperator.Equal, true);
        }
        
        List<IWizardPageViewModel> pages =
            new()
            {
                new SelectWithListControlPerfViewModel<ListRecipe>(
                    sharedState,
                    ConfigurationObjectIndex.Main,
                    EntityPermission.Create,
                    true,
                    filter: recipeFilter,
                    entityLockHelper:entityLockHelper),
                new CopyActiveProductProcessingViewModel(sharedState)
            };
        await
            ShowWizardWithoutConfiguration<CopyActiveProductProcessingViewModel>(  
                pages,
                BestmixToken.UILabel_BatchProcessingRecipesCopyActiveProductComposition, 
                UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(((NorrorelEnum)BestmixDomainType.Recipe).Name, subTypeName:"CopyActiveProduct"),
                defaultConfiguration:configuration); 
        
        // Releases the lock group once the wizard has closed.
        await entityLockHelper.UnlockEntityGroup();
    }

    /// <summary>
    /// Shows the wizard for changing nutrient constraints on recipes, with state typed for Recipe
    /// and ListRecipe.
    /// </summary>
    private async Task ShowRecipeChangeNutrientConstraintsWizard()
    {
        // Selected ids are validated before any lock is requested or configuration loaded.
        ValidateSelectedItemIds();

        FormulaChangeNutrientConstraintsSharedState<Recipe, ListRecipe> nutrientConstraintSharedState = new();

        EntityLockHelper entityLockHelper = new EntityLockHelper();
        // The lock request is started but not awaited yet, so it runs while the configuration
        // loads and the filter is built; its LockResult is not inspected.
        Task<LockResult> tryCreateLockGroupTask = entityLockHelper.CreateLockGroupOrShowMdc(EntityLockActionType.BatchProcessing, new List<NorrorelTypedId>(), _viewModelBase);
        SelectedEntitiesForConfiguration selectedEntities = new SelectedEntitiesForConfiguration(_selectedItemIds);
        
        // The NonWorkingCopy variant takes the view model base and uses the change-composition
        // composed type, not a nutrient-constraint-specific one.
        Configuration configuration = await ConfigurationHelper.GetDefaultConfigurationNonWorkingCopy(_viewModelBase, BestmixConfigurationComposedType.BatchProcessingRecipeChangeComposition, selectedEntities);
        nutrientConstraintSharedState.Configuration = configuration;

        var recipeFilter = FilterHelper.CreateFilter<ListRecipe>(EntityPermission.Create);
        if (_bestmixSharedBusinessServices.WorkingDataSet.DimensionId.HasValue)
        {
            recipeFilter.AddFilterField(NorrorelBooleanOperator.And, nameof(Recipe.PushPullFrameworkId), NorrorelFilterOperator.Equal, true);
        }
        
        // The pending lock is awaited before the pages are built, so the selection page never
        // receives the helper while its group is still being created.
        await tryCreateLockGroupTask;

        // The middle page restricts nutrient constraints to values of type OnProduct.
        List<IWizardPageViewModel> pages =
            new()
            {
                new SelectWithListControlPerfViewModel<ListRecipe>(
                    nutrientConstraintSharedState,
                    ConfigurationObjectIndex.Main,
                    EntityPermission.Create,
                    true,
                    filter: recipeFilter,
                    entityLockHelper:entityLockHelper),
                new SelectFormulaNutrientConstraintsToChangeViewModel<Recipe, ListRecipe>(
                    nutrientConstraintSharedState,
                    true,
                    BestmixFormulaNutrientValueType.OnProduct),
                new RecipeChangeNutrientConstraintsProcessingViewModel(nutrientConstraintSharedState,
                    UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(((NorrorelEnum)BestmixDomainType.Recipe).Name))
            };
        // Unlike the external constraint wizard, no defaultConfiguration is passed; the
        // configuration reaches the pages only through the shared state.
        await
            ShowWizardWithoutConfiguration<RecipeChangeNutrientConstraintsProcessingViewModel>(
                pages,
                BestmixToken.UILabel_BatchProcessingRecipesChangeNutrientConstraints,
                UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(((NorrorelEnum)BestmixDomainType.Recipe).Name));
        
        // Releases the lock group once the wizard has closed.
        await entityLockHelper.UnlockEntityGroup();
    }

    /// <summary>
    /// Shows the wizard for changing nutrient deviations on recipes. It uses the same overlapped
    /// lock and configuration loading as the nutrient constraint wizard.
    /// </summary>
    private async Task ShowRecipeChangeNutrientDeviationWizard()
    {
        ValidateSelectedItemIds();

        FormulaNutrientDeviationSharedState<Recipe, ListRecipe> nutrientDeviationSharedState = new();

        EntityLockHelper entityLockHelper = new EntityLockHelper();
        Task<LockResult> tryCreateLockGroupTask = entityLockHelper.CreateLockGroupOrShowMdc(EntityLockActionType.BatchProcessing, new List<NorrorelTypedId>(), _viewModelBase);
        SelectedEntitiesForConfiguration selectedEntities = new SelectedEntitiesForConfiguration(_selectedItemIds);
        
        // Uses the nutrient-deviation composed type with the non-working-copy lookup.
        Configuration configuration = await ConfigurationHelper.GetDefaultConfigurationNonWorkingCopy(_viewModelBase, BestmixConfigurationComposedType.BatchProcessingRecipeNutrientDeviation, selectedEntities);
        
        nutrientDeviationSharedState.Configuration = configuration;

        var recipeFilter = FilterHelper.CreateFilter<ListRecipe>(EntityPermission.Create);
        if (_bestmixSharedBusinessServices.WorkingDataSet.DimensionId.HasValue)
        {
            recipeFilter.AddFilterField(NorrorelBooleanOperator.And, nameof(Recipe.PushPullFrameworkId), NorrorelFilterOperator.Equal, true);
        }
        
        // Awaited before page construction, for the same reason as in the nutrient constraint
        // wizard.
        await tryCreateLockGroupTask;

        List<IWizardPageViewModel> pages =
            new()
            {
                new SelectWithListControlPerfViewModel<ListRecipe>(
                    nutrientDeviationSharedState,
                    ConfigurationObjectIndex.Main,
                    EntityPermission.Create,
                    true,
                    filter: recipeFilter,
                    entityLockHelper:entityLockHelper),
                new SelectFormulaNutrientDeviationToChangeViewModel<Recipe, ListRecipe>(nutrientDeviationSharedState),
                new RecipeNutrientDeviationProcessingViewModel(nutrientDeviationSharedState,
                    UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(((NorrorelEnum)BestmixDomainType.Recipe).Name))
            };
        // The wizard key uses only the Recipe name, so it matches the key of the nutrient
        // constraint wizard.
        await
            ShowWizardWithoutConfiguration<RecipeNutrientDeviationProcessingViewModel>(
                pages,
                BestmixToken.UILabel_BatchProcessingRecipesNutrientDeviation,
                UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(((NorrorelEnum)BestmixDomainType.Recipe).Name));
        
        // Releases the lock group once the wizard has closed.
        await entityLockHelper.UnlockEntityGroup();
    }

    /// <summary>
    /// Shows the recipe price calculation wizard. It takes no lock, starts with a configuration
    /// selection page and ends in a spreadsheet step.
    /// </summary>
    private async Task ShowRecipeCalculatePricesWizard()
    {
        // The state is stored in the class field rather than a local, so it outlives this call. It
        // is cast back to SharedRecipePriceCalculation for the spreadsheet page.
        _sharedState = new SharedRecipePriceCalculation();

        SelectedEntitiesForConfiguration selectedEntities = new SelectedEntitiesForConfiguration(_selectedItemIds);
        // All configurations of this composed type are loaded for the selection page, alongside
        // the default one it starts on.
        List<ListConfiguration> configurations = await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.BatchProcessingRecipePriceCalculation);
        Configuration configuration = await ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.BatchProcessingRecipePriceCalculation, selectedEntities);

        // Read permission is enough here because the recipes are read for price calculation, not
        // edited.
        var recipeFilter = FilterHelper.CreateFilter<ListRecipe>(EntityPermission.Read);
        if (_bestmixSharedBusinessServices.WorkingDataSet.DimensionId.HasValue)
        {
            recipeFilter.AddFilterField(NorrorelBooleanOperator.And, nameof(Recipe.PushPullFrameworkId), NorrorelFilterOperator.Equal, true);
        }

        // Recipes fill ConfigurationObjectIndex.Main and parameters fill Index3; the equation and
        // preview pages work on the same shared state before the spreadsheet page. Non-Perf select
        // view models are used here, without a lock helper.
        List<IWizardPageViewModel> pages =
            new()
            {
                new SelectConfigurationViewModel(_sharedState, configuration, configurations, UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(((NorrorelEnum)BestmixDomainType.Recipe).Name, ((NorrorelEnum)Bestmix.Domain.DomainTypes.BestmixDomainType.Equation).Name), _wizardOwner.TabManager),
                new SelectWithListControlViewModel<ListRecipe>(_sharedState, ConfigurationObjectIndex.Main, EntityPermission.Read, true, filter: recipeFilter),
                new SelectWithListControlViewModel<ListParameter>(_sharedState, ConfigurationObjectIndex.Index3, EntityPermission.Read, multiSelectFolderNavigation: true, filter: ParameterFilterHelper.ParameterFilterNoTableNoReport()),
                new WizardEquationViewModel(_sharedState),
                new PreviewSettingsViewModel(_sharedState),
                new RecipeCalculatePricesSpreadsheetControlViewModel((SharedRecipePriceCalculation)_sharedState)
            };

        // The spreadsheet definition type selects the recipe price calculation layout for the
        // final step. The configuration is passed positionally, and the key pairs Recipe with
        // RecipePricelist.
        await
            ShowWizardWithSpreadsheetStep<SharedRecipePriceCalculation>(
                pages,
                BestmixToken.UILabel_BatchProcessingRecipesCalculatePrices,
                UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(((NorrorelEnum)BestmixDomainType.Recipe).Name, ((NorrorelEnum)Bestmix.Domain.DomainTypes.BestmixDomainType.RecipePricelist).Name),
                configuration,
                BestmixSpreadsheetDefinitionType.SpreadsheetRecipePriceCalculation);
    }

    /// <summary>
    /// Runs the recipe equation wizard and then executes the chosen equations through the queued
    /// backend client of the wizard owner.
    /// </summary>
    private async Task ShowRecipesEquationWizard()
    {
        IQueuedBackendClient queueClient = _wizardOwner.QueuedBackendClient;
        // The helper is created without a lock group here; it is handed to
        // ShowFormulasEquationWizard and then to the execution helper.
        var entityLockHelper = new EntityLockHelper();

        var sharedFormulasEquationExecution = await ShowFormulasEquationWizard<ListRecipe, Recipe>(
            BestmixConfigurationComposedType.BatchProcessingRecipesEquations,
            BestmixToken.UILabel_BatchProcessingRecipesEquations,
            entityLockHelper);

        // If the wizard result does not allow execution, the lock group is released and nothing
        // runs.
        if (!sharedFormulasEquationExecution.CanStartEquationExecution)
        {
            await entityLockHelper.UnlockEntityGroup();
            return;
        }

        // Execution uses the configuration collected by the wizard's shared state, the queue
        // client and the same lock helper.
        FormulasEquationWizardHelper formulasEquationWizardHelper = new FormulasEquationWizardHelper(sharedFormulasEquationExecution.Configuration, queueClient, entityLockHelper);
        var commentEvents = await formulasEquationWizardHelper.StartExecutingEquation();

        // Any returned comment event routes the results to a log file, which the user is offered
        // to open. No events leads to a plain completion dialog instead.
        if (commentEvents.Any())
        {
            // "BatchProcessingOfEquations" names the log file written for this run.
            LogFileDialogHelper.WriteToLogFileAndShowOpenLogFileDialog(_wizardOwner, "BatchProcessingOfEquations", commentEvents, NorrorelTranslateToken.MsgBox_BatchProcessingEquationsWithComments);
        }
        else
        {
            // The message is parameterized with the lowercased display value of the Recipes
            // translation type, and the dialog can be hidden by the user.
            DialogProvider.ShowHideableDialog(  _wizardOwner, 
                BestmixDomainType.Recipe.TranslateToken, 
                BestmixToken.UILabel_BatchProcessingOfFormulasEquationCompleted,
                BestmixToken.UILabel_BatchProcessingOfFormulasEquation.WithParamsToLower(((NorrorelEnum)BestmixTranslationType.Recipes).DisplayValue));
        }
    }
}
