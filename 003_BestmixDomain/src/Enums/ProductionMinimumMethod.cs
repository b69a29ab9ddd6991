namespace Bestmix.Domain.Enums;

/// <summary>
/// Default shares the value 1 with BinaryVariables; FirstRelaxedIntegerThenFixed is 4.
/// </summary>
public enum ProductionMinimumMethod
{
	BinaryVariables = 1,
	Default = 1,
	FirstRelaxedIntegerThenFixed = 4
}
