/*
 * Pairs an enzyme inclusion rate, fixed at construction, with three solver variables that start
 * null and are set afterwards. SolverColumn keeps a list of these.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Optimization.Solvers;

namespace Bestmix.Domain.Dtos.Solver;

public class PhytaseColumn
{
    public EnzymeInclusionRate EnzymeInclusionRate { get; private set; }
    public SolverVariable StepSolverVariable { get; set; }
    public SolverVariable StepBinSolverVariable { get; set; }
    public SolverVariable StepBinTotalSolverVariable { get; set; }

    public PhytaseColumn(EnzymeInclusionRate enzymeInclusionRate)
    {
        EnzymeInclusionRate = enzymeInclusionRate;
    }
}
