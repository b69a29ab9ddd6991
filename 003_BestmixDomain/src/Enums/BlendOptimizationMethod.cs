namespace Bestmix.Domain.Enums;

/// <summary>
/// Default shares the value 2 with EqualRatios, so a value of 2 can show under either name.
/// </summary>
public enum BlendOptimizationMethod
{
	EqualAmounts = 1,
	EqualRatios,
	Default = 2,
	// Names the business layer uses for these members (aliases of the members above) and its further kinds.
	Indicator = 3,
	FixedCompositionScaled = 4,
	Square = 5,
	Linear = 6,
	None = 0,
}
