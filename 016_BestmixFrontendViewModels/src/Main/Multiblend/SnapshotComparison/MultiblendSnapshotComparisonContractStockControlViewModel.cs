/*
 * Backs the contract stock tab of a snapshot comparison. It builds a grid with fixed material
 * columns, then adds one value column for each snapshot context the controller reports. The
 * controller refills the row collection for the selected dimension, site and value option, limited
 * to the contract stock sub type. On initialization the grid is built before the empty collection
 * is created, which works because the grid reads rows through delegates only when it asks for
 * them. After each refill the previously selected material is selected again, or the first row if
 * that material is gone.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.UserSettings.Controls;
using System.Linq.Expressions;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.GridSortHandlers;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.SnapshotComparison;

public class MultiblendSnapshotComparisonContractStockControlViewModel(MultiblendSnapshotComparisonController snapshotController, NorrorelUserSettingKey gridUserSettingKey) : MultiblendSnapshotComparisonTabViewModelBase(snapshotController)
{
    private readonly MultiblendSnapshotComparisonController _snapshotController = snapshotController;
    private readonly NorrorelUserSettingKey _gridUserSettingKey = gridUserSettingKey;
    /// <summary>
    /// Read from the user settings on every access; if the setting is missing, the value falls back
    /// to 4 decimal places.
    /// </summary>
    private int _consumptionDecimals => UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name)?.FromJson<int>() ?? 4;

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_ContractStock;
    public MultiblendSnapshotComparisonStockRowCollection? ContractStockRows
    {
        get => field;
        private set
        {
            // Raises no change notification when the new value equals the current one, so bindings
            // refresh only on a real change.
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged(nameof(ContractStockRows));
        }
    }

    protected override void RebuildGrid()
    {
        GridContext = CreateStockContext();
    }

    protected override async Task RepopulateRowsForGrid()
    {
        // Keeps only the material id of the current selection, so the selection can be matched
        // again by identity after the rows are refilled.
        var selectedMaterialTypedId = (GridContext.SelectedItem as MultiblendSnapshotComparisonStockRow)?.MaterialTypedId;

        // Relies on ContractStockRows having been created in OnInitialized. The contract sub type
        // name limits the refill to contract stock.
        await _snapshotController.RepopulateStockRows(
                ContractStockRows!,
                SelectedDimensionId,
                SelectedSiteId,
                ValueOptionName,
                _consumptionDecimals,
                BestmixStockSubType.Contract.Name
            )
            .ConfigureAwait(true);

        ResetSelectedRow(selectedMaterialTypedId);
    }

    private void ResetSelectedRow(NorrorelTypedId? selectedMaterialTypedId)
    {
        MultiblendSnapshotComparisonStockRow? selectedRow = null;

        // With no previous selection, or no row carrying that id, the first row is used instead.
        // An empty collection leaves the selection null.
        if (selectedMaterialTypedId != null)
        {
            selectedRow = ContractStockRows!.FirstOrDefault(row => row.MaterialTypedId == selectedMaterialTypedId);
        }

        selectedRow ??= ContractStockRows!.FirstOrDefault();

        GridContext.SelectedItem = selectedRow;
        GridContext.ScrollSelectedItemIntoView();
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized().ConfigureAwait(true);

        // Building the grid before the collection exists is fine, because DynamicItems and
        // DynamicTopItems only read ContractStockRows when the grid invokes them.
        RebuildGrid();
        ContractStockRows = new MultiblendSnapshotComparisonStockRowCollection();
    }

    public override async Task OnActivated()
    {
        await base.OnActivated().ConfigureAwait(true);
    }

    private NorrorelGridContext<MultiblendSnapshotComparisonStockRow> CreateStockContext()
    {
        var result = new NorrorelGridContext<MultiblendSnapshotComparisonStockRow>
        {
            CustomSortHandler = new BestmixFixedItemsSortHandler()
        };

        result.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code, x => x.Image);
        result.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        result.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
        result.AddFieldLabel(BestmixToken.Field_Site, x => x.MaterialSite);
        result.AddFieldLabel(BestmixToken.Field_Customer, x => x.MaterialCustomer);
        result.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.MaterialVersion, false);

        // Only the static columns added so far are marked fixed. The snapshot columns added below
        // stay unfixed.
        result.GridFields.ForEach(x => x.IsFixed = true);

        //Dynamic snapshot Context.
        var snapshotContexts = _snapshotController.GetSnapshotContexts();
        for (var index = 0; index < snapshotContexts.Count; index++)
        {
            // The copy gives each column's lambdas their own position. Without it, with three
            // snapshots, every column would read index 3 instead of 0, 1 and 2. Each row's
            // SnapshotValues must therefore hold one entry per context, in the same order.
            var tempCounter = index;
            var snapshotContext = snapshotContexts[index];

            var snapshotDateTime = snapshotContext.SnapshotTime;
            var snapshotDescription = snapshotContext.Description;
            var loadedResults = snapshotContext.UsesLoadedResults;

            // The column header is the snapshot description. Decimals come from each row's own
            // snapshot value, and the decorator highlights cells whose value differs.
            result.AddFieldVariableType("MultiblendSnapshotComparisonContractStockValue", NorrorelTranslateToken.FromText(snapshotDescription), x => x.SnapshotValues[tempCounter].VisualValue, x => x.DataType, x => null, x => x.SnapshotValues[tempCounter].NrOfDecimals)
                .WithDecorator<MultiblendSnapshotComparisonStockRow>(arg => _snapshotController.SnapshotDecorator(tempCounter, HighLight, arg.CurrentRow.CustomColors, arg.CurrentRow.SnapshotValues[tempCounter].IsDifferent))
                .WithIsSortable(false).WithAllowMoving(false).WithAlignment(NorrorelGridFieldAlignment.Right).WithHeaderImage(loadedResults ? BestmixImage.LoadResults : NorrorelImage.None).WithContextMenuItems(_snapshotController.SnapshotContextMenuItem(snapshotDateTime, loadedResults));
        }

        // Re-evaluated on each call, so the top rows always reflect the flags in the current
        // collection.
        result.DynamicTopItems = () => ContractStockRows!.Where(x => x.IsTopRow).ToList();
        result.DynamicItems = () => ContractStockRows!;
        result.ShowAutoFilterRow = false;

        // The column layout is stored under the key passed to the constructor, so tabs given
        // different keys keep separate settings.
        result.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_gridUserSettingKey);

        return result;
    }
}
