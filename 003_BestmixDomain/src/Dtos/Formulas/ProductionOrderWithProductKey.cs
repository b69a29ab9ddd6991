/*
 * An immutable key that pairs a parent production order id with a product id and compares by
 * value, so it can key a dictionary or set. Newtonsoft.Json rebuilds it through the marked
 * constructor.
 */
namespace Bestmix.Domain.Dtos.Formulas;

using Newtonsoft.Json;

public class ProductionOrderWithProductKey
{
    [JsonConstructor]
    public ProductionOrderWithProductKey(int parentProductionOrderId, int productId)
    {
        ParentProductionOrderId = parentProductionOrderId;
        ProductId = productId;
    }

    public int ParentProductionOrderId { get; }
    public int ProductId { get; }

    protected bool Equals(ProductionOrderWithProductKey other)
    {
        return ParentProductionOrderId == other.ParentProductionOrderId &&
               ProductId == other.ProductId;
    }

    public override bool Equals(object? obj)
    {
        if (ReferenceEquals(null, obj)) return false;
        if (ReferenceEquals(this, obj)) return true;
        // The exact type check means a derived instance never equals a base one.
        if (obj.GetType() != GetType()) return false;
        return Equals((ProductionOrderWithProductKey)obj);
    }

    public static bool operator ==(ProductionOrderWithProductKey? a, ProductionOrderWithProductKey? b)
    {
        // Two nulls compare equal because both lifted comparisons see null against null. A null
        // against an instance is unequal.
        return a?.ParentProductionOrderId == b?.ParentProductionOrderId &&
               a?.ProductId == b?.ProductId;
    }

    public static bool operator !=(ProductionOrderWithProductKey? a, ProductionOrderWithProductKey? b)
    {
        return !(a == b);
    }

    public override int GetHashCode()
    {
        // + binds tighter than ^, so this computes (ParentProductionOrderId + ProductId) ^ 11. For
        // (5, 3) it gives 8 ^ 11 = 3, and (3, 5) gives the same.
        return ParentProductionOrderId.GetHashCode() +
               ProductId ^
               11;
    }

    public override string ToString()
    {
        return $"ParentId:{ParentProductionOrderId} ProductId:{ProductId}";
    }
}
