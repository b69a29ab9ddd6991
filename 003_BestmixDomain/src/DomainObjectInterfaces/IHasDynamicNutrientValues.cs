/*
 * Contract for a settable observable collection of nullable nutrient values.
 */
using System.Collections.ObjectModel;

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasDynamicNutrientValues
{
    ObservableCollection<double?> DynamicNutrientValues { get; set; }
}
