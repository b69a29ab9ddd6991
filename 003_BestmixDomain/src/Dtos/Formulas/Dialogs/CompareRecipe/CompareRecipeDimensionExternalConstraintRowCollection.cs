/*
 * Observable collection of external constraint rows for the recipe comparison, which can be filled
 * when it is constructed.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;

public class CompareRecipeDimensionExternalConstraintRowCollection : NorrorelObservableCollection<
    CompareRecipeDimensionExternalConstraintRow>
{
    public CompareRecipeDimensionExternalConstraintRowCollection() { }

    /// <summary>
    /// Starts the collection with the given rows through AddRange.
    /// </summary>
    public CompareRecipeDimensionExternalConstraintRowCollection(
        IEnumerable<CompareRecipeDimensionExternalConstraintRow> items) => AddRange(items);
}
