/*
 * Finds a remark by building a probe remark from the typed id and concentrate flag and looking up
 * its DomainKey.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Blobs
{
	public class CompositionRemarkValueCollection : BlobValueCollection<CompositionRemarkValue>
	{
		public CompositionRemarkValueCollection() { }

		public CompositionRemarkValue Find(NorrorelTypedId materialTypedId, bool isConcentrate) =>
			GetByDomainKey(new CompositionRemarkValue(materialTypedId, isConcentrate).DomainKey);
	}
}
