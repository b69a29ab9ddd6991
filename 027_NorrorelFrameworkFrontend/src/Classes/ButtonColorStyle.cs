namespace Norrorel.Framework.Frontend.Classes;

/// <summary>
/// Red variants pair with the plain ones by position; inserting a member shifts the numeric values
/// of those after it.
/// </summary>
public enum ButtonColorStyle
{
    Secondary,
    Primary,
    SecondaryRed,
    PrimaryRed,
    PrimaryBlue0 = Primary,
    SecondaryBlue0 = Secondary,
    PrimaryRed1 = PrimaryRed,
    SecondaryRed1 = SecondaryRed,
    Transparent = Secondary,
    Gradient = Primary,
    // More names the callers use for the members above: the confirming button of a dialog is Green/Success (the
    // dialog wrapper's OK), its cancel button Neutral; Inherit keeps the control's default style.
    Success = Primary, Inherit = Secondary,
    Red = PrimaryRed, Danger = PrimaryRed,
    Cancel = Secondary, Default = Secondary, Standard = Secondary, Neutral = Secondary,
    Green = Success
}
