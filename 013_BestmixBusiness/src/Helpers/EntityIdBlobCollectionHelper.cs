/*
 * Extension methods that add ids to, or remove ids from, id collections. The add methods skip ids
 * that are already present and repeats within the input, keep input order, and return only the ids
 * actually added. The sequenced variant numbers new entries after the current highest sequence.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;

namespace Bestmix.Business.Helpers;

public static class EntityIdBlobCollectionHelper
{
    public static List<int> AddIdsToEntityIdBlobCollection(this EntityIdBlobCollection entityIdBlobCollection, IList<int> entityIds)
    {
        // The set is updated inside the loop, so duplicates in entityIds are added once: existing
        // [1,2] with input [2,3,3] adds and returns [3].
        var currentIds = new HashSet<int>(entityIdBlobCollection.EntityIds);

        var addedIds = new List<int>();
        foreach (var entityId in entityIds)
        {
            if (currentIds.Contains(entityId) == false)
            {
                currentIds.Add(entityId);
                entityIdBlobCollection.EntityIds.Add(entityId);
                addedIds.Add(entityId);
            }
        }

        return addedIds;
    }

    public static void RemoveIdsFromEntityIdBlobCollection(this EntityIdBlobCollection entityIdBlobCollection, IList<int> entityIds)
    {
        entityIdBlobCollection.EntityIds.RemoveRange(entityIds);
    }

    public static List<int> AddIdsToEntityIdWithSequenceCollection(this EntityIdWithSequenceCollection entityIdWithSequenceCollection, IList<int> entityIds, NorrorelDomainType domainType)
    {
        var currentIds = new HashSet<int>(entityIdWithSequenceCollection.Select(x => x.EntityId));

        var addedIds = new List<int>();
        // Starts at -1 so that an empty collection numbers its first entry 0; with a current
        // maximum of 4, adding ids 7 and 8 gives sequences 5 and 6.
        int sequence = entityIdWithSequenceCollection.Any() ? entityIdWithSequenceCollection.Max(x => x.Sequence) : -1;
        foreach (var entityId in entityIds)
        {
            if (currentIds.Contains(entityId) == false)
            {
                currentIds.Add(entityId);
                entityIdWithSequenceCollection.Add(new EntityIdWithSequence(domainType, entityId, ++sequence));
                addedIds.Add(entityId);
            }
        }

        return addedIds;
    }

    public static void RemoveIdsFromEntityIdWithSequenceCollection(this EntityIdWithSequenceCollection entityIdWithSequenceCollection, IList<int> entityIds)
    {
        var idsHashSet = entityIds.ToHashSet();
        // Materialised first so the collection is not changed while it is being enumerated.
        var itemsToRemove = entityIdWithSequenceCollection.Where(x => idsHashSet.Contains(x.EntityId)).ToList();
        entityIdWithSequenceCollection.RemoveRange((IEnumerable<EntityIdWithSequence>)itemsToRemove);
    }
}
