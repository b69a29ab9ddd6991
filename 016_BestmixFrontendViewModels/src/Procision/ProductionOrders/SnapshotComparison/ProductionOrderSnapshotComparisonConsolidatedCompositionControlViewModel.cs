/*
 * Shows a grid that compares consolidated composition values across production order snapshots. It
 * has fixed code and description columns followed by one value column per snapshot. OnInitialized
 * runs the base setup, creates the option form context, builds the grid and then creates an empty
 * row collection. The grid reads that collection only through lambdas, so it sees whatever the
 * property holds at the moment it asks. PopulateRowsForGrid hands the same collection to the
 * controller, which refills it in place from a shared function result.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Form;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.TranslateTokens;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Frontend.ViewModels.Common.GridSortHandlers;
using Norrorel.Framework.Extensions;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SnapshotComparison
{
    public sealed class ProductionOrderSnapshotComparisonConsolidatedCompositionControlViewModel : ProductionOrderSnapshotComparisonCompositionTabViewModelBase
    {
        /// <summary>
        /// Every snapshot column is registered under this one field name; the columns differ only
        /// by caption and by the snapshot index their value lambdas read.
        /// </summary>
        private const string _innerFieldName = "ProductionOrderSnapshotComparisonConsolidatedCompositionValue";

        private ProductionOrderSnapshotComparisonConsolidatedCompositionRowCollection _consolidatedCompositionRows;
        private NorrorelFormContext2<ProductionOrderSnapshotComparisonConsolidatedCompositionControlViewModel> _consolidatedCompositionFormContext;

        public ProductionOrderSnapshotComparisonConsolidatedCompositionControlViewModel(ProductionOrderSnapshotComparisonController snapshotController, NorrorelUserSettingKey gridUserSettingKey) : base(snapshotController, gridUserSettingKey)
        {
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_ConsolidatedComposition;

        public ProductionOrderSnapshotComparisonConsolidatedCompositionRowCollection ConsolidatedCompositionRows
        {
            get => _consolidatedCompositionRows;
            private set
            {
                // Skips the change notification when the same collection instance is assigned
                // again.
                if (Equals(_consolidatedCompositionRows, value))
                    return;

                _consolidatedCompositionRows = value;
                OnPropertyChanged(nameof(ConsolidatedCompositionRows));
            }
        }

        public NorrorelFormContext2<ProductionOrderSnapshotComparisonConsolidatedCompositionControlViewModel> ConsolidatedCompositionFormContext
        {
            get => _consolidatedCompositionFormContext;
            private set
            {
                if (Equals(_consolidatedCompositionFormContext, value))
                    return;

                _consolidatedCompositionFormContext = value;
                OnPropertyChanged(nameof(ConsolidatedCompositionFormContext));
            }
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            ConsolidatedCompositionFormContext = CreateAndSetOptionFormContext<ProductionOrderSnapshotComparisonConsolidatedCompositionControlViewModel>();

            RebuildGrid();

            // Created after RebuildGrid, which works because DynamicItems and DynamicTopItems read
            // this property only when the grid calls them, not when the grid is built.
            ConsolidatedCompositionRows = new ProductionOrderSnapshotComparisonConsolidatedCompositionRowCollection();
        }

        protected override void RebuildGrid()
        {
            GridContext = CreateGridContext();
        }

        private Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridContext<ProductionOrderSnapshotComparisonConsolidatedCompositionRow> CreateGridContext()
        {
            var gridContext = new Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridContext<ProductionOrderSnapshotComparisonConsolidatedCompositionRow>
            {
                ShowAutoFilterRow = false,
                IsHierarchical = false,
                CustomSortHandler = new BestmixFixedItemsSortHandler(),
            };

            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);

            // Runs before the snapshot columns are added, so only the code, description and
            // extended description columns are pinned.
            gridContext.GridFields.ForEach(x => x.IsFixed = true);

            var snapshots = SnapshotController.GetSnapshotContexts();

            for (int i = 0; i < snapshots.Count; i++)
            {
                var snapshot = snapshots[i];

                var description = snapshot.Description;

                // A fresh copy of i for each iteration: a for-loop variable is shared by all
                // iterations, so lambdas capturing i directly would all read snapshots.Count after
                // the loop and index past the end of SnapshotValues.
                int tempCounter = i;

                // The data type comes from the row and the decimals from the row's snapshot value,
                // so one column can format differently from row to row. With three snapshots, the
                // columns read indexes 0, 1 and 2 of SnapshotValues.
                gridContext.AddFieldVariableType(
                        _innerFieldName,
                        NorrorelTranslateToken.FromText(description),
                        x => x.SnapshotValues[tempCounter].VisualValue,
                        x => x.DataType,
                        x => null,
                        x => x.SnapshotValues[tempCounter].NumberOfDecimals)
                    .WithDecorator<ProductionOrderSnapshotComparisonConsolidatedCompositionRow>(arg => SnapshotController.SnapshotDecorator(tempCounter, HighLight, arg.CurrentRow.CustomColors, arg.CurrentRow.SnapshotValues[tempCounter].IsDifferent))
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithAlignment(Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridFieldAlignment.Right);
            }

            // Rows flagged IsTopRow are listed in the top area; DynamicItems below returns the
            // whole collection without filtering them out.
            gridContext.DynamicTopItems = () => ConsolidatedCompositionRows.Where(x => x.IsTopRow).ToList();

            gridContext.DynamicItems = () => ConsolidatedCompositionRows;

            gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_gridUserSettingKey);

            return gridContext;
        }

        protected override async Task PopulateRowsForGrid()
        {
            // The collection is refilled in place, so the grid's DynamicItems keeps reading the
            // same instance.
            await SnapshotController.PopulateConsolidatedCompositionRows(ConsolidatedCompositionRows, ValueOptionName, CompositionValueTypeName, ShowPrices, _compositionDecimals, _priceDecimals);
        }
    }
}
