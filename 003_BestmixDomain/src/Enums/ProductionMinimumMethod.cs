namespace Bestmix.Domain.Enums;

/// <summary>
/// Default shares the value 1 with BinaryVariables; FirstRelaxedIntegerThenFixed is 4.
/// </summary>
public enum ProductionMinimumMethod
{
	BinaryVariables = 1,
	Default = 1,
	FirstRelaxedIntegerThenFixed = 4,
	// Names the business layer uses for these members (aliases of the members above) and its further kinds.
	MethodPreSolve = 5,
}
