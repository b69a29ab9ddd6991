/*
 * Exposes a settable, nullable visual available quantity.
 */
namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders;

public interface IHaveAvailableQuantity
{
    double? VisualAvailableQuantity { get; set; }
}
