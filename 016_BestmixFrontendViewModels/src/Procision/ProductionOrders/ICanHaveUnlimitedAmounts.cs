/*
 * Unlimited quantity flag with a notify hook, plus read-only flags for unlimited and available
 * quantity.
 */
namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders;

public interface ICanHaveUnlimitedAmounts
{
    bool UnlimitedQuantity { get; }
    void NotifyEntityUnlimitedQuantityUpdated();
    bool IsUnlimitedQuantityReadOnly { get; }
    bool IsAvailableQuantityReadonly { get; }
}
