/*
 * Loads, colours and restores the data behind the multiblend snapshot comparison grids. Each
 * Repopulate method follows the same path: it builds an argument record from the tab's dimension,
 * site, value option and decimals, runs a shared function through the view model helper with
 * shared state, deserializes the returned JSON into that tab's row collection type and copies the
 * result into the caller's collection. SnapshotDecorator and SnapshotContextMenuItem are called
 * once per snapshot column, by column index and snapshot time. A confirmed restore runs a shared
 * function and then raises SnapshotRestored.
 */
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
using Bestmix.Frontend.ViewModels.Common.GridSortHandlers;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.SnapshotComparison;

public class MultiblendSnapshotComparisonController : IMultiblendSnapshotComparisonController
{
    /// <summary>
    /// Supplies the command builder for the restore menu and the dialog provider that shows the
    /// confirmation box; the helper below runs all shared functions and holds the snapshot contexts
    /// and material tab usages.
    /// </summary>
    private RecipeMultiblendSnapshotComparisonDialogViewModel _dialogViewModel;
    private RecipeMultiblendViewModelHelper _viewModelHelper;

    /// <summary>
    /// Raised with null event args only after the restore function has been awaited, so handlers
    /// run once the restore call has completed.
    /// </summary>
    public event EventHandler? SnapshotRestored;

    public MultiblendSnapshotComparisonController(
        RecipeMultiblendSnapshotComparisonDialogViewModel dialogViewModel,
        RecipeMultiblendViewModelHelper viewModelHelper)
    {
        _dialogViewModel = dialogViewModel;
        _viewModelHelper = viewModelHelper;
    }

    /// <summary>
    /// The order of this list fixes the column index that tab view models pass to SnapshotDecorator
    /// and use to pick a row's SnapshotValues entry.
    /// </summary>
    public List<RecipeMultiblendSnapshotContext> GetSnapshotContexts()
    {
        return _viewModelHelper.GetSnapshotContexts();
    }

    /// <summary>
    /// Builds the background for one snapshot cell. For example, with no custom colours, index 2,
    /// highLight on and isDifferent true the cell turns yellow; with index 0 or highLight off it
    /// keeps the default look.
    /// </summary>
    public NorrorelGridCellDecoration SnapshotDecorator(int index, bool highLight, List<string>? customColors, bool isDifferent)
    {
        var gridCellDecorator = new NorrorelGridCellDecoration();
        // A row's custom colour list wins over highlighting and is read at the column's index, so
        // it needs an entry for every snapshot column.
        if (customColors.IsNotNullOrEmpty())
        {
            var norrorelColor = NorrorelColor.GetByName(customColors[index]);
            gridCellDecorator.BackgroundColor = norrorelColor;
            return gridCellDecorator;
        }

        // The first snapshot column is never highlighted, and nothing is highlighted while
        // highlighting is switched off.
        if (index == 0 || !highLight)
        {
            return gridCellDecorator;
        }

        if (isDifferent)
        {
            gridCellDecorator.BackgroundColor = BestmixColor.GridCellColorYellow;
        }

        return gridCellDecorator;
    }

    public NorrorelMenuItemCollection SnapshotContextMenuItem(DateTime snapshotTime, bool usesLoadedResults)
    {
        var separator = new NorrorelMenuSeparator();
        // The command's second lambda returns false when the snapshot column uses loaded results,
        // so the command is built unavailable for those columns.
        var menuButton =
            new NorrorelMenuButton(BestmixToken.Button_RestoreSnapshot, BestmixImage.RestoreSnapshot,
                _dialogViewModel.CommandBuilder.CreateAsync(
                    async () =>
                    {
                        // The restore only runs when the message box returns true; any other
                        // answer leaves the data unchanged.
                        if (_dialogViewModel.DialogProvider.ShowMessageBox(_dialogViewModel,
                                BestmixToken.MsgBox_RestoreSnapshot, BestmixToken.MsgBox_RestoreSnapshotTitle,
                                MsgBoxButton.YesNo, MsgBoxImage.Question) == true)
                        {
                            await RestoreSnapshot(snapshotTime);
                        }
                    },
                    () => !usesLoadedResults),
                () => true);

        // The separator comes first so the restore entry is set apart from other menu items on the
        // column.
        return [separator, menuButton];
    }

    /// <summary>
    /// Fetches the info-on-top rows for the given dimension, site and value option, using
    /// numberOfDecimals as the formatting precision sent to the shared function.
    /// </summary>
    public async Task RepopulateInfoOnTopRows(MultiblendSnapshotComparisonInfoOnTopRowCollection rows,
        int selectedDimensionId, int selectedSiteId, string valueOptionName, int numberOfDecimals)
    {
        var json = await _viewModelHelper.ExecuteFunctionPassingSharedState(
            SharedFunction.RecipeMultiblendBuildSnapshotComparisonInfoOnTopRows,
            new RecipeMultiblendBuildSnapshotComparisonInfoOnTopRowsArg(selectedDimensionId, selectedSiteId,
                valueOptionName, numberOfDecimals));

        // The function's result carries the rows as JSON, which is deserialized straight into the
        // collection type the grid binds to.
        var items =
            json.Result.Json.FromJson<MultiblendSnapshotComparisonInfoOnTopRowCollection>();
        
        // The caller's collection is filled in place instead of being replaced, so delegates that
        // read it, such as a grid's item source, see the new rows.
        rows.ReplaceAll(items);
    }

    /// <summary>
    /// Same fetch, deserialize and fill-in-place path as the info-on-top rows, for the recipe rows.
    /// </summary>
    public async Task RepopulateRecipeRows(MultiblendSnapshotComparisonRecipeRowCollection rows,
        int selectedDimensionId, int selectedSiteId, string valueOptionName, int numberOfDecimals)
    {
        var json = await _viewModelHelper.ExecuteFunctionPassingSharedState(
            SharedFunction.RecipeMultiblendBuildSnapshotComparisonRecipeRows,
            new RecipeMultiblendBuildSnapshotComparisonRecipeRowsArg(selectedDimensionId, selectedSiteId,
                valueOptionName, numberOfDecimals));

        var items =
            json.Result.Json.FromJson<MultiblendSnapshotComparisonRecipeRowCollection>();

        rows.ReplaceAll(items);
    }

    /// <summary>
    /// Same path, for the consumption rows.
    /// </summary>
    public async Task RepopulateConsumptionRows(MultiblendSnapshotComparisonConsumptionRowCollection rows,
        int selectedDimensionId, int selectedSiteId, string valueOptionName, int numberOfDecimals)
    {
        var json = await _viewModelHelper.ExecuteFunctionPassingSharedState(
            SharedFunction.RecipeMultiblendBuildSnapshotComparisonConsumptionRows,
            new RecipeMultiblendBuildSnapshotComparisonConsumptionRowsArg(selectedDimensionId, selectedSiteId,
                valueOptionName, numberOfDecimals));

        var items =
            json.Result.Json.FromJson<MultiblendSnapshotComparisonConsumptionRowCollection>();

        rows.ReplaceAll(items);
    }

    /// <summary>
    /// Same path, for the consolidated consumption rows.
    /// </summary>
    public async Task RepopulateConsolidatedConsumptionRows(
        MultiblendSnapshotComparisonConsolidatedConsumptionRowCollection rows, int selectedDimensionId,
        int selectedSiteId, string valueOptionName, int numberOfDecimals)
    {
        var json = await _viewModelHelper.ExecuteFunctionPassingSharedState(
            SharedFunction.RecipeMultiblendBuildSnapshotComparisonConsolidatedConsumptionRows,
            new RecipeMultiblendBuildSnapshotComparisonConsolidatedConsumptionRowsArg(selectedDimensionId,
                selectedSiteId,
                valueOptionName, numberOfDecimals));

        var items = 
            json.Result.Json.FromJson<MultiblendSnapshotComparisonConsolidatedConsumptionRowCollection>();

        rows.ReplaceAll(items);
    }

    /// <summary>
    /// Same path, for the market rows.
    /// </summary>
    public async Task RepopulateMarketRows(MultiblendSnapshotComparisonMarketRowCollection rows,
        int selectedDimensionId, int selectedSiteId, string valueOptionName, int numberOfDecimals)
    {
        var json = await _viewModelHelper.ExecuteFunctionPassingSharedState(
            SharedFunction.RecipeMultiblendBuildSnapshotComparisonMarketRows,
            new RecipeMultiblendBuildSnapshotComparisonMarketRowsArg(selectedDimensionId, selectedSiteId,
                valueOptionName, numberOfDecimals));

        var items =
            json.Result.Json.FromJson<MultiblendSnapshotComparisonMarketRowCollection>();

        rows.ReplaceAll(items);
    }

    /// <summary>
    /// Same path, plus a stockType value that is forwarded to the shared function.
    /// </summary>
    public async Task RepopulateStockRows(
        MultiblendSnapshotComparisonStockRowCollection rows, int selectedDimensionId,
        int selectedSiteId, string valueOptionName, int numberOfDecimals, string stockType)
    {
        var json = await _viewModelHelper.ExecuteFunctionPassingSharedState(
            SharedFunction.RecipeMultiblendBuildSnapshotComparisonStockRows,
            new RecipeMultiblendBuildSnapshotComparisonStockRowsArg(selectedDimensionId,
                selectedSiteId,
                valueOptionName, numberOfDecimals, stockType));

        var items = 
            json.Result.Json.FromJson<MultiblendSnapshotComparisonStockRowCollection>();

        rows.ReplaceAll(items);
    }

    private async Task RestoreSnapshot(DateTime snapshotTime)
    {
        // Each flag is true when the helper's current usage for that material tab has the same
        // Name as the matching RecipeMultiblendMaterialTabUsage value.
        var functionArg = new RecipeMultiblendRestoreSnapshotArg(snapshotTime,
            _viewModelHelper.ConsumptionUsage.Name == RecipeMultiblendMaterialTabUsage.Consumption.Name,
            _viewModelHelper.StockUsage.Name == RecipeMultiblendMaterialTabUsage.Stock.Name,
            _viewModelHelper.ContractStockUsage.Name == RecipeMultiblendMaterialTabUsage.ContractStock.Name,
            _viewModelHelper.BinAllocationUsage.Name == RecipeMultiblendMaterialTabUsage.BinAllocation.Name);
        
        await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendRestoreSnapshot, functionArg);
        
        // Raised only after the awaited restore function returns; if it throws, the event is not
        // raised.
        SnapshotRestored?.Invoke(this, null);
    }
}
