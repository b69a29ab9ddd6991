/*
 * Returns the visual price of one material in the current dimension as a double. The material's
 * typed id comes from the JSON argument. The current dimension id is mapped to a target dimension,
 * and the material is looked up among the entity's materials with isConcentrate set to false. No
 * await is needed, so the response is wrapped in a completed task.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects.Multiblend;
using Norrorel.Framework.Extensions;


namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction("RecipeMultiblendGetMaterialVisualPrice")]
public class RecipeMultiblendGetMaterialVisualPrice : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendGetMaterialVisualPrice requires RecipeMultiblendSharedState");
        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;

        var materialTypedId = args.Json.FromJson<NorrorelTypedId>();
        var dimensionId = sharedState.CurrentDimensionId;

        // The mapped id is nullable and is passed to the lookup unchanged.
        int? targetDimensionId = new Domain.Helpers.RecipeMultiblendDimensionHelper(Entity).GetMappedDimensionId(dimensionId);

        var material = Entity.Materials.Find(materialTypedId, isConcentrate: false, dimensionId: targetDimensionId);

        var visualPrice = material.VisualPrice;
        return Task.FromResult(FunctionResponse.Ok().WithDouble(visualPrice));
    }

}
