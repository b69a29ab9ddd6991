/*
 * Holds the recipe edit screen's compare, deviation report and forecast dialogs, its save logic,
 * the framework tab, save-as and the workflow step buttons. ShowCompareRecipeDialog opens one
 * compare dialog at a time. It keeps that dialog in step with the analysis control by subscribing
 * to three filter events, and the dialog's close callback removes those subscriptions. Save runs
 * the base save and, on success, writes a changed code to the other recipe versions and to the
 * linked product master. It then records the domain key that UpdateCodes compares against next
 * time. SaveAs asks for confirmation when sub-recipes are included, then opens an intermediate
 * dialog whose callback calls SaveAs with the customer-specific flag. The workflow buttons all
 * share the EnableButtons condition, and each has its own visibility predicate.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels;
using Autofac;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.CommonEventArgs.Formulas;
using Bestmix.Frontend.ViewModels.CommonEventArgs.Projects;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe;
using Bestmix.Frontend.ViewModels.Main.Formulas.RecipeForecast;
using Bestmix.Frontend.ViewModels.Main.ProductMasters;
using Caliburn.Micro;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Threading.Tasks;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class RecipeEditViewModel : FormulaEditViewModel<Recipe>, ICanSaveAs
{
    #region Compare recipe dialog

    private async Task ShowCompareRecipeDialog()
    {
        // When a compare dialog is already open, it is brought forward instead of a second one
        // being created, so there is only ever one dialog and one set of event subscriptions.
        if (IsCompareRecipeShown && CompareRecipeDialog != null)
        {
            ActivateChildWindow(CompareRecipeDialog);
            return;
        }

        IsCompareRecipeShown = true;
        // The close callback clears the dialog reference and the flag and unsubscribes the three
        // handlers added below, so a later open starts fresh and does not attach the handlers
        // twice.
        CompareRecipeDialog = new CompareRecipeDialogViewModel(this, Entity, Controller.TranslatedEnumHelper, _applicationSettings, IsParametersVisible, IsCompositionVisible,
            IsConsolidatedVisible, IsDeclarationVisible, closeCallback: () =>
            {
                CompareRecipeDialog = null;
                IsCompareRecipeShown = false;

                if (FormulaAnalysisControl != null)
                {
                    FormulaAnalysisControl.NutrientSelectionTableChanged -= OnNutrientSelectionTableChanged;
                    FormulaAnalysisControl.NutrientViewFilterChanged -= OnNutrientViewFilterChanged;
                    FormulaAnalysisControl.NutrientValueTypeFilterChanged -= OnNutrientValueTypeFilterChanged;
                }
            });

        if (FormulaAnalysisControl != null)
        {
            // The new dialog is seeded with the control's current table, view and value types
            // before subscribing, so it starts in the same state as the analysis tab instead of
            // waiting for the first change event.
            SetNutrientSelectionTable(FormulaAnalysisControl.NutrientSelectionTable);
            SetNutrientViewFilter(FormulaAnalysisControl.NutrientViewName);
            SetSelectedNutrientValueTypes(FormulaAnalysisControl.SelectedNutrientTypeValues);

            FormulaAnalysisControl.NutrientSelectionTableChanged += OnNutrientSelectionTableChanged;
            FormulaAnalysisControl.NutrientViewFilterChanged += OnNutrientViewFilterChanged;
            FormulaAnalysisControl.NutrientValueTypeFilterChanged += OnNutrientValueTypeFilterChanged;
        }

        await DialogProvider.ShowWindow(CompareRecipeDialog, false, this);
    }

    private void SetNutrientSelectionTable(ListNutrientSelectionTable nutrientSelectionTable)
    {
        // The null-conditional call lets these setters run harmlessly if an event arrives after
        // the close callback has cleared the dialog.
        CompareRecipeDialog?.SetNutrientSelectionTable(nutrientSelectionTable);
    }

    private void OnNutrientSelectionTableChanged(object sender, NutrientSelectionTableSelectedEventArgs e)
    {
        SetNutrientSelectionTable(e.NutrientSelectionTable);
    }

    private void SetNutrientViewFilter(string nutrientViewName)
    {
        CompareRecipeDialog?.SetNutrientView(nutrientViewName);

        // Only the "with values" view also needs the ids of nutrients that have values; any other
        // view name only switches the dialog's view.
        if (nutrientViewName == BestmixRecipeViewAnalysis.WithValues.Name)
        {
            CompareRecipeDialog?.SetNutrientIdsWithValueType(FormulaAnalysisControl.GetNutrientIdsWithValueTypeByHasValue());
        }
    }

    private void OnNutrientViewFilterChanged(object sender, NutrientViewFilterChangedEventArgs e)
    {
        SetNutrientViewFilter(e.NutrientViewName);
    }

    private void SetSelectedNutrientValueTypes(List<BestmixFormulaNutrientValueType> selectedNutrientValueTypes)
    {
        CompareRecipeDialog?.SetSelectedNutrientValueTypeNames(selectedNutrientValueTypes);
    }

    private void OnNutrientValueTypeFilterChanged(object sender, NutrientValueTypeFilterChangedEventArgs e)
    {
        SetSelectedNutrientValueTypes(e.SelectedNutrientValueTypes);
    }

    #endregion

    #region Available in Deviation report

    private async Task ShowDeviationReportDialog()
    {
        var deviationReportHelper = new DeviationReportWizardHelper<Recipe, ListRecipe>(this, false, this, Controller);
        // The wizard receives a clone made by NorrorelCloner.Clone rather than the edited entity
        // itself.
        await deviationReportHelper.ShowDeviationReportWizard(NorrorelCloner.Clone(Entity));
    }

    #endregion

    #region Forecast dialog

    private async Task ShowForecastDialog()
    {
        // The decimals setting is stored as JSON under a user setting key; a missing key falls
        // back to 2, and a stored "3" deserialises to 3.
        var consumptionDecimalsJson = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name);
        var consumptionDecimals = consumptionDecimalsJson == null ? 2 : consumptionDecimalsJson.FromJson<int>();

        var dialog = new RecipeForecastViewModel(Entity, consumptionDecimals);

        await DialogProvider.ShowWindow(dialog, false, this);
    }

    #endregion

    private async Task UpdateCodes()
    {
        // SavedDomainKey is set in Save only after this method returns, so the comparison is
        // against the key from the previous successful save, and nothing is sent while the key is
        // unchanged.
        if (SavedDomainKey != Entity.DomainKey)
        {
            var activeVersionId = Entity.Id;

            // With version control shown, the new code goes to every version id in the switch
            // state except the edited entity, which the base save has just stored. The product
            // master lookup then uses the active version instead of the edited one.
            if (ShouldShowRecipeVersionControl && RecipeVersionsSwitchState != null)
            {
                activeVersionId = RecipeVersionsSwitchState.GetActiveVersionId();

                var otherRecipeVersionIds = RecipeVersionsSwitchState.RecipeVersionIds.Where(x => x != Entity.Id);

                await ApiClient.ExecuteFunction(ApiFunction.RecipeUpdateCodes, new Recipe(), new FunctionArgument().WithIntList(otherRecipeVersionIds).WithString(Entity.Code));
            }

            // The product master is matched by recipe id and by its DomainKey being contained in
            // the old SavedDomainKey, not the new one. Only the first match gets the new code.
            var productMaster = (await ApiClient.GetListObjects<ListProductMaster>()).Where(x => x.RecipeId == activeVersionId && SavedDomainKey.Contains(x.DomainKey)).
                FirstOrDefault();
            if (productMaster != null)
            {
                await ApiClient.ExecuteFunction(ApiFunction.ProductMasterSetCode, new ProductMaster(), new FunctionArgument().WithInt(productMaster.Id).
                    WithString(Entity.Code));
            }
        }
    }

    public override async Task<bool> Save()
    {
        // This base result is what the method returns, whatever the optimisation step below does.
        bool firstVersionOfRecipeSaveResult = await base.Save();
        if (firstVersionOfRecipeSaveResult)
        {
            await UpdateCodes();

            // The key is recorded only after a successful save, so after a failed save the next
            // Save compares against the old key again and retries the code updates.
            SavedDomainKey = Entity.DomainKey;
        }

        // Optimisation runs only when the recipe has a dimension with a positive id, the
        // per-dimension setting is on, and the configured dimension id equals this recipe's
        // dimension. Like the save-time optimisation of the multiblend screen, it does not
        // check the post-processing minimal status.
        if (Entity.RecipeDimension?.DimensionId > 0
            && _appSettings.ExecuteEvaluationOptimizationWhenSavingPerDimension == true
            && _appSettings.ExecuteEvaluationOptimizationWhenSavingDimensionId == Entity.RecipeDimension?.DimensionId
            && await ApplyEvaluationOptimization(checkPostProcessingMinimalStatus: false))
        {
            // A successful optimisation marks the targets control as dirty in the formula change
            // tracking.
            Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.TargetsControlDirty);
        }

        return firstVersionOfRecipeSaveResult;
    }

    public override async Task RefreshData(bool triggeredByNotification = false, bool showPendingChangesMessage = true)
    {
        await base.RefreshData(triggeredByNotification, showPendingChangesMessage);

        // When the recipe has no swing period of its own, the displayed period falls back to
        // Wds.SwingPeriod.
        Entity.VisualSwingPeriod = Entity.SwingPeriod ?? Wds.SwingPeriod;

        ((RecipeDeclarationViewModel)FormulaDeclarationViewModel)?.OnSelectedTabIndexChanged();
    }

    public override Task PushPullFrameworkChanged()
    {
        // This adds or removes the framework tab to match the current visibility and completes
        // synchronously.
        SetFrameworkViewModel();

        return Task.CompletedTask;
    }

    public override void SetFrameworkViewModel()
    {
        // The tab is created only when it is visible and not yet built, so repeated calls while it
        // is shown do nothing.
        if (IsFrameworkVisible && FrameworkViewModel == null)
        {
            FrameworkViewModel = new RecipeFrameworkViewModel();
            FrameworkViewModel.UpdateEntity(Entity);
            FrameworkViewModel.IsNewlyCreatedEntity = IsNewlyCreatedEntity;

            // The tab is placed right after the first visible tab in this chain, which runs from
            // declaration down to general. For example, if only composition and general are
            // visible, it goes directly after composition.
            var index = IsDeclarationVisible ? Items.IndexOf(FormulaDeclarationViewModel) :
                IsProductMastersVisible ? Items.IndexOf(FormulaProductMastersViewModel) :
                IsGeneralConstraintsVisible ? Items.IndexOf(FormulaGeneralConstraintsViewModel) :
                IsGhsVisible ? Items.IndexOf(FormulaGhsViewModel) :
                IsSwingVisible ? Items.IndexOf(FormulaSwingViewModel) :
                IsExternalConstraintsVisible ? Items.IndexOf(FormulaExternalConstraintsViewModel) :
                IsConsolidatedInternalConstraintsVisible ? Items.IndexOf(FormulaConsolidatedInternalConstraintsViewModel) :
                IsInternalConstraintsVisible ? Items.IndexOf(FormulaInternalConstraintsViewModel) :
                IsConsolidatedVisible ? Items.IndexOf(FormulaConsolidatedCompositionViewModel) :
                IsCompositionVisible ? Items.IndexOf(FormulaCompositionViewModel) :
                IsParametersVisible ? Items.IndexOf(FormulaParameterViewModel) :
                Items.IndexOf(FormulaGeneralViewModel);

            // IndexOf returns -1 for a view model that is not in Items, and in that case the
            // insert position becomes 0.
            Items.Insert(index + 1, FrameworkViewModel);
        }
        else if (!IsFrameworkVisible && FrameworkViewModel != null)
        {
            // The reference is cleared after removal, so a later call with the tab visible builds
            // a new framework view model.
            RemoveEditViewModelParts([FrameworkViewModel]);
            FrameworkViewModel = null;
        }
    }

    #region SaveAs

    /// <summary>
    /// Save-as requires both create access for the domain type and a finished initialisation.
    /// </summary>
    public bool CanSaveAs => HasAccessCreateForDomainType && _isInitialized;

    /// <summary>
    /// This and the next check test create permission separately for the general and
    /// customer-specific variants. Both results go to the save-as dialog, which uses them to enable
    /// each option.
    /// </summary>
    public bool CanSaveAsNewGeneral => Permissions.HasPermissionForGivenDomainType(DomainType, EntityPermission.Create, false,
        [PermissionVersions.HasCustomerPermissionVersion.General.Name]);

    public bool CanSaveAsNewCustomerSpecific => Permissions.HasPermissionForGivenDomainType(DomainType, EntityPermission.Create, false,
        [PermissionVersions.HasCustomerPermissionVersion.Customer.Name]);

    /// <summary>
    /// Save-as is hidden when the recipe is opened to create or merge a sub-recipe, or from any of
    /// the listed formula, project and multiblend contexts.
    /// </summary>
    public bool SaveAsIsVisible => !FormulaOpenedFrom.IsCreateOrMergeSubRecipe() &&
                                   FormulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.Formula,
                                       FormulaOpenedFrom.ManageSubRecipe,
                                       FormulaOpenedFrom.Project,
                                       FormulaOpenedFrom.UsageInProject,
                                       FormulaOpenedFrom.Multiblend_MainRecipe,
                                       FormulaOpenedFrom.Multiblend_SubRecipe);

    public Task<bool> SaveAs()
    {
        // Included sub-recipes are saved as well, so the user must confirm first. Any answer other
        // than yes, including a null result from dismissing the box, ends with false.
        if (Entity.IncludedSubRecipes.Any())
        {
            var message = BestmixToken.UiLabel_SaveAsFor.WithParams(Entity.GetMappedDomainType().TranslateToken.TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization(), Entity.DisplayValue);
            if (DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_SubRecipesWillBeSaved, message, MsgBoxButton.YesNo, MsgBoxImage.Question) != true)
            {
                return Task.FromResult(false);
            }
        }

        // The dialog's result becomes this task's result, and the callback passes the chosen
        // variant on to SaveAs.
        var dialog = new SaveAsIntermediateDialogViewModel<RecipeEditViewModel>(this, isCustomerSpecific => SaveAs(isCustomerSpecific), CanSaveAsNewGeneral, CanSaveAsNewCustomerSpecific);
        return DialogProvider.ShowDialog(dialog);
    }

    /// <summary>
    /// Because the method is static, it takes any RecipeEditViewModel as the source. It copies
    /// packaging sets from that entity's id to targetRecipeId and returns without a call when
    /// packaging is disabled.
    /// </summary>
    public static async Task AddPackagingSetsChangesToCopy(RecipeEditViewModel viewModel, int targetRecipeId)
    {
        var appSettings = new ApplicationSettings(viewModel.ClientContext);
        if (!appSettings.EnablePackaging)
        {
            return;
        }

        var arg = new CopyPackagingSetsToRecipeArg(viewModel.Entity.Id, targetRecipeId);

        // Packaging sets are read from the tab only when it is visible and is a
        // RecipePackagingSetsViewModel; otherwise the argument carries just the two recipe ids.
        if (viewModel.IsPackagingSetsVisible)
        {
            if (viewModel.FormulaPackagingSetsViewModel is RecipePackagingSetsViewModel recipePackagingSetsViewModel)
            {
                arg.PackagingSets = recipePackagingSetsViewModel.GetPackagingSets();
            }
        }

        await viewModel.ExecuteFunction(ApiFunction.CopyPackagingSetsToRecipe, new Recipe(), arg);
    }
    #endregion

    #region Recipe Workflow

    private NorrorelMenuButton GetApproveStepButton()
    {
        // Each workflow button is enabled through EnableButtons and shown only while its step
        // predicate is true, and both are evaluated through delegates.
        var button = new NorrorelMenuButton(BestmixToken.Button_ApproveStep, BestmixImage.Approve, CommandBuilder.CreateAsync(ApproveStep), () => EnableButtons, 155)
        {
            DynamicIsVisible = () => CanApproveStep
        };

        return button;
    }

    private NorrorelMenuButton GetRejectStepButton()
    {
        var button = new NorrorelMenuButton(BestmixToken.Button_RejectStep, BestmixImage.Reject, CommandBuilder.CreateAsync(RejectStep), () => EnableButtons, 156)
        {
            DynamicIsVisible = () => CanRejectStep
        };

        return button;
    }

    private NorrorelMenuButton GetProceedButton()
    {
        // ProceedStep is wrapped in a lambda because it takes parameters; ApproveStep calls it
        // with true and a compliance record, while this button relies on their defaults.
        var button = new NorrorelMenuButton(BestmixToken.Button_Proceed, NorrorelImage.MoveRight, CommandBuilder.CreateAsync(() => ProceedStep()), () => EnableButtons, 157)
        {
            DynamicIsVisible = () => CanProceedStep
        };

        return button;
    }

    private async Task ApproveStep()
    {
        // The checks run in a fixed order: already approved, then a fixed sub-recipe without
        // workflow, then compliance. Each failed check returns before anything is logged.
        if (await WorkflowHelper.IsStepAlreadyApprovedByUser())
        {
            DialogProvider.ShowHideableDialog(this, BestmixDomainType.Recipe.TranslateToken, BestmixToken.MsgBox_StepAlreadyApproved, image: MsgBoxImage.Information);
            return;
        }

        if (WorkflowHelper.HasFixedIncludedSubRecipeWithoutWorkflow(Entity))
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_WorkflowActionsBlockedByFixedSubRecipe, BestmixDomainType.Workflow.TranslateToken);
            return;
        }

        var (complianceSucceeded, complianceRecord) = await WorkflowHelper.ValidateProceedCompliance(BestmixWorkflowAction.Approved);
        if (!complianceSucceeded)
        {
            return;
        }

        // With update access, the approval is logged and the recipe saved, but only when there are
        // no pending changes or the user agrees to save them. Without update access, the helper
        // approves directly, and this view refreshes the workflow actions and the visualisation
        // itself.
        if (HasAccessUpdate)
        {
            if (!await HasPendingChanges() || ShowSavePendingChangesDialog() == true)
            {
                await WorkflowHelper.AddWorkflowLogAndSave(BestmixWorkflowAction.Approved, Entity.StatusId, null, false, complianceRecord: complianceRecord);
            }
        }
        else
        {
            await WorkflowHelper.ApproveStep(complianceRecord);
            await SetWorkflowActions();

            if (WorkflowVisualizationViewModel != null)
            {
                await WorkflowVisualizationViewModel.RefreshVisualizationScreen(CanApproveStep);
            }
        }

        // This check runs in both branches and passes the same compliance record on to
        // ProceedStep.
        if (await WorkflowHelper.ShouldProceedAfterApprove())
        {
            await ProceedStep(true, complianceRecord);
        }
    }

    #endregion
}
