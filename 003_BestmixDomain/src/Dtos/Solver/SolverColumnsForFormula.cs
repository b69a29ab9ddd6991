/*
 * Groups one formula's solver columns with a minimum occurrence count; every property is settable.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Solver;

public class SolverColumnsForFormula
{
    public NorrorelTypedId FormulaTypedId { get; set; }
    public List<SolverColumn> SolverColumns { get; set; }
    public int MinimumNumberOfOccurrences { get; set; }
}
