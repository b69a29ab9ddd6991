/*
 * Defines a collection type for dimension overview rows that inherits all its behaviour from the
 * observable base and adds only an empty constructor.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;

public class CompareRecipeDimensionOverviewRowCollection : NorrorelObservableCollection<CompareRecipeDimensionOverviewRow>
{
    public CompareRecipeDimensionOverviewRowCollection()
    {
    }
}
