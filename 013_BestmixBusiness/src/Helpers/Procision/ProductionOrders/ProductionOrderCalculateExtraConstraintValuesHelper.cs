/*
 * Computes the display values of a production order's extra constraints over its material tree:
 * factor-weighted sums, numerator/denominator ratios and counts of ingredients in use.
 * ConsolidateNodes merges per-node data into one record per ingredient typed id. That dictionary
 * feeds the "Consolidated" methods for internal Sum/Ratio constraints and for external
 * constraints. The two non-consolidated internal methods instead read the node under a given
 * parent node directly. Percentages are rescaled to the parent level through
 * ProductionOrderCompositionHelper.CalculateVisualAmountPercentageOnLevel, and every method writes
 * its results back onto the constraint objects passed in.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.DomainObjects;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Procision.ProductionOrders
{
    /// <summary>
    /// The only instance state is the shared business services, which the two async counting
    /// methods use to build unit converters for their threshold; every other method is static.
    /// </summary>
    public sealed class ProductionOrderCalculateExtraConstraintValuesHelper
    {
        private readonly BestmixSharedBusinessServices _businessServices;

        public ProductionOrderCalculateExtraConstraintValuesHelper(BestmixSharedBusinessServices businessServices)
        {
            _businessServices = businessServices;
        }

        /// <summary>
        /// Without includeTypedId, every ingredient typed id in the tree is paired with all of its
        /// node ids. With one, only the child nodes from GetChildNodesForInclude are kept, filtered
        /// to ingredients and grouped by typed id. Each group is then reduced to a single record by
        /// summing each nullable field over the nodes where it has a value. For example, two nodes
        /// with VisualAllocatedQuantity 2 and 5 give 7. A field with no values in the group sums to
        /// 0 rather than null.
        /// </summary>
        public static Dictionary<NorrorelTypedId, ProductionOrderMaterialNodeData> ConsolidateNodes(MaterialTree materialTree,
            Dictionary<int, ProductionOrderMaterialNodeData> materialDataByNodeId, NorrorelTypedId? includeTypedId = null)
        {
            return (includeTypedId == null
                ? materialTree.GetMaterialTypedIds().Where(typedId => typedId.IsIngredient()).ToDictionary(materialTypedId => materialTypedId, x => (IEnumerable<int>)materialTree.GetNodeIdsForTypedId(x))
                : ProductionOrderMaterialTreeHelper.GetChildNodesForInclude(materialTree, includeTypedId)
                    .Select(x => new {
                        NodeId = x.NodeId,
                        TypedId = materialTree.GetTypedIdForNodeId(x.NodeId, false)
                    })
                    .Where(x => x.TypedId.IsIngredient())
                    .GroupBy(x => x.TypedId,
                        x => x.NodeId)
                    .ToDictionary(x => x.Key,
                        x => (IEnumerable<int>)x))
                        .ToDictionary(kv => kv.Key,
                        (kv) =>
                        {
                            // Every node id in the group must be a key of materialDataByNodeId;
                            // the dictionary indexer throws KeyNotFoundException for a missing
                            // one.
                            var list = kv
                            .Value.Select(x => materialDataByNodeId[x])
                            .ToList();
                            // Arguments are positional, so their order must match the
                            // constructor's parameter order field by field.
                            return new ProductionOrderMaterialNodeData(
                                list.Where(nodeData => nodeData.AllocatedQuantity.HasValue).Sum(nodeData => nodeData.AllocatedQuantity),
                                list.Where(nodeData => nodeData.VisualAllocatedQuantity.HasValue).Sum(nodeData => nodeData.VisualAllocatedQuantity),
                                list.Where(nodeData => nodeData.ProductVisualAmountAbsolute.HasValue).Sum(nodeData => nodeData.ProductVisualAmountAbsolute),
                                list.Where(nodeData => nodeData.ProductVisualAmountPercentage.HasValue).Sum(nodeData => nodeData.ProductVisualAmountPercentage),
                                list.Where(nodeData => nodeData.ProductionOrderVisualAmountPercentage.HasValue).Sum(nodeData => nodeData.ProductionOrderVisualAmountPercentage),
                                list.Where(nodeData => nodeData.ProductionOrderVisualAmountPercentageMain.HasValue).Sum(nodeData => nodeData.ProductionOrderVisualAmountPercentageMain),
                                list.Where(nodeData => nodeData.PreviousProductionOrderVisualAmountPercentageMain.HasValue).Sum(nodeData => nodeData.PreviousProductionOrderVisualAmountPercentageMain),
                                list.Sum(nodeData => nodeData.AllocatedLots)
                            );
                        }
                        );
        }

        /// <summary>
        /// For each internal constraint, counts the numerator materials with a nonzero factor whose
        /// percentage under parentNodeId, rescaled to the parent level, reaches minAmount. The
        /// count is stored in NumberUsed.
        /// </summary>
        public async Task CalculateInternalCombinationMaterialConstraintValues(InternalMaterialConstraintCollection internalMaterialConstraints, MaterialTree materialTree, int parentNodeId,
            Dictionary<int, ProductionOrderMaterialNodeData> materialDataByNodeId, double parentProductionOrderVisualAmountPercentageMain)
        {
            var unitConverter = await UnitConverterFactory.BuildUnitConverter(_businessServices);
            var compositionConverter = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);

            var compositionHelper = new ProductionOrderCompositionHelper(unitConverter, compositionConverter);
            // The threshold is 1E-05 converted to a visual percentage by the composition helper,
            // so its final value depends on the converters built above.
            var minAmount = compositionHelper.ConvertToVisualPercentage(1E-05);

            foreach (var internalMaterialConstraint in internalMaterialConstraints)
            {
                var numberUsed = 0;

                foreach (var constainMaterialConstrain in internalMaterialConstraint.Constraints.NumeratorConstraints)
                {
                    if (constainMaterialConstrain.Factor != 0)
                    {
                        // A material that is not on the level below parentNodeId yields null here,
                        // and that null is passed on to the rescaling.
                        var visualAmountPercentageMain = CalculateVisualAmountPercentageMain(constainMaterialConstrain, materialTree, parentNodeId, materialDataByNodeId);
                        var consainConstraintDifference = ProductionOrderCompositionHelper.CalculateVisualAmountPercentageOnLevel(visualAmountPercentageMain, parentProductionOrderVisualAmountPercentageMain) - minAmount;
                        // The -1E-8 tolerance lets a value that equals minAmount up to
                        // floating-point rounding still count. For example, a difference of -5E-9
                        // is counted.
                        if (consainConstraintDifference > -1E-8)
                        {
                            numberUsed++;
                        }
                    }
                }

                internalMaterialConstraint.NumberUsed = numberUsed;
            }
        }

        /// <summary>
        /// For each internal constraint, builds factor-weighted sums over the numerator materials
        /// that are present under parentNodeId. Slot 0 holds the absolute visual allocated quantity
        /// and slot 1 the percentage on the parent level. For example, factors 2 and 1 with
        /// quantities 10 and 4 give an absolute value of 24.
        /// </summary>
        public static void CalculateInternalConstraintValues(InternalMaterialConstraintCollection internalMaterialConstraints, MaterialTree materialTree, int parentNodeId,
            Dictionary<int, ProductionOrderMaterialNodeData> materialDataByNodeId, double parentProductionOrderVisualAmountPercentageMain)
        {
            foreach (var internalMaterialConstraint in internalMaterialConstraints)
            {
                // Both slots start null, so a constraint with no contributing material keeps null
                // instead of reporting 0.
                double?[] amounts = new double?[2];
                foreach (var constainMaterialConstrain in internalMaterialConstraint.Constraints.NumeratorConstraints)
                {
                    // The level check comes first so that node ids are only looked up for
                    // materials that exist under parentNodeId; materials elsewhere are skipped.
                    if (constainMaterialConstrain.Factor != 0 && materialTree.ContainsMaterialOnLevel(constainMaterialConstrain.MaterialTypedId, parentNodeId))
                    {
                        var data = materialDataByNodeId[materialTree.GetNodeIdForTypedId(constainMaterialConstrain.MaterialTypedId, parentNodeId)];
                        CalculateTotalAmount(data.VisualAllocatedQuantity, constainMaterialConstrain.Factor, amounts, 0);
                        CalculateTotalAmount(ProductionOrderCompositionHelper.CalculateVisualAmountPercentageOnLevel(data.ProductionOrderVisualAmountPercentageMain, parentProductionOrderVisualAmountPercentageMain), constainMaterialConstrain.Factor, amounts, 1);
                    }
                }

                internalMaterialConstraint.VisualAmountAbsolute = amounts[0];
                internalMaterialConstraint.VisualAmountPercentage = amounts[1];
            }
        }

        /// <summary>
        /// Sum-type constraints get a nullable parent percentage here, while the Ratio overload
        /// takes a non-nullable one; both delegate to the same private worker.
        /// </summary>
        public static void CalculateConsolidatedInternalMaterialConstraintSumValues(InternalMaterialConstraintCollection internalMaterialConstraints,
            Dictionary<NorrorelTypedId, ProductionOrderMaterialNodeData> consolidatedNodeById, double? parentProductionOrderVisualAmountPercentageMain)
        {
            CalculateConsolidatedInternalMaterialConstraintValues(internalMaterialConstraints.Where(x => x.ExtraConstraintType == BestmixInternalMaterialConstraintType.Sum), consolidatedNodeById, parentProductionOrderVisualAmountPercentageMain);
        }

        /// <summary>
        /// Ratio-type constraints get the same numerator-only weighted sum as Sum-type ones;
        /// denominator constraints are not read on this path.
        /// </summary>
        public static void CalculateConsolidatedInternalMaterialConstraintRatioValues(InternalMaterialConstraintCollection internalMaterialConstraints,
            Dictionary<NorrorelTypedId, ProductionOrderMaterialNodeData> consolidatedNodeById, double parentProductionOrderVisualAmountPercentageMain)
        {
            CalculateConsolidatedInternalMaterialConstraintValues(internalMaterialConstraints.Where(x => x.ExtraConstraintType == BestmixInternalMaterialConstraintType.Ratio),
                consolidatedNodeById, parentProductionOrderVisualAmountPercentageMain);
        }

        /// <summary>
        /// Works like CalculateInternalConstraintValues, but looks up consolidated data by typed
        /// id. A material absent from the dictionary is skipped, so it leaves both slots untouched.
        /// </summary>
        private static void CalculateConsolidatedInternalMaterialConstraintValues(IEnumerable<InternalMaterialConstraint> filteredInternalMaterialConstraints,
            Dictionary<NorrorelTypedId, ProductionOrderMaterialNodeData> consolidatedNodeById, double? parentProductionOrderVisualAmountPercentageMain)
        {
            foreach (var internalMaterialConstraint in filteredInternalMaterialConstraints)
            {
                double?[] amounts = new double?[2];
                foreach (var constainMaterialConstrain in internalMaterialConstraint.Constraints.NumeratorConstraints)
                {
                    if (constainMaterialConstrain.Factor != 0)
                    {
                        var typedId = constainMaterialConstrain.MaterialTypedId;
                        if (consolidatedNodeById.TryGetValue(typedId, out var data))
                        {
                            CalculateTotalAmount(data.VisualAllocatedQuantity, constainMaterialConstrain.Factor, amounts, 0);
                            CalculateTotalAmount(ProductionOrderCompositionHelper.CalculateVisualAmountPercentageOnLevel(data.ProductionOrderVisualAmountPercentageMain, parentProductionOrderVisualAmountPercentageMain),
                                constainMaterialConstrain.Factor, amounts, 1);
                        }
                    }
                }

                internalMaterialConstraint.VisualAmountAbsolute = amounts[0];
                internalMaterialConstraint.VisualAmountPercentage = amounts[1];
            }
        }

        /// <summary>
        /// Each entry's Id must be a key of externalConstraintsById, or the indexer throws. The
        /// returned collection is the same instance that was passed in, with IngredientsUsed filled
        /// on each entry.
        /// </summary>
        public async Task<ExternalMaterialConstraintCollection> CalculateConsolidatedExternalConstraintCombinationValues(int entityId, 
            ExternalMaterialConstraintCollection externalMaterialConstraints, Dictionary<int, ExternalConstraint> externalConstraintsById, Dictionary<NorrorelTypedId, ProductionOrderMaterialNodeData> consolidatedNodeById, double parentProductionOrderVisualAmountPercentageMain)
        {
            var unitConverter = await UnitConverterFactory.BuildUnitConverter(_businessServices);
            var compositionConverter = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);

            var compositionHelper = new ProductionOrderCompositionHelper(unitConverter, compositionConverter);
            var minAmount = compositionHelper.ConvertToVisualPercentage(1E-05);
            foreach (var externalConstraintCombination in externalMaterialConstraints)
            {
                var externalConstraint = externalConstraintsById[externalConstraintCombination.Id];
                CalculateConsolidatedExternalConstraintCombinationValues(externalConstraintCombination, externalConstraint, minAmount, consolidatedNodeById, parentProductionOrderVisualAmountPercentageMain);
            }

            return externalMaterialConstraints;
        }

        /// <summary>
        /// Unlike the internal count, a material missing from the consolidated data is taken as
        /// percentage 0 and still compared with minAmount instead of being passed on as null.
        /// </summary>
        private static void CalculateConsolidatedExternalConstraintCombinationValues(ExternalMaterialConstraint externalMaterialCombinationConstraint, ExternalConstraint externalConstraint, double? minAmount, Dictionary<NorrorelTypedId, ProductionOrderMaterialNodeData> consolidatedNodeById, double parentProductionOrderVisualAmountPercentageMain)
        {
            var numberUsed = 0;
            foreach (var externalConstainConstrain in externalConstraint.Constraints.NumeratorConstraints.Where(x => x.Factor != 0))
            {
                var typedId = externalConstainConstrain.MaterialTypedId;
                ProductionOrderMaterialNodeData nodeData;
                var amountVolumeConcentration = consolidatedNodeById.TryGetValue(typedId, out nodeData) ? nodeData.ProductionOrderVisualAmountPercentageMain : 0;
                var gg = ProductionOrderCompositionHelper.CalculateVisualAmountPercentageOnLevel(amountVolumeConcentration, parentProductionOrderVisualAmountPercentageMain);
                // minAmount is nullable, so a null threshold makes the difference null and the
                // comparison below false, which means nothing is counted.
                var amountConstraitDifference = gg - minAmount;
                if (amountConstraitDifference > -1E-8)
                {
                    numberUsed++;
                }
            }

            externalMaterialCombinationConstraint.IngredientsUsed = numberUsed;
        }

        /// <summary>
        /// For each external constraint, the numerator triple is divided slot by slot by a
        /// denominator triple. For Ratio-type constraints the denominator comes from
        /// DenominatorConstraints; for other types it is {1,1,1}, which leaves the numerator
        /// unchanged. For example, a numerator percentage of 12 over a denominator of 4 stores 3.
        /// </summary>
        public static ExternalMaterialConstraintCollection CalculateConsolidatedExternalMaterialConstraintValues(ExternalMaterialConstraintCollection externalMaterialConstraints, 
            Dictionary<NorrorelTypedId, ProductionOrderMaterialNodeData> consolidatedNodeById, Dictionary<int, ExternalConstraint> externalConstraintsById, double parentProductionOrderVisualAmountPercentageMain)
        {
            foreach (var externalMaterialConstraint in externalMaterialConstraints)
            {
                var externalConstraint = externalConstraintsById[externalMaterialConstraint.Id];
                var numeratorConstrainQuantitiesByConsainamntIndex = CalculateValueConstraint(externalConstraint.Constraints.NumeratorConstraints, consolidatedNodeById, parentProductionOrderVisualAmountPercentageMain);

                var denominatorConstrainQuantitiesByConstrantIndex = externalConstraint.ExtraConstraintType == BestmixExternalMaterialConstraintType.Ratio
                    ? CalculateValueConstraint(externalConstraint.Constraints.DenominatorConstraints, consolidatedNodeById, parentProductionOrderVisualAmountPercentageMain)
                    : new double?[]
                    {
                        1d, 1d, 1d
                    };

                externalMaterialConstraint.VisualAmountAbsolute = CalculateAmount(numeratorConstrainQuantitiesByConsainamntIndex[0], denominatorConstrainQuantitiesByConstrantIndex[0]);
                externalMaterialConstraint.VisualAmountPercentage = CalculateAmount(numeratorConstrainQuantitiesByConsainamntIndex[1], denominatorConstrainQuantitiesByConstrantIndex[1]);
                externalMaterialConstraint.VisualAllocatedQuantity = CalculateAmount(numeratorConstrainQuantitiesByConsainamntIndex[2], denominatorConstrainQuantitiesByConstrantIndex[2]);
            }

            return externalMaterialConstraints;
        }

        /// <summary>
        /// Returns three slots, each null until some matched material contributes. Factors are not
        /// filtered here, so a factor of 0 for a present material turns a null slot into 0.
        /// </summary>
        private static double?[] CalculateValueConstraint(ExtraConstraintValueCollection externalConstraintValueCollection, 
            Dictionary<NorrorelTypedId, ProductionOrderMaterialNodeData> consolidatedNodeById, double parentProductionOrderVisualAmountPercentageMain)
        {
            double?[] visualAmount = new double?[3];
            foreach (var externalConstrainConstrain in externalConstraintValueCollection)
            {
                ProductionOrderMaterialNodeData consolidatedMaterialNode;
                if (consolidatedNodeById.TryGetValue(externalConstrainConstrain.MaterialTypedId, out consolidatedMaterialNode))
                {
                    CalculateTotalAmounts(consolidatedMaterialNode, externalConstrainConstrain, visualAmount, parentProductionOrderVisualAmountPercentageMain);
                }
            }

            return visualAmount;
        }

        /// <summary>
        /// Slots 0 and 2 both accumulate VisualAllocatedQuantity with the same factor, so after a
        /// run they always hold equal values, and only slot 1 uses the rescaled percentage.
        /// </summary>
        private static void CalculateTotalAmounts(ProductionOrderMaterialNodeData consolidatedMaterialNode, ExtraConstraintValue externalConstraintValue, 
            double?[] visualAmount, double parentProductionOrderVisualAmountPercentageMain)
        {
            CalculateTotalAmount(consolidatedMaterialNode.VisualAllocatedQuantity, externalConstraintValue.Factor, visualAmount, 0);
            var amount = ProductionOrderCompositionHelper.CalculateVisualAmountPercentageOnLevel(consolidatedMaterialNode.ProductionOrderVisualAmountPercentageMain, parentProductionOrderVisualAmountPercentageMain);
            CalculateTotalAmount(amount, externalConstraintValue.Factor, visualAmount, 1);
            CalculateTotalAmount(consolidatedMaterialNode.VisualAllocatedQuantity, externalConstraintValue.Factor, visualAmount, 2);
        }

        /// <summary>
        /// Returns null when the material is not on the level below parentNodeId; otherwise returns
        /// that node's main percentage.
        /// </summary>
        private static double? CalculateVisualAmountPercentageMain(ExtraConstraintValue extraConstraintValue, MaterialTree materialTree, int parentNodeId, Dictionary<int, ProductionOrderMaterialNodeData> materialDataByNodeId)
        {
            return !materialTree.ContainsMaterialOnLevel(extraConstraintValue.MaterialTypedId, parentNodeId) 
                ? null 
                : materialDataByNodeId.GetValueForKey(materialTree.GetNodeIdForTypedId(extraConstraintValue.MaterialTypedId, parentNodeId)).ProductionOrderVisualAmountPercentageMain;
        }
        /// <summary>
        /// Adds factor times amount into the slot, treating a still-null slot as 0. A null amount
        /// leaves the slot untouched. For example, starting from null, factor 0.5 and amount 8 give
        /// 4, and then factor 2 and amount 3 raise it to 10.
        /// </summary>
        private static void CalculateTotalAmount(double? amount, double factor, double?[] visualAmount, int index)
        {
            if (amount != null)
            {
                visualAmount[(int)index] = visualAmount[(int)index].GetValueOrDefault() + (factor * amount.Value);
            }
        }

        /// <summary>
        /// Returns null if either side is null and 0 for a zero denominator instead of dividing.
        /// For example, (6, 0) gives 0, (6, 3) gives 2 and (null, 3) gives null.
        /// </summary>
        private static double? CalculateAmount(double? numeratorValue, double? denominatorValue)
        {
            return numeratorValue != null && denominatorValue != null
                ? denominatorValue == 0 ? 0
                : numeratorValue / denominatorValue
                : (double?)null;
        }
    }
}
