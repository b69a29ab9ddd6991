namespace Bestmix.Domain.Dtos.Formulas;

/// <summary>
/// Stored as a byte, so values must stay within 0..255.
/// </summary>
public enum FoodAnalysisType : byte
{
    Default = 0,
    Ingoing = 1,
    // Names the business layer uses for these members (aliases of the members above) and its further kinds.
    full = Default,
    ingoing = Ingoing,
}
