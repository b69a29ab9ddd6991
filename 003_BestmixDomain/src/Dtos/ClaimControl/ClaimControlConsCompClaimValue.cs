/*
 * Lists claim values for one ingredient; the claim list starts empty.
 */
namespace Bestmix.Domain.Dtos.ClaimControl;

public class ClaimControlConsCompClaimValue
{
    public int IngredientId { get; set; }

    public List<ClaimControlClaimValue> Claims { get; set; } = [];
}
