/*
 * Connects the snapshot tab view models to shared functions that the helper runs with shared
 * state. Each Repopulate method wraps its parameters in a function argument and deserializes the
 * JSON result. It then replaces the contents of the caller's collection in place, so bound grids
 * keep the same instance. It also supplies the per-column cell decoration and context menu used by
 * the grid. Restoring a snapshot asks for confirmation, runs the restore function and then raises
 * SnapshotRestored so listeners can reload.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.FormulaSnapshot;

public class MultiblendFormulaSnapshotController : IMultiblendFormulaSnapshotController
{
    /// <summary>
    /// The shell view model supplies the command builder and dialog provider used by the context
    /// menu.
    /// </summary>
    private MultiblendFormulaSnapshotViewModel _shellViewModel;
    /// <summary>
    /// The helper runs every shared function here, and it also supplies the snapshot contexts, the
    /// loaded-results flag and the material tab usages.
    /// </summary>
    private RecipeMultiblendViewModelHelper _viewModelHelper;

    public event EventHandler SnapshotRestored;

    public MultiblendFormulaSnapshotController(MultiblendFormulaSnapshotViewModel shellViewModel, RecipeMultiblendViewModelHelper viewModelHelper)
    {
        _shellViewModel = shellViewModel;
        _viewModelHelper = viewModelHelper;
    }

    public List<RecipeMultiblendSnapshotContext> GetSnapshotContexts()
    {
        return _viewModelHelper.GetSnapshotContexts();
    }

    public NorrorelGridCellDecoration SnapshotDecorator(int index, bool highLight, bool isDifferent)
    {
        var decoration = new NorrorelGridCellDecoration();

        // do not fill the most recent batch result
        if (index == 0 || highLight == false)
        {
            return decoration;
        }

        if (isDifferent)
        {
            decoration.BackgroundColor = BestmixColor.GridCellColorYellow;
        }

        return decoration;
    }
    public async Task RepopulateCompositionRows(RecipeMultiblendFormulaSnapshotCompositionRowCollection rows, NorrorelTypedId selectedFormulaTypedId, int selectedDimensionId, int formulaSiteId, string valueOptionName, string valueTypeName, int numberOfDecimals, bool showPrices)
    {
        // The helper's current UsesLoadedResults flag is added to the caller's parameters, so the
        // built rows reflect the loaded-results state at call time.
        var functionResult = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendBuildFormulaSnapshotCompositionRows,
            new RecipeMultiblendBuildFormulaSnapshotCompositionRowsArg(selectedFormulaTypedId, selectedDimensionId, formulaSiteId, valueOptionName,
                valueTypeName, numberOfDecimals, showPrices, _viewModelHelper.UsesLoadedResults));

        var snapshotRows = functionResult.Result.Json.FromJson<RecipeMultiblendFormulaSnapshotCompositionRowCollection>();
        // ReplaceAll swaps the rows inside the caller's collection rather than returning a new
        // one.
        rows.ReplaceAll(snapshotRows);
    }

    public async Task RepopulateConsolidatedCompositionRows(RecipeMultiblendFormulaSnapshotConsolidatedCompositionRowCollection rows, int recipeId, NorrorelTypedId selectedFormulaTypedId, int selectedDimensionId, int formulaSiteId, string valueOptionName, string valueTypeName, int numberOfDecimals, bool showPrices)
    {
        var functionResult = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendBuildFormulaSnapshotConsolidatedCompositionRows,
            new RecipeMultiblendBuildFormulaSnapshotConsolidatedCompositionRowsArg(recipeId, selectedFormulaTypedId, selectedDimensionId, formulaSiteId,
                valueOptionName, valueTypeName, numberOfDecimals, showPrices, _viewModelHelper.UsesLoadedResults));

        var snapshotRows = functionResult.Result.Json.FromJson<RecipeMultiblendFormulaSnapshotConsolidatedCompositionRowCollection>();
        rows.ReplaceAll(snapshotRows);
    }

    public async Task RepopulateAnalysisRows(RecipeMultiblendFormulaSnapshotAnalysisRowCollection rows, NorrorelTypedId selectedFormulaTypedId, int selectedDimensionId, int formulaSiteId, string valueOptionName)
    {
        // Unlike the composition functions, the analysis argument carries no decimals, price flag
        // or loaded-results flag.
        var functionResult = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendBuildFormulaSnapshotAnalysisRows,
            new RecipeMultiblendBuildFormulaSnapshotAnalysisRowsArg(selectedFormulaTypedId, selectedDimensionId, formulaSiteId, valueOptionName));

        var snapshotRows = functionResult.Result.Json.FromJson<RecipeMultiblendFormulaSnapshotAnalysisRowCollection>();
        rows.ReplaceAll(snapshotRows);
    }

    public async Task<List<BestmixFormulaNutrientValueType>> GetAllNutrientValueTypes(NorrorelTypedId selectedFormulaTypedId)
    {
        var nutrientValueTypes = new List<BestmixFormulaNutrientValueType>();
        var functionResult = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendGetAllNutrientValueTypes, new RecipeMultiblendGetAllNutrientValueTypesArg(selectedFormulaTypedId));
        // Each returned name is mapped through GetByName, and the list keeps the order of the JSON
        // array.
        functionResult.Result.Json.FromJson<List<string>>().ForEach(name => { nutrientValueTypes.Add(BestmixFormulaNutrientValueType.GetByName(name)); });

        return nutrientValueTypes;
    }

    /// <summary>
    /// Builds a separator followed by a restore button for one snapshot column. The button's
    /// command can execute only when that snapshot does not use loaded results, and it captures
    /// snapshotTime to identify which snapshot to restore.
    /// </summary>
    public NorrorelMenuItemCollection SnapshotContextMenuItem(DateTime snapshotTime, bool usesLoadedResults)
    {
        var menuSep = new NorrorelMenuSeparator();
        var menuSnapshot = new NorrorelMenuButton(BestmixToken.Button_RestoreSnapshot, BestmixImage.RestoreSnapshot, _shellViewModel.CommandBuilder.CreateAsync(async () =>
            {
                // ShowMessageBox returns a nullable result, and a null result is treated the same
                // as No, so nothing is restored.
                if (_shellViewModel.DialogProvider.ShowMessageBox(_shellViewModel, BestmixToken.MsgBox_RestoreSnapshot,
                        BestmixToken.MsgBox_RestoreSnapshotTitle, MsgBoxButton.YesNo, MsgBoxImage.Question, false, false) ?? false)
                {
                    await RestoreSnapshot(snapshotTime);
                }
            }, () => usesLoadedResults == false, Key.None, ModifierKeys.None, true), () => true );

        return new NorrorelMenuItemCollection(new NorrorelMenuItem[] { menuSep, menuSnapshot });
    }

    private async Task RestoreSnapshot(DateTime snapshotTime)
    {
        // Each flag is true when the helper's current usage for that tab has the same Name as the
        // matching RecipeMultiblendMaterialTabUsage value.
        var arg = new RecipeMultiblendRestoreSnapshotArg(snapshotTime, _viewModelHelper.ConsumptionUsage.Name == RecipeMultiblendMaterialTabUsage.Consumption.Name,
            _viewModelHelper.StockUsage.Name == RecipeMultiblendMaterialTabUsage.Stock.Name, _viewModelHelper.ContractStockUsage.Name == RecipeMultiblendMaterialTabUsage.ContractStock.Name,
            _viewModelHelper.BinAllocationUsage.Name == RecipeMultiblendMaterialTabUsage.BinAllocation.Name);

        await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendRestoreSnapshot, arg);
        // The event is raised only after the restore function has been awaited, and subscribers
        // receive null event args.
        SnapshotRestored?.Invoke(this, null);
    }
}
