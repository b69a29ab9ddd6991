/*
 * Contract for a settable, nullable collection of nutrient selection values.
 */
using Bestmix.Domain.Blobs;

#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasNutrientSelections
    {
        NutrientSelectionValueCollection? NutrientSelectionValues { get; set; }
    }
}
