namespace Bestmix.Optimization.Solvers
{
    /// <summary>
    /// Base constraint handle; solver-specific subclasses add their own data.
    /// </summary>
    public class SolverConstraint
    {
        public SolverConstraint()
        {
        }

        /// <summary>
        /// Constraint row for the current solver
        /// </summary>
        public int Row { get; set; }

        /// <summary>
        /// Row name, notes, relation, right-hand side and coefficients of a constraint that is
        /// built up before it is added to a matrix.
        /// </summary>
        public string Name { get; set; }

        public string Notes { get; set; }

        public Relation Relation { get; set; }

        public double TargetValue { get; set; }

        public VariablesWithCoefficients VariablesWithCoefficients { get; } = new VariablesWithCoefficients();
    }
}
