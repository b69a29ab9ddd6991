/*
 * Typed collection of EmbeddedParameterSettingsValue entries. It starts empty, or it is filled
 * from a given sequence through AddRange.
 */
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
    public class EmbeddedParameterSettingsValueCollection : BlobValueCollection<EmbeddedParameterSettingsValue>
    {
        public EmbeddedParameterSettingsValueCollection()
        { }

        public EmbeddedParameterSettingsValueCollection(System.Collections.Generic.IEnumerable<EmbeddedParameterSettingsValue> coll)
        {
            // Each entry of coll is added in the order the sequence gives it.
            AddRange(coll);
        }
    }
}
