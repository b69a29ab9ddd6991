/*
 * Contract for nullable ingoing and regular quantities, each paired with a settable Visual
 * counterpart.
 */
#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasQuantity
    {
        double? IngoingQuantity { get; set; }

        double? VisualIngoingQuantity { get; set; }

        double? Quantity { get; set; }
   
        double? VisualQuantity { get; set; }
    }
}
