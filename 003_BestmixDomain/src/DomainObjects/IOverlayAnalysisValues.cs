using System.Collections.Generic;

namespace Bestmix.Domain.DomainObjects
{
    /// <summary>
    /// The overlays of one ingredient, whatever their concrete overlay type.
    /// </summary>
    public interface IOverlayAnalysisValues : IEnumerable<IngredientOverlay>
    {
    }
}
