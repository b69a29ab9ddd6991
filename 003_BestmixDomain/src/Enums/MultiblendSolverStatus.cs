namespace Bestmix.Domain.Enums;

/// <summary>
/// Solver states from NotOptimized (0) to Optimized (3).
/// </summary>
public enum MultiblendSolverStatus
{
	NotOptimized,
	Rebuild,
	Restart,
	Optimized
}
