/*
 * Typed collection of claim-per-animal-type values; the second constructor copies the given
 * sequence in through AddRange.
 */
using Norrorel.Framework.Blobs;
using System.Collections.Generic;

namespace Bestmix.Domain.Blobs
{
	public class ClaimPerSelectedAnimalTypeValueCollection : BlobValueCollection<ClaimPerSelectedAnimalTypeValue>
	{
		public ClaimPerSelectedAnimalTypeValueCollection()
		{
		}

		public ClaimPerSelectedAnimalTypeValueCollection(IEnumerable<ClaimPerSelectedAnimalTypeValue> content)
		{
			AddRange(content);
		}
	}
}
