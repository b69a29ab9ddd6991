/*
 * Collection of ingredient discounts with a filter for entries that have a discount and a lookup
 * by ingredient id.
 */
namespace Bestmix.Domain.Blobs.Customer
{
  using Norrorel.Framework.Blobs;
  using System.Collections.Generic;
  using System.Linq;

  public class MaterialDiscountsCollection : BlobValueCollection<MaterialDiscount>
  {
    public MaterialDiscountsCollection()
    {
    }

    public MaterialDiscountsCollection(IEnumerable<MaterialDiscount> content)
    {
      AddRange(content);
    }

    public override BlobValueCollection<MaterialDiscount> WithoutEmpty()
    {
      // Entries with only a currency and no discount are dropped.
      return new MaterialDiscountsCollection(this.Where(x=>x.Discount != null));
    }

    public MaterialDiscount Find(int ingredientId)
    {
      // A throwaway MaterialDiscount computes the key the same way stored entries do.
      return GetByDomainKey(new MaterialDiscount(ingredientId).DomainKey);
    }
  }
}
