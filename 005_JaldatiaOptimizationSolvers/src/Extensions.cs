/*
 * Extension helpers: weighted sums of variables as a SolverTerm, and reduction of strings to
 * ASCII.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Bestmix.Optimization.Solvers
{
    internal static class Extensions
    {
        public static SolverTerm SumWithFactor(this IEnumerable<SolverVariable> descision, Func<SolverVariable, double> resolveFactor)
        {
            // Seeded with a constant 0 term, so an empty sequence yields that term; e.g. x, y with
            // factors 2, 3 give 0 + 2x + 3y.
            return descision.Aggregate((SolverTerm)0.0, (current, d) => current + d * resolveFactor(d));
        }

        public static SolverTerm Sum(this IEnumerable<SolverVariable> descision)
        {
            return SumWithFactor(descision, (d) => 1);
        }

        internal static string ToAnsi(this string s)
        {
            // The round trip through ASCII replaces each non-ASCII character with '?'.
            return Encoding.ASCII.GetString(Encoding.ASCII.GetBytes(s));
        }
    }
}
