/*
 * Typed collection of code setting values; the second constructor copies the given values in with
 * AddRange.
 */
using System.Collections.Generic;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
    public class CodeSettingsValueCollection : BlobValueCollection<CodeSettingsValue>
    {
        public CodeSettingsValueCollection()
        {

        }

        public CodeSettingsValueCollection(IEnumerable<CodeSettingsValue> values)
        {
            this.AddRange(values);
        }
    }
}
