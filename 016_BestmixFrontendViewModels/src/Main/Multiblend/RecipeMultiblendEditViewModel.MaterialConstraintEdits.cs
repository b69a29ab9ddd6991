/*
 * Routes edits raised by the multiblend edit screens into the shared optimization model and keeps
 * the child view models and the solver state in step. Most global constraint handlers follow one
 * fixed order: abort any pending free-model run, apply the edit through a shared function call
 * with shared state, mark the project's Formulas changes dirty, flag the solver for restart or
 * rebuild, schedule a new run, and then tell the materials view model which constraint type
 * changed. Local material edits go through SetMainFormulaChanged for the owning main formula
 * instead. The child view models are optional, so each is checked for null before it is notified.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using AutoMapper;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Trackers.Multiblend;
using Bestmix.Frontend.ViewModels.Main.Multiblend.ConsolidatedMaterials;
using Bestmix.Frontend.ViewModels.Main.Multiblend.ExternalConstraints;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Materials;
using ACC = Norrorel.Framework.Constants;
using ADC = Norrorel.Framework.Constants;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend;

public sealed partial class RecipeMultiblendEditViewModel : EditViewModelBase<RecipeMultiblend>, IHasRelatedData
{
    /// <summary>
    /// Pushes a change in solution availability to this view model and to each child view model
    /// that exists. Repeated calls with the same value do nothing, so children are notified only on
    /// a real transition.
    /// </summary>
    public async Task SolutionAvailabilityChanged(bool available)
    {
        // Comparing before assigning keeps redundant notifications from running the awaited child
        // updates again.
        if (SolutionAvailable != available)
        {
            SolutionAvailable = available;

            // On becoming available, loading constraints is allowed and loading results is not. On
            // becoming unavailable, both flags keep their current values.
            if (available)
            {
                CanLoadResults = false;
                CanLoadConstraints = true;

                // The site filter is rebuilt only when the consolidated tab is showing. Otherwise
                // that tab keeps its current site list until it is refreshed some other way.
                if (IsConsolidatedTabSelected)
                {
                    await RepopulateSitesForFilter();
                }
            }

            // Children are awaited one after another in this fixed order: formulas, materials,
            // consolidated materials, external constraints, nutrients, parameters overview.
            if (FormulaMultiblendFormulasViewModel != null)
                await FormulaMultiblendFormulasViewModel.SolutionAvailabilityChanged(available);

            if (FormulaMultiblendMaterialsViewModel != null)
                await FormulaMultiblendMaterialsViewModel.SolutionAvailabilityChanged(available);

            if (FormulaMultiblendConsolidatedMaterialsViewModel != null)
                await FormulaMultiblendConsolidatedMaterialsViewModel.SolutionAvailabilityChanged(available);

            if (FormulaMultiblendExternalConstraintsViewModel != null)
                await FormulaMultiblendExternalConstraintsViewModel.SolutionAvailabilityChanged(available);

            if (FormulaMultiblendNutrientsViewModel != null)
                await FormulaMultiblendNutrientsViewModel.SolutionAvailabilityChanged(available);

            if (FormulaMultiblendParametersOverviewViewModel != null)
                await FormulaMultiblendParametersOverviewViewModel.SolutionAvailabilityChanged(available);
        }
    }

    /// <summary>
    /// Event handlers here are async void, so an exception thrown after an await reaches the
    /// synchronization context rather than the code that raised the event.
    /// </summary>
    private async void OnDimensionsInProjectEdited(object sender,
        Business.DimensionsInProjectChangedEventArgs e)
    {
        // The dimension sequence is updated first because InitializeLists rebuilds the lists from
        // the project's current dimensions.
        await OnDimensionSequenceForProjectChanged();
        await InitializeLists();
    }

    /// <summary>
    /// Handles an edit to a main formula field. OptimizationTypeName and Use trigger model work
    /// only while a solution is available. Forecast is handled whether or not a solution is
    /// available. Every field other than Forecast ends in SetMainFormulaChanged.
    /// </summary>
    private async void OnMainFormulaValueEdited(object sender,
        Business.MainFormulaValueChangedEventArgs e)
    {
        // Refresh all relevant viewmodels
        if (SolutionAvailable)
        {
            // Other field names skip this whole block, so no shared function call and no
            // OnAfterSolutionChanged fan-out happen for them.
            if (e.FieldName is "OptimizationTypeName" or "Use")
            {
                // Call shared function
                if (e.FieldName == "OptimizationTypeName")
                {
                    // The new value is passed with an as-cast, so a value that is not a string
                    // reaches the shared function as null.
                    await _viewModelHelper.ExecuteFunctionPassingSharedState(Domain.SharedFunctions.SharedFunction
                        .RecipeMultiblendFormulaOptimizationTypeChanged,
                        new Domain.FunctionArguments.Multiblend.RecipeMultiblendFormulaOptimizationTypeChangedArg(
                            e.RecipeTypedId, e.NewValue as string));

                    // Materials are reset for the dimensions before any child is told that the
                    // type changed, so the children work from the reset materials.
                    await ResetMaterialsForDimensions();
                    // Special case for Production
                    if ((string)e.NewValue == BestmixMultiblendOptimizationType.Production.Name ||
                        FormulaMultiblendFormulasViewModel.Formulas
                            .First(x => x.FormulaTypedId == e.RecipeTypedId).OptimizationTypeName ==
                        BestmixMultiblendOptimizationType.Production.Name)
                    {
                        // Reached when either the new value or the value stored on the matching
                        // row in the formulas list equals the Production type name. The First
                        // lookup expects that list to hold a formula with the edited id and throws
                        // if it does not.
                        FormulaMultiblendMaterialsViewModel?.OnFormulaOptimizationTypeProductionChanged();
                    }
                }
                else if (e.FieldName == "Use")
                {
                    // For Use, the same materials reset runs before the materials view model
                    // recomputes after the formula set changed.
                    await ResetMaterialsForDimensions();
                    FormulaMultiblendMaterialsViewModel?.OnAfterFormulasChanged();
                }

                // Pass on changes
                if (FormulaMultiblendFormulasViewModel != null) await FormulaMultiblendFormulasViewModel.OnAfterSolutionChanged();
                // After the field-specific work, every existing child gets OnAfterSolutionChanged
                // in the same order SolutionAvailabilityChanged uses.
                if (FormulaMultiblendMaterialsViewModel != null) await FormulaMultiblendMaterialsViewModel.OnAfterSolutionChanged();
                if (FormulaMultiblendConsolidatedMaterialsViewModel != null)
                    await FormulaMultiblendConsolidatedMaterialsViewModel.OnAfterSolutionChanged();
                if (FormulaMultiblendExternalConstraintsViewModel != null)
                    await FormulaMultiblendExternalConstraintsViewModel.OnAfterSolutionChanged();
                if (FormulaMultiblendNutrientsViewModel != null) await FormulaMultiblendNutrientsViewModel.OnAfterSolutionChanged();
                if (FormulaMultiblendParametersOverviewViewModel != null)
                    await FormulaMultiblendParametersOverviewViewModel.OnAfterSolutionChanged();
            }
        }

        // Forecast changes consumption, so product consumption is reset before materials are reset
        // per dimension.
        if (e.FieldName == "Forecast")
        {
            await ResetProductConsumption();
            await ResetMaterialsForDimensions();

            // The extra-information and materials view models recompute only after both resets
            // have finished.
            FormulaMultiblendExtraInformationViewModel?.OnAfterForecastChanged();
            FormulaMultiblendMaterialsViewModel?.OnAfterForecastChanged();
        }
        else
        {
            // Passes false to SetMainFormulaChanged for every field except Forecast, including
            // OptimizationTypeName and Use after their work above.
            SetMainFormulaChanged(e.RecipeTypedId, false);
        }
    }

    /// <summary>
    /// The pending run is aborted before the shared state changes, and a new run is scheduled only
    /// after the change has been applied and the solver has been flagged. This keeps an earlier
    /// scheduled run from starting in the middle of the update. The materials view model is told
    /// that a Consumption constraint changed.
    /// </summary>
    private async void OnGlobalMaterialConsumptionConstraintValueEdited(object sender,
        Business.GlobalMaterialConsumptionConstraintValueChangedEventArgs e)
    {
        // Abort pending schedules
        _viewModelHelper.AbortScheduleFreeModel();

        // Function call
        await _viewModelHelper.ExecuteFunctionPassingSharedState(
            Domain.SharedFunctions.SharedFunction.RecipeMultiblendOptimizeChangeGlobalMaterialConsumptionConstraint,
            new Domain.FunctionArguments.Multiblend.RecipeMultiblendOptimizeChangeGlobalMaterialConsumptionConstraintArg(
                e.MaterialTypedId, e.IsConcentrate, e.SiteId, e.DimensionId, e.FieldName, e.NewValue));

        // Var to indicate changed
        _viewModelHelper.ChangeManagement.ProjectChanges.MakeDirty(FormulaProjectChanges.Formulas);

        // Ensure Solution & Solver should restart
        _viewModelHelper.EnsureSolverStatusRestart();

        // Call Solver
        _viewModelHelper.ScheduleFreeModel();

        // Raise constraints changed
        FormulaMultiblendMaterialsViewModel?.OnGlobalMaterialConstraintValueChanged(
            MultiblendGlobalConstraintType.Consumption, e.DomainKey, e.EventSourceName);
    }

    /// <summary>
    /// Same sequence as the consumption handler. The argument carries a transfer type name plus
    /// from and to dimension ids in place of a single dimension. The constraint type reported to
    /// the materials view model is Transfer.
    /// </summary>
    private async void OnGlobalMaterialConsumptionTransferConstraintValueEdited(object sender,
        Business.GlobalMaterialConsumptionTransferConstraintValueChangedEventArgs e)
    {
        // Abort pending schedules
        _viewModelHelper.AbortScheduleFreeModel();

        // Function call
        await _viewModelHelper.ExecuteFunctionPassingSharedState(
            Domain.SharedFunctions.SharedFunction.RecipeMultiblendOptimizeChangeGlobalMaterialConsumptionTransferConstraint,
            new Domain.FunctionArguments.Multiblend.
                RecipeMultiblendOptimizeChangeGlobalMaterialConsumptionTransferConstraintArg(e.MaterialTypedId,
                    e.IsConcentrate,
                    e.TransferTypeName,
                    e.SiteId, e.FromDimensionId, e.ToDimensionId, e.FieldName,
                    e.NewValue));

        // Var to indicate changed
        _viewModelHelper.ChangeManagement.ProjectChanges.MakeDirty(FormulaProjectChanges.Formulas);

        // Ensure Solution & Solver should restart
        _viewModelHelper.EnsureSolverStatusRestart();

        // Call Solver
        _viewModelHelper.ScheduleFreeModel();

        // Raise constraints changed
        FormulaMultiblendMaterialsViewModel?.OnGlobalMaterialConstraintValueChanged(
            MultiblendGlobalConstraintType.Transfer, e.DomainKey, e.EventSourceName);
    }

    /// <summary>
    /// Same sequence as the consumption handler, applied to a market constraint for one material,
    /// site and dimension, and reported as Market.
    /// </summary>
    private async void OnGlobalMaterialMarketConstraintValueEdited(object sender,
        Business.GlobalMaterialMarketConstraintValueChangedEventArgs e)
    {
        // Abort pending schedules
        _viewModelHelper.AbortScheduleFreeModel();

        // Function call
        await _viewModelHelper.ExecuteFunctionPassingSharedState(
            Domain.SharedFunctions.SharedFunction.RecipeMultiblendOptimizeChangeGlobalMaterialMarketConstraint,
            new Domain.FunctionArguments.Multiblend.RecipeMultiblendOptimizeChangeGlobalMaterialMarketConstraintArg(
                e.MaterialTypedId, e.IsConcentrate, e.SiteId, e.DimensionId, e.FieldName, e.NewValue));

        // Var to indicate changed
        _viewModelHelper.ChangeManagement.ProjectChanges.MakeDirty(FormulaProjectChanges.Formulas);

        // Ensure Solution & Solver should restart
        _viewModelHelper.EnsureSolverStatusRestart();

        // Call Solver
        _viewModelHelper.ScheduleFreeModel();

        // Raise constraints changed
        FormulaMultiblendMaterialsViewModel?.OnGlobalMaterialConstraintValueChanged(
            MultiblendGlobalConstraintType.Market, e.DomainKey, e.EventSourceName);
    }

    /// <summary>
    /// Market transfer edits carry from and to dimension ids but no transfer type name. They are
    /// reported to the materials view model as Transfer, not Market.
    /// </summary>
    private async void OnGlobalMaterialMarketTransferConstraintValueEdited(object sender,
        Business.GlobalMaterialMarketTransferConstraintValueChangedEventArgs e)
    {
        // Abort pending schedules
        _viewModelHelper.AbortScheduleFreeModel();

        // Function call
        await _viewModelHelper.ExecuteFunctionPassingSharedState(
            Domain.SharedFunctions.SharedFunction.RecipeMultiblendOptimizeChangeGlobalMaterialMarketTransferConstraint,
            new Domain.FunctionArguments.Multiblend.
                RecipeMultiblendOptimizeChangeGlobalMaterialMarketTransferConstraintArg(e.MaterialTypedId, e.IsConcentrate,
                    e.SiteId, e.FromDimensionId, e.ToDimensionId, e.FieldName, e.NewValue));

        // Var to indicate changed
        _viewModelHelper.ChangeManagement.ProjectChanges.MakeDirty(FormulaProjectChanges.Formulas);

        // Ensure Solution & Solver should restart
        _viewModelHelper.EnsureSolverStatusRestart();

        // Call Solver
        _viewModelHelper.ScheduleFreeModel();

        // Raise constraints changed
        FormulaMultiblendMaterialsViewModel?.OnGlobalMaterialConstraintValueChanged(
            MultiblendGlobalConstraintType.Transfer, e.DomainKey, e.EventSourceName);
    }

    /// <summary>
    /// Same sequence as the consumption handler, applied to a stock constraint and reported as
    /// Stock.
    /// </summary>
    private async void OnGlobalMaterialStockConstraintValueEdited(object sender,
        Business.GlobalMaterialStockConstraintValueChangedEventArgs e)
    {
        // Abort pending schedules
        _viewModelHelper.AbortScheduleFreeModel();

        // Function call
        await _viewModelHelper.ExecuteFunctionPassingSharedState(
            Domain.SharedFunctions.SharedFunction.RecipeMultiblendOptimizeChangeGlobalMaterialStockConstraint,
            new Domain.FunctionArguments.Multiblend.RecipeMultiblendOptimizeChangeGlobalMaterialStockConstraintArg(
                e.MaterialTypedId, e.IsConcentrate, e.SiteId, e.DimensionId, e.FieldName, e.NewValue));

        // Var to indicate changed
        _viewModelHelper.ChangeManagement.ProjectChanges.MakeDirty(FormulaProjectChanges.Formulas);

        // Ensure Solution & Solver should restart
        _viewModelHelper.EnsureSolverStatusRestart();

        // Call Solver
        _viewModelHelper.ScheduleFreeModel();

        // Raise constraints changed
        FormulaMultiblendMaterialsViewModel?.OnGlobalMaterialConstraintValueChanged(
            MultiblendGlobalConstraintType.Stock, e.DomainKey, e.EventSourceName);
    }

    /// <summary>
    /// Stock transfer edits take the same arguments as consumption transfer edits and are also
    /// reported as Transfer.
    /// </summary>
    private async void OnGlobalMaterialStockTransferConstraintValueEdited(object sender,
        Business.GlobalMaterialStockTransferConstraintValueChangedEventArgs e)
    {
        // Abort pending schedules
        _viewModelHelper.AbortScheduleFreeModel();

        // Function call
        await _viewModelHelper.ExecuteFunctionPassingSharedState(
            Domain.SharedFunctions.SharedFunction.RecipeMultiblendOptimizeChangeGlobalMaterialStockTransferConstraint,
            new Domain.FunctionArguments.Multiblend.
                RecipeMultiblendOptimizeChangeGlobalMaterialStockTransferConstraintArg(e.MaterialTypedId,
                    e.IsConcentrate,
                    e.SiteId, e.FromDimensionId, e.ToDimensionId, e.FieldName,
                    e.NewValue));

        // Var to indicate changed
        _viewModelHelper.ChangeManagement.ProjectChanges.MakeDirty(FormulaProjectChanges.Formulas);

        // Ensure Solution & Solver should restart
        _viewModelHelper.EnsureSolverStatusRestart();

        // Call Solver
        _viewModelHelper.ScheduleFreeModel();

        // Raise constraints changed
        FormulaMultiblendMaterialsViewModel?.OnGlobalMaterialConstraintValueChanged(
            MultiblendGlobalConstraintType.Transfer, e.DomainKey, e.EventSourceName);
    }

    /// <summary>
    /// Same sequence for a contract stock constraint, reported as ContractStock.
    /// </summary>
    private async void OnGlobalMaterialContractStockConstraintValueEdited(object sender,
        Business.GlobalMaterialContractStockConstraintValueChangedEventArgs e)
    {
        // Abort pending schedules
        _viewModelHelper.AbortScheduleFreeModel();

        // Function call
        await _viewModelHelper.ExecuteFunctionPassingSharedState(
            Domain.SharedFunctions.SharedFunction.RecipeMultiblendOptimizeChangeGlobalMaterialContractStockConstraint,
            new Domain.FunctionArguments.Multiblend.
                RecipeMultiblendOptimizeChangeGlobalMaterialContractStockConstraintArg(e.MaterialTypedId, e.IsConcentrate,
                    e.SiteId, e.DimensionId, e.FieldName, e.NewValue));

        // Var to indicate changed
        _viewModelHelper.ChangeManagement.ProjectChanges.MakeDirty(FormulaProjectChanges.Formulas);

        // Ensure Solution & Solver should restart
        _viewModelHelper.EnsureSolverStatusRestart();

        // Call Solver
        _viewModelHelper.ScheduleFreeModel();

        // Raise constraints changed
        FormulaMultiblendMaterialsViewModel?.OnGlobalMaterialConstraintValueChanged(
            MultiblendGlobalConstraintType.ContractStock, e.DomainKey, e.EventSourceName);
    }

    /// <summary>
    /// Contract stock transfer edits are reported as Transfer, like the other transfer variants.
    /// </summary>
    private async void OnGlobalMaterialContractStockTransferConstraintValueEdited(object sender,
        Business.GlobalMaterialContractStockTransferConstraintValueChangedEventArgs e)
    {
        // Abort pending schedules
        _viewModelHelper.AbortScheduleFreeModel();

        // Function call
        await _viewModelHelper.ExecuteFunctionPassingSharedState(
            Domain.SharedFunctions.SharedFunction.RecipeMultiblendOptimizeChangeGlobalMaterialContractStockTransferConstraint,
            new Domain.FunctionArguments.Multiblend.
                RecipeMultiblendOptimizeChangeGlobalMaterialContractStockTransferConstraintArg(e.MaterialTypedId,
                    e.IsConcentrate,
                    e.SiteId, e.FromDimensionId, e.ToDimensionId, e.FieldName,
                    e.NewValue));

        // Var to indicate changed
        _viewModelHelper.ChangeManagement.ProjectChanges.MakeDirty(FormulaProjectChanges.Formulas);

        // Ensure Solution & Solver should restart
        _viewModelHelper.EnsureSolverStatusRestart();

        // Call Solver
        _viewModelHelper.ScheduleFreeModel();

        // Raise constraints changed
        FormulaMultiblendMaterialsViewModel?.OnGlobalMaterialConstraintValueChanged(
            MultiblendGlobalConstraintType.Transfer, e.DomainKey, e.EventSourceName);
    }

    /// <summary>
    /// Adding a contract makes no shared function call and schedules no run. It flags the solver
    /// for a rebuild rather than a restart, so the next solve starts from a rebuilt model.
    /// </summary>
    private void OnGlobalMaterialContractAdded(object sender, EventArgs e)
    {
        // Abort pending schedules
        _viewModelHelper.AbortScheduleFreeModel();

        // Var to indicate changed
        _viewModelHelper.ChangeManagement.ProjectChanges.MakeDirty(FormulaProjectChanges.Formulas);

        // Ensure Solution & Solver should restart
        _viewModelHelper.EnsureSolverStatusRebuild();
    }

    /// <summary>
    /// Mirrors the added handler: abort, mark dirty, flag a rebuild, with no run scheduled.
    /// </summary>
    private void OnGlobalMaterialContractRemoved(object sender, EventArgs e)
    {
        // Abort pending schedules
        _viewModelHelper.AbortScheduleFreeModel();

        // Var to indicate changed
        _viewModelHelper.ChangeManagement.ProjectChanges.MakeDirty(FormulaProjectChanges.Formulas);

        // Ensure Solution & Solver should restart
        _viewModelHelper.EnsureSolverStatusRebuild();
    }

    /// <summary>
    /// The contract is identified by its contract id rather than by material and concentrate flag.
    /// The constraint type sent to the materials view model comes from the event instead of being
    /// fixed.
    /// </summary>
    private async void OnGlobalMaterialContractConstraintValueEdited(object sender,
        Business.GlobalMaterialContractConstraintValueChangedEventArgs e)
    {
        // Abort pending schedules
        _viewModelHelper.AbortScheduleFreeModel();

        // Function call
        await _viewModelHelper.ExecuteFunctionPassingSharedState(
            Domain.SharedFunctions.SharedFunction.RecipeMultiblendOptimizeChangeGlobalMaterialContractConstraint,
            new Domain.FunctionArguments.Multiblend.RecipeMultiblendOptimizeChangeGlobalMaterialContractConstraintArg(
                e.ContractTypedId,
                e.SiteId, e.DimensionId, e.FieldName, e.NewValue));

        // Var to indicate changed
        _viewModelHelper.ChangeManagement.ProjectChanges.MakeDirty(FormulaProjectChanges.Formulas);

        // Ensure Solution & Solver should restart
        _viewModelHelper.EnsureSolverStatusRestart();

        // Call Solver
        _viewModelHelper.ScheduleFreeModel();

        // Raise constraints changed
        FormulaMultiblendMaterialsViewModel?.OnGlobalMaterialConstraintValueChanged(
            e.GlobalConstraintType, e.DomainKey, e.EventSourceName);
    }

    /// <summary>
    /// This handler does not abort a pending run, call a shared function or schedule a run. It
    /// marks Formulas dirty, flags a rebuild and reports the change as BinAllocation.
    /// </summary>
    private void OnGlobalInternalMaterialConstraintValueEdited(object sender,
        Business.GlobalInternalMaterialConstraintValueChangedEventArgs e)
    {
        // Var to indicate changed
        _viewModelHelper.ChangeManagement.ProjectChanges.MakeDirty(FormulaProjectChanges.Formulas);

        // Ensure Solution & Solver should restart
        _viewModelHelper.EnsureSolverStatusRebuild();

        // Raise constraints changed
        FormulaMultiblendMaterialsViewModel?.OnGlobalMaterialConstraintValueChanged(
            MultiblendGlobalConstraintType.BinAllocation, e.DomainKey, e.EventSourceName);
    }

    /// <summary>
    /// Follows the global constraint sequence, but at the end it notifies the consolidated
    /// materials view model, not the materials view model.
    /// </summary>
    private async void OnConsolidatedMaterialConstraintValueEdited(object sender,
        Business.ConsolidatedMaterialConstraintValueChangedEventArgs e)
    {
        // Abort pending schedules
        _viewModelHelper.AbortScheduleFreeModel();
        
        // The consolidated edit is applied with the same material, concentrate, site and dimension
        // arguments the per-material global handlers use.
        await _viewModelHelper.ExecuteFunctionPassingSharedState(
            Domain.SharedFunctions.SharedFunction.RecipeMultiblendOptimizeChangeGlobalMaterialConsolidatedConstraint,
            new Domain.FunctionArguments.Multiblend.RecipeMultiblendOptimizeChangeGlobalMaterialConsolidatedConstraintArg(
                e.MaterialTypedId, e.IsConcentrate,
                e.SiteId, e.DimensionId, e.FieldName, e.NewValue));

        // Var to indicate changed
        _viewModelHelper.ChangeManagement.ProjectChanges.MakeDirty(FormulaProjectChanges.Formulas);

        // Ensure Solution & Solver should restart
        _viewModelHelper.EnsureSolverStatusRestart();

        // Call Solver
        _viewModelHelper.ScheduleFreeModel();

        // Called without a null check, unlike the optional children elsewhere in this class.
        FormulaMultiblendConsolidatedMaterialsViewModel.OnConsolidatedMaterialConstraintValueEdited();
    }

    /// <summary>
    /// External sum constraints are keyed by a constraint id. After the solver steps, no child view
    /// model is notified.
    /// </summary>
    private async void OnGlobalExternalSumConstraintValueEdited(object sender,
        Business.GlobalExternalSumConstraintValueChangedEventArgs e)
    {
        // Abort pending schedules
        _viewModelHelper.AbortScheduleFreeModel();

        // Function call
        await _viewModelHelper.ExecuteFunctionPassingSharedState(
            Domain.SharedFunctions.SharedFunction.RecipeMultiblendOptimizeChangeGlobalExternalSumConstraint,
            new Domain.FunctionArguments.Multiblend.RecipeMultiblendOptimizeChangeGlobalExternalSumConstraintArg(
                e.ConstraintId,
                e.SiteId, e.DimensionId, e.FieldName, e.NewValue));

        // Var to indicate changed
        _viewModelHelper.ChangeManagement.ProjectChanges.MakeDirty(FormulaProjectChanges.Formulas);

        // Ensure Solution & Solver should restart
        _viewModelHelper.EnsureSolverStatusRestart();

        // Call Solver
        _viewModelHelper.ScheduleFreeModel();
    }

    /// <summary>
    /// A market price edit does not abort or schedule a run and calls no EnsureSolverStatus method.
    /// It marks Consumption dirty instead of Formulas.
    /// </summary>
    private async void OnGlobalMaterialMarketPriceValueEdited(object sender,
        Business.GlobalMaterialMarketPriceValueEditedEventArgs e)
    {
        // Function call
        await _viewModelHelper.ExecuteFunctionPassingSharedState(
            Domain.SharedFunctions.SharedFunction.RecipeMultiblendOptimizeChangeGlobalMaterialMarketPrice,
            new Domain.FunctionArguments.Multiblend.RecipeMultiblendOptimizeChangeGlobalMaterialMarketPriceArg(
                e.MaterialTypedId, e.IsConcentrate,
                e.SiteId, e.DimensionId));

        // Var to indicate changed
        _viewModelHelper.ChangeManagement.ProjectChanges.MakeDirty(FormulaProjectChanges.Consumption);

        // The materials view model's update is awaited before the consolidated view model is
        // notified.
        if (FormulaMultiblendMaterialsViewModel != null)
        {
            await FormulaMultiblendMaterialsViewModel.OnMaterialsMarketPriceValueChanged(e);
        }

        if (FormulaMultiblendConsolidatedMaterialsViewModel != null)
        {
            // This call is synchronous and its result is not awaited, so it runs right after the
            // materials update has completed.
            FormulaMultiblendConsolidatedMaterialsViewModel.OnMaterialsMarketPriceValueChanged(e);
        }
    }

    /// <summary>
    /// A stock price edit aborts and reschedules a run but does not flag the solver for restart or
    /// rebuild. The argument takes the site id before the concentrate flag, an order that differs
    /// from the other argument types here, and it takes no dimension.
    /// </summary>
    private async void OnGlobalMaterialStockPriceValueEdited(object sender,
        Business.GlobalMaterialStockPriceValueEditedEventArgs e)
    {
        // Abort pending schedules
        _viewModelHelper.AbortScheduleFreeModel();

        // Function call
        await _viewModelHelper.ExecuteFunctionPassingSharedState(
            Domain.SharedFunctions.SharedFunction.RecipeMultiblendOptimizeChangeGlobalMaterialStockPrice,
            new Domain.FunctionArguments.Multiblend.RecipeMultiblendOptimizeChangeGlobalMaterialStockPriceArg(
                e.MaterialTypedId, e.SiteId,
                e.IsConcentrate));

        // Var to indicate changed
        _viewModelHelper.ChangeManagement.ProjectChanges.MakeDirty(FormulaProjectChanges.Consumption);

        // Call Solver
        _viewModelHelper.ScheduleFreeModel();

        // The materials view model is the only child told about stock price changes.
        if (FormulaMultiblendMaterialsViewModel != null)
        {
            await FormulaMultiblendMaterialsViewModel.OnMaterialsStockPriceValueChanged(e);
        }
    }

    /// <summary>
    /// Same steps as the stock price handler, with the argument in material, concentrate, site,
    /// dimension order.
    /// </summary>
    private async void OnGlobalMaterialContractStockPriceValueEdited(object sender,
        Business.GlobalMaterialContractStockPriceValueEditedEventArgs e)
    {
        // Abort pending schedules
        _viewModelHelper.AbortScheduleFreeModel();

        // Function call
        await _viewModelHelper.ExecuteFunctionPassingSharedState(
            Domain.SharedFunctions.SharedFunction.RecipeMultiblendOptimizeChangeGlobalMaterialContractStockPrice,
            new Domain.FunctionArguments.Multiblend.
                RecipeMultiblendOptimizeChangeGlobalMaterialContractStockPriceArg(e.MaterialTypedId,
                    e.IsConcentrate,
                    e.SiteId, e.DimensionId));

        // Var to indicate changed
        _viewModelHelper.ChangeManagement.ProjectChanges.MakeDirty(FormulaProjectChanges.Consumption);

        // Call Solver
        _viewModelHelper.ScheduleFreeModel();

        // Only the materials view model is refreshed after a contract stock price change.
        if (FormulaMultiblendMaterialsViewModel != null)
        {
            await FormulaMultiblendMaterialsViewModel.OnMaterialsContractStockPriceValueChanged(e);
        }
    }

    /// <summary>
    /// A change of constraint type on a local material marks its main formula changed using
    /// SetMainFormulaChanged's default arguments. It then notifies the formulas, materials and
    /// consolidated materials view models in that order.
    /// </summary>
    private void OnLocalMaterialConstraintTypeEdited(object sender,
        Business.MaterialConstraintTypeChangedEventArgs e)
    {
        // Marking the formula changed comes first, so the children react to a formula that is
        // already flagged as changed.
        SetMainFormulaChanged(e.MainFormulaTypedId);

        FormulaMultiblendFormulasViewModel?.OnMaterialConstraintTypeChanged(e);
        FormulaMultiblendMaterialsViewModel?.OnMaterialConstraintTypeChanged(e);
        FormulaMultiblendConsolidatedMaterialsViewModel?.OnMaterialConstraintTypeChanged(e);
    }

    /// <summary>
    /// Local constraint values mark the owning main formula changed and then notify the three
    /// children. The formulas view model receives only the formula id, while the other two receive
    /// the whole event.
    /// </summary>
    private void OnLocalMaterialConstraintValueEdited(object sender,
        Business.MaterialConstraintValueChangedEventArgs e)
    {
        // True for any field other than the six Visual fields listed. For example, "VisualMinimum"
        // gives false and so needs no rebuild, while "Minimum" is not in the list and gives true.
        var sourceChangedRequiresRebuild = e.FieldName is not ("VisualMinimum" or "VisualMaximum" or "VisualLowerLimit" or "VisualUpperLimit" or "VisualRootMinimum" or "VisualRootMaximum");

        // The second argument is true here, whereas OnMainFormulaValueEdited passes false. The
        // third argument carries the rebuild decision computed above.
        SetMainFormulaChanged(e.MainFormulaTypedId, true, sourceChangedRequiresRebuild);

        // The children are notified after the formula has been marked changed, in the same order
        // the constraint type handler uses.
        FormulaMultiblendFormulasViewModel?.OnMaterialConstraintValueChanged(e.MainFormulaTypedId);
        FormulaMultiblendMaterialsViewModel?.OnMaterialConstraintValueChanged(e);
        FormulaMultiblendConsolidatedMaterialsViewModel?.OnMaterialConstraintValueChanged(e);
    }

    /// <summary>
    /// Toggling swing active marks the main formula changed with the default arguments. Only the
    /// formulas and materials view models are notified.
    /// </summary>
    private void OnMaterialSwingActiveValueEdited(object sender,
        Business.MaterialSwingActiveValueChangedEventArgs e)
    {
        SetMainFormulaChanged(e.MainFormulaTypedId);

        FormulaMultiblendFormulasViewModel?.OnMaterialSwingActiveValueChanged(e.MainFormulaTypedId);
        FormulaMultiblendMaterialsViewModel?.OnMaterialSwingActiveValueChanged(e);
    }

    /// <summary>
    /// An availability overlay change flags a rebuild and marks Formulas dirty. It calls no shared
    /// function and neither aborts nor schedules a run.
    /// </summary>
    private void OnMaterialAvailabilityOverlayValueEdited(object sender,
        Business.MaterialAvailabilityOverlayChangedEventArgs e)
    {
        // Ensure Solution & Solver should restart
        _viewModelHelper.EnsureSolverStatusRebuild();

        // Var to indicate changed
        _viewModelHelper.ChangeManagement.ProjectChanges.MakeDirty(FormulaProjectChanges.Formulas);
    }
}
