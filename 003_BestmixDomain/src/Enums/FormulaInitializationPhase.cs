namespace Bestmix.Domain.Enums;

/// <summary>
/// Phases in increasing order, from NotInitialized (0) to FullyInitialized (3).
/// </summary>
public enum FormulaInitializationPhase
{
    NotInitialized,
    Optimization,
    Consumption,
    FullyInitialized
}
