/*
 * Observable collection of optimisation result rows; it adds no members of its own.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Projects
{
    public class FormulaProjectOptimizeResultRowCollection
        : NorrorelObservableCollection<FormulaProjectOptimizeResultRow>
    {
    }
}
