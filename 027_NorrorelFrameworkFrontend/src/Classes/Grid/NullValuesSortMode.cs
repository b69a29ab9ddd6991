namespace Norrorel.Framework.Frontend.Classes.Grid;

/// <summary>
/// Null placement is fixed regardless of sort direction.
/// </summary>
public enum NullValuesSortMode
{
    AlwaysOnTop,
    AlwaysOnBottom,
}
