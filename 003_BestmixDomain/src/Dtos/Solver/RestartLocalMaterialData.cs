/*
 * Holds a factor fixed at construction, plus a solver variable and a ConstraintResponse that both
 * stay null until set from outside.
 */
using Bestmix.Optimization.Solvers;

namespace Bestmix.Domain.Dtos.Solver;

public class RestartLocalMaterialData
{
    public SolverVariable SolverVariable { get; set; }

    public ConstraintResponse ConstraintResponse { get; set; }

    public double Factor { get; }

    public RestartLocalMaterialData(double factor)
    {
        SolverVariable = null;
        ConstraintResponse = null;
        Factor = factor;
    }
}
