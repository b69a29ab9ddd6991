/*
 * Event data holding the formula nutrient value types chosen in a filter; the constructor stores
 * the given list reference as is.
 */
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.CommonEventArgs.Formulas;
public class NutrientValueTypeFilterChangedEventArgs : EventArgs
{
    public List<BestmixFormulaNutrientValueType> SelectedNutrientValueTypes { get; }

    public NutrientValueTypeFilterChangedEventArgs(List<BestmixFormulaNutrientValueType> selectedNutrientValueTypes)
    {
        SelectedNutrientValueTypes = selectedNutrientValueTypes;
    }
}
