/*
 * Collection of coefficient values; WithoutEmpty copies only entries whose Value is non-null,
 * ignoring VisualValue, so the values 5, null, 2 become 5, 2.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Serialization;

namespace Bestmix.Domain.Blobs
{
	public class CoefficientValueCollection : BlobValueCollection<CoefficientValue>
	{
		public CoefficientValueCollection() { }

		public CoefficientValueCollection(IEnumerable<CoefficientValue> content)
		{
			AddRange(content);
		}

		public override BlobValueCollection<CoefficientValue> WithoutEmpty()
		{
			return new CoefficientValueCollection(this.Where(x => x.Value.HasValue));
		}
	}
}
