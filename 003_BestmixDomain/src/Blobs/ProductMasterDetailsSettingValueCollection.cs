/*
 * Holds product master detail settings; WithoutEmpty builds a new collection of only the entries
 * whose HasValue is true, so entries that carry only a recipe template id are dropped.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs;

public class ProductMasterDetailsSettingValueCollection : BlobValueCollection<ProductMasterDetailsSettingValue>
{
    public ProductMasterDetailsSettingValueCollection() { }
    public ProductMasterDetailsSettingValueCollection(IEnumerable<ProductMasterDetailsSettingValue> values) => this.AddRange(values);

    public override BlobValueCollection<ProductMasterDetailsSettingValue> WithoutEmpty() => new ProductMasterDetailsSettingValueCollection(this.Where(v => v.HasValue));
}
