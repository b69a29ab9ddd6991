/*
 * Price collection whose WithoutEmpty returns a new collection holding only entries with a Value,
 * dropping those that carry only visual data.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs;

public class ProductMasterPriceValueCollection : BlobValueCollection<ProductMasterPriceValue>
{
    public ProductMasterPriceValueCollection() { }
    public ProductMasterPriceValueCollection(IEnumerable<ProductMasterPriceValue> recipePriceValues) => this.AddRange(recipePriceValues);

    public override BlobValueCollection<ProductMasterPriceValue> WithoutEmpty() => new ProductMasterPriceValueCollection(this.Where(x => x.Value.HasValue));
}
