namespace Norrorel.Framework.Frontend.Classes.Grid;

/// <summary>
/// Null placement is fixed regardless of sort direction.
/// </summary>
public enum NullValuesSortMode
{
    AlwaysOnTop,
    AlwaysOnBottom,
    // Other names the callers use for the members above.
    Smaller = AlwaysOnTop, NullValuesFirst = AlwaysOnTop,
    Larger = AlwaysOnBottom, AlwaysLast = AlwaysOnBottom
}
