/*
 * Builds and feeds the market tab of a snapshot comparison: a grid whose leading columns describe
 * each material and whose remaining columns show one value per loaded snapshot. On initialization
 * the grid layout is built first, and then an empty row collection is assigned. Repopulation
 * passes that same collection to the controller, together with the selected dimension, site, value
 * option and a consumption decimal count read from user settings. The grid reads its rows through
 * delegates at call time, so it uses whatever collection MarketRows holds when they run.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.GridSortHandlers;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.SnapshotComparison
{
    public class MultiblendSnapshotComparisonMarketControlViewModel : MultiblendSnapshotComparisonTabViewModelBase
    {
        private readonly MultiblendSnapshotComparisonController _snapshotController;
        private readonly NorrorelUserSettingKey _gridUserSettingKey;
        private readonly int _consumptionDecimals;


        public MultiblendSnapshotComparisonMarketControlViewModel(MultiblendSnapshotComparisonController snapshotController,
            NorrorelUserSettingKey gridUserSettingKey) : base(snapshotController)
        {
            _snapshotController = snapshotController;
            _gridUserSettingKey = gridUserSettingKey;
            var consumptionDecimalsJson =
                UserSettingsService.Data.GetValueForKey(UserSettingKey
                    .UserSettingsRecipeMultiblend_ConsumptionDecimals.Name);
            // Falls back to four decimals when no setting is stored; otherwise the stored JSON
            // text is parsed as an int.
            _consumptionDecimals = consumptionDecimalsJson == null ? 4 : consumptionDecimalsJson.FromJson<int>();
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Market;

        private MultiblendSnapshotComparisonMarketRowCollection _marketRows;

        public MultiblendSnapshotComparisonMarketRowCollection MarketRows
        {
            get => _marketRows;
            private set
            {
                // Raises no change notification when the same or an equal collection is assigned
                // again.
                if (Equals(_marketRows, value)) return;
                _marketRows = value;
                OnPropertyChanged(nameof(MarketRows));
            }
        }


        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            // The grid is built before the collection exists; the item delegates read MarketRows
            // when called, not when created, so they see the collection assigned next.
            RebuildGrid();
            MarketRows = new MultiblendSnapshotComparisonMarketRowCollection();
        }

        protected override void RebuildGrid()
        {
            GridContext = CreateMarketContext();
        }

        protected override async Task RepopulateRowsForGrid()
        {
            // The collection object is handed over rather than replaced, so the grid's delegates
            // keep pointing at it.
            await SnapshotController.RepopulateMarketRows(MarketRows, SelectedDimensionId, SelectedSiteId, ValueOptionName, _consumptionDecimals);
        }

        private NorrorelGridContext<MultiblendSnapshotComparisonMarketRow> CreateMarketContext()
        {
            var gridContext = new NorrorelGridContext<MultiblendSnapshotComparisonMarketRow>()
            {
                CustomSortHandler = new BestmixFixedItemsSortHandler()
            };
            gridContext.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code, x => x.Image);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
            gridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.MaterialSite);
            gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.MaterialCustomer);
            gridContext.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.MaterialVersion);
            // Only the six descriptive columns added so far are pinned; snapshot columns added
            // below stay unfixed.
            gridContext.GridFields.ForEach(x => x.IsFixed = true);

            var allSnapshots = _snapshotController.GetSnapshotContexts();

            for (var counter = 0; counter < allSnapshots.Count; counter++)
            {
                var snapshot = allSnapshots[counter];
                var snapshotTime = snapshot.SnapshotTime;
                var snapshotDescription = snapshot.Description;
                var loadResult = snapshot.UsesLoadedResults;
                // A per-iteration copy, because the lambdas below capture variables and not
                // values; capturing counter would leave every column reading index
                // allSnapshots.Count.
                var tempCounter = counter;
                // Adds one column per snapshot, where column i reads SnapshotValues[i]; with three
                // snapshots, each row needs SnapshotValues entries 0 to 2. The header text is the
                // snapshot description, and snapshots that use loaded results get an extra header
                // image.
                gridContext.AddFieldVariableType("MultiblendSnapshotComparisonMarketValue",
                        NorrorelTranslateToken.FromText(snapshotDescription), x => x.SnapshotValues[tempCounter].VisualValue,
                        x => x.DataType, x => null, x => x.SnapshotValues[tempCounter].NrOfDecimals)
                    .WithDecorator<MultiblendSnapshotComparisonMarketRow>(arg => _snapshotController.SnapshotDecorator(tempCounter, HighLight, arg.CurrentRow.CustomColors, arg.CurrentRow.SnapshotValues[tempCounter].IsDifferent))
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithAlignment(NorrorelGridFieldAlignment.Right)
                    .WithHeaderImage(loadResult ? BestmixImage.LoadResults : NorrorelImage.None)
                    .WithContextMenuItems(_snapshotController.SnapshotContextMenuItem(snapshotTime, loadResult));
            }

            // Rows flagged IsTopRow are supplied separately as top items, while DynamicItems still
            // returns the whole collection.
            gridContext.DynamicTopItems = () => MarketRows.Where(x => x.IsTopRow).ToList();
            gridContext.DynamicItems = () => MarketRows;

            gridContext.ShowAutoFilterRow = false;
            // Grid layout settings are stored under the key passed to the constructor, so each tab
            // instance keeps its own layout.
            gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_gridUserSettingKey);

            return gridContext;
        }

        
    }
}
