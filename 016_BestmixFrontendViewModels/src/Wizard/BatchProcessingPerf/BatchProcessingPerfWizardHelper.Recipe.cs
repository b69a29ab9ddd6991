/*
 * Builds the recipe batch-processing menu and opens the wizards and dialogs behind its buttons.
 * Each wizard method follows the same pattern: check the selection, open an entity lock group,
 * load configurations, build a list of pages that share one state object, show the wizard, and
 * then release the lock group. The lock helper is passed to the page where entities are selected,
 * so the lock group must exist before the wizard opens and is released only after it closes.
 * Whether a menu button appears depends on function permissions, and some buttons also depend on
 * features, application settings or the subscription plan.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Menu;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.BatchProcessingPerf;
using Bestmix.Frontend.ViewModels.Main.Formulas.Workflow;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Norrorel.Framework.Frontend.Classes.Wizard;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf;

public partial class BatchProcessingPerfWizardHelper
{
    /// <summary>
    /// Removes materials from the compositions of the selected rations. It uses its own shared
    /// state built around the default configuration, not the class-wide _sharedState.
    /// </summary>
    private async Task ShowRationCompositionRemoveMaterialsWizard()
    {
        // The second argument is null, so only the selected item ids are used to choose the
        // default configuration.
        SelectedEntitiesForConfiguration selectedEntitiesForConfiguration = new(_selectedItemIds, null);
        // Loads a non-working copy of the default configuration for the selected entities. That
        // copy is stored in the shared state that all three pages read.
        Domain.DomainObjects.Configuration configuration = await ConfigurationHelper.GetDefaultConfigurationNonWorkingCopy(_viewModelBase, BestmixConfigurationComposedType.BatchProcessingRationChangeCompositionAddComposition, selectedEntitiesForConfiguration);
        NorrorelFilter<ListRation> rationFilter = FilterHelper.CreateFilter<ListRation>(EntityPermission.Read);

        // All pages and the processing helper receive this same object. The rations and materials
        // chosen on earlier pages reach the processing step only through it.
        ChangeComposition.SharedBatchProcessingFormulaRemoveComposition sharedState = new()
        {
            Configuration = configuration,
        };

        // One lock helper is used by both the selection page and the final unlock call, so the
        // entities locked during selection are the ones released.
        EntityLockHelper entityLockHelper = new EntityLockHelper();
        // The group starts with an empty id list. Entities are added to it later by the ration
        // selection page, which receives entityLockHelper.
        await entityLockHelper.CreateLockGroupOrShowMdc(EntityLockActionType.BatchProcessing, new List<NorrorelTypedId>(), _viewModelBase);

        // The page order is select rations, then choose the materials to remove, then process.
        // Each page depends on what the page before it wrote into sharedState.
        List<IWizardPageViewModel> pageViewModels =
        [
            new SelectWithListControlPerfViewModel<ListRation>(sharedState, ConfigurationObjectIndex.Main, EntityPermission.Read, true, null, rationFilter,
                null, null, true, false, entityLockHelper),

            new ChangeComposition.RationComposition.SelectRationCompositionMaterialsToRemoveViewModel(sharedState,
                BestmixToken.UILabel_SelectTheMaterials),

            new ChangeComposition.RationComposition.RationProcessingRemoveMaterialsViewModel(
                sharedState,
                BestmixToken.UILabel_Processing, new Bestmix.Frontend.ViewModels.Helpers.BatchProcessingPerf.ChangeComposition.RationComposition.BatchProcessingRationRemoveCompositionHelper(_wizardOwner.SharedBusinessServices, sharedState))
        ];

        // The user-setting key is built from the Ration domain type name, so saved wizard settings
        // are kept apart from other batch wizards.
        await ShowWizardThatFinishes(pageViewModels, BestmixToken.UILabel_BatchProcessingRationsRemoveMaterials,
            UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(
                BestmixDomainType.Ration.Name
            ));

        // Runs only after the wizard has finished, which releases every lock taken during
        // selection.
        await entityLockHelper.UnlockEntityGroup();
    }
    
     /// <summary>
     /// Every button's can-execute lambda returns true. Availability is controlled by
     /// WithIsVisible, which uses the matching recipe function permission, or by leaving the button
     /// out of the collection entirely.
     /// </summary>
     public NorrorelMenuItemCollection GetRecipeBatchProcessingButtons()
     {
         var menuButtons = new NorrorelMenuItemCollection();

         menuButtons.Add([new NorrorelMenuButton(BestmixToken.UiLabel_ParameterValues,
             BestmixImage.Parameter,
             CommandBuilder.CreateAsync(ShowRecipeParameterValuesWizard),
             () => true).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_BpParameterValues))]);
         
         menuButtons.Add([new NorrorelMenuButton(BestmixToken.UiLabel_ProductionParameters,
             BestmixImage.ProductionParameters,
             CommandBuilder.CreateAsync(ShowRecipeProductionParametersWizard),
             () => true).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_BpProductionParameters))]);

         menuButtons.Add([new NorrorelMenuButton(BestmixToken.UiLabel_Detail,
             BestmixImage.Recipe,
             CommandBuilder.CreateAsync(ShowRecipeDetailWizard),
             () => true).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_BpDetail))]);

         /*Button - Change Composition */
         menuButtons.Add([new NorrorelMenuButton(BestmixToken.Button_Composition,
             BestmixImage.ChangeComposition,
             CommandBuilder.CreateAsync(ShowRecipeChangeCompositionSelectionButtons),
             () => true).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_BpChangeComposition))]);
         
         // The approve button is added only when recipe statuses are enabled and the
         // ManageWorkflow feature is present. The function permission then decides whether it is
         // visible.
         if (ApplicationSettings.UseRecipeStatuses && Permissions.HasFeature(BestmixFeature.ManageWorkflow))
         {
             menuButtons.Add([new NorrorelMenuButton(BestmixToken.Button_Approve,
                 BestmixImage.Workflow,
                 CommandBuilder.CreateAsync(ShowWorkflowApproveDialog),
                 () => true).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_BpWorkflowApprove))]);
         }
         
         menuButtons.Add([new NorrorelMenuButton(BestmixToken.Button_CopyToSites,
             BestmixImage.CopyToAnotherSite,
             CommandBuilder.CreateAsync(ShowRecipeCopyToSitesWizard),
             () => true).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_BpCopyToSites))]);

         /*Button - Nutrient Constraints */
         menuButtons.Add([new NorrorelMenuButton(BestmixToken.Button_NutrientConstraints,
             BestmixImage.NutrientConstraints,
             CommandBuilder.CreateAsync(ShowRecipeChangeNutrientConstraintsWizard),
             () => true).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_BpNutrientConstraints))]);

         /*Button - Nutrient Deviation */
         menuButtons.Add([new NorrorelMenuButton(BestmixToken.Button_NutrientDeviation,
             BestmixImage.NutrientDeviationReport,
             CommandBuilder.CreateAsync(ShowRecipeChangeNutrientDeviationWizard),
             () => true).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_BpNutrientDeviation))]);

         /*Button - Calculate Prices */
         if (ClientContext.Session.PermissionInfo.LicenseInfo.SubscriptionPlanName == BestmixSubscriptionPlan.Expert.Name
             || ClientContext.Session.PermissionInfo.LicenseInfo.SubscriptionPlanName == BestmixSubscriptionPlan.Premium.Name
             || ClientContext.Session.PermissionInfo.LicenseInfo.SubscriptionPlanName == BestmixSubscriptionPlan.FoodExpert.Name
             || ClientContext.Session.PermissionInfo.LicenseInfo.SubscriptionPlanName == BestmixSubscriptionPlan.FoodPremium.Name
             || ClientContext.Session.PermissionInfo.LicenseInfo.SubscriptionPlanName == BestmixSubscriptionPlan.PetfoodExpert.Name
             || ClientContext.Session.PermissionInfo.LicenseInfo.SubscriptionPlanName == BestmixSubscriptionPlan.PetfoodPremium.Name
             || ClientContext.Session.PermissionInfo.LicenseInfo.SubscriptionPlanName == BestmixSubscriptionPlan.FormulationExpert.Name
             || ClientContext.Session.PermissionInfo.LicenseInfo.SubscriptionPlanName == BestmixSubscriptionPlan.FormulationPremium.Name)
         {
             // Added only when the session's subscription plan name matches one of the eight plans
             // listed in the condition above. Any other plan gets no price button at all, whatever
             // its permissions.
             menuButtons.Add([new NorrorelMenuButton(BestmixToken.Button_CalculatePrices,
                 BestmixImage.CalculatePrice,
                 CommandBuilder.CreateAsync(ShowRecipeCalculatePricesWizard),
                 () => true).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_BpCalculatePrices))]);
         }

         /*Button - Cost Constraints */
         if (Permissions.HasFeature(BestmixFeature.CostConstraintOptimization))
         {
             // Uses the synchronous CommandBuilder.Create, unlike the other buttons, because
             // ShowRecipeCostConstraintsSelectionButtons is passed as a non-async handler.
             menuButtons.Add([new NorrorelMenuButton(BestmixToken.Button_CostConstraints,
                 BestmixImage.CostConstraint,
                 CommandBuilder.Create(ShowRecipeCostConstraintsSelectionButtons),
                 () => true).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_BpCostConstraints))]);
         }

         /*Button - Equations */
         menuButtons.Add([new NorrorelMenuButton(BestmixToken.Button_Equations,
             BestmixImage.Equation,
             CommandBuilder.CreateAsync(ShowRecipesEquationWizard),
             () => true).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_BpEquations))]);

         menuButtons.Add([new NorrorelMenuButton(BestmixToken.UiLabel_PushFramework, BestmixImage.PushRecipe,
             CommandBuilder.CreateAsync(ShowMultiPushWizard),
             () => true).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_BpPushFramework))]);

         menuButtons.Add([new NorrorelMenuButton(BestmixToken.Button_RemoveFramework,
             BestmixImage.RemoveFramework, CommandBuilder.CreateAsync(ShowRemoveFrameworkScreen),
             () => true).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_BpRemoveFramework))]);

         // Both this button and the copy-to-dimension button are inserted at
         // _copyToDimensionIndex, counted against the buttons added so far.
         var assignLabel = GetAssignLabelSelectionButton();
         menuButtons.Insert(_copyToDimensionIndex, assignLabel);

         var copyToDimension = GetCopyToDimensionButton();
         // Inserting at the same index pushes the assign-label button back one place. With an
         // index of 3, copy-to-dimension ends up at 3 and assign-label at 4.
         menuButtons.Insert(_copyToDimensionIndex, copyToDimension);
         
         //Refresh
         menuButtons.Add(
             [
                 new NorrorelMenuButton(NorrorelTranslateToken.Button_Refresh, 
                     NorrorelImage.Refresh, CommandBuilder.CreateAsync(BatchProcessingRefresh),
                     () => true).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_BatchProcessingRefreshRecipes))
             ]);

         // Refresh was added after both inserts, so it is always the last button.
         return menuButtons;
     }
    
     
     /// <summary>
     /// Opens the batch workflow approval dialog for the current selection and folder.
     /// </summary>
     private async Task ShowWorkflowApproveDialog()
     {
         ValidateSelectedItemIds();
         // The dialog view model takes the ids and folder before the current view model is closed,
         // so it does not depend on that view model staying open.
         WorkflowBatchApproveDialogViewModel vm = new WorkflowBatchApproveDialogViewModel(_selectedItemIds, _selectedFolderId);
         // The current view model is closed first, then the dialog is shown with _wizardOwner as
         // its owner.
         await _viewModelBase.TryCloseAsync();
         await DialogProvider.ShowDialog(vm, _wizardOwner);
     }

     /// <summary>
     /// Delegates to the generic formula copy-to-sites wizard, typed to recipes.
     /// </summary>
     private async Task ShowRecipeCopyToSitesWizard()
     {
         ValidateSelectedItemIds();
         // The selector uses the recipe template's display value of each copied recipe as the text
         // shown for that copy.
         await ShowFormulaCopyToSitesWizard<ListRecipe, Bestmix.Domain.DomainObjects.Formulas.Recipe>(BestmixToken.UiLabel_BatchProcessingRecipesCopyToSites,
             x => x.CopiedEntity.RecipeTemplate.DisplayValue);
     }

     /// <summary>
     /// Sets parameter values on the selected recipes. The steps are: choose a configuration,
     /// choose the recipes, choose the parameters, then process.
     /// </summary>
     private async Task ShowRecipeParameterValuesWizard()
     {
         ValidateSelectedItemIds();

         EntityLockHelper entityLockHelper = new EntityLockHelper();

         // The task is started but not awaited yet, so the lock group is created while the
         // configurations below are being loaded.
         var tryCreateLockGroupTask = entityLockHelper.CreateLockGroupOrShowMdc(EntityLockActionType.BatchProcessing, new List<NorrorelTypedId>(), _viewModelBase);
         
         SelectedEntitiesForConfiguration selectedRecipesForConfiguration = new(_selectedItemIds, null);
         // All configurations of this composed type are loaded, and the configuration page lists
         // them.
         var configurations = await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.BatchProcessingRecipesParameterValues);
         // Declared nullable: there may be no default configuration for this selection, and the
         // null is passed on to the configuration page and to ShowWizard.
         Domain.DomainObjects.Configuration? defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.BatchProcessingRecipesParameterValues, selectedRecipesForConfiguration);
         var recipeFilter = FilterHelper.CreateFilter<ListRecipe>(EntityPermission.Read);

         // When the working data set has a dimension, the filter keeps only recipes whose
         // PushPullFrameworkId is null, which excludes recipes linked to a push/pull framework.
         if (_bestmixSharedBusinessServices.WorkingDataSet.DimensionId.HasValue)
         {
             recipeFilter.AddFilterField(NorrorelBooleanOperator.And, nameof(ListRecipe.PushPullFrameworkId), NorrorelFilterOperator.IsNull, true, NorrorelFilterFieldParenthesisMode.None);
         }
         
         // dit doen we omdat anders zonder dat we het weten, we al sneller lock van workingdataset hebben dan de createlockgroup kan lopen
         // dan kan het dus zijn dat de createlock en unlockgroup overlappen en dus fout gaan
         // deze loskoppelen zou dan beter zijn
         // maar aangezien het gemiddeld gezien beter is om de locking te delen, meteen blootstellen aan ratios (ivm rates) zal het gemiddeld gezien nog steeds sneller zijn
         await tryCreateLockGroupTask;
         
         // These pages use the class-wide _sharedState. Only the recipe page gets the lock helper,
         // so recipes are the only entities locked here.
         List<IWizardPageViewModel> pageViewModels = new()
         {
             new SelectConfigurationViewModel(_sharedState, defaultConfiguration, configurations,
                 UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(
                     BestmixDomainType.Recipe.Name,
                     BestmixDomainType.Parameter.Name
                 ), _wizardOwner.TabManager),
             
             new SelectWithListControlViewModel<ListRecipe>(_sharedState,
                 ConfigurationObjectIndex.Main, EntityPermission.Read, true, null, recipeFilter, entityLockHelper: entityLockHelper),
             
             new SelectWithListControlViewModel<ListParameter>(_sharedState,
                 ConfigurationObjectIndex.Index2,
                 EntityPermission.Read,
                 true, null, ParameterFilterHelper.ParameterFilterNoTableNoReport()),
             
             new RecipeParameterProcessingViewModel(_sharedState,
                 UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(
                     BestmixDomainType.Recipe.Name,
                     BestmixDomainType.Parameter.Name))
         };

         // The generic argument names the processing page type. The title token and user-setting
         // key are built from the Recipe and Parameter type names.
         await _innerWizardHelper.ShowWizard<RecipeParameterProcessingViewModel>(pageViewModels, BestmixToken.UILabel_BatchProcessingRecipesParamaterValues,
             UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(
                 BestmixDomainType.Recipe.Name,
                 BestmixDomainType.Parameter.Name
                 ), defaultConfiguration);
         
         // Releases the recipe locks once the wizard has closed.
         await entityLockHelper.UnlockEntityGroup();
     }
}
