/*
 * Collection of ClaimValue items; WithoutEmpty returns a new ClaimsCollection built from all of
 * the current items.
 */
using Norrorel.Framework.Blobs;
using System.Collections.Generic;

namespace Bestmix.Domain.Blobs
{
	public class ClaimsCollection : BlobValueCollection<ClaimValue>
	{
		public ClaimsCollection()
		{
		}

		public ClaimsCollection(IEnumerable<ClaimValue> claimValues)
			: base(claimValues)
		{
		}

		public override BlobValueCollection<ClaimValue> WithoutEmpty()
		{
			return new ClaimsCollection(this);
		}
	}
}
