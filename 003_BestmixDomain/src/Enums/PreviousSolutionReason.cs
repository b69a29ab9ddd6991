namespace Bestmix.Domain.Enums;

/// <summary>
/// Optimization is 0 and Forecast is 1.
/// </summary>
public enum PreviousSolutionReason
{
	Optimization,
	Forecast,
	// Names the business layer uses for these members (aliases of the members above) and its further kinds.
	None = 2,
}
