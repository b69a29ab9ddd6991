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
		Scip = 5,
		// Names the business layer uses for these members (aliases of the members above) and its further kinds.
		CPLEX = 6,
		ORTools = 7,
		lpsolve = Lpsolve,
		LpSolve55 = Lpsolve,
		lindo = Lindo,
		gurobi = Gurobi,
		highs = HiGHS,
		scip = Scip,
		SCIP = Scip,
	}
}
