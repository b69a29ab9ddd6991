/*
 * Turns one material on or off in the numerator of an internal main-combination constraint of the
 * production order, then recalculates all internal material constraint values. The constraint is
 * picked by id among those of the MainComb subtype. A true value makes sure the material is
 * present with factor 1.0, and a false value removes it. The recalculation walks the shared-state
 * material tree, starting at this order's include node or at the root.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Helpers.Procision;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.SharedFunctions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderSetInternalMaterialConstraintCombination))]
public sealed class ProductionOrderSetInternalMaterialConstraintCombination : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext,
            "ProductionOrderSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject,
            $"SharedFunction {SharedFunction.ProductionOrderGetInternalConstraints} requires {nameof(ProductionOrderSharedState)}");
        var sharedState = (ProductionOrderSharedState)args.PassThroughObject;

        var arg = args.Json.FromJson<ProductionOrderSetInternalMaterialConstraintCombinationArg>();

        var combinationConstraintId = arg.InternalMaterialCombinationConstraintId;
        var materialId = arg.MaterialId;
        var materialTypeName = arg.MaterialTypeName;
        var value = arg.Value;

        var internalMaterialCombinationConstraint = Entity.ProductionOrderInternalMaterialConstraints
            .Where(x => x.DomainSubTypeName == BestmixInternalMaterialConstraintType.MainComb.Name)
            .FirstOrDefault(x => x.Id == combinationConstraintId);

        // An unknown id, or an id whose constraint is not MainComb, ends here with success and
        // skips the recalculation.
        if (internalMaterialCombinationConstraint is null)
            return FunctionResponse.Ok();

        // Entries are matched by the DomainKey of an ExtraConstraintValue built from the same type
        // name and id, so a freshly built instance finds an existing entry.
        var valueBlob = internalMaterialCombinationConstraint.Constraints.NumeratorConstraints.GetByDomainKey(new ExtraConstraintValue(materialTypeName, materialId).DomainKey);

        // Only a true value creates a missing entry. A false value for an absent material leaves
        // the list unchanged.
        if (valueBlob is null && value)
        {
            valueBlob = new ExtraConstraintValue(materialTypeName, materialId);
            internalMaterialCombinationConstraint.Constraints.NumeratorConstraints.Add(valueBlob);
        }

        if (valueBlob is not null)
        {
            if (value)
            {
                // An existing entry is reset to factor 1.0, whatever its previous factor was.
                valueBlob.Factor = 1.0;
            }
            else
            {
                internalMaterialCombinationConstraint.Constraints.NumeratorConstraints.Remove(valueBlob);
            }
        }

        var helper = new ProductionOrderCalculateExtraConstraintValuesHelper(BusinessServices);

        var materialTree = sharedState.MaterialTree;
        var productionOrderDataByNodeId = sharedState.ProductionOrderDataByNodeId;

        int rootNodeId;
        double amount;

        // An included order starts at its own node in the tree, with its visual main amount
        // percentage as the amount (0 when that is null). Any other order starts at node 0 with an
        // amount of 100.
        if (Entity.IsInclude)
        {
            rootNodeId = ProductionOrderMaterialTreeHelper.GetNodeIdForInclude(materialTree, Entity.GetTypedId());
            amount = productionOrderDataByNodeId[rootNodeId].ProductionOrderVisualAmountPercentageMain.GetValueOrDefault();
        }
        else
        {
            rootNodeId = 0;
            amount = 100;
        }

        await helper.CalculateInternalCombinationMaterialConstraintValues(
            Entity.ProductionOrderInternalMaterialConstraints,
            materialTree,
            rootNodeId,
            productionOrderDataByNodeId,
            amount);

        return FunctionResponse.Ok();
    }
}
