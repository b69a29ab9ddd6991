/*
 * An immutable pair of a recipe id and a product master id used as a value key. Equality and
 * hashing use both ids, so instances compare and look up by content.
 */
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas;

public class RecipeWithProductMasterKey
{
    /// <summary>
    /// JsonConstructor makes Newtonsoft.Json build instances through this constructor, because the
    /// properties have no setters.
    /// </summary>
    [JsonConstructor]
    public  RecipeWithProductMasterKey(int recipeId, int productMasterId)
    {
        RecipeId = recipeId;
        ProductMasterId = productMasterId;
    }
    
    public int RecipeId { get; }
    public int ProductMasterId { get;  }
    
    protected bool Equals(RecipeWithProductMasterKey other)
    {
        return RecipeId == other.RecipeId && ProductMasterId == other.ProductMasterId;
    }

    public override bool Equals(object obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;
        // Requires the exact same runtime type, so a subclass instance is never Equals to a base
        // instance with the same ids.
        if (obj.GetType() != GetType()) return false;
        return Equals((RecipeWithProductMasterKey) obj);
    }

    public static bool operator ==(RecipeWithProductMasterKey a, RecipeWithProductMasterKey b)
    {
        // Null-conditional access lets null operands compare: two nulls are equal, and a null
        // against an instance is not.
        return a?.RecipeId == b?.RecipeId && b?.ProductMasterId == a?.ProductMasterId;
    }
    
    public static bool operator !=(RecipeWithProductMasterKey a, RecipeWithProductMasterKey b)
    {
        return !(a == b);
    }
    
    public override int GetHashCode()
    {
        // Because + binds tighter than ^, this computes (RecipeId + ProductMasterId) ^ 11. For
        // example, ids 3 and 5 give 8 ^ 11 = 3. Equal pairs always hash alike.
        return RecipeId.GetHashCode() + ProductMasterId ^ 11;
    }

    public override string ToString()
    {
        return $"{RecipeId} ProductMasterId:{ProductMasterId}";
    }
}
