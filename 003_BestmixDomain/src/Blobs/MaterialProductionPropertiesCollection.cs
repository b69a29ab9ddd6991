/*
 * Holds production property entries as a blob collection. WithoutEmpty keeps only entries whose
 * HasValue is true. Find looks entries up by material and concentrate flag, building a temporary
 * entry solely to produce the matching domain key.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Blobs;

public class MaterialProductionPropertiesCollection : BlobValueCollection<MaterialProductionProperties>
{
    public MaterialProductionPropertiesCollection()
    {
        
    }

    public MaterialProductionPropertiesCollection(IEnumerable<MaterialProductionProperties> content)
    {
        AddRange(content);
    }

    public override BlobValueCollection<MaterialProductionProperties> WithoutEmpty()
    {
        return new MaterialProductionPropertiesCollection(this.Where(x => x.HasValue));
    }

    public MaterialProductionProperties Find(NorrorelTypedId materialTypedId, bool isConcentrate)
    {
        return GetByDomainKey(new MaterialProductionProperties(materialTypedId, isConcentrate).DomainKey);
    }
}
