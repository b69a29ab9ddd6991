/*
 * Event data for a change of the selected multiblend nutrient selection table, with both values;
 * the old one may be null, the new one is declared non-nullable.
 */
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.CommonEventArgs.Projects;
public class MultiblendNutrientSelectionTableSelectedEventArgs : EventArgs
{
    public MultiblendNutrientSelectionTableSelectedEventArgs(Bestmix.Domain.ListObjects.ListNutrientSelectionTable? oldValue, Bestmix.Domain.ListObjects.ListNutrientSelectionTable newValue)
    {
        OldValue = oldValue;
        NewValue = newValue;
    }

    public Bestmix.Domain.ListObjects.ListNutrientSelectionTable? OldValue { get; }
    public Bestmix.Domain.ListObjects.ListNutrientSelectionTable  NewValue { get; }

}
