namespace Bestmix.Domain.Enums;

/// <summary>
/// Phases in order: not initialized, ready for optimization, synced.
/// </summary>
public enum ProductionOrderProjectPhase
{
	DataNotInitialized,
	DataForOptimization,
	Synced,
	// Names the business layer uses for the data-for-optimisation phase (aliases, not further phases).
	InverseCalculationInitialized = DataForOptimization,
	Simulation = DataForOptimization,
}
