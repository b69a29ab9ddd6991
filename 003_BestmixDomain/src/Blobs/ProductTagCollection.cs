/*
 * Plain collection of product tag values; the second constructor adds the given tags through
 * AddRange.
 */
using System.Collections.Generic;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs;

public class ProductTagCollection : BlobValueCollection<ProductTagValue>
{
    public ProductTagCollection() { }
    public ProductTagCollection(IEnumerable<ProductTagValue> content) => AddRange(content);
}
