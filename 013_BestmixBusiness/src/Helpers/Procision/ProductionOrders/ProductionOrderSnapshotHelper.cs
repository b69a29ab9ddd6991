/*
 * Builds the optimization-status row for a production-order snapshot grid, holding one value and
 * one color for each snapshot context, in input order. Both public overloads call the same private
 * builder, which fills two parallel lists. They then wrap those lists in a row marked as the top
 * row, with display sequence -1. The generic overload sets properties on a freshly constructed row
 * of any suitable type. The other overload also attaches a fixed tree node.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.NorrorelEnums;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Business.Helpers.Procision.ProductionOrders
{
    public class ProductionOrderSnapshotHelper
    {
        /// <summary>
        /// Used for three of the tree node's four constructor arguments in the non-generic
        /// overload; the grid display order fills the third.
        /// </summary>
        private const int _optimizationStatusRowTreePosition = -3;
        private const int _optimizationStatusDisplayOrderInGrid = -1;

        /// <summary>
        /// TRow only guarantees a parameterless constructor, so every property is assigned after
        /// creation and no tree node is supplied.
        /// </summary>
        public static TRow BuildStatusRow<TRow>(List<ProductionOrderSnapshotContext> snapshotContexts) where TRow : IProductionOrderSnapshotRow, new()
        {
            // Both lists are presized to the context count and grow in step, so index i in values
            // and colors describes the same snapshot.
            List<ProductionOrderSnapshotValue> optimizationStatusValues = new List<ProductionOrderSnapshotValue>(snapshotContexts.Count);
            List<string> optimizationStatusCustomColors = new List<string>(snapshotContexts.Count);
            BuildOptimizationStatusValues(snapshotContexts, optimizationStatusValues, optimizationStatusCustomColors);
            TRow statusRow = new TRow();
            statusRow.Description = BestmixToken.Field_OptimizationStatus.TokenTranslatedValue;
            statusRow.DisplaySequence = _optimizationStatusDisplayOrderInGrid;
            statusRow.IsTopRow = true;
            statusRow.SnapshotValues = optimizationStatusValues;
            statusRow.CustomColors = optimizationStatusCustomColors;

            return statusRow;
        }

        public static ProductionOrderSnapshotComparisonCompositionRow BuildStatusRow(List<ProductionOrderSnapshotContext> snapshotContexts)
        {
            List<ProductionOrderSnapshotValue> optimizationStatusValues = new List<ProductionOrderSnapshotValue>(snapshotContexts.Count);
            List<string> optimizationStatusCustomColors = new List<string>(snapshotContexts.Count);
            BuildOptimizationStatusValues(snapshotContexts, optimizationStatusValues, optimizationStatusCustomColors);

            return new ProductionOrderSnapshotComparisonCompositionRow(
                new NorrorelTreeNode(_optimizationStatusRowTreePosition, _optimizationStatusRowTreePosition, _optimizationStatusDisplayOrderInGrid, _optimizationStatusRowTreePosition))
            {
                Description = BestmixToken.Field_OptimizationStatus.TokenTranslatedValue,
                DisplaySequence = _optimizationStatusDisplayOrderInGrid,
                IsTopRow = true,
                SnapshotValues = optimizationStatusValues,
                CustomColors = optimizationStatusCustomColors
            };
        }

        /// <summary>
        /// Appends to the given lists rather than replacing them; an empty context list leaves both
        /// empty.
        /// </summary>
        private static void BuildOptimizationStatusValues(List<ProductionOrderSnapshotContext> snapshotContexts, List<ProductionOrderSnapshotValue> optimizationStatusValues, List<string> optimizationStatusCustomColors)
        {
            foreach (ProductionOrderSnapshotContext snapshotContext in snapshotContexts)
            {
                string optimizationStatus = snapshotContext.OptimizationStatus;
                optimizationStatusValues.Add(new ProductionOrderSnapshotValue
                {
                    CreatedOn = snapshotContext.SnapshotTime
                }.SetVisualValue(optimizationStatus));
                // Stores the name of the color mapped to the status text, not the color object
                // itself.
                optimizationStatusCustomColors.Add(BestmixFormulaOptimizationStatus.GetColorByStatusName(optimizationStatus).Name);
            }
        }
    }
}
