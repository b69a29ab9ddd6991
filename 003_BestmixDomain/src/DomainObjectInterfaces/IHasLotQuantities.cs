/*
 * Contract for lot quantities: an unlimited flag plus available, allocated and total amounts.
 * Stored amounts are nullable while their Visual counterparts are plain doubles, and the total
 * amount is get-only.
 */
#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasLotQuantities
    {
        bool HasUnlimitedQuantity { get; }

        double? AvailableQuantity { get; set; }

        double VisualAvailableQuantity { get; set; }

        double? AllocatedQuantity { get; set; }

        double VisualAllocatedQuantity { get; set; }

        double? Quantity { get; }

        double VisualQuantity { get; set; }
    }
}
