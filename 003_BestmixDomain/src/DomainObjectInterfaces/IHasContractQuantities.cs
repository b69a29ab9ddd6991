/*
 * Nullable, settable quantity and visual quantity for contracts.
 */
namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasContractQuantities
{
    double? Quantity { get; set; }
    double? VisualQuantity { get; set; }
}
