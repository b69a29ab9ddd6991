/*
 * Pairs a unit system id with its parameter unit override.
 */
namespace Bestmix.Business.Helpers;

public class FormulaUnitOverride
{
    public required int UnitSystemId { get; init; }

    public required ParameterUnitOverride ParameterUnitOverride { get; init; }
}
