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
    // Styles the callers use that no member above means.
    Success = 4, Inherit = 5,
    // More names the callers use for the members above.
    Red = PrimaryRed, Danger = PrimaryRed,
    Cancel = Secondary, Default = Secondary, Standard = Secondary,
    Green = Success
}
