/*
 * Observable collection type for CompareRecipeExternalConstraintRow items, with an empty
 * constructor and one that seeds the collection from a sequence through the base class's AddRange.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;

public class CompareRecipeExternalConstraintRowCollection : NorrorelObservableCollection<CompareRecipeExternalConstraintRow>
{
    public CompareRecipeExternalConstraintRowCollection()
    {
    }

    public CompareRecipeExternalConstraintRowCollection(IEnumerable<CompareRecipeExternalConstraintRow> items)
    {
        AddRange(items);
    }
}
