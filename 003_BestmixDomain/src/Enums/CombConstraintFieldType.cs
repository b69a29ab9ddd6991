namespace Bestmix.Domain.Enums;

/// <summary>
/// Byte values from 0 to 4; Empty is 0.
/// </summary>
public enum CombConstraintFieldType: byte
{
    Empty = 0,
    MaterialValue= 1,
    Minimum = 2,
    Maximum = 3,
    NumberUsed = 4,
    // Names the business layer uses for these members (aliases of the members above) and its further kinds.
    InternalConstraintUsage = 5,
}
