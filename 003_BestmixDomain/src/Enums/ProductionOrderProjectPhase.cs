namespace Bestmix.Domain.Enums;

/// <summary>
/// Phases in order: not initialized, ready for optimization, synced.
/// </summary>
public enum ProductionOrderProjectPhase
{
	DataNotInitialized,
	DataForOptimization,
	Synced,
	// Names the business layer uses for these members (aliases of the members above) and its further kinds.
	InverseCalculationInitialized = DataForOptimization,
	Simulation = DataForOptimization,
}
