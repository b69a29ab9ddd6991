/*
 * Observable list of CompareRecipeDimensionAnalysisRow objects; the parameterless constructor
 * starts it empty, and the other fills it from a sequence through the base AddRange.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;


namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe
{
    public class CompareRecipeDimensionAnalysisRowCollection : NorrorelObservableCollection<CompareRecipeDimensionAnalysisRow>
    {
        public CompareRecipeDimensionAnalysisRowCollection()
        {
        }

        public CompareRecipeDimensionAnalysisRowCollection(IEnumerable<CompareRecipeDimensionAnalysisRow> items)
        {
            AddRange(items);
        }
    }
}
