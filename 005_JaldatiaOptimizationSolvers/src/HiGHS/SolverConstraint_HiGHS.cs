/*
 * Records a constraint's optional second HiGHS row (-1 means none) and the scale factor applied to
 * each row.
 */
namespace Bestmix.Optimization.Solvers.HiGHS
{
    class SolverConstraint_HiGHS : SolverConstraint
    {
        public SolverConstraint_HiGHS()
        {
            Row2 = -1;
        }

        public int Row2 { get; internal set; }

        public double ScaleFactor { get; internal set; }

        public double ScaleFactor2 { get; internal set; }
    }
}
