/*
 * Adds a list of entity ids to the configuration's first object collection after checking read
 * access. The ids' list objects are loaded into the list object cache and each one is checked for
 * read permission. The ids are appended to Selections.ObjectCollection1 only if every check
 * passes.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Exceptions;

namespace Bestmix.Business.SharedFunctionExecutors.Configurations;

[ExecutesSharedFunction(nameof(AddIdsToMainObjectCollection), false)]
public class AddIdsToMainObjectCollection : BestmixSharedFunctionExecutor<Configuration>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        List<int> entityIds = args.IntListNonNullable;
        // Caching is awaited before Get, which reads the objects back from that same cache.
        await BusinessServices.ListObjectCache.CacheListObjects(Entity.Selections.ObjectCollection1.DomainType.ListObjectType, entityIds);
        var listObjects = BusinessServices.ListObjectCache.Get(Entity.Selections.ObjectCollection1.DomainType.ListObjectType, entityIds);
        foreach (var listObject in listObjects)
        {
            RequireCondition(await BusinessServices.SecurityManager.HasEntityPermission(listObject, Norrorel.Framework.Enums.EntityPermission.Read), "No permission on all ids");
        }

        EntityIdBlobCollectionHelper.AddIdsToEntityIdBlobCollection(Entity.Selections.ObjectCollection1, entityIds);

        return FunctionResponse.Ok();
    }
}
