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
    }
}
