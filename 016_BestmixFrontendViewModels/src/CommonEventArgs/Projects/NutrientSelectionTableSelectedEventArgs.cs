/*
 * Event data carrying the nutrient selection table that was selected, stored as given and declared
 * non-nullable.
 */
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.CommonEventArgs.Projects;
public class NutrientSelectionTableSelectedEventArgs : EventArgs
{
    public NutrientSelectionTableSelectedEventArgs(Bestmix.Domain.ListObjects.ListNutrientSelectionTable nutrientSelectionTable)
    {
        NutrientSelectionTable = nutrientSelectionTable;
    }

    public Bestmix.Domain.ListObjects.ListNutrientSelectionTable NutrientSelectionTable { get; }
}
