using Norrorel.Framework.Extensions;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs.Labels
{
	public class ExportXMLStructureCollection : BlobValueCollection<ExportXmlItemNode>
    {
		public ExportXMLStructureCollection()
        { }

		public ExportXMLStructureCollection(IEnumerable<ExportXmlItemNode> content)
		{
			base.AddRange(content);
		}
		public ExportXmlItemNode Find(string code)
		{
			// Throws if two nodes share the code; returns null when none match.
			return this.SingleOrDefault(x => x.Code == code);
        }
		public int GetMaxId()
        {
			if (this.Any())
            {
				return this.Max(x => x.Id);
			}
			// An empty collection reports 0, so a new node numbered max + 1 starts at 1.
			return 0;
		}
		public void SetSequences()
        {
			// Root nodes have a null ParentId and are grouped under key -1, so -1 must not be used
			// as a real node id.
			var dict = this.GroupBy(x => x.ParentId).ToDictionary(x => x.Key.GetValueOrDefault(-1), x => x.ToList());
			int nextSequence = 0;
			// Depth-first walk in sibling position order: a parent gets its number before its
			// children, e.g. root 0, its first child 1, that child's child 2, then the root's second
			// child 3.
			this.RecurseSequence(-1, dict, ref nextSequence);
		}
		private void RecurseSequence(int parentId, Dictionary<int, List<ExportXmlItemNode>> dict, ref int nextSequence)
        {
			var childList = dict.GetValueForKey(parentId);
			if (childList == null)
				return;
			foreach(var item in childList.OrderBy(x => x.SiblingPosition))
            {
				item.Sequence = nextSequence++;
				this.RecurseSequence(item.Id, dict, ref nextSequence);
			}
        }

	}
}
