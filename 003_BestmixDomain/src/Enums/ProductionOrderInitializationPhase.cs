namespace Bestmix.Domain.Enums;

/// <summary>
/// Phases in increasing order, from 0 to 3.
/// </summary>
public enum ProductionOrderInitializationPhase
{
	NotInitialized,
	Optimization,
	Consumption,
	FullyInitialized
}
