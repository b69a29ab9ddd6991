/*
 * Immutable pairing of a variable with nullable minimum and maximum values; building one leaves
 * the variable's own bounds unchanged.
 */
namespace Bestmix.Optimization.Solvers
{
    public class SolverVariableBound
    {
        public SolverVariable SolverVariable { get; }

        public double? Minimum { get; }

        public double? Maximum { get; }

        public SolverVariableBound(SolverVariable solverVariable, double? minimum, double? maximum)
        {
            SolverVariable = solverVariable;
            Minimum = minimum;
            Maximum = maximum;
        }
    }
}
