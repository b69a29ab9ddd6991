/*
 * Immutable ARGB color value that parses named or hex colors, makes copies with a different alpha,
 * and formats itself as an eight-digit hex string that FromHexValueOrName can read again.
 */
namespace Norrorel.Framework.Attributes.ColorAttributes;

public record ArgbColor(byte Alpha, byte Red, byte Green, byte Blue)
{
    public ArgbColor WithOpacity(double opacity)
    {
        // Scales the 0..1 range to a byte by truncation, so 0.5 gives 127.5 and then 127.
        return WithOpacity((byte)(opacity * 255));
    }

    public ArgbColor WithOpacity(byte opacity)
    {
        return this with { Alpha = opacity };
    }

    public static ArgbColor FromHexValueOrName(string hexValue)
    {
        // Blank input yields fully transparent black rather than an error, and names are tried
        // before hex, so "Red" never reaches the hex parser.
        if (string.IsNullOrWhiteSpace(hexValue))
            return new ArgbColor(0, 0, 0, 0);

        var color = System.Drawing.Color.FromName(hexValue);
        if (color.IsKnownColor)
        {
            return new ArgbColor(color.A, color.R, color.G, color.B);
        }
        
        if (hexValue.StartsWith("#")) 
            hexValue = hexValue.Substring(1);

        if (hexValue.Length != 6 && hexValue.Length != 8)
            throw new FormatException("Hex value must be in the format RRGGBB or AARRGGBB.");

        byte alpha = 255, red, green, blue;
        var index = 0;

        // Eight digits put alpha first, so "#80FF0000" gives alpha 128, red 255, green 0 and blue
        // 0; six digits keep alpha at 255.
        if (hexValue.Length == 8)
        {
            alpha = Convert.ToByte(hexValue.Substring(0, 2), 16);
            index = 2;
        }

        red = Convert.ToByte(hexValue.Substring(index, 2), 16);
        green = Convert.ToByte(hexValue.Substring(index + 2, 2), 16);
        blue = Convert.ToByte(hexValue.Substring(index + 4, 2), 16);

        return new ArgbColor(alpha, red, green, blue);
    }

    public string ToHexValue()
    {
        // Always writes alpha, in lowercase with a leading '#', so the output takes the
        // eight-digit path when parsed back.
        return $"#{Alpha:x2}{Red:x2}{Green:x2}{Blue:x2}";
    }
    
    public override string? ToString()
    {
        return ToHexValue();
    }
}
