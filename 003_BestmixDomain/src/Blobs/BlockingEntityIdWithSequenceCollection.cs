/*
 * Sequenced entity id collection that reports its entity ids as references with the Block delete
 * action. It removes nothing when a reference removal is requested.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Blobs
{
    public class BlockingEntityIdWithSequenceCollection : EntityIdWithSequenceCollection
    {
        #region Constructors
        public BlockingEntityIdWithSequenceCollection()
        {
        }

        public BlockingEntityIdWithSequenceCollection(IEnumerable<EntityIdWithSequence> list)
            : base(list)
        {
        }

        public BlockingEntityIdWithSequenceCollection(NorrorelDomainType domainType, IEnumerable<int> ids)
            : base(domainType, ids)
        {
        }

        #endregion
        public override EntityBlobReferenceCollection GetCustomBlobReferences(string blobfieldname)
        {
            // Returns null without a domain type or items. Otherwise it projects only EntityId
            // from each item, so sequence numbers play no part in the references.
            return DomainType is null || this.IsNullOrEmpty() ? null :
                new EntityBlobReferenceCollection(blobfieldname, DomainType, this.Select(x => x.EntityId), NorrorelForeignKeyDeleteAction.Block);
        }

        public override int RemoveCustomBlobReference(NorrorelDomainType domaintype, int id)
        {
            // Returns 0 and leaves every item in place.
            return 0;
        }
    }
}
