namespace Bestmix.Domain.Enums;

/// <summary>
/// Phases in order: out of sync, ready for optimization, solution.
/// </summary>
public enum FormulaProjectPhase
{
	DataNotInSync,
	DataForOptimization,
	Solution
}
