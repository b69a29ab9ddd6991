/*
 * Holds per-parameter decimal settings. WithoutEmpty returns a new collection without the entries
 * whose IsDefault is set.
 */
using Norrorel.Framework.Blobs;
using System.Collections.Generic;
using System.Linq;
namespace Bestmix.Domain.Blobs;

public class ParameterDecimalsValueCollection : BlobValueCollection<ParameterDecimalsValue> 
{
    public ParameterDecimalsValueCollection()
    {
    }

    public ParameterDecimalsValueCollection(IEnumerable<ParameterDecimalsValue> content)
    {
        AddRange(content);
    }

    public override BlobValueCollection<ParameterDecimalsValue> WithoutEmpty() => new ParameterDecimalsValueCollection(this.Where(p => p.IsNotEmptyOrDefault));
}
