/*
 * Adds entity ids to the configuration's second object collection in the same way as the first.
 * The ids' list objects are cached and each is checked for read permission. The ids are appended
 * to Selections.ObjectCollection2 only when every check passes.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Exceptions;

namespace Bestmix.Business.SharedFunctionExecutors.Configurations;

[ExecutesSharedFunction(nameof(AddIdsToObjectCollection2), false)]
public class AddIdsToObjectCollection2 : BestmixSharedFunctionExecutor<Configuration>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        List<int> entityIds = args.IntListNonNullable;
        await BusinessServices.ListObjectCache.CacheListObjects(Entity.Selections.ObjectCollection2.DomainType.ListObjectType, entityIds);
        var listObjects = BusinessServices.ListObjectCache.Get(Entity.Selections.ObjectCollection2.DomainType.ListObjectType, entityIds);
        foreach (var listObject in listObjects)
        {
            // The loop stops at the first object without read access, and the collection is left
            // untouched.
            RequireCondition(await BusinessServices.SecurityManager.HasEntityPermission(listObject, Norrorel.Framework.Enums.EntityPermission.Read), "No permission on all ids");
        }

        EntityIdBlobCollectionHelper.AddIdsToEntityIdBlobCollection(Entity.Selections.ObjectCollection2, entityIds);

        return FunctionResponse.Ok();
    }
}
