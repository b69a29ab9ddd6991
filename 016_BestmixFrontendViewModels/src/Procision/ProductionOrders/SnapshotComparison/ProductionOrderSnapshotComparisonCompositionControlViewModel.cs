/*
 * Shows the composition part of a snapshot comparison as a hierarchical grid: a fixed block of
 * material columns, followed by one value column for each snapshot context the controller returns.
 * OnInitialized builds the option form from the base class, then the grid, then an empty row
 * collection. The grid reads that collection only when its item delegates run, so
 * PopulateRowsForGrid can hand the same collection to the controller to fill and then expand every
 * node. RebuildGrid replaces the whole grid context, which picks up the current snapshot list.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.GridSortHandlers;
using Bestmix.Frontend.ViewModels.Helpers;
using System.ComponentModel;
using System.Linq;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SnapshotComparison
{
    public sealed class ProductionOrderSnapshotComparisonCompositionControlViewModel : ProductionOrderSnapshotComparisonCompositionTabViewModelBase
    {
        /// <summary>
        /// Every snapshot column shares this one field name; the columns differ only by their
        /// caption and by the snapshot index each column's lambdas capture.
        /// </summary>
        private const string _innerFieldName = "ProductionOrderSnapshotComparisonCompositionValue";

        private ProductionOrderSnapshotComparisonCompositionRowCollection _compositionRows;
        private NorrorelFormContext2<ProductionOrderSnapshotComparisonCompositionControlViewModel> _compositionFormContext;

        public ProductionOrderSnapshotComparisonCompositionControlViewModel(ProductionOrderSnapshotComparisonController snapshotController, NorrorelUserSettingKey gridUserSettingKey)
            : base(snapshotController, gridUserSettingKey)
        { }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Composition;


        public ProductionOrderSnapshotComparisonCompositionRowCollection CompositionRows
        {
            get => _compositionRows;
            private set
            {
                if (Equals(_compositionRows, value))
                    return;

                _compositionRows = value;
                OnPropertyChanged(nameof(CompositionRows));
            }
        }

        public NorrorelFormContext2<ProductionOrderSnapshotComparisonCompositionControlViewModel> CompositionFormContext
        {
            get => _compositionFormContext;
            private set
            {
                if (Equals(_compositionFormContext, value))
                    return;

                _compositionFormContext = value;
                OnPropertyChanged(nameof(CompositionFormContext));
            }
        }

        public async override Task OnInitialized()
        {
            await base.OnInitialized();

            // Passing this type lets the form's lambdas bind to CompositionValueTypeName on this
            // instance.
            CompositionFormContext = CreateAndSetOptionFormContext<ProductionOrderSnapshotComparisonCompositionControlViewModel>();

            RebuildGrid();

            // Assigning the rows after RebuildGrid works because the grid's DynamicItems and
            // DynamicTopItems lambdas read CompositionRows only when invoked, not when the context
            // is created.
            CompositionRows = new ProductionOrderSnapshotComparisonCompositionRowCollection();
        }

        protected override void RebuildGrid()
        {
            GridContext = CreateGridContext();
        }

        private NorrorelGridContext<ProductionOrderSnapshotComparisonCompositionRow> CreateGridContext()
        {
            var context = new NorrorelGridContext<ProductionOrderSnapshotComparisonCompositionRow>()
            {
                ShowAutoFilterRow = false,
                IsHierarchical = true,
                CustomSortHandler = new BestmixFixedItemsSortHandler()
            };
            context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code).WithDecorator<ProductionOrderSnapshotComparisonCompositionRow>(x => DecorationHelper.ValueDecoratingCode(x.CurrentRow?.Image));
            context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
            context.AddFieldLabel(BestmixToken.Field_Site, x => x.MaterialSite);
            context.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.MaterialVersion);

            // At this point the grid holds only the five material columns, so only these are
            // marked fixed; the snapshot columns added in the loop below are not.
            context.GridFields.ForEach(x => x.IsFixed = true);

            var snapshotContexts = SnapshotController.GetSnapshotContexts();
            for (int i = 0; i < snapshotContexts.Count; i++)
            {
                var snapshotContext = snapshotContexts[i];
                var description = snapshotContext.Description;

                // The for-loop variable is a single shared variable, so the lambdas need this
                // per-iteration copy. Without it, every column would read SnapshotValues[Count]
                // after the loop ends; with three snapshots, the copies are 0, 1 and 2.
                int tempCounter = i;
                // Each column reads row.SnapshotValues[index], so every row must hold at least as
                // many snapshot values as there were snapshot contexts when the grid was built.
                // The data type comes from the row and the decimals from each snapshot value, so
                // cells in one column can use different formats.
                context.AddFieldVariableType(
                _innerFieldName,
                NorrorelTranslateToken.FromText(description),
                x => x.SnapshotValues[tempCounter].VisualValue,
                x => x.DataType,
                x => null,
                x => x.SnapshotValues[tempCounter].NumberOfDecimals)
                .WithDecorator<ProductionOrderSnapshotComparisonCompositionRow>(arg => SnapshotController.SnapshotDecorator(tempCounter, HighLight, arg.CurrentRow.CustomColors,
                    arg.CurrentRow.SnapshotValues[tempCounter].IsDifferent))
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithAlignment(NorrorelGridFieldAlignment.Far); // Numbers are always right aligned
            }

            // Top items are recomputed as a new list of the IsTopRow rows each time the grid asks,
            // while the full item source is the live CompositionRows collection.
            context.DynamicTopItems = () => CompositionRows.Where(x => x.IsTopRow).ToList();
            context.DynamicItems = () => CompositionRows;
            context.ContextMenuItems = new NorrorelMenuItemCollection
            {
                new NorrorelMenuButton(BestmixToken.Button_Expand, BestmixImage.ExpandAll, CommandBuilder.Create(ExpandAll)),
                new NorrorelMenuButton(BestmixToken.Button_Collapse, BestmixImage.CollapseAll, CommandBuilder.Create(CollapseAll))
            };
            // Column settings come from the key passed to the constructor, so each instance can
            // keep its own layout.
            context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_gridUserSettingKey);
            return context;
        }

        protected override async Task PopulateRowsForGrid()
        {
            // Passes the selected value option, the composition value type and the decimal counts
            // read from user settings, then expands all nodes so the hierarchy is shown fully open
            // after every repopulation.
            await SnapshotController.PopulateCompositionRows(CompositionRows, ValueOptionName, CompositionValueTypeName, ShowPrices, _compositionDecimals, _priceDecimals);
            ExpandAll();
        }

        /// <summary>
        /// Used by the context menu and by PopulateRowsForGrid; both helpers work on whichever
        /// GridContext RebuildGrid last set.
        /// </summary>
        private void ExpandAll()
        {
            GridContext.ExpandAllNodes();
        }

        private void CollapseAll()
        {
            GridContext.CollapseAllNodes();
        }

    }
}
