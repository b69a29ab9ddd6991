namespace Norrorel.Framework.Frontend.Classes.Grid;

/// <summary>
/// Keep the order in step with NorrorelFormFieldContentAlignment if values are converted between
/// them by number.
/// </summary>
public enum NorrorelGridFieldAlignment
{
    Left,
    Center,
    Right,
    Stretch,
    // Other names the callers use for the members above.
    Far = Right, End = Right
}
