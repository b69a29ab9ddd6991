/*
 * Observable collection of deviation report rows, created either empty or filled at construction
 * by passing the given rows to AddRange.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Formulas.Deviation
{
    public class DeviationRecipeAnalysisRowCollection : NorrorelObservableCollection<DeviationRecipeAnalysisRow>
    {
        public DeviationRecipeAnalysisRowCollection()
        {
        }

        public DeviationRecipeAnalysisRowCollection(IEnumerable<DeviationRecipeAnalysisRow> items)
        {
            AddRange(items);
        }
    }
}
