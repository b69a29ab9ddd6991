using System.Collections.Generic;

namespace Bestmix.Domain.DomainObjects
{
    /// <summary>
    /// The price overlays of one ingredient price list, whatever their concrete overlay type.
    /// </summary>
    public interface IOverlayPriceValues : IEnumerable<IngredientPricelistOverlay>
    {
    }
}
