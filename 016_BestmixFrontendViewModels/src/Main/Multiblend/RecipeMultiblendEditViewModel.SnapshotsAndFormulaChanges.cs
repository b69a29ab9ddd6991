/*
 * Handles snapshots, reactions to solution and formula changes, optimization parametrics,
 * evaluation optimization and the steps before post-processing for the multiblend recipe editor. A
 * snapshot needs either a current optimized solution or loaded results, plus a chosen nutrient
 * selection table, and then runs a shared-state function. Restoring a snapshot from the comparison
 * dialog rebuilds the solver status and starts a root optimization. After a solution change, the
 * shared function runs first and then each child view model that exists is told, in a fixed order.
 * Post-processing runs evaluation optimization, then a save if the entity enforces one, then
 * PostProcessAsync, and any step returning false stops the chain.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Trackers.Multiblend;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Materials;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Parameters;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Bestmix.Frontend.ViewModels.Main.Multiblend.ExternalConstraints;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend
{
    public sealed partial class RecipeMultiblendEditViewModel : EditViewModelBase<RecipeMultiblend>, IHasRelatedData
    {
        /// <summary>
        /// Ends without effect when the function is unavailable, when there is no usable solution,
        /// when no nutrient selection table is chosen, or when the description dialog is cancelled.
        /// Only when all four checks pass does it execute the snapshot function and notify the
        /// child views.
        /// </summary>
        private async Task TakeSnapshot()
        {
            if (!HasFunctionTakeSnapshot)
            {
                return;
            }

            // A dirty Optimized solver status blocks the snapshot, but loaded results lift that
            // block even while the status is dirty.
            if (_viewModelHelper.ChangeManagement.SolverStatus.IsDirty(MultiblendSolverStatus.Optimized) && !_viewModelHelper.UsesLoadedResults)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_SnapshotNotPossibleNoOptimized, BestmixToken.MsgBox_TakeSnapshotTitle, MsgBoxButton.OK, MsgBoxImage.Info);
                return;
            }            
            var possibleNutrientSelectionTables = NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(_viewModelHelper.ProjectTemplate);
            // The candidates come from the project template and _analysisNstKey is passed along to
            // the selection; a null result stops the snapshot with an info message.
            var nutrientSelectionTable = await NutrientSelectionTableHelper.GetSelectedNutrientSelectionTable(this, possibleNutrientSelectionTables,_analysisNstKey);

            if (nutrientSelectionTable == null)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_SnapshotNotPossibleNoNST, BestmixToken.MsgBox_TakeSnapshotTitle, MsgBoxButton.OK, MsgBoxImage.Info);
                return;
            }
            var dialog = new RecipeMultiblendTakeSnapshotDialogViewModel();
            var dialogResult = await DialogProvider.ShowDialog(dialog, this);
            if (!dialogResult)
            {
                return;
            }
            // Only the names of the five usages are passed, together with the chosen table's Id
            // and the loaded-results flag that the earlier check also used.
            var arg = new RecipeMultiblendTakeSnapshotArg(
                    dialog.Description,
                    _viewModelHelper.ConsumptionUsage.Name,
                    _viewModelHelper.MarketUsage.Name,
                    _viewModelHelper.StockUsage.Name,
                    _viewModelHelper.ContractStockUsage.Name,
                    _viewModelHelper.BinAllocationUsage.Name,
                    nutrientSelectionTable.Id,
                    _viewModelHelper.UsesLoadedResults
                );
            // The snapshot function is awaited first, so the formulas view is refreshed only after
            // it has finished.
            await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendTakeSnapshot, arg);
            await OnAfterSnapshotTaken();        
        }
     
        /// <summary>
        /// Does nothing without a solution. The restore handler is attached just before the modal
        /// dialog opens and detached after it closes, so the controller stops calling this view
        /// model once the dialog is gone.
        /// </summary>
        private async Task SnapshotComparison()
        {
            if (!SolutionAvailable)
            {
                return;
            }
            var dialog = new Multiblend.SnapshotComparison.RecipeMultiblendSnapshotComparisonDialogViewModel(_viewModelHelper);
                
            // subscribe for event when snapshot is restored
            dialog.SnapshotComparisonController.SnapshotRestored += OnSnapshotRestored;
            await DialogProvider.ShowDialog(dialog, this);
            dialog.SnapshotComparisonController.SnapshotRestored -= OnSnapshotRestored;
        }
    
        /// <summary>
        /// Being async void as an event handler, any exception from Optimize is not returned to the
        /// controller that raised the event. The selected formula's detail view is cleared only
        /// when it is not active, then a root optimization runs on the restored data.
        /// </summary>
        private async void OnSnapshotRestored(object sender, EventArgs e)
        {
            // ensure solver status is rebuild
            _viewModelHelper.EnsureSolverStatusRebuild();

            if (!FormulaMultiblendFormulasViewModel.SelectedFormulaControl.FormulaDetailViewModel.IsActive)
            {
                FormulaMultiblendFormulasViewModel.SelectedFormulaControl.FormulaDetailViewModel.Clear();
            }

            await Optimize(OptimizationType.Root);
        }

        /// <summary>
        /// The formulas view model is checked for null because it may not have been created.
        /// </summary>
        private async Task OnAfterSnapshotTaken()
        {
            if (FormulaMultiblendFormulasViewModel != null)
            {
                await FormulaMultiblendFormulasViewModel.OnAfterSnapshotTaken();
            }
        }

        /// <summary>
        /// The shared function runs before the children so each child reads the updated shared
        /// state; every child is skipped when null, and the extra-information view's call is
        /// synchronous rather than awaited.
        /// </summary>
        private async Task OnAfterSolutionChanged()
        {          
            await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendAfterSolutionChanged, null);
            if (FormulaMultiblendFormulasViewModel != null)
            {
                await FormulaMultiblendFormulasViewModel.OnAfterSolutionChanged();
            }

            if (FormulaMultiblendMaterialsViewModel != null)
            {
                await FormulaMultiblendMaterialsViewModel.OnAfterSolutionChanged();
            }

            if (FormulaMultiblendConsolidatedMaterialsViewModel != null)
            {
                await FormulaMultiblendConsolidatedMaterialsViewModel.OnAfterSolutionChanged();
            }

            if (FormulaMultiblendExternalConstraintsViewModel != null)
            {
                await FormulaMultiblendExternalConstraintsViewModel.OnAfterSolutionChanged();
            }

            if (FormulaMultiblendNutrientsViewModel != null)
            {
                await FormulaMultiblendNutrientsViewModel.OnAfterSolutionChanged();
            }

            if (FormulaMultiblendExtraInformationViewModel != null)
            {
                FormulaMultiblendExtraInformationViewModel.OnAfterSolutionChanged();
            }

            if (FormulaMultiblendParametersViewModel != null)
            {
                await FormulaMultiblendParametersViewModel.OnAfterSolutionChanged();
            }

            if (FormulaMultiblendParametersOverviewViewModel != null)
            {
                await FormulaMultiblendParametersOverviewViewModel.OnAfterSolutionChanged();
            }
        }

        /// <summary>
        /// Maps the current dimension to the formula project dimension, finds that dimension's
        /// project formula for recipeId and sets its status to Loaded; if no such formula is found,
        /// nothing changes.
        /// </summary>
        private void ResetOptimizationStatus(int recipeId)
        {
            var dimensionHelper = new RecipeMultiblendDimensionHelper( Entity); ;
            // use the formula project dimension here 
            var dimensionId = dimensionHelper.GetMappedDimensionId(_viewModelHelper.CurrentDimensionId);

            var formulaProjectFormula = dimensionHelper.GetProjectFormula(dimensionId, recipeId);

            if (formulaProjectFormula != null)
            {
                formulaProjectFormula.OptimizationStatus = BestmixFormulaOptimizationStatus.Loaded;
            }
        }

        /// <summary>
        /// Resets the status when the accumulated Changes contain SolutionFound or when
        /// CurrentChanges is None. Example: Changes without SolutionFound and CurrentChanges not
        /// None gives no reset; CurrentChanges None resets whatever Changes holds.
        /// </summary>
        public void FormulaChanged(object sender, FormulaChangedEventArgs e)
        {
            if (e.Changes.HasFlag(FormulaChanges.SolutionFound) || 
                e.CurrentChanges == FormulaChanges.None)

            {
                ResetOptimizationStatus(e.RecipeId);
            }
        }

        /// <summary>
        /// A null formula id or an empty flag set is a no-op; otherwise the given flags are added
        /// to or cleared from the recipe change tracker for that formula id, depending on
        /// addChanges.
        /// </summary>
        internal void UpdateFormulaChanges(int? formulaId, bool addChanges, FormulaChanges formulaChanges)
        {
            if (!formulaId.HasValue || formulaChanges == FormulaChanges.None)
            {
                return;
            }

            if (addChanges)
            {
                _viewModelHelper.ChangeManagement.RecipeChanges.MakeDirty(formulaId.Value, formulaChanges);
            }            
            else
            {
                _viewModelHelper.ChangeManagement.RecipeChanges.ClearDirty(formulaId.Value, formulaChanges);
            }          
        }

        /// <summary>
        /// Refused outright when the function is missing, there is no entity, or the materials view
        /// is null. Then the solver model's last optimization type is checked: Root,
        /// CostConstraints and EvaluationConstraints each get their own warning. Otherwise the
        /// first active tab among formulas, materials, consolidated materials and nutrients gets
        /// the wizard, and if none is active an info message is shown.
        /// </summary>
        async Task ShowOptimizationParametricsWizard()
        {
            if (!HasFunctionOptimizationParametrics || Entity == null || FormulaMultiblendMaterialsViewModel == null)
            {
                return;
            }

            var solverModelOptimizationType = _viewModelHelper.GetSoverModelOptimizationType();

            if (solverModelOptimizationType == OptimizationType.Root)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_OptimizationParametricsNotAllowedAfterRootOptimization, BestmixToken.MsgBox_OptimizationParametrics,
                    MsgBoxButton.OK, MsgBoxImage.Warning);  
            }
            else if (solverModelOptimizationType == OptimizationType.CostConstraints)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_OptimizationParametricsNotAllowedAfterCostConstraintOptimization, BestmixToken.MsgBox_OptimizationParametrics,
                    MsgBoxButton.OK, MsgBoxImage.Warning);  
            }
            else if (solverModelOptimizationType == OptimizationType.EvaluationConstraints)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_OptimizationParametricsNotAllowedAfterEvaluationOptimization, BestmixToken.MsgBox_OptimizationParametrics,
                    MsgBoxButton.OK, MsgBoxImage.Warning);                
            }
            else if (FormulaMultiblendFormulasViewModel.IsActive)
            {
                // Scheduled freeing of the solver model is paused while the wizard runs and
                // scheduled again once it returns; the same pair surrounds each of the four wizard
                // calls.
                _viewModelHelper.AbortScheduleFreeModel();
                await FormulaMultiblendFormulasViewModel.ShowOptimizationParametricsWizard(_viewModelHelper);
                _viewModelHelper.ScheduleFreeModel();
            }
            else if (FormulaMultiblendMaterialsViewModel.IsActive)
            {
                _viewModelHelper.AbortScheduleFreeModel();
                await FormulaMultiblendMaterialsViewModel.ShowOptimizationParametricsWizard(_viewModelHelper);
                _viewModelHelper.ScheduleFreeModel();
            }
            else if (FormulaMultiblendConsolidatedMaterialsViewModel.IsActive)
            {
                _viewModelHelper.AbortScheduleFreeModel();
                await FormulaMultiblendConsolidatedMaterialsViewModel.ShowOptimizationParametricsWizard(_viewModelHelper);
                _viewModelHelper.ScheduleFreeModel();
            }
            else if (FormulaMultiblendNutrientsViewModel.IsActive)
            {
                _viewModelHelper.AbortScheduleFreeModel();
                await FormulaMultiblendNutrientsViewModel.ShowOptimizationParametricsWizard(_viewModelHelper);
                _viewModelHelper.ScheduleFreeModel();
            }
            else
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_Multiblend_OptimizationParametricsNotPossibleForThisField, BestmixToken.MsgBox_OptimizationParametrics,
                    MsgBoxButton.OK, MsgBoxImage.Info);
            }
        }

        /// <summary>
        /// Returns false when the caller should stop and true otherwise. True covers the cases
        /// where evaluation does not apply: a multi-dimension entity, the function missing, or no
        /// setting value with a ParameterId. True is also returned after the optimization runs, and
        /// after a Yes answer to one of the two warnings, which lets the caller go on without
        /// running the optimization.
        /// </summary>
        private async Task<bool> ApplyEvaluationOptimization(bool checkPostProcessingMinimalStatus)
        {
            if (!Entity.IsMultiDimension && HasFunctionEvaluationOptimize)
            {
                // apply evaluation
                var applicationSettings = new ApplicationSettings(ClientContext.ApplicationSettings);
                // Evaluation optimization is only considered when at least one configured setting
                // value has a ParameterId.
                if (applicationSettings.EvaluationOptimizationSettings.SettingValues.Any(x => x.ParameterId != null))
                {
                    // check for minimum post processing requirement
                    if (checkPostProcessingMinimalStatus && !_viewModelHelper.ProjectOptimizationStatus.DoesStatusMeetMinimalRequirement(
                            applicationSettings.PostProcessingMinimalOptimizationStatusName))
                    {
                        // The required status's translated name is lowered so it can sit inside
                        // the error sentence.
                        var translatedStatus = applicationSettings.PostProcessingMinimalOptimizationStatus.TranslateToken.TokenTranslatedValue.ToLower();
                        DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_PostProcessingMinimalOptimizationStatusNotMet.WithParams(translatedStatus),
                            BestmixToken.MsgBox_OptimizeEvaluationTitle, MsgBoxButton.OK, MsgBoxImage.Error);
                        return false;
                    }

                    // Bin allocation with alternative solutions takes precedence over the
                    // dirty-solver warning below; only one of the two questions is ever asked.
                    if (Entity.CalculateWithBinAllocation && Entity.ShowAlternativeSolutions)
                    {
                        var confirm =
                            DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_NoEvaluationBinOptimizationAlternativeSolutions,
                                BestmixToken.MsgBox_OptimizeEvaluationTitle, MsgBoxButton.YesNo, MsgBoxImage.Warning);

                        // ShowMessageBox returns a nullable bool; a null answer is treated like No
                        // and stops the caller.
                        if (!(confirm ?? false))
                        {
                            return false;
                        }
                    }
                    else if (_viewModelHelper.ChangeManagement.SolverStatus.IsDirty(MultiblendSolverStatus.Optimized))
                    {
                        var confirm =
                            DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_NoEvaluationNotOptimal, BestmixToken.MsgBox_OptimizeEvaluationTitle,
                                MsgBoxButton.YesNo, MsgBoxImage.Warning);

                        if (!(confirm ?? false))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // PrepareOptimize can refuse, and its false is passed on so
                        // post-processing or saving does not continue.
                        if (!await PrepareOptimize())
                        {
                            return false;
                        }

                        _viewModelHelper.AbortScheduleFreeModel();

                        // The existing solver model is cleared before the evaluation solve after
                        // scheduled freeing is paused, so the new run does not start from the
                        // previous model.
                        _viewModelHelper.ClearSolverModel();

                        IsEvaluationOptimizationInProgress = true;

                        // The finally block refreshes the child views and resets the in-progress
                        // flag even when the optimize function throws.
                        try
                        { 
                            // The solver options and solver name come from the
                            // _applicationSettings field, not from the local applicationSettings
                            // built above.
                            var solverOptions = SolverHelper.GetSolverOptions(Entity, _viewModelHelper.ProjectTemplate, _applicationSettings);
                            var arg = MultiblendSolverHelper.GetRecipeMultiblendOptimizeArg(_applicationSettings.SingleblendLinearSolverName, Entity.IsBatchProject,
                                OptimizationType.EvaluationConstraints, solverOptions);
                            await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendOptimize, arg);
                        }
                        finally
                        {
                            await OnAfterSolutionChanged();
                            IsEvaluationOptimizationInProgress = false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Runs evaluation optimization before saving only for a non-multi-dimension type whose
        /// current dimension id is neither 0 nor -1, when the per-dimension setting is true and its
        /// dimension id equals the current one. Example: configured id 5 and current 5 runs it
        /// without the minimal-status check; current 7 returns true at once.
        /// </summary>
        private Task<bool> ApplyEvaluationOptimizationBeforeSave()
        {
            if (!_viewModelHelper.IsMultiDimensionType && _viewModelHelper.CurrentDimensionId != 0 && _viewModelHelper.CurrentDimensionId != -1)
            {
                // Comparing with true also rejects a null value of the setting.
                if (_applicationSettings.ExecuteEvaluationOptimizationWhenSavingPerDimension == true)
                {
                    if (_applicationSettings.ExecuteEvaluationOptimizationWhenSavingDimensionId == _viewModelHelper.CurrentDimensionId)
                    {                        
                        return ApplyEvaluationOptimization(false);
                    }
                }
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Backing field for the post-processing flag; the setter raises notifications only on a
        /// real change.
        /// </summary>
        private bool _isPostProcessingInProgress;
        public bool IsPostProcessingInProgress
        {
            get
            {
                return _isPostProcessingInProgress;
            }
            set
            {
                if (_isPostProcessingInProgress == value)
                {
                    return;
                }

                _isPostProcessingInProgress = value;
                // Both negated properties are notified along with the flag itself, so bindings to
                // either of them update as well.
                OnPropertyChanged(nameof(IsProcessingNotInProgress));
                OnPropertyChanged(nameof(IsPostProcessingNotInProgress));
                OnPropertyChanged(nameof(IsPostProcessingInProgress));
            }
        }

        /// <summary>
        /// Has no field of its own; its change notification comes only from the
        /// IsPostProcessingInProgress setter.
        /// </summary>
        public bool IsPostProcessingNotInProgress
        {
            get
            {
                return !IsPostProcessingInProgress;
            }
        }

        /// <summary>
        /// Progress value for post-processing; the setter raises a notification only when the value
        /// changes.
        /// </summary>
        private int _postProcessingProgressPercentage;
        public int PostProcessingProgressPercentage
        {
            get
            {
                return _postProcessingProgressPercentage;
            }
            set
            {
                if (_postProcessingProgressPercentage == value)
                {
                    return;
                }

                _postProcessingProgressPercentage = value;
                OnPropertyChanged(nameof(PostProcessingProgressPercentage));
            }
        }

        private PostProcessQueuedState _postProcessingQueuedState;
        private PostProcessQueuedState PostProcessingQueuedState
        {
            get
            {
                return _postProcessingQueuedState;
            }
            set
            {
                // The static Equals handles null on either side, so switching between null and a
                // state still raises the notification.
                if (Equals(_postProcessingQueuedState, value))
                {
                    return;
                }

                _postProcessingQueuedState = value;
                OnPropertyChanged(nameof(PostProcessingQueuedState));
            }
        }

        private bool _isFinalizingPostProcessing;
        /// <summary>
        /// Private flag; its setter raises a change notification only when the value actually
        /// changes.
        /// </summary>
        private bool IsFinalizingPostProcessing
        {
            get
            {
                return _isFinalizingPostProcessing;
            }
            set
            {
                if (_isFinalizingPostProcessing == value)
                {
                    return;
                }

                _isFinalizingPostProcessing = value;
                OnPropertyChanged(nameof(IsFinalizingPostProcessing));
            }
        }

        /// <summary>
        /// Each step runs only if the previous one returned true: evaluation optimization with the
        /// minimal-status check, then a save if required, then PostProcessAsync.
        /// </summary>
        private async Task ApplyPostProcessing()
        {
            var canContinue = await ApplyEvaluationOptimization(true);

            if (canContinue)
            {
                // we need to save the recipe again
                canContinue = await SaveBeforePostProcessingIfNeeded();
            }

            if (canContinue)
            {                
                await PostProcessAsync();
            }
        }

        /// <summary>
        /// Returns true without saving when the entity does not enforce it or nothing is pending;
        /// otherwise the result of Save decides whether post-processing may go on.
        /// </summary>
        private async Task<bool> SaveBeforePostProcessingIfNeeded()
        {
            if (!Entity.EnforceSavingBeforePostProcessing)
            {
                return true;
            }

            var hasPendingChanges = await HasPendingChanges();
            if (!hasPendingChanges)
            {
                return true;
            }

            return await Save();
        }

        /// <summary>
        /// Both out values are set to false and null first, so a caller that gets no processor can
        /// rely on those defaults.
        /// </summary>
        private void CreateReportProcessor(bool saveProducts, bool generateReports, bool autoPrintReports, 
            Configuration reportConfiguration, out bool shouldProcessReportForCurrentLevel, out ProductReportProcessor productReportProcessorForCurrentLevel)
        {
            shouldProcessReportForCurrentLevel = false;
            productReportProcessorForCurrentLevel = null;
            // check whether to create pdfs
            if (saveProducts && generateReports 
                && reportConfiguration != null
                && (autoPrintReports || reportConfiguration.Settings.ReportDefinitionFilePathCollection.Any()))
            {                
                shouldProcessReportForCurrentLevel = true;
                // The processor comes from _productReportProcessorFactory and then fetches the
                // report definition ids it will process from the given configuration.
                productReportProcessorForCurrentLevel = _productReportProcessorFactory();
                productReportProcessorForCurrentLevel.FetchReportDefinitionIdsToProcess(reportConfiguration);
            }
        }
    }
}
