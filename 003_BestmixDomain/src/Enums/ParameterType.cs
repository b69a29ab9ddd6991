namespace Bestmix.Domain.Enums;

/// <summary>
/// Null is 0; it names a member and is not a null reference.
/// </summary>
public enum ParameterType
{
	Null,
	Value,
	TargetValue,
	MinimumValue,
	MaximumValue,
	// Names the business layer uses for these members (aliases of the members above) and its further kinds.
	Exess = 5,
	VisualValue = 6,
	Target = TargetValue,
	Minimum = MinimumValue,
	Min = MinimumValue,
	Maximum = MaximumValue,
	Max = MaximumValue,
	Normal = Value,
	SetValue = Value,
}
