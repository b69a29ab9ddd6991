/*
 * Removes the given entity ids from the configuration's first object collection and from its
 * material evaluation ingredient collection. The list of ids to remove keeps only ids that are
 * currently present, each taken once.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.SharedFunctionExecutors.Configurations;

[ExecutesSharedFunction("RemoveIdsFromMaterialEvaluationIngredientsObjectCollection")]
public class RemoveIdsFromMaterialEvaluationIngredientsObjectCollection : BestmixSharedFunctionExecutor<Configuration>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var entityIds = args.IntListNonNullable;
        // An empty or missing id list is rejected before anything is removed.
        RequireCondition(!entityIds.IsNullOrEmpty(), "No EntityIds(s) given!");

        EntityIdBlobCollectionHelper.RemoveIdsFromEntityIdBlobCollection(Entity.Selections.ObjectCollection1, entityIds);

        var materialEvaluationCollection = Entity.Settings.MaterialEvaluationIngredientCollection;

        // A set of the current material ids lets the loop filter the input in a single pass.
        var materialIds = Entity.Settings.MaterialEvaluationIngredientCollection.Select(x => x.MaterialId).ToHashSet();

        List<MaterialEvaluationIngredient> materialEvaluationIngredientsToRemove = [];

        foreach (var entityId in entityIds)
        {
            // HashSet.Remove is true only on the first hit, so repeated input ids and ids not in
            // the collection are skipped. Example: input [4, 4, 9] with materials {4, 7} yields
            // only 4.
            if (materialIds.Remove(entityId))
            {
                materialEvaluationIngredientsToRemove.Add(new MaterialEvaluationIngredient { MaterialId = entityId });
            }
        }

        var materialIdsToRemove =
            materialEvaluationIngredientsToRemove.Select(x => x.MaterialId).ToList();

        // Removes every entry whose Id appears in the collected list.
        materialEvaluationCollection.RemoveAll(x => materialIdsToRemove.Contains(x.Id));

        return FunctionResponse.OkTask();
    }
}
