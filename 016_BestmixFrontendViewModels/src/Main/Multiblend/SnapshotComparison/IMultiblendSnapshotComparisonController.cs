/*
 * Declares what a multiblend snapshot-comparison screen needs: snapshot contexts, cell decoration
 * and a context menu per snapshot, and in-place refilling of each kind of comparison row
 * collection. Each repopulate method takes the caller's collection plus the same dimension id,
 * site id, value option name and decimal count, so one filter change can feed all of them the same
 * arguments.
 */
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.SnapshotComparison;

public interface IMultiblendSnapshotComparisonController
{
    List<RecipeMultiblendSnapshotContext> GetSnapshotContexts();
    /// <summary>
    /// Builds a cell decoration from the snapshot index, a highlight flag, a list of colour strings
    /// and whether the value differs.
    /// </summary>
    NorrorelGridCellDecoration SnapshotDecorator(int index, bool highLight, List<string> customColors, bool isDifferent);
    NorrorelMenuItemCollection SnapshotContextMenuItem(DateTime snapshotTime, bool withLocalConstraints);
    Task RepopulateInfoOnTopRows(MultiblendSnapshotComparisonInfoOnTopRowCollection rows, int selectedDimensionId, int selectedSiteId, string valueOptionName, int numberOfDecimals);
    Task RepopulateRecipeRows(MultiblendSnapshotComparisonRecipeRowCollection rows, int selectedDimensionId, int selectedSiteId, string valueOptionName, int numberOfDecimals);
    Task RepopulateConsumptionRows(MultiblendSnapshotComparisonConsumptionRowCollection rows, int selectedDimensionId, int selectedSiteId, string valueOptionName, int numberOfDecimals);
    Task RepopulateConsolidatedConsumptionRows(MultiblendSnapshotComparisonConsolidatedConsumptionRowCollection rows, int selectedDimensionId, int selectedSiteId, string valueOptionName, int numberOfDecimals);
    Task RepopulateMarketRows(MultiblendSnapshotComparisonMarketRowCollection rows, int selectedDimensionId, int selectedSiteId, string valueOptionName, int numberOfDecimals);
    /// <summary>
    /// Stock rows take a stock type string as well as the shared filter arguments.
    /// </summary>
    Task RepopulateStockRows(MultiblendSnapshotComparisonStockRowCollection rows, int selectedDimensionId, int selectedSiteId, string valueOptionName, int numberOfDecimals, string stockType);
}
