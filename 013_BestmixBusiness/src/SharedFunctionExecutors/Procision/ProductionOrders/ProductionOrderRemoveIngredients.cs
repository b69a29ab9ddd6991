/*
 * Removes chosen ingredients from the entity's added material constraints on the client. The
 * argument's ingredient ids are turned into ingredient typed ids. Every constraint whose material
 * typed id is in that set is dropped, and the response carries no result.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.SharedFunctions;

using Norrorel.Framework.Core;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;

using Enum = System.Enum;
using Bestmix.Domain.DomainObjects.Procision;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

/// <summary>
/// Removes Ingredients from a ProductionOrders ProductionOrderAddedMaterialConstraints. For display purpose
/// </summary>
[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderRemoveIngredients))]
public class ProductionOrderRemoveIngredients : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The pass-through shared state exists only in memory on the client, so the call is
        // rejected in any other context.
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderRemoveIngredients requires ProductionOrderSharedState");
        var productionOrderSharedState = (ProductionOrderSharedState) args.PassThroughObject!;

        var functionArgument = args.Json.FromJson<ProductionOrderRemoveIngredientsArg>();
        Ensure.NotNull(functionArgument, "ProductionOrderRemoveIngredients requires ProductionOrderRemoveIngredientsArg.");

        // Create HashSet for fast lookups
        var typedIdsToRemove = functionArgument.IngredientIds
            .Select(ingredientId => NorrorelTypedId.Create(BestmixDomainType.Ingredient, ingredientId))
            .ToHashSet();

        // Matching is on the typed id, so a constraint of another material type with the same
        // numeric id stays. Ids that match nothing and duplicate ids in the argument have no
        // effect, and an empty list removes nothing.
        Entity.ProductionOrderAddedMaterialConstraints.RemoveAll(x => typedIdsToRemove.Contains(x.MaterialTypedId));

        return FunctionResponse.OkTask();
    }
}
