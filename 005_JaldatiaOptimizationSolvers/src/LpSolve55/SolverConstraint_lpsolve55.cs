/*
 * Adds a second lp_solve row number to a constraint; zero means one row.
 */
namespace Bestmix.Optimization.Solvers.LpSolve55
{
    internal class SolverConstraint_lpsolve55 : SolverConstraint
    {
        public int Row2 { get; internal set; }
    }
}
