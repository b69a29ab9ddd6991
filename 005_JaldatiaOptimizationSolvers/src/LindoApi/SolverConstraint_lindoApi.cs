/*
 * Constraint record extended with a slack column index and a second row number.
 */
namespace Bestmix.Optimization.Solvers.LindoApi
{
	internal class SolverConstraint_lindoApi : SolverConstraint
	{
		public int SlackColumn { get; set; }
		public int Row2 {get; internal set;}
	}
}
