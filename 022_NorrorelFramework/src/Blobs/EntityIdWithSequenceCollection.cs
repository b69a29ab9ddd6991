/*
 * Keeps entity-id entries in a list whose order and Sequence values are kept in step. The domain
 * type is stored on each entry and read back from the first one. ResequenceItem renumbers all
 * entries around a moved item, then moves it in the list.
 */
namespace Norrorel.Framework.Blobs
{
    using System.Collections.Generic;
    using System.Linq;

    using Newtonsoft.Json;

    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.BlobInterfaces;
    using Norrorel.Framework.DynamicQueries;
    using Norrorel.Framework.Enums;
    using Norrorel.Framework.Extensions;

    public class EntityIdWithSequenceCollection : BlobValueCollection<EntityIdWithSequence>, IHasCustomBlobReferences
    {
        public EntityIdWithSequenceCollection()
        {

        }

        public EntityIdWithSequenceCollection(IEnumerable<EntityIdWithSequence> list)
        {
            this.AddRange(list);
        }

        public EntityIdWithSequenceCollection(NorrorelDomainType domainType, IEnumerable<int> ids)
        {
            var counter = 0;
            foreach (var id in ids)
            {
                // Numbers entries 0, 1, 2 in input order; the type name is then set on all of them
                // at once.
                this.Add(new EntityIdWithSequence { EntityId = id, Sequence = counter++ });
            }

            this.SetDomainType(domainType);
        }

        public void SetDomainType(NorrorelDomainType domainType)
        {
            // A null domain type clears the name on every entry.
            this.ForEach(x => x.DomainTypeName = domainType?.Name);
        }

        [JsonIgnore]
        public string DomainTypeName
        {
            get
            {
                // Only the first entry is read; an empty collection gives null.
                var first = this.FirstOrDefault();
                return first?.DomainTypeName;
            }
        }

        [JsonIgnore]
        public NorrorelDomainType DomainType => NorrorelDomainType.GetByName(this.DomainTypeName);

        public INorrorelSequencer CreateSequencer()
        {
            return new NorrorelInternalSequencer<EntityIdWithSequence>();
        }

        public void ResequenceAllByOrder()
        {
            var counter = 0;
            // Writes through DisplaySequence, so each entry gets its list index as its Sequence.
            this.ForEach(x => x.DisplaySequence = counter++);
        }

        public void ResequenceItem(EntityIdWithSequence item, int newSequence)
        {
            var oldSeq = item.Sequence;
            // The moved item is left out of the ranking, so a move to a higher number needs one
            // more. With A0 B1 C2 D3 and B moved to 3, the threshold becomes 4, which gives A C D
            // B with B at 3. Without the increment, B would land on 2.
            if (item.Sequence < newSequence)
            {
                newSequence++;
            }

            var (greaterThan, rest) = this
                .Where(x => x != item)
                .OrderBy(x => x.DisplaySequence)
                .Partition(x => x.DisplaySequence < newSequence);

            var realOrder = greaterThan.Append(item).Concat(rest);
            var counter = 0;
            realOrder.ForEach(x => x.DisplaySequence = counter++);

            // The old and new sequences serve as list positions, so list order follows the new
            // numbering when sequences matched positions beforehand.
            this.MoveItem(oldSeq, item.Sequence);
        }

        public virtual EntityBlobReferenceCollection GetCustomBlobReferences(string blobfieldname)
        {
            return (this.DomainType != null && !this.IsNullOrEmpty()) ? new EntityBlobReferenceCollection(blobfieldname, this.DomainType, this.Select(x => x.EntityId), NorrorelForeignKeyDeleteAction.DeleteBlobRow) : null;
        }

        public virtual int RemoveCustomBlobReference(NorrorelDomainType domaintype, int id)
        {
            var all = this.Select(x => x.EntityId).ToHashSet();

            if (this.DomainType == domaintype && all.Contains(id))
            {
                // Only the first entry with the id is removed; any later entries with it stay.
                var toRemove = this.First(x => x.EntityId == id);
                this.Remove(toRemove);
                return 1;
            }

            return 0;
        }
    }
}
