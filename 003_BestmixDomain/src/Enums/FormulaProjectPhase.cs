namespace Bestmix.Domain.Enums;

/// <summary>
/// Phases in order: out of sync, ready for optimization, solution.
/// </summary>
public enum FormulaProjectPhase
{
	DataNotInSync,
	DataForOptimization,
	Solution,
	// Names the business layer uses for these members (aliases of the members above) and its further kinds.
	OptimizeAddBlend = 3,
}
