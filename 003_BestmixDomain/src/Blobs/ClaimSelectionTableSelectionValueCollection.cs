/*
 * Holds claim selection table selections and reports them as entity references for deletion
 * handling. Default entries are reported with CascadeAndSetOtherBlobsNonDefault and the rest with
 * Cascade, with duplicate ids removed within each group. For example, table 5 as default and table
 * 7 twice as non-default yield {5} and {7}.
 */
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.DomainTypes;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Domain.Blobs
{
	public class ClaimSelectionTableSelectionValueCollection : BlobValueCollection<ClaimSelectionTableSelectionValue>, IHasCustomBlobReferences
	{
		public ClaimSelectionTableSelectionValueCollection()
		{
		}

		public ClaimSelectionTableSelectionValueCollection(IEnumerable<ClaimSelectionTableSelectionValue> content)
		{
			AddRange(content);
		}

		public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
		{
			EntityBlobReferenceCollection result = new EntityBlobReferenceCollection();
			result.Merge(new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.ClaimSelectionTable, this.Where(x => x.IsDefault).Select(x => x.ClaimSelectionTableId).Distinct(), NorrorelForeignKeyDeleteAction.CascadeAndSetOtherBlobsNonDefault));
			result.Merge(new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.ClaimSelectionTable, this.Where(x => !x.IsDefault).Select(x => x.ClaimSelectionTableId).Distinct(), NorrorelForeignKeyDeleteAction.Cascade));
			return result;
		}

		public int RemoveCustomBlobReference(NorrorelDomainType domainType, int id)
		{
			// Matches on EntityId alone. SingleOrDefault throws if two entries share the id, and a
			// missing id returns 0 with nothing removed.
			ClaimSelectionTableSelectionValue value = this.SingleOrDefault(x => x.EntityId == id);
			if (value == null) return 0;
			// A default selection can't be dropped this way, so the call throws a database
			// NorrorelException instead of removing it.
			if (value.IsDefault)
			{
				throw new NorrorelException(NorrorelExceptionCode.Database, "Cannot remove a blocking relation on Default Claim selection table");
			}
			Remove(value);
			return 1;
		}

		public bool HasSelectedDefault()
		{
			return this.Any(x => x.IsDefault);
		}
	}
}
