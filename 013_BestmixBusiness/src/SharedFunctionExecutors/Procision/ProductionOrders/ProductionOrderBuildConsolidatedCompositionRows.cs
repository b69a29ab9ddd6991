/*
 * Builds the consolidated material composition rows for the current production order from the
 * client-side shared state passed in as the pass-through object. Execute consolidates the material
 * tree nodes, turns the formula cache's ingredients into a material lookup and hands everything to
 * the composition helper. It then sets each row's extra-constraint flag in two steps, internal
 * first and then external, stores the summed allocated quantity on the entity and returns the
 * rows.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using System.Linq;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

[ExecutesSharedFunction(nameof(ProductionOrderBuildConsolidatedCompositionRows))]
public sealed class ProductionOrderBuildConsolidatedCompositionRows : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The state object only exists in this process, so the executor must fail fast rather than
        // run where the pass-through object would be missing.
        Ensure.That(BusinessServices.Context is INorrorelClientContext, 
            $"{nameof(ProductionOrderSharedState)} needs to remain client side and {nameof(FunctionArgument.PassThroughObject)} is NOT serialized over the wire");

        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(ProductionOrderBuildConsolidatedCompositionRows)} requires {nameof(ProductionOrderSharedState)}");

        var state = (ProductionOrderSharedState)args.PassThroughObject;

        MaterialTree materialTree = state.MaterialTree;
        var productionOrderDataByNodeId = state.ProductionOrderDataByNodeId;
        // Only an included entity passes its typed id into node consolidation; otherwise null is
        // passed.
        NorrorelTypedId? _productionOrderId = Entity.IsInclude ? Entity.GetTypedId() : null;

        var newConsolidatedMaterialNodeDataByDomainKey = 
            ProductionOrderCalculateExtraConstraintValuesHelper.ConsolidateNodes(materialTree, productionOrderDataByNodeId, _productionOrderId);

        // Keyed by typed id; ToDictionary throws if two ingredients share an id.
        var ingredients = state.ProcisionFormulaCache.IngredientsById.Values.ToDictionary(x => x.GetTypedId(), x => (IMaterial)x);

        var consolidatedCompositionRows = ProductionOrderCompositionHelper.BuildConsolidatedMaterialComposition(
            newConsolidatedMaterialNodeDataByDomainKey, Entity.Id, state.ProductionOrdersById,
            state.ProductsById, state.LotsById, state.ProductionOrdersRelatedData, ingredients);

        // Order matters: the internal pass assigns the flag outright, while the external pass only
        // ORs into it, so swapping them would erase external matches.
        ConsolidateCompositionWithHasInternalConstraints(Entity, consolidatedCompositionRows);
        await ConsolidateCompositionWithHasExternalConstraints(Entity, consolidatedCompositionRows);

        // Empty rows give a total of zero.
        Entity.VisualAllocatedQuantity = consolidatedCompositionRows.Sum(x => x.AllocatedQuantity);

        return FunctionResponse.Ok(new ProductionOrderBuildConsolidatedCompositionRowsResult(consolidatedCompositionRows));
    }

    private static void ConsolidateCompositionWithHasInternalConstraints(ProductionOrder productionOrder, 
        ProductionOrderConsolidatedMaterialCompositionRowCollection consolidatedCompositionRows)
    {
        // Only numerator constraints of constraints with a definition count, matched against each
        // row's DomainKey.
        var internalIngredientDomainKeys = productionOrder.ProductionOrderInternalMaterialConstraints.Where(x => x.HasConstraintDefined)
            .SelectMany(x => x.Constraints.NumeratorConstraints, (x, y) => y.DomainKey)
            .ToHashSet();

        consolidatedCompositionRows.ForEach(x => x.HasExtraConstraint = internalIngredientDomainKeys.Contains(x.DomainKey));
    }

    private async Task ConsolidateCompositionWithHasExternalConstraints(ProductionOrder productionOrder, 
        ProductionOrderConsolidatedMaterialCompositionRowCollection consolidatedCompositionRows)
    {
        // These are ids of external constraint entries with a definition, used to pick matching
        // ExternalConstraint objects from the cache.
        var externalIngredientDomainKeys = productionOrder.ProductionOrderExternalMaterialConstraints
            .Where(x => x.HasConstraintDefined).Select(x => x.Id).ToHashSet();
        var externalConstraints = await BusinessServices.DomainObjectCache.Cache<ExternalConstraint>(true);
        // Both numerator and denominator ingredients count here, unlike the internal pass.
        var externalIngredientIds = externalConstraints.Where(x => externalIngredientDomainKeys.Contains(x.Id))
            .SelectMany(x => x.Constraints.NumeratorConstraints.Union(x.Constraints.DenominatorConstraints), (x, y) => y.Id)
            .ToHashSet();

        // Matches on the row Id rather than DomainKey, and OR keeps any flag already set by the
        // internal pass.
        consolidatedCompositionRows.ForEach(x => x.HasExtraConstraint |= externalIngredientIds.Contains(x.Id));
    }
}
