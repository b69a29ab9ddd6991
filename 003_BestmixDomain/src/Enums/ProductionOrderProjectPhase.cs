namespace Bestmix.Domain.Enums;

/// <summary>
/// Phases in order: not initialized, ready for optimization, synced.
/// </summary>
public enum ProductionOrderProjectPhase
{
	DataNotInitialized,
	DataForOptimization,
	Synced
}
