/*
 * Backs a snapshot-comparison tab that shows consolidated material consumption as a grid, with one
 * value column per snapshot. The grid is built by CreateConsolidatedConsumptionContext.
 * OnInitialized builds it before the row collection exists, which is harmless because the grid
 * reads its rows through lambdas when it needs them. RepopulateRowsForGrid asks the controller to
 * fill the current collection for the selected dimension, site and value option. It then restores
 * the selection by material id, falling back to the first row.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.GridSortHandlers;
namespace Bestmix.Frontend.ViewModels.Main.Multiblend.SnapshotComparison;

public class MultiblendSnapshotComparisonConsolidatedConsumptionControlViewModel : MultiblendSnapshotComparisonTabViewModelBase
{
    private readonly MultiblendSnapshotComparisonController _snapshotController;
    private readonly NorrorelUserSettingKey _gridUserSettingKey;
    private readonly int _consumptionDecimals;

    public MultiblendSnapshotComparisonConsolidatedConsumptionControlViewModel(
        MultiblendSnapshotComparisonController snapshotController,
        NorrorelUserSettingKey gridUserSettingKey
    ) 
        : base(snapshotController)
    {
        _snapshotController = snapshotController;
        _gridUserSettingKey = gridUserSettingKey;
        // Read once here, so later changes to the setting don't reach this instance; a missing
        // value makes the null-conditional yield null and the count falls back to 4.
        _consumptionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name)?.FromJson<int>() ?? 4;
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_ConsolidatedConsumption;

    private MultiblendSnapshotComparisonConsolidatedConsumptionRowCollection _consolidatedConsumptionRows;
    public MultiblendSnapshotComparisonConsolidatedConsumptionRowCollection ConsolidatedConsumptionRows
    {
        get => _consolidatedConsumptionRows;
        private set
        {
            // Assigning an equal collection raises no PropertyChanged.
            if(Equals(_consolidatedConsumptionRows, value))
            {
                return;
            }
            _consolidatedConsumptionRows = value;
            OnPropertyChanged(nameof(ConsolidatedConsumptionRows));
        }
    }

    protected override void RebuildGrid()
    {
        GridContext = CreateConsolidatedConsumptionContext();
    }


    protected override async Task RepopulateRowsForGrid()
    {
        // The selected material id is captured before the controller touches the collection, so
        // the same material can be reselected afterwards.
        var selectedMaterialTypedId = (GridContext.SelectedItem as MultiblendSnapshotComparisonConsolidatedConsumptionRow)?.MaterialTypedId;
        await SnapshotController.RepopulateConsolidatedConsumptionRows(ConsolidatedConsumptionRows, SelectedDimensionId, SelectedSiteId, ValueOptionName, _consumptionDecimals);
        ResetSelectedRow(selectedMaterialTypedId);
    }

    /// <summary>
    /// Reselects the row whose MaterialTypedId equals the given id, else the first row; with an
    /// empty collection the selection becomes null. It scrolls the result into view either way.
    /// </summary>
    private void ResetSelectedRow(NorrorelTypedId selectedMaterialTypedId)
    {
        MultiblendSnapshotComparisonConsolidatedConsumptionRow? selectedRow = null;
        if(selectedMaterialTypedId != null)
        {
            selectedRow = ConsolidatedConsumptionRows.FirstOrDefault(row => row.MaterialTypedId == selectedMaterialTypedId);
        }
        ;
        selectedRow ??= ConsolidatedConsumptionRows.FirstOrDefault();
        GridContext.SelectedItem = selectedRow;
        GridContext.ScrollSelectedItemIntoView.Invoke();
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        RebuildGrid();
        // The grid's DynamicItems and DynamicTopItems lambdas read this property when called, so
        // they see this collection even though the grid was created first.
        ConsolidatedConsumptionRows = new MultiblendSnapshotComparisonConsolidatedConsumptionRowCollection();
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();
    }

    private NorrorelGridContext<MultiblendSnapshotComparisonConsolidatedConsumptionRow> CreateConsolidatedConsumptionContext()
    {
        var gridContext = new NorrorelGridContext<MultiblendSnapshotComparisonConsolidatedConsumptionRow>
                          {
                              CustomSortHandler = new BestmixFixedItemsSortHandler()
                          };

        var code = gridContext.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code, x => x.Image);
        var description = gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        var extendedDescription = gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
        var customer = gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.MaterialCustomer);
        // Runs before the snapshot loop, so only the code, description, extended description and
        // customer columns are fixed.
        gridContext.GridFields.ForEach(x => x.IsFixed = true);

        var snapshotContexts = _snapshotController.GetSnapshotContexts();
        for(var counter = 0; counter < snapshotContexts.Count; counter++)
        {
            var snapshotContext = snapshotContexts[counter];
            var snapShotTime = snapshotContext.SnapshotTime;
            var snapShotDescription = snapshotContext.Description;
            var snapshotUsesLoadedResults = snapshotContext.UsesLoadedResults;

            // A C# for-loop variable is shared by every iteration, so lambdas capturing counter
            // directly would all read its final value. With three snapshots, each would then index
            // SnapshotValues[3]; the per-iteration copy keeps each column on its own index.
            var tempCounter = counter;
            // Each column reads SnapshotValues by snapshot position, so a row's SnapshotValues
            // must follow the order of GetSnapshotContexts. The decorator gets that value's
            // IsDifferent flag and the HighLight setting, and snapshots using loaded results get a
            // header image.
            gridContext.AddFieldVariableType("MultiblendSnapshotComparisonConsolidatedConsumptionValue", NorrorelTranslateToken.FromText(snapShotDescription), x => x.SnapshotValues[tempCounter].VisualValue, x => x.DataType, x => null, x => x.SnapshotValues[tempCounter].NrOfDecimals)
                           .WithDecorator<MultiblendSnapshotComparisonConsolidatedConsumptionRow>(arg => _snapshotController.SnapshotDecorator(tempCounter, HighLight, arg.CurrentRow.CustomColors, arg.CurrentRow.SnapshotValues[tempCounter].IsDifferent))
                           .WithIsSortable(false)
                           .WithAllowMoving(false)
                           .WithAlignment(NorrorelGridFieldAlignment.Stretch)
                           .WithHeaderImage(snapshotUsesLoadedResults ? BestmixImage.LoadResults : NorrorelImage.None)
                           .WithContextMenuItems(_snapshotController.SnapshotContextMenuItem(snapShotTime, snapshotUsesLoadedResults));
            ;
        }

        // Both item sources are evaluated on each grid request, so repopulating the collection
        // needs no new grid context; top rows are the ones flagged IsTopRow.
        gridContext.DynamicTopItems = () => ConsolidatedConsumptionRows.Where(x => x.IsTopRow).ToList();
        gridContext.DynamicItems = () => ConsolidatedConsumptionRows;
        gridContext.ShowAutoFilterRow = false;
        // The grid's user setting is fetched, or created, under the key given to the constructor.
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_gridUserSettingKey);
        return gridContext;
    }
}
