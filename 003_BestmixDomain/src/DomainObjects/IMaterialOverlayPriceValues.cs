using System.Collections.Generic;

namespace Bestmix.Domain.DomainObjects
{
    /// <summary>
    /// The price overlays of one material price list, whatever their concrete overlay type.
    /// </summary>
    public interface IMaterialOverlayPriceValues : IEnumerable<MaterialPriceListOverlay>
    {
    }
}
