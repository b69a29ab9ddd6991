/*
 * MainMaterialInfoCollection is a typed blob collection of MainMaterialInfo entries that can be
 * filled from a sequence.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
    public class MainMaterialInfoCollection : BlobValueCollection<MainMaterialInfo>
    {
        public MainMaterialInfoCollection()
        {
        }

        public MainMaterialInfoCollection(IEnumerable<MainMaterialInfo> materialInfos)
        {
            this.AddRange(materialInfos);
        }

        public override BlobValueCollection<MainMaterialInfo> WithoutEmpty()
        {
            // Counts an entry as empty when its PrintOptionName is null or empty, and builds a new
            // collection, so this one is left unchanged.
            return new MainMaterialInfoCollection(this.Where(i => !string.IsNullOrEmpty(i.PrintOptionName)));
        }
    }
}
