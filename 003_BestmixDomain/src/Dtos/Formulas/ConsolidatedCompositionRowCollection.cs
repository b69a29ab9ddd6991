/*
 * Defines an observable collection type for consolidated composition rows, with no members of its
 * own.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class ConsolidatedCompositionRowCollection : NorrorelObservableCollection<ConsolidatedCompositionRow>
    {
    }
}
