/*
 * Builds detail rows for one consolidated material across a project's main production orders, on
 * the client and from the project's shared state. It sets up unit converters and a composition
 * helper, then computes the material's stock once from the shared lots. For each main order it
 * looks up the order's constraint on the material and consolidates the material's node amounts
 * from the order's material tree. Orders with neither a constraint nor an allocation are skipped,
 * and each remaining order gets a row carrying its constraint, amounts and batch count.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects;

[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderProjectBuildConsolidatedMaterialDetailRows), false)]
public class ProductionOrderProjectBuildConsolidatedMaterialDetailRows : BestmixSharedFunctionExecutor<ProductionOrderProject>
{
    /// <summary>
    /// Allocated quantities smaller than this in magnitude count as zero when deciding whether an
    /// order gets a row.
    /// </summary>
    const double _tol = 1e-5;

    /// <summary>
    /// Builds one row per main production order of the project that constrains or uses the
    /// consolidated material, with its constraint, amounts and batches.
    /// </summary>
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderProjectSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(SharedFunction.ProductionOrderProjectBuildConsolidatedMaterialDetailRows)} requires {nameof(ProductionOrderProjectSharedState)}");

        var sharedState = (ProductionOrderProjectSharedState)args.PassThroughObject;
        var buildArg = args.Json.FromJson<ProductionOrderProjectBuildConsolidatedMaterialDetailRowsArg>();
        Ensure.That(buildArg != null, "SharedFunction ProductionOrderProjectBuildConsolidatedMaterialDetailRows requires ProductionOrderProjectBuildConsolidatedMaterialDetailRowsArg");
        var materialTypedId = buildArg.MaterialTypedId;

        var unitConverter = await UnitConverterFactory.BuildUnitConverter(BusinessServices);
        var unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
        var compositionHelper = new ProductionOrderCompositionHelper(unitConverter, unitConverterComposition);
        var relatedData = sharedState.ProductionOrdersRelatedData;

        // The stock of the material is the same for every order: the available quantity of its lots.
        var visualAvailableQuantity = compositionHelper.ConvertToVisualAbsolute(sharedState.LotsById.Values
            .Where(x => x.MaterialTypedId == materialTypedId)
            .Sum(x => x.AvailableQuantity ?? 0));

        var rows = new ProductionOrderProjectConsolidatedMaterialsDetailRowCollection();
        // Project entries that resolve to null in the shared state, and orders that are not main,
        // are left out.
        var mainProductionOrders = Entity.ProductionOrders
            .Select(x => sharedState.ProductionOrdersById.GetValueForKey(x.Id))
            .Where(x => x != null && x.IsMain);
        foreach (var productionOrder in mainProductionOrders)
        {
            // If the order has several constraints on the material, only the first is used.
            var materialConstraint = productionOrder.ProductionOrderConsolidatedMaterialConstraints.FirstOrDefault(x => x.MaterialTypedId == materialTypedId);

            // The amounts of every node of the material in the order's tree are consolidated into one.
            ProductionOrderMaterialNodeData? nodeData = null;
            // The tree and the per-node data must both exist for the order; otherwise nodeData
            // stays null and the allocation counts as zero.
            if (relatedData.MaterialTreeByMainProductionOrderId.TryGetValue(productionOrder.Id, out var materialTree)
                && relatedData.ProductionOrderDataByNodeIdByMainProductionOrderId.TryGetValue(productionOrder.Id, out var productionOrderDataByNodeId))
            {
                nodeData = ProductionOrderCalculateExtraConstraintValuesHelper.ConsolidateNodes(materialTree, productionOrderDataByNodeId).GetValueForKey(materialTypedId);
            }

            var visualAllocatedQuantity = nodeData?.VisualAllocatedQuantity;
            // An order that neither constrains nor uses the material gets no row.
            if (materialConstraint == null && Math.Abs(visualAllocatedQuantity ?? 0) < _tol)
            {
                continue;
            }

            var visualAmountPercentageMain = nodeData?.ProductionOrderVisualAmountPercentageMain;
            // An Absolute constraint shows the allocated quantity; any other type, or no
            // constraint at all, shows the percentage on main. For example, an allocation of 250
            // under an absolute constraint gives 250 as the amount on type.
            var visualAmountOnType = materialConstraint?.ConstraintTypeName == BestmixFormulaConsolidatedMaterialConstraintType.Absolute.Name
                ? visualAllocatedQuantity
                : visualAmountPercentageMain;

            var row = new ProductionOrderProjectConsolidatedMaterialsDetailRow(productionOrder.GetTypedId(), productionOrder.IsApproved)
                .SetProductionOrder(productionOrder);
            // The constraint is set on the row only when the order has a batch count, so an order
            // with a constraint but no NrOfBatches still gets a row without it.
            if (materialConstraint != null && productionOrder.NrOfBatches.HasValue)
            {
                row.SetMaterialConstraint(materialConstraint, compositionHelper.CreateMaterialConstraintHelperForMainLevel(productionOrder, relatedData));
            }
            // A missing batch count is shown as 0 batches.
            row.SetAmounts(visualAmountPercentageMain, visualAmountOnType, visualAvailableQuantity, visualAllocatedQuantity)
                .SetNumberOfBatches(productionOrder.NrOfBatches ?? 0);
            rows.Add(row);
        }

        return FunctionResponse.Ok(rows);
    }
}
