/*
 * Collects scrap value entries. WithoutEmpty keeps only explicit overrides. Find looks entries up
 * by material typed id, building a throwaway entry through the typed-id constructor just to
 * produce the matching domain key.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Blobs;

public class MaterialScrapValueCollection : BlobValueCollection<MaterialScrapValue>
{
    public MaterialScrapValueCollection()
    {
        
    }

    public MaterialScrapValueCollection(IEnumerable<MaterialScrapValue> content)
    {
        AddRange(content);
    }

    public override BlobValueCollection<MaterialScrapValue> WithoutEmpty()
    {
        return new MaterialScrapValueCollection(this.Where(info => info.HasOverwrittenValue));
    }

    public MaterialScrapValue Find(NorrorelTypedId materialTypedId)
    {
        return GetByDomainKey(new MaterialScrapValue(materialTypedId).DomainKey);
    }
}
