namespace Bestmix.Domain.Enums
{
	/// <summary>
	/// Members are numbered explicitly from 1, so the numbers may be stored; keep existing values
	/// when adding solvers.
	/// </summary>
	public enum SolverKind
	{
		Lpsolve = 1,
		Lindo = 2,
		Gurobi = 3,
		HiGHS = 4,
		Scip = 5
	}
}
