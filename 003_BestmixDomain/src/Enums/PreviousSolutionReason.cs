namespace Bestmix.Domain.Enums;

/// <summary>
/// Optimization is 0 and Forecast is 1.
/// </summary>
public enum PreviousSolutionReason
{
	Optimization,
	Forecast
}
