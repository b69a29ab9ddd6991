namespace Bestmix.Domain.Enums;

/// <summary>
/// Default shares the value 2 with EqualRatios, so a value of 2 can show under either name.
/// </summary>
public enum BlendOptimizationMethod
{
	EqualAmounts = 1,
	EqualRatios,
	Default = 2
}
