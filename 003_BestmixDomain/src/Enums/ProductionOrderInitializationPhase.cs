namespace Bestmix.Domain.Enums;

/// <summary>
/// Phases in increasing order, from 0 to 3.
/// </summary>
public enum ProductionOrderInitializationPhase
{
	NotInitialized,
	Optimization,
	Consumption,
	FullyInitialized,
	// Names the business layer uses for these members (aliases of the members above) and its further kinds.
	Analysis = 4,
	CalculateExtraConstraintValues = 5,
	CompositionState = 6,
	Initializing = 7,
	InverseCalculationInitialized = 8,
	MaterialTree = 9,
	Initialized = FullyInitialized,
	ConsumptionValuesCalculated = Consumption,
	OptimizationLoaded = Optimization,
}
