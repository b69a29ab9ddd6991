namespace Norrorel.Framework.Attributes.ColorAttributes;

/// <summary>
/// Lets a color be declared inline on a member, as raw channels, hex text or a color name.
/// </summary>
public class ArgbColorAttribute : Attribute
{
    public ArgbColor ArgbColor { get; set; } = null!;

    public ArgbColorAttribute(byte alpha, byte r, byte g, byte b)
    {
        ArgbColor = new ArgbColor(alpha, r, g, b);
    }

    /// <summary>
    /// Three-channel form is always fully opaque, alpha 255.
    /// </summary>
    public ArgbColorAttribute(byte r, byte g, byte b)
    {
        ArgbColor = new ArgbColor(255, r, g, b);
    }

    ///<summary>Supported formats: RRGGBB or AARRGGBB, with or without leading #, or a named color (e.g. Red, Blue, etc.)</summary>
    public ArgbColorAttribute(string hexValue)
    {
        ArgbColor = ArgbColor.FromHexValueOrName(hexValue);
    }
}
