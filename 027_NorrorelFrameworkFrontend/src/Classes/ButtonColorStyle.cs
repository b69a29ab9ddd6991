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
    Gradient = Primary
}
