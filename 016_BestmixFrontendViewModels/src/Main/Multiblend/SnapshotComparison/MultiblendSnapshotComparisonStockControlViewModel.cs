/*
 * Shows the stock tab of a multiblend snapshot comparison as a grid. The grid has fixed material
 * columns plus one value column per snapshot context from the controller, and its rows come from a
 * row collection that the controller refills. OnInitialized must run first: it builds the grid
 * context and creates the empty StockRows collection that the base class's refresh logic later
 * fills through RepopulateRowsForGrid. The grid reads rows through delegates, so it sees whatever
 * StockRows holds at the moment it asks. After each refill, the selection is restored to the same
 * material where possible.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.GridSortHandlers;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.SnapshotComparison
{
    public class MultiblendSnapshotComparisonStockControlViewModel : MultiblendSnapshotComparisonTabViewModelBase
    {
        private readonly MultiblendSnapshotComparisonController _snapshotController;
        private readonly NorrorelUserSettingKey _gridUserSettingKey;
        private readonly int _consumptionDecimals;
        private MultiblendSnapshotComparisonStockRowCollection _stockRows = null;

        public MultiblendSnapshotComparisonStockControlViewModel(
            MultiblendSnapshotComparisonController snapshotController,
            NorrorelUserSettingKey gridUserSettingKey)
            : base(snapshotController)
        {
            _snapshotController = snapshotController;
            _gridUserSettingKey = gridUserSettingKey;

            // The consumption decimal count is read once, from a JSON user setting, when the view
            // model is built. It falls back to 4 when no value is stored, and a later change to
            // the setting does not reach this instance.
            var consumptionDecimalsJson = this.UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name);
            _consumptionDecimals = consumptionDecimalsJson == null ? 4 : consumptionDecimalsJson.FromJson<int>();
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Stock;

        public MultiblendSnapshotComparisonStockRowCollection StockRows
        {
            get => _stockRows;
            private set
            {
                if (Equals(_stockRows, value)) return;
                _stockRows = value;
                NotifyOfPropertyChange(() => StockRows);
            }
        }

        protected override void RebuildGrid()
        {
            GridContext = CreateStockContext();
        }

        protected override async Task RepopulateRowsForGrid()
        {
            // The selected material's id is captured before the refill so that ResetSelectedRow
            // can find that material again. The "as" cast gives null when nothing is selected, and
            // GridContext must already exist, which OnInitialized ensures by calling RebuildGrid.
            var oldSelectedMaterialTypedId = (GridContext.SelectedItem as MultiblendSnapshotComparisonStockRow)?.MaterialTypedId;
            // The existing StockRows collection is handed to the controller together with the
            // current site, dimension, value option and decimal settings, and the property itself
            // is not reassigned here.
            await SnapshotController.RepopulateStockRows(
                StockRows,
                SelectedDimensionId,
                SelectedSiteId,
                ValueOptionName,
                _consumptionDecimals,
                BestmixStockSubType.Stock.Name
                );
            ResetSelectedRow(oldSelectedMaterialTypedId);
        }

        /// <summary>
        /// The previously selected material is preferred and the first row is the fallback. An
        /// empty collection leaves the selection null, and a null id skips straight to the
        /// fallback.
        /// </summary>
        private void ResetSelectedRow(NorrorelTypedId selectedMaterialTypedId)
        {
            MultiblendSnapshotComparisonStockRow selectedRow = null;
            if (selectedMaterialTypedId != null)
            {
                selectedRow = StockRows.FirstOrDefault(row => row.MaterialTypedId == selectedMaterialTypedId);
            }
            if (selectedRow == null)
            {
                selectedRow = StockRows.FirstOrDefault();
            }

            GridContext.SelectedItem = selectedRow;
            GridContext.ScrollSelectedItemIntoView();
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // The grid is built before StockRows is assigned, which works because the grid's item
            // delegates read StockRows only when they are invoked.
            RebuildGrid();
            StockRows = new MultiblendSnapshotComparisonStockRowCollection();
        }

        public override async Task OnActivated()
        {
            await base.OnActivated();
        }

        private NorrorelGridContext<MultiblendSnapshotComparisonStockRow> CreateStockContext()
        {
            var context = new NorrorelGridContext<MultiblendSnapshotComparisonStockRow>()
            {
                CustomSortHandler = new BestmixFixedItemsSortHandler()
            };

            context.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code, x => x.Image);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription)
                .WithIsVisible(false);
            context.AddFieldLabel(BestmixToken.Field_Site, x => x.MaterialSite);
            context.AddFieldLabel(BestmixToken.Field_Customer, x => x.MaterialCustomer);
            context.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.MaterialVersion);
            // Only the material columns added so far are marked fixed; the snapshot columns added
            // below stay unfixed.
            context.GridFields.ForEach(x => x.IsFixed = true);

            //Dynamic snapshot columns
            var snapshotContexts = _snapshotController.GetSnapshotContexts();
            // Each snapshot context gets one column, and its position in the list is the index
            // into every row's SnapshotValues. For example, with three snapshots the third column
            // reads SnapshotValues[2], so rows must carry one value per context in the same order.
            for (var snapshotIndex = 0; snapshotIndex < snapshotContexts.Count; snapshotIndex++)
            {
                var snapshot = snapshotContexts[snapshotIndex];
                var snapshotTime = snapshot.SnapshotTime;
                var snapshotDescription = snapshot.Description;
                var usesLoadedResults = snapshot.UsesLoadedResults;

                // C# lambdas capture a for-loop variable as a single shared variable. Without this
                // copy, every column would read the final index (Count) and go out of range.
                var tempCounter = snapshotIndex; //Copy out of counter value

                // The decorator reads HighLight and the row's IsDifferent flag each time it runs,
                // so a highlight change appears after the rows are repopulated, without a grid
                // rebuild.
                context.AddFieldVariableType(
                        "MultiblendSnapshotComparisonStockValue",
                        NorrorelTranslateToken.FromText(snapshotDescription),
                        x => x.SnapshotValues[tempCounter].VisualValue,
                        x => x.DataType,
                        x => null,
                        x => x.SnapshotValues[tempCounter].NrOfDecimals
                    )
                    .WithDecorator<MultiblendSnapshotComparisonStockRow>(arg => _snapshotController.SnapshotDecorator(
                        tempCounter,
                        HighLight,
                        arg.CurrentRow.CustomColors,
                        arg.CurrentRow.SnapshotValues[tempCounter].IsDifferent)
                    )
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithAlignment(NorrorelGridFieldAlignment.Right)
                    .WithHeaderImage(usesLoadedResults ? BestmixImage.LoadResults : NorrorelImage.None)
                    .WithContextMenuItems(_snapshotController.SnapshotContextMenuItem(snapshotTime, usesLoadedResults));
            }

            // Top rows are the rows flagged IsTopRow. DynamicItems still returns the whole
            // collection, including those rows.
            context.DynamicTopItems = () => StockRows.Where(x => x.IsTopRow).ToList();
            context.DynamicItems = () => StockRows;
            context.ShowAutoFilterRow = false;
            // Column layout settings are stored under the grid key passed to the constructor.
            context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_gridUserSettingKey);
            return context;
        }
    }
}
