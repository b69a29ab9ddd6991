/*
 * Serves the snapshot comparison tabs by reading production order state through a shared state
 * helper. Each Populate method builds a function argument and runs a named shared function with
 * the shared state. It then deserializes the JSON result into the matching row collection type and
 * copies those rows into the collection the caller passed in. SnapshotDecorator picks cell
 * background colors for snapshot columns, and ShowConsolidatedCompositionTab decides whether the
 * consolidated tab is offered.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.SharedFunctions;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SharedState;
using TabKeys = Bestmix.Domain.NorrorelEnums.TabKeys;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SnapshotComparison
{
    public sealed class ProductionOrderSnapshotComparisonController
    {
        private readonly ProductionOrderSnapshotComparisonViewModel _dialogViewModel;
        private readonly ProductionOrderStateHelper _stateHelper;

        public ProductionOrderSnapshotComparisonController(
        ProductionOrderSnapshotComparisonViewModel dialogViewModel,
        ProductionOrderStateHelper stateHelper)
        {
            _dialogViewModel = dialogViewModel;
            _stateHelper = stateHelper;
        }

        /// <summary>
        /// The tab is offered only when the template makes it visible and every included order has
        /// the main order's site; with no included orders, All returns true. For example, main site
        /// 5 with included sites 5, 5 and 7 gives false.
        /// </summary>
        public bool ShowConsolidatedCompositionTab()
        {
            if (!_stateHelper.Template.TemplateSettings.TabSettings.IsTabVisible(TabKeys.ProductionOrderTabKey.ConsolidatedComposition.Name))
                return false;

            var siteId = _stateHelper.MainProductionOrder.SiteId;

            return _stateHelper.IncludedProductionOrders.All(x => x.SiteId == siteId);
        }

        public NorrorelGridCellDecoration SnapshotDecorator(int index, bool highLight, List<string> customColors, bool isDifferent)
        {
            var decoration = new NorrorelGridCellDecoration();

            // Custom colors take precedence over highlighting and apply to every index, including
            // 0. The list must have an entry at index holding a color name that
            // NorrorelColor.GetByName resolves.
            if (customColors.IsNotNullOrEmpty())
            {
                var customColor = NorrorelColor.GetByName(customColors[index]);

                decoration.BackgroundColor = customColor;

                return decoration;
            }

            // The first snapshot column gets no highlight color, even when highLight and
            // isDifferent are both true.
            if (index == 0) return decoration;

            // For example, index 2 with highLight and isDifferent both true and no custom colors
            // gives a yellow background; with highLight false the cell stays plain.
            if (highLight && isDifferent)
            {
                decoration.BackgroundColor = BestmixColor.GridCellColorYellow;
            }

            return decoration;
        }

        public List<ProductionOrderSnapshotContext> GetSnapshotContexts()
        {
            return _stateHelper.GetSnapshotContexts();
        }

        public async Task PopulateCompositionRows(ProductionOrderSnapshotComparisonCompositionRowCollection rows, string valueOptionName, string compositionValueTypeName, bool showPrices, int numberOfDecimals, int priceDecimals)
        {
            var functionArg = new ProductionOrderBuildSnapshotComparisonCompositionRowsArg(valueOptionName, compositionValueTypeName, showPrices, numberOfDecimals, priceDecimals);

            // Result is read from the awaited function outcome, and its Json holds the serialized
            // row collection.
            var result = (await _stateHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderBuildSnapshotComparisonCompositionRows, functionArg)).Result;

            var comparisonRows = result.Json.FromJson<ProductionOrderSnapshotComparisonCompositionRowCollection>();

            // ReplaceAll changes the contents rather than the instance, so views holding this
            // collection keep seeing it.
            rows.ReplaceAll(comparisonRows);
        }

        public async Task PopulateConsolidatedCompositionRows(ProductionOrderSnapshotComparisonConsolidatedCompositionRowCollection rows, string valueOptionName, string compositionValueTypeName, bool showPrices, int numberOfDecimals, int priceDecimals)
        {
            var functionArg = new ProductionOrderBuildSnapshotComparisonCompositionRowsArg(valueOptionName, compositionValueTypeName, showPrices, numberOfDecimals, priceDecimals);

            // Uses the same argument type as PopulateCompositionRows; only the shared function and
            // the row collection type differ.
            var result = (await _stateHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderBuildSnapshotComparisonConsolidatedCompositionRows, functionArg)).Result;

            var comparisonRows = result.Json.FromJson<ProductionOrderSnapshotComparisonConsolidatedCompositionRowCollection>();

            rows.ReplaceAll(comparisonRows);
        }

        public async Task PopulateAnalysisRows(ProductionOrderSnapshotComparisonAnalysisRowCollection rows, string valueOptionName)
        {
            // Analysis and parameter value rows take only the value option; composition type,
            // decimal and price settings are not passed.
            var functionArg = new ProductionOrderBuildSnapshotComparisonAnalysisRowsArg(valueOptionName);

            var result = (await _stateHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderBuildSnapshotComparisonAnalysisRows, functionArg)).Result;

            var comparisonRows = result.Json.FromJson<ProductionOrderSnapshotComparisonAnalysisRowCollection>();

            rows.ReplaceAll(comparisonRows);
        }

        public async Task PopulateParameterValueRows(ProductionOrderSnapshotComparisonParameterValueRowCollection rows, string valueOptionName)
        {
            var functionArg = new ProductionOrderBuildSnapshotComparisonParameterValueRowsArg(valueOptionName);

            var result = (await _stateHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderBuildSnapshotComparisonParameterValueRows, functionArg)).Result;

            var comparisonRows = result.Json.FromJson<ProductionOrderSnapshotComparisonParameterValueRowCollection>();

            rows.ReplaceAll(comparisonRows);
        }
    }
}
