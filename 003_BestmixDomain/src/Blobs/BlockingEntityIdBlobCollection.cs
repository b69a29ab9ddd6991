/*
 * Entity id collection whose references carry the Block delete action. Its
 * RemoveCustomBlobReference always returns 0 without removing anything.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using System.Collections.Generic;

namespace Bestmix.Domain.Blobs
{
    public class BlockingEntityIdBlobCollection : EntityIdBlobCollection
    {
        /// <summary>
        /// The cast selects the string constructor, so the domain type name starts out null.
        /// </summary>
        public BlockingEntityIdBlobCollection() : this((string) null)
		{
		}

		public BlockingEntityIdBlobCollection(NorrorelDomainType domainType) : this(domainType.Name)
		{
		}

		public BlockingEntityIdBlobCollection(string domainTypeName) : base(domainTypeName, null)
		{
		}

        public BlockingEntityIdBlobCollection(string domainTypeName, IEnumerable<int> ids) : base(domainTypeName, null)
		{
            EntityIds.AddRange(ids);
		}


		public override EntityBlobReferenceCollection GetCustomBlobReferences(string blobfieldname)
		{
			// Returns null when the domain type is unset or there are no ids, which is the case
			// for a parameterless instance. Otherwise it returns one reference set over all ids.
			return DomainType is null || EntityIds.IsNullOrEmpty() ? null : new EntityBlobReferenceCollection(blobfieldname, DomainType, EntityIds, NorrorelForeignKeyDeleteAction.Block);
		}

		public override int RemoveCustomBlobReference(NorrorelDomainType domaintype, int id)
		{
			return 0;
		}
	}
}
