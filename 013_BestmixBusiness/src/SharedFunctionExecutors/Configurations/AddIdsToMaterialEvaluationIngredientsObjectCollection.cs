/*
 * Registers material ids as material evaluation ingredients of a configuration. One combined
 * read-permission check runs on their list objects, and then the ids are appended to
 * Selections.ObjectCollection1. Each id not yet in Settings.MaterialEvaluationIngredientCollection
 * gets a new ingredient carrying only its MaterialId.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Exceptions;

namespace Bestmix.Business.SharedFunctionExecutors.Configurations;

[ExecutesSharedFunction(nameof(AddIdsToMaterialEvaluationIngredientsObjectCollection), false)]
public class AddIdsToMaterialEvaluationIngredientsObjectCollection : BestmixSharedFunctionExecutor<Configuration>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        List<int> entityIds = args.IntListNonNullable;
        var listObjects = ListObjectCache.Get(Entity.Settings.MaterialEvaluationIngredientCollection.DomainType.ListObjectType, entityIds).ToList();
        // A single false result for the whole set stops the function before anything is changed.
        RequireCondition(await BusinessServices.SecurityManager.HasEntityPermissionForAll(listObjects, Norrorel.Framework.Enums.EntityPermission.Read), "No read permission on all ids");

        EntityIdBlobCollectionHelper.AddIdsToEntityIdBlobCollection(Entity.Selections.ObjectCollection1, entityIds);

        var materialEvaluationIngredients = Entity.Settings.MaterialEvaluationIngredientCollection;
        var materialEvaluationIngredientIdsHashSet = Entity.Settings.MaterialEvaluationIngredientCollection.Select(x => x.MaterialId).ToHashSet();

        List<Domain.Blobs.MaterialEvaluationIngredient> materialEvaluationIngredientsToAdd = [];
        foreach (var id in entityIds)
        {
            // HashSet.Add returns false for an id already in the collection or repeated in the
            // input. So for input [5, 7, 5] where 7 already exists, only one ingredient is added,
            // for 5.
            if (materialEvaluationIngredientIdsHashSet.Add(id) == true)
            {
                materialEvaluationIngredientsToAdd.Add(new Domain.Blobs.MaterialEvaluationIngredient
                {
                    MaterialId = id
                });
            }
        }

        materialEvaluationIngredients.AddRange(materialEvaluationIngredientsToAdd);

        return FunctionResponse.Ok();
    }
}
