/*
 * Read-only price list id and visual cost figures; only VisualOverlayPriceOverride can be set.
 */
namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasCosts
{
    int? IngredientPricelistId { get; }

    double? VisualAddedCost { get; }
    double? VisualProductionCost { get; }
    double? VisualMargin { get; }
    double? VisualOverlayPrice { get; }
    double? VisualOverlayPriceOverride { get; set; }
}
