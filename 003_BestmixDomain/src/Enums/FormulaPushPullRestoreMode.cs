namespace Bestmix.Domain.Enums;

/// <summary>
/// None is last here (3), unlike in FormulaPushPullMode.
/// </summary>
public enum FormulaPushPullRestoreMode
{
	RestoreLimits,
	RestoreMinMax,
	RestoreMinMaxGuaranteed,
	None,
	// Names the business layer uses for these members (aliases of the members above) and its further kinds.
	Amounts = 4,
	Minimum = 5,
	Bound = 6,
	TakeLowerThanBoth = 7,
	PushMinMax = 8,
	Target = 9,
	Combination = 10,
	AdditionalMaterial = 11,
	Limits = RestoreLimits,
	Limit = RestoreLimits,
	MinMax = RestoreMinMax,
	MinMaxGuaranteed = RestoreMinMaxGuaranteed,
	Min_Max = RestoreMinMax,
	Upper_Lower = RestoreLimits,
	LowerUpperLimit = RestoreLimits,
	Guaranteed = RestoreMinMaxGuaranteed,
	// The names the deviation rows give RestoreLimits.
	RestoreLowerUpperLimit = RestoreLimits,
	RestoreLowerUpper = RestoreLimits,
	RestoreUpperLower = RestoreLimits,
}
