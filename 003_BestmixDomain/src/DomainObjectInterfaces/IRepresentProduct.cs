/*
 * The product master id and version are non-nullable ints, while the recipe id may be null; all
 * three are settable.
 */
namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IRepresentProduct
    {
        int ProductMasterId { get; set; }

        int? RecipeId { get; set; }

        int Version { get; set; }
    }
}
