/*
 * Collection of StatusSelectionValue entries that adds only constructors and keeps the base
 * class's WithoutEmpty behaviour.
 */
using System.Collections.Generic;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
    public class StatusSelectionValueCollection : BlobValueCollection<StatusSelectionValue>
    {
        public StatusSelectionValueCollection()
        {
        }

        public StatusSelectionValueCollection(IEnumerable<StatusSelectionValue> content) => this.AddRange(content);
    }
}
