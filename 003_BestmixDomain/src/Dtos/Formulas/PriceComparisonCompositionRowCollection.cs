/*
 * Observable collection of PriceComparisonCompositionRow items that adds no members of its own.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class PriceComparisonCompositionRowCollection : NorrorelObservableCollection<PriceComparisonCompositionRow>
    {
        public PriceComparisonCompositionRowCollection()
        {
        }
    }
}
