/*
 * A collection of recipe label setting values, built empty or from a sequence, which can return a
 * new collection holding only the values whose code, site or customer is set.
 */
using Norrorel.Framework.Blobs;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Blobs
{
    public class RecipeLabelSettingsValueCollection : BlobValueCollection<RecipeLabelSettingsValue>
    {
        public RecipeLabelSettingsValueCollection()
        {
        }

        public RecipeLabelSettingsValueCollection(IEnumerable<RecipeLabelSettingsValue> content)
        {
            AddRange(content);
        }

        public RecipeLabelSettingsValueCollection ProductMasterKeyOverwrittenValues => new(this.Where(x => x.ProductMasterKeyFieldIsOverwritten));
    }
}
