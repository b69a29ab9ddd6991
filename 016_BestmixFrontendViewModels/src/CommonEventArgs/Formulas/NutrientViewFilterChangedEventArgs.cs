/*
 * Event data holding the name of the nutrient view chosen in a filter.
 */
namespace Bestmix.Frontend.ViewModels.CommonEventArgs.Formulas;
public class NutrientViewFilterChangedEventArgs : EventArgs
{
    public string NutrientViewName { get; }

    public NutrientViewFilterChangedEventArgs(string nutrientViewName)
    {
        NutrientViewName = nutrientViewName;
    }
}
