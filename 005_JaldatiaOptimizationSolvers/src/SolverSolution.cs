/*
 * Abstract base for the result of a solve: derived classes report status and objective value, load
 * solutions, and give per-variable and per-constraint values and sensitivity figures. The solver
 * is fixed at construction and exposed read-only.
 */
namespace Bestmix.Optimization.Solvers
{
    public abstract class SolverSolution
    {
        public SolverSolution(ISolver solver)
        {
            Solver = solver;
        }

        public abstract SolverStatus Status { get; }

        public abstract double ObjectiveValue();
        public ISolver Solver { get; private set; }
        public abstract void LoadSolution();
        /// <summary>
        /// Takes a solution index and returns an int; what both mean is set by each implementation.
        /// </summary>
        public abstract int LoadSolution(int solutionNumber);
        public abstract double VariableValue(SolverVariable solverVariable);
        public abstract void LoadSensitivity();
        /// <summary>
        /// Sensitivity results are nullable, so an implementation can return null where it has no
        /// figure.
        /// </summary>
        public abstract double? VariableLower(SolverVariable solverVariable);
        public abstract double? VariableUpper(SolverVariable solverVariable);
        public abstract double? VariableFromValue(SolverVariable solverVariable);
        public abstract double? VariableDual(SolverVariable solverVariable);
        public abstract double? VariableDualFrom(SolverVariable solverVariable);
        public abstract double? VariableDualTill(SolverVariable solverVariable);
        public abstract double? ConstraintDual(SolverConstraint solverConstraint);
        public abstract double? ConstraintDualFrom(SolverConstraint solverConstraint);
        public abstract double? ConstraintDualTill(SolverConstraint solverConstraint);
    }
}
