/*
 * Routes edits and setting changes from the child tab view models and the recipe settings into the
 * multiblend edit model. Most handlers start by asking _viewModelHelper to rebuild the solver
 * status. They then run one or more shared functions through ExecuteFunctionPassingSharedState,
 * which work on the shared recipe state. Last, they notify the formulas, materials, nutrients,
 * consolidated materials, external constraints, extra information and overview tabs. Tab calls use
 * null checks, so a tab that has not been created is skipped and picks up the change through its
 * own refresh-on-next-activate flags. SetMainFormulaChanged is the common step for edits to a
 * single formula.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Caliburn.Micro;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SharedFunctions = Bestmix.Domain.SharedFunctions;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend;

public sealed partial class RecipeMultiblendEditViewModel
    : EditViewModelBase<RecipeMultiblend>, IHasRelatedData
{
    // ==================================================================================
    // INTERFACE METHODS
    // ==================================================================================
    #region Interface methods.

    private void OnExternalMaterialSwingActiveValueEdited(object sender, ExternalMaterialSwingActiveValueChangedEventArgs e)
    {
        // A swing active value edit changes which constraints the solver uses, so the formula is
        // marked modified with a forced rebuild before the two affected tabs are told.
        SetMainFormulaChanged(e.MainFormulaTypedId, true, true);

        // Formula changes.
        FormulaMultiblendFormulasViewModel?.OnMaterialSwingActiveValueChanged(e.MainFormulaTypedId);

        // External constraints changes.
        FormulaMultiblendExternalConstraintsViewModel?.OnMaterialSwingActiveValueChanged(e);
    }

    /// <summary>
    /// A plain value edit marks the formula modified and resets its optimization status, but it
    /// does not force a solver status rebuild.
    /// </summary>
    private void OnLocalConsolidatedCompositionConstraintValueEdited(object sender, ConsolidatedCompositionConstraintValueChangedEventArgs e)
    {
        SetMainFormulaChanged(e.MainFormulaTypedId, true, false);
        FormulaMultiblendFormulasViewModel?.OnConsolidatedCompositionConstraintChanged(e.MainFormulaTypedId);
    }

    /// <summary>
    /// Differs from the value handler above only in passing forceRebuild as true.
    /// </summary>
    private void OnLocalConsolidatedCompositionConstraintTypeEdited(object sender, ConsolidatedCompositionConstraintTypeChangedEventArgs e)
    {
        // Need to force a solver status rebuild and re-test a feasible solution for the main recipe.
        SetMainFormulaChanged(e.MainFormulaTypedId, true, true);
        FormulaMultiblendFormulasViewModel?.OnConsolidatedCompositionConstraintChanged(e.MainFormulaTypedId);
    }

    private void OnNutrientConstraintValueEdited(object sender, CommonEventArgs.Projects.NutrientValueChangedEventArgs e)
    {
        // Product formulas are rejected before any state is touched, so a product edit leaves the
        // status and tabs unchanged.
        if (e.MainFormulaTypedId.IsProduct())
        {
            throw new InvalidOperationException("Product values can not be changed, can not set material FieldName");
        }

        // Nutrient constraint value edits reset the optimization status without a forced rebuild,
        // like composition value edits.
        SetMainFormulaChanged(e.MainFormulaTypedId, true, false);

        // Formula changes.
        FormulaMultiblendFormulasViewModel?.OnNutrientConstraintValueChanged(e.MainFormulaTypedId);

        // Nutrient changes.
        if (e.Origin == CommonEventArgs.Projects.NutrientChangeOrigin.FormulaDetail)
        {
            // The nutrients tab is told only when the edit came from the formula detail. Edits
            // from any other origin update only the formulas tab.
            FormulaMultiblendNutrientsViewModel?.OnNutrientConstraintValueChanged(e.NutrientId, e.ConstraintTypeName);
        }
    }

    /// <summary>
    /// Changing the type of an external material constraint always forces a rebuild.
    /// </summary>
    private void OnLocalExternalMaterialConstraintTypeEdited(object sender, FormulaExternalConstraintTypeChangedEventArgs e)
    {
        SetMainFormulaChanged(e.MainFormulaTypedId, true, true);
        FormulaMultiblendFormulasViewModel?.OnMaterialConstraintValueChanged(e.MainFormulaTypedId);
    }

    private void OnLocalExternalMaterialConstraintValueEdited(object sender, FormulaExternalConstraintValueChangedEventArgs e)
    {
        // The rebuild is skipped only for the four Visual* field names. For example, FieldName
        // "VisualMinimum" gives false, so the formula is still marked modified and its status
        // reset, but the solver status is not rebuilt. Any other field name gives true.
        bool forceRebuild
            = e.FieldName != "VisualMinimum"
              && e.FieldName != "VisualMaximum"
              && e.FieldName != "VisualLowerLimit"
              && e.FieldName != "VisualUpperLimit";

        // SetMainFormulaChanged runs on every edit. Only the forced rebuild depends on the field
        // name.
        SetMainFormulaChanged(e.MainFormulaTypedId, true, forceRebuild);
        FormulaMultiblendFormulasViewModel?.OnMaterialConstraintValueChanged(e.MainFormulaTypedId);
    }

    private void OnNutrientSwingAciveValueEdited(object sender, NutrientSwingActiveValueChangedEventArgs e)
    {
        // Unlike the nutrient value handler, the nutrients tab is told here whatever the origin of
        // the change.
        SetMainFormulaChanged(e.MainFormulaTypedId, true, true);

        // Formula changes.
        FormulaMultiblendFormulasViewModel?.OnNutrientSwingActiveValueChanged(e.MainFormulaTypedId);

        // Nutrient changes.
        FormulaMultiblendNutrientsViewModel?.OnNutrientSwingActiveValueChanged(e.NutrientId);
    }

    /// <summary>
    /// Picks one of three yes/no prompts depending on whether snapshots exist, previous solution
    /// data exists, or both. If no such data exists, no prompt is shown and the new table is
    /// applied directly. If the user declines, the old table is restored instead.
    /// </summary>
    private async void OnNutrientSelectionTableSelected(object sender, CommonEventArgs.Projects.MultiblendNutrientSelectionTableSelectedEventArgs e)
    {
        // Kept in a local so it can be replaced by e.OldValue when the user declines.
        var selectedNutrientSelectionTable = e.NewValue;

        // Every time we change the nutrient selection table we remove any possible snapshots and previous solution.

        var hasPreviousSolutionData
            = Entity.CompareWithPreviousSolution && _viewModelHelper.HasPreviousSolutionData;

        var hasSnapshots
            = _viewModelHelper.GetSnapshotContexts().Any();

        // Despite the name, this flag is also set when only the previous solution is removed. It
        // means the user agreed to whichever removal was offered.
        var confirmedDeleteSnapshots = false;

        if (hasSnapshots && hasPreviousSolutionData)
        {
            // Only an explicit true result counts as confirmation. Any other result leaves the
            // data in place and leads to the revert below.
            if (DialogProvider.ShowMessageBox(
                   this,
                   BestmixToken.MsgBox_SnapshotsAndPreviousSolutionWillBeDeleted,
                   BestmixToken.MsgBox_DeletePreviousSolutionTitle,
                   MsgBoxButton.YesNo,
                   MsgBoxImage.Question) == true)
            {
                // When both exist, snapshots are removed first, then the previous solution.
                await RemoveSnapshots();
                await RemovePreviousSolution();

                confirmedDeleteSnapshots = true;
            }
        }
        else if (hasSnapshots)
        {
            if (DialogProvider.ShowMessageBox(
                   this,
                   BestmixToken.MsgBox_AllPreviousSnapshotsWillBeDeleted,
                   BestmixToken.MsgBox_DeleteSnapshotsTitle,
                   MsgBoxButton.YesNo,
                   MsgBoxImage.Question) == true)
            {
                await RemoveSnapshots();
                confirmedDeleteSnapshots = true;
            }
        }
        else if (hasPreviousSolutionData)
        {
            if (DialogProvider.ShowMessageBox(
                   this,
                   BestmixToken.MsgBox_PreviousSolutionWillBeDeleted,
                   BestmixToken.MsgBox_DeletePreviousSolutionTitle,
                   MsgBoxButton.YesNo,
                   MsgBoxImage.Question) == true)
            {
                await RemovePreviousSolution();

                confirmedDeleteSnapshots = true;
            }
        }

        // Reached only when a prompt was shown and declined. For example, with snapshots present
        // and the answer No, the selection is first cleared with null and then re-applied with the
        // old table by the call below.
        if (confirmedDeleteSnapshots == false && (hasSnapshots || hasPreviousSolutionData))
        {
            await OnAfterNutrientSelectionTableSelected(null);
            selectedNutrientSelectionTable = e.OldValue;
        }

        // Applies the new table when the user confirmed or no prompt was needed, and the old table
        // after a decline.
        await OnAfterNutrientSelectionTableSelected(selectedNutrientSelectionTable);
    }

    /// <summary>
    /// Event handler that resets snapshots, unlike the remove path below. It does nothing when
    /// there are no snapshot contexts.
    /// </summary>
    private async void ResetSnapshots(object sender, EventArgs e)
    {
        var snapshotContexts = _viewModelHelper.GetSnapshotContexts();
        if (snapshotContexts.Any())
        {
            // The shared function runs before the snapshot view of the selected formula is
            // refreshed, so the view reads the already reset state.
            await _viewModelHelper.ExecuteFunctionPassingSharedState(
                SharedFunctions.SharedFunction.RecipeMultiblendResetSnapshots,
                null);

            if (FormulaMultiblendFormulasViewModel != null)
            {
                // Reaches through SelectedFormulaControl to the snapshot view model of the
                // currently selected formula only.
                await FormulaMultiblendFormulasViewModel.SelectedFormulaControl.FormulaSnapshotViewModel.OnResetSnapshots();
            }
        }
    }

    /// <summary>
    /// Event handler wrapper that skips the removal when there are no snapshot contexts.
    /// </summary>
    private async void RemoveSnapshots(object sender, EventArgs e)
    {
        var snapshotContexts = _viewModelHelper.GetSnapshotContexts();
        if (snapshotContexts.Any())
        {
            await RemoveSnapshots();
        }
    }

    /// <summary>
    /// Has no guard of its own. The nutrient table handler calls it only after it has found
    /// snapshots, and the event handler above checks first.
    /// </summary>
    internal async Task RemoveSnapshots()
    {
        await _viewModelHelper.ExecuteFunctionPassingSharedState(
            SharedFunctions.SharedFunction.RecipeMultiblendRemoveSnapshots,
            null);

        if (FormulaMultiblendFormulasViewModel != null)
        {
            // Remove and reset both end by calling OnResetSnapshots on the snapshot view model.
            await FormulaMultiblendFormulasViewModel.SelectedFormulaControl.FormulaSnapshotViewModel.OnResetSnapshots();
        }
    }

    /// <summary>
    /// Removes the previous solution from the shared state, then clears the copy that each created
    /// tab holds, so no tab keeps showing the removed comparison.
    /// </summary>
    private async Task RemovePreviousSolution()
    {
        await _viewModelHelper.ExecuteFunctionPassingSharedState(
            SharedFunctions.SharedFunction.RecipeMultiblendRemovePreviousSolution,
            null);

        if (FormulaMultiblendFormulasViewModel != null)
        {
            FormulaMultiblendFormulasViewModel.ClearPreviousSolution();
        }

        if (FormulaMultiblendMaterialsViewModel != null)
        {
            FormulaMultiblendMaterialsViewModel.ClearPreviousSolution();
        }

        if (FormulaMultiblendNutrientsViewModel != null)
        {
            FormulaMultiblendNutrientsViewModel.ClearPreviousSolution();
        }

        if (FormulaMultiblendConsolidatedMaterialsViewModel != null)
        {
            FormulaMultiblendConsolidatedMaterialsViewModel.ClearPreviousSolution();
        }
    }

    /// <summary>
    /// Every per-formula edit handler in this file goes through here. The rebuild depends on
    /// forceRebuild, but the optimization status of the formula with this Id is always reset, and
    /// the formulas tab receives setModifiedStatus.
    /// </summary>
    public void SetMainFormulaChanged(NorrorelTypedId formulaTypedId, bool setModifiedStatus = true, bool forceRebuild = true)
    {
        // No matter what we need to have a rebuild now if required.
        if (forceRebuild)
        {
            _viewModelHelper.EnsureSolverStatusRebuild();
        }

        ResetOptimizationStatus(formulaTypedId.Id);

        FormulaMultiblendFormulasViewModel?.OnMainFormulaChanged(formulaTypedId, setModifiedStatus);
    }

    /// <summary>
    /// The status rebuild is requested before the analysis data is updated. The extra information
    /// tab and the display token are refreshed only after the update has finished.
    /// </summary>
    public async Task OnAfterAnalysisSiteChanged()
    {
        // Need to rebuild status
        _viewModelHelper.EnsureSolverStatusRebuild();

        await _viewModelHelper.ExecuteFunctionPassingSharedState(
            SharedFunctions.SharedFunction.RecipeMultiblendUpdateAnalysisData,
            null);

        FormulaMultiblendExtraInformationViewModel?.OnAfterAnalysisSiteChanged();

        RefreshDisplayTokenWithEntityState();
    }

    /// <summary>
    /// Refreshes the price list per dimension first, then the price data that depends on it, then
    /// product prices, and finally the extra information that is calculated from those prices.
    /// </summary>
    public async Task OnAfterIngredientPricelistChanged()
    {
        // Need to rebuild status
        _viewModelHelper.EnsureSolverStatusRebuild();

        await _viewModelHelper.ExecuteFunctionPassingSharedState(
            SharedFunctions.SharedFunction.RecipeMultiblendUpdateIngredientPricelistForDimension,
            null);

        await _viewModelHelper.ExecuteFunctionPassingSharedState(
            SharedFunctions.SharedFunction.RecipeMultiblendUpdatePriceData,
            null);

        // No matter what, ensure no product is set to optimized
        Entity.Formulas.ForEach(x => x.OptimizationStatusName = BestmixFormulaOptimizationStatus.Loaded.Name);

        // Marks the formulas tab for a refresh on its next activation instead of refreshing it
        // now.
        FormulaMultiblendFormulasViewModel?.RefreshDisplayDataOnNextActivate();

        await ResetProductPrices();

        // Extra information makes a calculation of what has been decided, so it needs to update.
        FormulaMultiblendExtraInformationViewModel?.OnAfterPriceListChanged();
    }

    /// <summary>
    /// The dimension lists are initialized first because the materials and product consumption
    /// resets that follow run on the new forecast lists.
    /// </summary>
    public async Task OnAfterForecastListChanged()
    {
        // Need to rebuild status
        _viewModelHelper.EnsureSolverStatusRebuild();

        await _viewModelHelper.ExecuteFunctionPassingSharedState(
            SharedFunctions.SharedFunction.RecipeMultiblendInitializeDimensionLists,
            null);

        await ResetMaterialsForDimensions();

        await ResetProductConsumption();

        FormulaMultiblendFormulasViewModel?.OnAfterForecastListChanged();

        FormulaMultiblendExtraInformationViewModel?.OnAfterForecastChanged();

        FormulaMultiblendMaterialsViewModel?.OnAfterForecastChanged();

        // Runs last, so recipes that now have a forecast are loaded after the tabs have been told
        // about the change.
        await EnsureRecipesWithForecastAreLoaded();
    }

    /// <summary>
    /// Follows the forecast list path, but without re-initializing dimension lists or notifying
    /// tabs. It ends by clearing user-set optimization types.
    /// </summary>
    public async Task OnMinimumForecastSettingsChanged()
    {
        _viewModelHelper.EnsureSolverStatusRebuild();

        await ResetMaterialsForDimensions();

        await ResetProductConsumption();

        await EnsureRecipesWithForecastAreLoaded();

        ResetUserSetOptimizationType();
    }

    /// <summary>
    /// Reinitializes the stock list in the shared state, then uses the common stock refresh.
    /// </summary>
    public async Task OnAfterStocklistChanged()
    {
        // Notice that Stocklist defines the list of stocks selected for consideration, not the actual stock for this site
        // which only can be valid when it has an underlying price and batch.
        _viewModelHelper.EnsureSolverStatusRebuild();

        // Initialize stocklist
        await _viewModelHelper.ExecuteFunctionPassingSharedState(
            SharedFunctions.SharedFunction.RecipeMultiblendInitializeStocklist,
            null);

        NotifyAndRefreshOnStocksChanges();
    }

    /// <summary>
    /// Only price data is updated here. The stock list itself stays as it was.
    /// </summary>
    public async Task OnAfterStockPricelistChanged()
    {
        // Notice that Stocklist defines the list of stocks selected for consideration, not the actual stock for this site
        // which only can be valid when it has an underlying price and batch.
        _viewModelHelper.EnsureSolverStatusRebuild();

        await _viewModelHelper.ExecuteFunctionPassingSharedState(
            SharedFunctions.SharedFunction.RecipeMultiblendUpdatePriceData,
            null);

        NotifyAndRefreshOnStocksChanges();
    }

    /// <summary>
    /// Unlike the plain stock list handler, this one runs the dimension list initialization rather
    /// than the stock list initialization.
    /// </summary>
    public async Task OnAfterContractStocklistChanged()
    {
        // Notice that Stocklist defines the list of stocks selected for consideration, not the actual stock for this site
        // which only can be valid when it has an underlying price and batch.
        _viewModelHelper.EnsureSolverStatusRebuild();

        // Re-intialize stocklist
        await _viewModelHelper.ExecuteFunctionPassingSharedState(
            SharedFunctions.SharedFunction.RecipeMultiblendInitializeDimensionLists,
            null);

        NotifyAndRefreshOnStocksChanges();
    }

    /// <summary>
    /// Same steps as the stock price list handler.
    /// </summary>
    public async Task OnAfterContractStockPricelistChanged()
    {
        // Notice that Stocklist defines the list of stocks selected for consideration, not the actual stock for this site
        // which only can be valid when it has an underlying price and batch.
        _viewModelHelper.EnsureSolverStatusRebuild();

        await _viewModelHelper.ExecuteFunctionPassingSharedState(
            SharedFunctions.SharedFunction.RecipeMultiblendUpdatePriceData,
            null);

        NotifyAndRefreshOnStocksChanges();
    }

    /// <summary>
    /// Runs no shared function. It only requests a rebuild and tells each created tab that depends
    /// on batch weight.
    /// </summary>
    public void OnAfterBatchWeightChanged()
    {
        // Need to rebuild status
        _viewModelHelper.EnsureSolverStatusRebuild();

        FormulaMultiblendFormulasViewModel?.OnAfterBatchWeightChanged();
        FormulaMultiblendMaterialsViewModel?.OnAfterBatchWeightChanged();
        FormulaMultiblendConsolidatedMaterialsViewModel?.OnAfterBatchWeightChanged();
        FormulaMultiblendExternalConstraintsViewModel?.OnAfterBatchWeightChanged();

        FormulaMultiblendExtraInformationViewModel?.OnAfterBatchWeightChanged();
    }

    /// <summary>
    /// Site ids are passed so the site filter can include the new sites. Dimension lists are not
    /// touched here.
    /// </summary>
    public async Task OnAfterFormulasAdded(IEnumerable<int> addedSiteIds)
    {
        // Need to force a solver status rebuild.
        _viewModelHelper.EnsureSolverStatusRebuild();

        // Enable or disable commands.
        FormulaMultiblendGeneralViewModel.HasFormulasSelected = Entity.Formulas.Count > 0;

        // Repopulate what sites are set.
        await RepopulateSitesForFilter(addedSiteIds);

        // Dimensions has already been taken care of.

        // Request new material data and recipe material complexes.
        await ResetMaterialsForDimensions();

        // Consumption and prices are reset after the materials, in that order.
        await ResetProductConsumption();
        await ResetProductPrices();

        // Refresh overview tab.
        FormulaMultiblendParametersOverviewViewModel?.RefreshOnNextActivate();

        FormulaMultiblendMaterialsViewModel?.OnAfterFormulasChanged();
    }

    /// <summary>
    /// Same sequence as adding formulas, but the site filter is rebuilt without hints and the other
    /// tabs are marked for refresh.
    /// </summary>
    public async Task OnAfterFormulasRemoved()
    {
        // Need to force a solver status rebuild.
        _viewModelHelper.EnsureSolverStatusRebuild();

        // Enable or disable commands.
        FormulaMultiblendGeneralViewModel.HasFormulasSelected = Entity.Formulas.Count > 0;

        // Repopulate what sites are set.
        await RepopulateSitesForFilter(null);

        // Dimensions has already been taken care of.

        // Request new material data and recipe material complexes.
        await ResetMaterialsForDimensions();

        await ResetProductConsumption();
        await ResetProductPrices();

        // Requries formula overview being reactivated.
        FormulaMultiblendMaterialsViewModel?.OnAfterFormulasChanged();

        // This has high priority over Materials tab above, because it will be activated upon next activation.        
        RefreshOtherTabsOnNextActivate();
    }

    /// <summary>
    /// Does nothing when the value is unchanged. The extra information tab is told before the
    /// property is assigned, so during that call CompareWithProduction still holds the old value.
    /// </summary>
    public void OnAfterCompareWithProductionChanged(bool compareWithProduction)
    {
        if (CompareWithProduction != compareWithProduction)
        {
            if (FormulaMultiblendExtraInformationViewModel != null)
            {
                FormulaMultiblendExtraInformationViewModel.CompareWithProductionChanged(compareWithProduction);
            }

            CompareWithProduction = compareWithProduction;
        }
    }

    /// <summary>
    /// Assigns the property only when the value actually changes.
    /// </summary>
    public void OnAfterCompareAnalysisWithProductionChanged(bool compareAnalysis)
    {
        if (CompareAnalysisWithProduction != compareAnalysis)
        {
            CompareAnalysisWithProduction = compareAnalysis;
        }
    }

    /// <summary>
    /// Each of these reset helpers runs exactly one shared function with no arguments on the shared
    /// state.
    /// </summary>
    public async Task ResetProductConsumption()
    {
        await _viewModelHelper.ExecuteFunctionPassingSharedState(
            SharedFunctions.SharedFunction.RecipeMultiblendResetProductConsumption,
            null);
    }

    public async Task ResetProductCompareAnalysis()
    {
        await _viewModelHelper.ExecuteFunctionPassingSharedState(
            SharedFunctions.SharedFunction.RecipeMultiblendResetProductCompareAnalysis,
            null);
    }

    public async Task ResetMaterialsForDimensions()
    {
        await _viewModelHelper.ExecuteFunctionPassingSharedState(
            SharedFunctions.SharedFunction.RecipeMultiblendResetMaterialsForDimensions,
            null);
    }

    public async Task ResetProductPrices()
    {
        await _viewModelHelper.ExecuteFunctionPassingSharedState(
            SharedFunctions.SharedFunction.RecipeMultiblendResetProductPrices,
            null);
    }

    /// <summary>
    /// Only runs when the formulas tab is visible. It requests unloaded rows with a positive
    /// forecast. For example, row 5 (not loaded, forecast 10), row 6 (loaded) and row 7 (not
    /// loaded, forecast 0) give the list [5].
    /// </summary>
    public async Task EnsureRecipesWithForecastAreLoaded()
    {
        if (IsFormulasVisible == true)
        {
            var recipesToLoad = FormulaMultiblendFormulasViewModel.Formulas
                .Where(x => x.IsLoaded == false && x.Forecast > 0)
                .Select(x => x.Id).ToList();

            if (recipesToLoad.Any())
            {
                // The returned result can list fewer loaded ids than were requested, so only
                // LoadedRecipeIds is used afterwards.
                var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(
                    SharedFunctions.SharedFunction.RecipeMultiblendAddRecipes,
                    new FunctionArgument()
                        .WithIntList(recipesToLoad));

                // Lock conflicts are shown whether or not the add succeeded.
                _lockViewModelHelper.ShowMudcAndForceCloseOnConflictingLocks();

                if (response.Success)
                {
                    var addResult = response.Result.Json.FromJson<RecipeMultiblendAddRecipesResult>();
                    // When nothing was loaded, rows, phase and consumption stay unchanged.
                    if (addResult.LoadedRecipeIds.Any())
                    {
                        foreach (var recipeMultiblendRecipeOverviewRow in FormulaMultiblendFormulasViewModel.Formulas
                                     .Where(x => addResult.LoadedRecipeIds.Contains(x.Id)).ToList())
                        {
                            // Marks only the rows the server reported as loaded.
                            recipeMultiblendRecipeOverviewRow.IsLoaded = true;
                        }

                        // This is actually a necessity because we can not enforce exact requirement of
                        // having formulas displayed up to date with the formula projection data.
                        FormulaMultiblendFormulasViewModel.RefreshOverviewOnNextActivate();

                        // Make sure the formula project is changed to Execution.
                        _viewModelHelper.ChangeManagement.ProjectPhase.MakeDirty(FormulaProjectPhase.DataForOptimization);

                        // Need to re-initialize all regular productions.
                        await _viewModelHelper.ExecuteFunctionPassingSharedState(
                            SharedFunctions.SharedFunction.RecipeMultiblendInitializeRecipeModelsConsumption,
                            new FunctionArgument().WithIntList(addResult.LoadedRecipeIds));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears the user-set flag on every overview row, but only while the formulas tab is visible
    /// and the entity has no minimum forecast.
    /// </summary>
    private void ResetUserSetOptimizationType()
    {
        // Update all recipe overview to false.
        if (IsFormulasVisible == true && Entity.HasMinimumForecast == false)
        {
            FormulaMultiblendFormulasViewModel.Formulas.ForEach(x => x.UserSetOptimizationType = false);
        }
    }

    public async Task OnAfterFormulaEdited(NorrorelTypedId formulaTypedId)
    {
        // The edited formula is marked changed with a forced rebuild before the materials are
        // reset. The materials tab is skipped when it has not been created.
        SetMainFormulaChanged(formulaTypedId, true, true);

        // Materials are reset before the compare analysis. The materials tab is then told
        // directly, and the others are marked for their next activation.
        await ResetMaterialsForDimensions();

        await ResetProductCompareAnalysis();

        FormulaMultiblendMaterialsViewModel?.OnAfterFormulasChanged();

        RefreshOtherTabsOnNextActivate();
    }

    /// <summary>
    /// Marks five tabs. The formulas and extra information tabs are not included.
    /// </summary>
    private void RefreshOtherTabsOnNextActivate()
    {
        FormulaMultiblendMaterialsViewModel?.RefreshOnNextActivate();
        FormulaMultiblendConsolidatedMaterialsViewModel?.RefreshOnNextActivate();
        FormulaMultiblendExternalConstraintsViewModel?.RefreshOnNextActivate();
        FormulaMultiblendNutrientsViewModel?.RefreshOnNextActivate();
        FormulaMultiblendParametersOverviewViewModel?.RefreshOnNextActivate();
    }

    /// <summary>
    /// The optimize button's image and token are refreshed first, whatever setting was chosen.
    /// </summary>
    public async Task OnAfterApplySwingConstraintsSettingChanged(string applySwingConstraintsSettingName)
    {
        // Refresh optimize button.
        NotifyOfPropertyChange(() => OptimizeImage);
        NotifyOfPropertyChange(() => OptimizeToken);

        // Apply swing constraints.
        if (_swingConstraintsLoaded == false && BestmixApplySwingConstraintsSetting.ApplySwingConstraints(applySwingConstraintsSettingName))
        {
            await _viewModelHelper.ExecuteFunctionPassingSharedState(
                SharedFunctions.SharedFunction.RecipeMultiblendApplyRecipeSwingConstraints,
                null);

            _swingConstraintsLoaded = true;
        }

        // The tabs are told about every setting change, including one that turns swing constraints
        // off.
        FormulaMultiblendFormulasViewModel?.OnAfterApplySwingConstraintsSettingChanged(applySwingConstraintsSettingName);
        FormulaMultiblendMaterialsViewModel?.OnAfterApplySwingConstraintsSettingChanged(applySwingConstraintsSettingName);
        FormulaMultiblendExternalConstraintsViewModel?.OnAfterApplySwingConstraintsSettingChanged(applySwingConstraintsSettingName);
        FormulaMultiblendNutrientsViewModel?.OnAfterApplySwingConstraintsSettingChanged(applySwingConstraintsSettingName);
    }

    /// <summary>
    /// Shared end step of all four stock handlers. It refreshes the optimize button, sets every
    /// formula back to Loaded, and marks the formulas and materials tabs.
    /// </summary>
    public void NotifyAndRefreshOnStocksChanges()
    {
        NotifyOfPropertyChange(() => OptimizeImage);
        NotifyOfPropertyChange(() => OptimizeWithCostConstraintsToken);

        Entity.Formulas.ForEach(x => x.OptimizationStatusName = BestmixFormulaOptimizationStatus.Loaded.Name);

        FormulaMultiblendFormulasViewModel?.RefreshDisplayDataOnNextActivate();
        FormulaMultiblendMaterialsViewModel?.RefreshOnStocksChanges();
    }

    public async Task OnAfterBatchProcessingCompositionChanged(List<int> mainRecipeIds)
    {
        // A null or empty list returns at once, without touching any status.
        if (mainRecipeIds.IsNullOrEmpty())
        {
            return;
        }

        // Each id becomes a Recipe typed id. For example, [3, 8] gives two typed ids of type
        // Recipe with Ids 3 and 8.
        var mainRecipeTypeIds = new List<NorrorelTypedId>();
        mainRecipeIds.ForEach(x => mainRecipeTypeIds.Add(NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, x)));

        foreach (var mainRecipeTypeId in mainRecipeTypeIds)
        {
            // Awaited once per recipe, so the materials and compare analysis resets run once for
            // each id in the list.
            await OnAfterFormulaEdited(mainRecipeTypeId);
            // The composition is flagged, because a batch composition change touches it.
            UpdateFormulaChanges(mainRecipeTypeId.Id, true, FormulaChanges.Composition);
        }

        // Optimization status is set once for the whole list after the loop, then the selected
        // formula is refreshed.
        FormulaMultiblendFormulasViewModel.SetOptimizationStatus(mainRecipeTypeIds);
        await FormulaMultiblendFormulasViewModel.RefreshSelectedFormula();
    }

    /// <summary>
    /// Lighter than the composition path: each recipe is only marked changed with a forced rebuild
    /// and flagged for a nutrient constraint change, without a materials reset.
    /// </summary>
    public async Task OnAfterBatchProcessingNutrientConstraints(List<int> mainRecipeIds)
    {
        if (mainRecipeIds.IsNullOrEmpty())
        {
            return;
        }

        var mainRecipeTypeIds = new List<NorrorelTypedId>();
        mainRecipeIds.ForEach(x => mainRecipeTypeIds.Add(NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, x)));

        foreach (var mainRecipeTypeId in mainRecipeTypeIds)
        {
            SetMainFormulaChanged(mainRecipeTypeId, true, true);
            UpdateFormulaChanges(mainRecipeTypeId.Id, true, FormulaChanges.NutrientConstraint);
        }

        FormulaMultiblendFormulasViewModel.SetOptimizationStatus(mainRecipeTypeIds);
        await FormulaMultiblendFormulasViewModel.RefreshSelectedFormula();
    }

    #endregion Interface methods.

    // ==================================================================================
    // PERMISSIONS
    // ==================================================================================
    #region Permissions

    private bool HasFunctionSiteFilter
        => Permissions.HasFunctionPermission(
            BestmixFunctionPermission.RecipeMultiblendFunction_SiteFilter);

    /// <summary>
    /// These permission properties query Permissions on every access. Nothing is cached.
    /// </summary>
    private bool HasFunctionDimensionFilter
        => Permissions.HasFunctionPermission(
            BestmixFunctionPermission.RecipeMultiblendFunction_DimensionFilter);

    private bool HasFunctionOptimize
        => Permissions.HasFunctionPermission(
            BestmixFunctionPermission.RecipeMultiblendFunction_Optimize);

    #endregion Permissions
}
