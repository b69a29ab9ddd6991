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
}
