/*
 * Shared state with a Lot and an optional quantity, which is null when unset.
 */
using Bestmix.Domain.DomainObjects.Procision;

namespace Bestmix.Frontend.ViewModels.Wizard.SaveAsLot
{
    public interface ISharedLot
    {
        Lot Lot { get; set; }
        double? Quantity { get; set; }
    }
}
