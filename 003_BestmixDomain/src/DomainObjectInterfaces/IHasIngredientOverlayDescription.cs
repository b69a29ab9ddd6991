/*
 * Contract for a read-only ingredient id with a settable nullable overlay description.
 */
#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasIngredientOverlayDescription
    {
        int IngredientId { get; }

        string? IngredientOverlayDescription { get; set; }
    }
}
