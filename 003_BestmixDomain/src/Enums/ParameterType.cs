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
	MaximumValue
}
