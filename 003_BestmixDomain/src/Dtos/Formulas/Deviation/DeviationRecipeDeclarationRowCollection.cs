/*
 * An observable collection of deviation declaration rows; the second constructor fills it from any
 * sequence through AddRange, and FindAllParents searches it by key.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Formulas.Deviation
{
    public class DeviationRecipeDeclarationRowCollection : NorrorelObservableCollection<DeviationRecipeDeclarationRow>
    {
        public DeviationRecipeDeclarationRowCollection()
        {
        }

        public DeviationRecipeDeclarationRowCollection(IEnumerable<DeviationRecipeDeclarationRow> items)
        {
            AddRange(items);
        }
    }
}
