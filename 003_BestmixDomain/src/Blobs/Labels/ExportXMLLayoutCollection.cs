/*
 * Holds ExportXMLLayoutValue items as a blob value collection. The second constructor adds each
 * item of the given sequence through AddRange.
 */
using System.Collections.Generic;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs.Labels
{
    public class ExportXMLLayoutCollection : BlobValueCollection<ExportXMLLayoutValue>
    {
        public ExportXMLLayoutCollection()
        {
        }

        public ExportXMLLayoutCollection(IEnumerable<ExportXMLLayoutValue> layoutValues)
        {
            this.AddRange(layoutValues);
        }
    }
}
