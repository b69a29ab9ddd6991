/*
 * Shows the analysis tab of a production-order snapshot comparison as a grid. The grid has fixed
 * descriptive columns plus one dynamic value column per snapshot context that the controller
 * returns. Rows live in AnalysisRows, which OnInitialized creates empty after building the grid.
 * PopulateRowsForGrid asks the controller to fill that collection for the current ValueOptionName.
 * The grid reads the collection through lambdas, so it sees whatever AnalysisRows holds when it
 * asks.
 */
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Frontend.ViewModels.Common.GridSortHandlers;
using System.Linq;
using System.Threading.Tasks;



namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SnapshotComparison
{
    public sealed class ProductionOrderSnapshotComparisonAnalysisControlViewModel : ProductionOrderSnapshotComparisonTabViewModelBase
    {
        private readonly NorrorelUserSettingKey _gridUserSettingKey;
        private readonly string _innerFieldName = "ProductionOrderSnapshotComparisonAnalysisValue";

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Analysis;

        private ProductionOrderSnapshotComparisonAnalysisRowCollection _analysisRows;

        public ProductionOrderSnapshotComparisonAnalysisRowCollection AnalysisRows
        {
            get => _analysisRows;
            set
            {
                // Skips the change notification when the same or an equal collection is assigned
                // again.
                if (Equals(_analysisRows, value))
                    return;
                _analysisRows = value;
                OnPropertyChanged(nameof(AnalysisRows));
            }
        }

        public ProductionOrderSnapshotComparisonAnalysisControlViewModel(ProductionOrderSnapshotComparisonController snapshotController, NorrorelUserSettingKey gridUserSettingKey) : base(snapshotController)
        {
            
            this._gridUserSettingKey = gridUserSettingKey;
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            // The grid's item lambdas read AnalysisRows only when invoked, so the grid can be
            // built before the collection exists.
            RebuildGrid();
            AnalysisRows = new ProductionOrderSnapshotComparisonAnalysisRowCollection();
        }

        protected override void RebuildGrid()
        {
            GridContext = CreateGridContext();
        }

        private NorrorelGridContext<ProductionOrderSnapshotComparisonAnalysisRow> CreateGridContext()
        {
            var result = new NorrorelGridContext<ProductionOrderSnapshotComparisonAnalysisRow>()
            {
                ShowAutoFilterRow = false,
                IsHierarchical = false,
                CustomSortHandler = new BestmixFixedItemsSortHandler()
            };

            result.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
            result.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            result.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
            result.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.NutrientValueTypeName);
            result.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit);

            // Runs before any snapshot columns are added, so only these five descriptive fields
            // become fixed.
            result.GridFields.ForEach(x => x.IsFixed = true);

            var snapshotContexts = SnapshotController.GetSnapshotContexts();
            // Column i reads SnapshotValues[i], so every row must carry at least as many snapshot
            // values as there are contexts. For example, three contexts give columns reading
            // indices 0, 1 and 2.
            for (int i = 0; i < snapshotContexts.Count; i++)
            {
                var x = snapshotContexts[i];
                var _ = x.SnapshotTime;
                var tempDescription = x.Description;
                // The loop variable i is shared by all iterations, so each lambda captures this
                // per-iteration copy; otherwise every column would read the final value of i.
                var tempCounter = i;
                
                // Each column gets its display type from the row's DataType and its decimal places
                // from that snapshot value. The decorator highlights a cell by its snapshot index
                // and its IsDifferent flag.
                result.AddFieldVariableType(_innerFieldName, NorrorelTranslateToken.FromText(tempDescription), x => x.SnapshotValues[tempCounter].ParameterVisualValue, x => x.DataType, x => null, x => x.SnapshotValues[tempCounter].NumberOfDecimals)
                    .WithDecorator<ProductionOrderSnapshotComparisonAnalysisRow>(arg => SnapshotController.SnapshotDecorator(tempCounter, HighLight, arg.CurrentRow.CustomColors, arg.CurrentRow.SnapshotValues[tempCounter].IsDifferent))
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithIsDynamic(true)
                    .WithAlignment(NorrorelGridFieldAlignment.Right);
                
                    
            }
            
            // Rows flagged IsTopRow are offered as top items, and DynamicItems returns the whole
            // collection.
            result.DynamicTopItems = () => AnalysisRows.Where(x => x.IsTopRow).ToList();
            result.DynamicItems = () => AnalysisRows;
            // Grid layout settings are stored under the key passed to the constructor.
            result.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_gridUserSettingKey);

            return result;
        }

        protected override async Task PopulateRowsForGrid()
        {
            await SnapshotController.PopulateAnalysisRows(AnalysisRows, ValueOptionName);
        }

    }

}
