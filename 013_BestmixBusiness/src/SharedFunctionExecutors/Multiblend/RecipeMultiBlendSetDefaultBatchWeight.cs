/*
 * Sets a recipe multiblend's batch weight and its source to their defaults. When the entity has a
 * template id, both values come from the cached recipe project template; without one, the source
 * is Recipe and the weight is cleared to null. The updated entity is then passed to the
 * VisualizeBatchWeight shared function.
 */
using Bestmix.Domain.DomainObjects.Multiblend;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(SharedFunction.RecipeMultiBlendSetDefaultBatchWeight))]
public sealed class RecipeMultiBlendSetDefaultBatchWeight : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        double? batchWeight = null;
        var batchWeightSourceName = Bestmix.Domain.NorrorelEnums.BestmixBatchWeightSource.Recipe.Name;
        var rpt = Entity.GetTemplateTypedId()?.Id;
        if (rpt != null)
        {
            var template = await BusinessServices.DomainObjectCache.Cache<RecipeProjectTemplate>(rpt.Value);
            batchWeightSourceName = template.BatchWeightSourceName;
            batchWeight = template?.BatchWeight;
        }

        Entity.BatchWeightSourceName = batchWeightSourceName;
        Entity.BatchWeight = batchWeight;
        // Runs only after both fields are assigned, so the visualization sees the new default
        // values.
        await ExecuteSharedFunction(SharedFunction.VisualizeBatchWeight, Entity, null);
        return FunctionResponse.Ok();
    }
}
