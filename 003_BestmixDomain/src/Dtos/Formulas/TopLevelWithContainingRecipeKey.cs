/*
 * A mutable key that pairs a top-level recipe id with the id of a recipe it contains. It compares
 * by value over both ids and offers a factory method.
 */
namespace Bestmix.Domain.Dtos.Formulas;

public class TopLevelWithContainingRecipeKey
{
    public int TopLevelRecipeId { get; set; }
    public int ContainingRecipeId { get; set; }

    public static TopLevelWithContainingRecipeKey Create(int topLevelRecipeId, int containingRecipeId)
    {
        return new TopLevelWithContainingRecipeKey
               {
                   TopLevelRecipeId = topLevelRecipeId,
                   ContainingRecipeId = containingRecipeId
               };
    }

    protected bool Equals(TopLevelWithContainingRecipeKey other)
    {
        return TopLevelRecipeId == other.TopLevelRecipeId &&
               ContainingRecipeId == other.ContainingRecipeId;
    }

    public override bool Equals(object? obj)
    {
        if (ReferenceEquals(null, obj)) return false;
        if (ReferenceEquals(this, obj)) return true;
        // The exact type check means a derived instance never equals a base one.
        if (obj.GetType() != GetType()) return false;
        return Equals((TopLevelWithContainingRecipeKey)obj);
    }

    public static bool operator ==(TopLevelWithContainingRecipeKey? a, TopLevelWithContainingRecipeKey? b)
    {
        // Two nulls compare equal, and a null against an instance is unequal.
        return a?.TopLevelRecipeId == b?.TopLevelRecipeId &&
               a?.ContainingRecipeId == b?.ContainingRecipeId;
    }

    public static bool operator !=(TopLevelWithContainingRecipeKey? a, TopLevelWithContainingRecipeKey? b)
    {
        return !(a == b);
    }

#pragma warning disable CS8848, CS8851
    public override int GetHashCode()
#pragma warning restore CS8848, CS8851
    {
        // * binds tighter than ^, so this computes (TopLevelRecipeId * 397) ^ (ContainingRecipeId
        // * 397). For (1, 2) that is 397 ^ 794 = 663. (2, 1) gives the same hash, while Equals
        // still tells the two apart.
        return TopLevelRecipeId * 397 ^
               ContainingRecipeId * 397;
    }

    public override string ToString()
    {
        return $"{TopLevelRecipeId}:{ContainingRecipeId}";
    }
}
