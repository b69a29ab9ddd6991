using System;

namespace Bestmix.Optimization.Solvers.scip
{
    /// <summary>
    /// Mixin Constraint Structure
    /// </summary>
    internal class SolverConstraint_scip : SolverConstraint
    {
        /// <summary>
        /// Constraint instance of this constraint
        /// </summary>
        public IntPtr Cons;

        /// <summary>
        /// Constraint instance of the second part of this constraint
        /// <remarks>
        ///  (allow to define quadratic programming equation with an equality constraint equal to  (Expr1e + Expr2e = Value), but with non linear constraint)
        /// </remarks>
        /// </summary>
        public IntPtr Cons2;

        /// <summary>
        /// Indicate wheter it's a linear or not linear equation
        /// </summary>
        public bool NonLinear { get; internal set; }

        /// <summary>
        /// Constraint row for the current solver
        /// </summary>
        public int Row2 { get; internal set; }

        /// <summary>
        /// Scale factor for the constraint row
        /// </summary>
        public double ScaleFactor { get; internal set; }

        /// <summary>
        /// Scale factor for the second constraint row
        /// </summary>
        public double ScaleFactor2 { get; internal set; }
    }
}
