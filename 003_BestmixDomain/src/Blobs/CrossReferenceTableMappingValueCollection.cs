/*
 * Typed blob value collection for cross-reference mapping values that adds only a parameterless
 * constructor.
 */
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
	public class CrossReferenceTableMappingValueCollection : BlobValueCollection<CrossReferenceTableMappingValue>
	{
        public CrossReferenceTableMappingValueCollection()
        {
        }
	}
}
