/*
 * Observable collection of composition rows; the second constructor fills it from an existing
 * sequence through AddRange.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Frontend.ViewModels.Dtos.Formulas
{
    public class CompositionRowCollection : NorrorelObservableCollection<CompositionRow>
    {
        public CompositionRowCollection()
        {
        }

        public CompositionRowCollection(IEnumerable<CompositionRow> items)
        {
            AddRange(items);
        }
    }
}
