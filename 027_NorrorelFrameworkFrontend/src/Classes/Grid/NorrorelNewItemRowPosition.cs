namespace Norrorel.Framework.Frontend.Classes.Grid;

/// <summary>
/// None is the zero value, so by default no new-item row is shown.
/// </summary>
public enum NorrorelNewItemRowPosition
{
    None,
    Top,
    Bottom,
    // Other names the callers use for the members above.
    OnTop = Top
}
