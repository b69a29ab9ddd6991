/*
 * Tracks the multiblend recipe edit screen's processing flags, decides which of its functions the
 * user may run, and moves the entity from opening to closing. Opening runs the open API function
 * and then the project template update. Project initialization marks every formula as loaded,
 * aligns parameter values with the template, runs the visualization shared functions and finally
 * takes the user-set optimization types from the server. While any processing flag is set,
 * IsProcessingNotInProgress is false and CanClose refuses. The _saveAndClosing flag, set by
 * SaveAndClose, makes HasPendingChanges return false while the base save-and-close runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications.Interfaces;
using AutoMapper;
using Bestmix.Business.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.Trackers.Multiblend;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Microsoft.ApplicationInsights;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend;

public sealed partial class RecipeMultiblendEditViewModel : EditViewModelBase<RecipeMultiblend>, IHasRelatedData
{
    #region Properties

    private bool _isResultProcessingInProgress;
    public bool IsResultProcessingInProgress
    {
        get { return _isResultProcessingInProgress; }
        set
        {
            // An unchanged value returns early, so bound views get no notifications when nothing
            // changed.
            if (_isResultProcessingInProgress == value)
                return;

            _isResultProcessingInProgress = value;
            // IsProcessingNotInProgress is computed from this flag, so it has to be raised as well
            // or views bound to it would show a stale value.
            NotifyOfPropertyChange(() => IsProcessingNotInProgress);
            NotifyOfPropertyChange(() => IsResultProcessingInProgress);
        }
    }

    private bool _isEvaluationOptimizationInProgress;
    public bool IsEvaluationOptimizationInProgress
    {
        get { return _isEvaluationOptimizationInProgress; }
        set
        {
            if (_isEvaluationOptimizationInProgress == value)
                return;

            _isEvaluationOptimizationInProgress = value;
            // Raised for the same reason as in IsResultProcessingInProgress: the combined flag
            // depends on this one.
            NotifyOfPropertyChange(() => IsProcessingNotInProgress);
            NotifyOfPropertyChange(() => IsEvaluationOptimizationInProgress);
        }
    }

    #region Permissions

    /// <summary>
    /// Needs both the licensed feature and the function permission; either one missing hides
    /// cost-constraint optimization.
    /// </summary>
    private bool HasFunctionOptimizeWithCostConstraints =>
        Permissions.HasFeature(BestmixFeature.CostConstraintOptimization) &&
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeMultiblendFunction_OptimizeWithCostConstraints);

    private bool HasFunctionEvaluationOptimize =>
        Permissions.HasFeature(BestmixFeature.EvaluationOptimization); // requires API action

    private bool HasFunctionRootOptimization => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeMultiblendFunction_RootOptimization); // requires API action
    /// <summary>
    /// Parametrics needs the function permission and the MultiblendSilver feature together.
    /// </summary>
    private bool HasFunctionOptimizationParametrics =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeMultiblendFunction_OptimizationParametrics) &&
        Permissions.HasFeature(BestmixFeature.MultiblendSilver);

    private bool HasFunctionPostProcessing =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeMultiblendFunction_PostProcessing) &&
        Permissions.HasFeature(BestmixFeature.ManageProducts);

    private bool HasFunctionCalculateSensitivity => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeMultiblendFunction_CalculateSensitivity); // requires API action
    private bool HasFunctionLoadResults => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeMultiblendFunction_LoadResults);
    /// <summary>
    /// The permission is required, plus either the Silver or the Gold multiblend feature.
    /// </summary>
    private bool HasFunctionLoadConstraints =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeMultiblendFunction_LoadConstraints) &&
        (Permissions.HasFeature(BestmixFeature.MultiblendSilver) || Permissions.HasFeature(BestmixFeature.MultiblendGold));
    private bool HasFunctionBatchProcessing => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeMultiblendFunction_BatchProcessing); // requires API action
    private bool HasFunctionCalculateEquation => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeMultiblendFunction_CalculateEquation); // requires API action
    private bool HasFunctionMaterialConsumptionReport => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeMultiblendFunction_MaterialConsumptionReport);
    private bool HasFunctionRecipePricesReport => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeMultiblendFunction_RecipePricesReport);
    private bool HasFunctionItemReport => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeMultiblendFunction_RecipeItemReport);
    private bool HasFunctionTakeSnapshot => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeMultiblendFunction_TakeSnapshot);
    private bool HasFunctionExport => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeMultiblendFunction_Export);
    private bool HasFunctionOptionRootOptimization => Permissions.HasFunctionPermission(BestmixFunctionPermission.Option_RootOptimization);

    private bool HasFunctionColumnRootMinMax =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageRootMinMax);

    /// <summary>
    /// Post-processing needs an available solution and a project type other than the
    /// multi-dimension multiblend type.
    /// </summary>
    private bool CanPostProcTemp => SolutionAvailable && (Entity?.ProjectTypeName != BestmixFormulaProjectSpecificType.MultiblendProjectMultiDimension.Name);
    /// <summary>
    /// Batch processing adds a status rule: only Optimal, Suboptimal or Infeasible pass, so a
    /// project whose status is still Loaded is blocked.
    /// </summary>
    private bool CanBatchProcTemp => SolutionAvailable
        && Entity?.ProjectTypeName != BestmixFormulaProjectSpecificType.MultiblendProjectMultiDimension.Name
        && (_viewModelHelper.ProjectOptimizationStatus == BestmixFormulaOptimizationStatus.Optimal
            || _viewModelHelper.ProjectOptimizationStatus == BestmixFormulaOptimizationStatus.Suboptimal
            || _viewModelHelper.ProjectOptimizationStatus == BestmixFormulaOptimizationStatus.Infeasible);

    /// <summary>
    /// True when no dimension selection has a list object without read permission; an empty
    /// selection list yields true.
    /// </summary>
    private bool HasDimensionsReadPermission =>
        !Entity.DimensionSelections.Any(x => !((ISecurityItem)x.ListObject).HasReadPermission);

    /// <summary>
    /// True only when all three processing flags are clear.
    /// </summary>
    public bool IsProcessingNotInProgress => !IsResultProcessingInProgress && !IsPostProcessingInProgress && !IsEvaluationOptimizationInProgress;

    #endregion

    #endregion

    public override async Task OnAfterEntityOpened()
    {
        // The open API function runs first, and the template update only starts after it has
        // completed.
        await ExecuteFunction(ApiFunction.RecipeMultiblendOpen);
        // The project set-up (template, dimensions, project initialization, lists, the screen's
        // parts, shared state, locks, first tab and filters) is HandleProjectTemplateUpdate's.
        await HandleProjectTemplateUpdate();
    }

    /// <summary>
    /// Uses the entity's own related data first and the view model's RelatedData second; if both
    /// are null it throws.
    /// </summary>
    private ProjectRelatedData<RecipeProjectTemplate> GetProjectRelatedData()
    {
        if (Entity.ProjectRelatedData != null)
            return Entity.ProjectRelatedData;
        if (RelatedData != null)
            return (ProjectRelatedData<RecipeProjectTemplate>)RelatedData;
        throw new NullReferenceException(nameof(Entity.ProjectRelatedData));
    }

    private async Task InitializeProject()
    {
        // Every formula is reset to the Loaded status before the parameters and visualizations are
        // prepared.
        Entity.Formulas.ForEach(x => { x.OptimizationStatusName = BestmixFormulaOptimizationStatus.Loaded.Name; });

        // The helper works on lists, so the single entity and the current template are each
        // wrapped in a one-item list.
        ArrangeParameterValuesByTemplateHelper.ArrangeParameterValuesByTemplate(new List<IHasParametersFromTemplate>(){Entity}, new List<RecipeProjectTemplate>(){_viewModelHelper.ProjectTemplate});

        await ExecuteSharedFunction(SharedFunction.VisualizeMinimumForecast, Entity);
        await ExecuteSharedFunction(SharedFunction.RecipeMultiblendVisualizeMinimumData);
        await ExecuteSharedFunction(SharedFunction.RecipeMultiblendVisualizeProductionFactor, Entity);
        // The bin allocation visualization runs only with the Silver feature and only for
        // non-batch project types.
        if (Permissions.HasFeature(BestmixFeature.MultiblendSilver) && !BestmixFormulaProjectSpecificType.IsBatchProjectType(Entity.ProjectTypeName))
            await ExecuteSharedFunction(SharedFunction.VisualizeMinimumBinAllocation, Entity);

        // Runs last, after all the visualizations.
        await SyncUserSetOptimizationTypes();
    }

    private async Task SyncUserSetOptimizationTypes()
    {
        // The API result's JSON is deserialized into the list, and its content replaces the
        // entity's current collection.
        List<FormulaProjectUserSetOptimizationType> userSetOptimizationTypes = (await ExecuteFunction(ApiFunction.RecipeMultiblendSyncUserSetOptimizationTypes))
            .Result.Json.FromJson<List<FormulaProjectUserSetOptimizationType>>();
        Entity.UserSetOptimizationTypes.ReplaceAll(userSetOptimizationTypes);
    }

    /// <summary>
    /// Brings the entity's project options into line with the template; options the template
    /// switches off are cleared.
    /// </summary>
    private void SyncEntityWithTemplate(RecipeProjectTemplate projectTemplate)
    {
        // Project options
        if (projectTemplate.CompareWithProduction != true && Entity.CompareWithProduction)
            Entity.CompareWithProduction = false;

        // Reads CompareWithProduction after the step above. Example: template
        // CompareWithProduction null, entity has both on → production comparison is cleared, then
        // analysis is cleared too.
        if (Entity.CompareAnalysis && (!Entity.CompareWithProduction || !projectTemplate.CompareAnalysis))
            Entity.CompareAnalysis = false;

        // A null template value counts as false, and the entity is set to match in both
        // directions, so a template true also switches the option on.
        var applyTransfer = projectTemplate.ApplyTransfer ?? false;
        // The value is written only when it differs, so an already matching option is not assigned
        // again.
        if (Entity.CalculateWithTransfer != applyTransfer)
            Entity.CalculateWithTransfer = applyTransfer;

        var applyStock = projectTemplate.ApplyStock ?? false;
        if (Entity.CalculateWithStock != applyStock)
            Entity.CalculateWithStock = applyStock;

        var applyContractStock = projectTemplate.ApplyContractStock ?? false;
        if (Entity.CalculateWithContractStock != applyContractStock)
            Entity.CalculateWithContractStock = applyContractStock;

        var applyContract = projectTemplate.ApplyContract ?? false;
        if (Entity.CalculateWithContract != applyContract)
            Entity.CalculateWithContract = applyContract;

        var applyBinAllocation = projectTemplate.ApplyBinAllocation ?? false;
        if (Entity.CalculateWithBinAllocation != applyBinAllocation)
            Entity.CalculateWithBinAllocation = applyBinAllocation;

        // When the template's setting does not apply swing constraints, they are disabled and the
        // setting name becomes "No"; otherwise the entity's values stay as they are.
        if (!BestmixApplySwingConstraintsSetting.ApplySwingConstraints(projectTemplate.ApplySwingConstraintsSettingName))
        {
            Entity.CalculateWithSwingConstraints = false;
            Entity.ApplySwingConstraintsSettingName = "No";
        }

        // Unlike CompareWithProduction, only an explicit false clears this option; a null template
        // value leaves it.
        if (projectTemplate.CompareWithPreviousSolution == false && Entity.CompareWithPreviousSolution)
            Entity.CompareWithPreviousSolution = false;

        var autoLoadConstraintsBeforeOptimization = projectTemplate.AutoLoadConstraintsBeforeOptimization ?? false;
        if (Entity.AutoLoadConstraintsBeforeOptimization != autoLoadConstraintsBeforeOptimization)
            Entity.AutoLoadConstraintsBeforeOptimization = autoLoadConstraintsBeforeOptimization;

        var onlySaveDimensionChanges = projectTemplate.OnlySaveDimensionChanges ?? false;
        if (Entity.OnlySaveDimensionChanges != onlySaveDimensionChanges)
            Entity.OnlySaveDimensionChanges = onlySaveDimensionChanges;

        var enforceSavingBeforePostProcessing = projectTemplate.EnforceSavingBeforePostProcessing ?? false;
        if (Entity.EnforceSavingBeforePostProcessing != enforceSavingBeforePostProcessing)
            Entity.EnforceSavingBeforePostProcessing = enforceSavingBeforePostProcessing;
    }

    private async Task InitializeLists()
    {
        // Dimension lists are initialized first, then the stocklist, both with a null argument.
        await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendInitializeDimensionLists, null);
        await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendInitializeStocklist, null);
    }

    /// <summary>
    /// If the dimension is changed:
    ///  - the dimension detail viewstate needs to get reinitialized
    /// </summary>
    public async Task OnDimensionChanged()
    {
        // Repeats the InitializeLists sequence so both lists match the changed dimension.
        await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendInitializeDimensionLists, null);
        await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendInitializeStocklist, null);
    }

    /// <summary>
    ///  - The first 4 dimension need to be swapped
    /// </summary>
    public async Task OnDimensionSwitched()
    {
        // Only the dimension lists are rebuilt here; the stocklist is left as it is.
        await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendInitializeDimensionLists, null);
    }

    /// <summary>
    /// An event is triggered when a certain dimension is positioned at either the first,
    /// second, or third place in the sequence.
    /// </summary>
    public async Task OnDimensionSequenceForProjectChanged()
    {
        // The helper reads the entity's dimension sequence to find the dimension now in first
        // place.
        RecipeMultiblendDimensionHelper helper = new(Entity);

        // Stored before RepopulateDimensionsForFilter runs, which therefore runs after the new
        // first dimension id is set.
        _viewModelHelper.FirstDimensionId = helper.GetFirstDimensionId();
        await RepopulateDimensionsForFilter();
    }

    #region InitializeViewModel

    public override async Task OnBeforeEntityClosed()
    {
        // The base close handling finishes before this view's lock groups are removed.
        await base.OnBeforeEntityClosed();

        await _lockViewModelHelper.RemoveLockGroups();
    }

    #endregion

    #region GuiState

    public override async Task<bool> HasPendingChanges()
    {
        bool hasPendingChanges = false;

        // block has pending changes check when we are saving and closing
        if (!_saveAndClosing)
        {
            // A null entity, missing update permission or view mode means nothing can be saved, so
            // no pending changes are reported.
            if (Entity == null || !Permissions.HasDataPermission(Entity, EntityPermission.Update) || IsViewMode) return false;

            // If the base check already finds changes, the change management checks below are
            // skipped.
            hasPendingChanges = await base.HasPendingChanges();

            if (!hasPendingChanges)
            {
                // Catches changes the base check missed. Example: the base reports nothing but the
                // recipe composition is dirty → true.
                hasPendingChanges = _viewModelHelper.ChangeManagement.ProjectChanges.IsDirty(FormulaProjectChanges.EntireProject) ||
                                    _viewModelHelper.ChangeManagement.RecipeChanges.HasDirty(FormulaChanges.Composition) ||
                                    _viewModelHelper.ChangeManagement.RecipeChanges.HasDirty(FormulaChanges.Ingredients) ||
                                    _viewModelHelper.ChangeManagement.RecipeChanges.HasDirty(FormulaChanges.CompositionState) ||
                                    _viewModelHelper.ChangeManagement.ProjectChanges.IsDirty(FormulaProjectChanges.Formulas);
            }
        }

        return hasPendingChanges;
    }

    #endregion

    public override Task<bool> OnBeforeEntitySave()
    {
        // Always allows the save to go ahead.
        return Task.FromResult(true);
    }

    public override async Task<bool> CanClose()
    {
        // Short-circuits: while any processing flag is set, the base CanClose is not called and
        // closing is refused.
        return IsProcessingNotInProgress && await base.CanClose();
    }

    /// <summary>
    /// Needed to save and close, because we need to open a connection to the server
    /// </summary>
    public override async Task SaveAndClose()
    {
        using IDisposable closingScope = ClosingTracker.BeginClosing();

        // Set inside the closing scope, so pending-change checks during the save-and-close return
        // false.
        _saveAndClosing = true;

        try
        {
            await base.SaveAndClose();
        }
        finally
        {
            // Cleared whether the base save-and-close returns normally or throws, so later
            // pending-change checks work again.
            _saveAndClosing = false;
        }
    }
}
