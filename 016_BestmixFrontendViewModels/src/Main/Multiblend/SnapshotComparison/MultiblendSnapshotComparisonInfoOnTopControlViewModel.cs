/*
 * Shows the extra-information-on-top tab of the multiblend snapshot comparison as a grid with four
 * fixed descriptive columns followed by one value column per snapshot context. The controller
 * supplies those contexts, the decoration and restore menu of each column, and the rows, which it
 * writes into the InfoOnTopRows collection that the grid reads through delegates. OnInitialized
 * has to run before RepopulateRowsForGrid, because it builds the grid and creates the collection
 * that the repopulate call dereferences. Values are requested with the user's price decimals
 * setting.
 */
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.GridSortHandlers;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.SnapshotComparison;

public class MultiblendSnapshotComparisonInfoOnTopControlViewModel : MultiblendSnapshotComparisonTabViewModelBase
{
    private readonly MultiblendSnapshotComparisonController _snapshotController;
    private readonly WorkingDataSet _wds;
    private readonly NorrorelUserSettingKey _gridUserSettingKey;
    private readonly int _priceDecimals;

    public MultiblendSnapshotComparisonInfoOnTopControlViewModel(MultiblendSnapshotComparisonController snapshotController, WorkingDataSet wds, NorrorelUserSettingKey gridUserSettingKey) : base(snapshotController)
    {
        _snapshotController = snapshotController;
        _wds = wds;
        _gridUserSettingKey = gridUserSettingKey;
        
        var priceDecimalsJson = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name);
        // With no stored setting the precision defaults to 2; otherwise the stored JSON is read as
        // an int, so a stored 4 gives four decimals.
        _priceDecimals = priceDecimalsJson == null ? 2 : priceDecimalsJson.FromJson<int>();
    }
    
    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_ExtraInformationOnTop;
    
    public MultiblendSnapshotComparisonInfoOnTopRowCollection? InfoOnTopRows
    {
        get => _infoOnTopRows;
        private set
        {
            // Skips the change notification when the same collection instance is assigned again.
            if (Equals(_infoOnTopRows, value)) return;
            _infoOnTopRows = value;
            OnPropertyChanged(nameof(InfoOnTopRows));
        }
    }
    
    private MultiblendSnapshotComparisonInfoOnTopRowCollection? _infoOnTopRows;
    
    public override async Task OnInitialized()
    {
        // The base initialization runs first; the grid is then built and the empty collection
        // created, which works because the grid's item delegates read InfoOnTopRows only when they
        // are called.
        await base.OnInitialized();
        RebuildGrid();
        InfoOnTopRows = [];
    }

    protected override void RebuildGrid()
    {
        GridContext = CreateInfoOnTopContext();
    }

    protected override async Task RepopulateRowsForGrid()
    {
        // The null-forgiving operator depends on OnInitialized having set InfoOnTopRows to an
        // empty collection.
        await SnapshotController.RepopulateInfoOnTopRows(InfoOnTopRows!, SelectedDimensionId, SelectedSiteId, ValueOptionName, _priceDecimals);
    }
    
    private NorrorelGridContext<MultiblendSnapshotComparisonInfoOnTopRow> CreateInfoOnTopContext()
    {
        var gridContext = new NorrorelGridContext<MultiblendSnapshotComparisonInfoOnTopRow>()
        {
            CustomSortHandler = new BestmixFixedItemsSortHandler()
        };

        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Parameter, x => x.ParameterName);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TypeName);
        gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.UnitName);
        
        // All four descriptive columns are fixed, so they stay in place while the snapshot columns
        // scroll.
        gridContext.GridFields.ForEach(x => x.IsFixed = true);

        var contexts = _snapshotController.GetSnapshotContexts();
        
        // Adds one value column per snapshot context, in the controller's order, which matches the
        // order of each row's SnapshotValues.
        for (var counter = 0; counter < contexts.Count; counter++)
        {
            var snapshotContext = contexts[counter];
            
            var snapshotTime = snapshotContext.SnapshotTime;
            var description = snapshotContext.Description;
            var usesLoadedResults = snapshotContext.UsesLoadedResults;
            
            // A for loop has one counter variable shared by all its closures, so without this copy
            // every column's lambdas would read the final value; with three contexts, that value
            // is 3, which is out of range.
            var tempCounter = counter;

            // Each cell shows the snapshot value's visual text, uses the row's data type and takes
            // its decimals from that snapshot value.
            gridContext.AddFieldVariableType("MultiblendSnapshotComparisonInfoOnTopValue", NorrorelTranslateToken.FromText(description),
                    x => x.SnapshotValues[tempCounter].VisualValue,
                    x => x.DataType, _ => null, x => x.SnapshotValues[tempCounter].NrOfDecimals)
                .WithDecorator<MultiblendSnapshotComparisonInfoOnTopRow>(arg =>
                {
                    // Called per cell, so it uses the current value of HighLight and the row's own
                    // custom colours and difference flag each time it runs.
                    return _snapshotController.SnapshotDecorator(tempCounter, HighLight, arg.CurrentRow.CustomColors,
                        arg.CurrentRow.SnapshotValues[tempCounter].IsDifferent);
                })
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithAlignment(NorrorelGridFieldAlignment.Right)
                .WithHeaderImage(usesLoadedResults ? BestmixImage.LoadResults : NorrorelImage.None)
                .WithContextMenuItems(_snapshotController.SnapshotContextMenuItem(snapshotTime, usesLoadedResults));
        }
        
        // Rows flagged IsTopRow are supplied separately as top items; both delegates read
        // InfoOnTopRows at call time, so a repopulated collection shows without rebuilding the
        // grid.
        gridContext.DynamicTopItems = () => InfoOnTopRows!.Where(x => x.IsTopRow).ToList();
        gridContext.DynamicItems = () => InfoOnTopRows;
        gridContext.ShowAutoFilterRow= false;
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_gridUserSettingKey);

        return gridContext;
    }
}
