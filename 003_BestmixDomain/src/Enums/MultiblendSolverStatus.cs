namespace Bestmix.Domain.Enums;

/// <summary>
/// Solver states from NotOptimized (0) to Optimized (3).
/// </summary>
public enum MultiblendSolverStatus
{
	NotOptimized,
	Rebuild,
	Restart,
	Optimized,
	// Names the business layer uses for these members (aliases of the members above) and its further kinds.
	Draft = Rebuild,
	SensitivityCalcNeeded = 5,
	SkipReoptimization = 6,
	Parametrics = 7,
	Optimization = 8,
	Singleblend = 9,
	Multiblend = 10,
	Idle = 11,
	Optimizing = 12,
	UseBaseValue = 13,
	SubOptimal = Rebuild,
	NoSolutionFound = 15,
	OptimizerStatusIsDirty = 16,
	Solved = Optimized,
	SolutionFound = Optimized,
	Success = Optimized,
	AfterOptimization = Optimized,
	NoOptimalSolutionYet = NotOptimized,
	NoStatus = NotOptimized,
}
