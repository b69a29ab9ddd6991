namespace Bestmix.Domain.Enums;

/// <summary>
/// Implicit values starting with Standard at 0.
/// </summary>
public enum OptimizationType
{
	Standard,
	Root,
	CostConstraints,
	EvaluationConstraints
}
