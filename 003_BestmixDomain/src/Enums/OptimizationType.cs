namespace Bestmix.Domain.Enums;

/// <summary>
/// Implicit values starting with Standard at 0.
/// </summary>
public enum OptimizationType
{
	Standard,
	Root,
	CostConstraints,
	EvaluationConstraints,
	// Names the business layer uses for these members (aliases of the members above) and its further kinds.
	Diet = 4,
	ProductionOrder = 5,
	NutrientMinimalRoots = Root,
	ConstraintSatisfaction = EvaluationConstraints,
}
