/*
 * Extension helpers for strings and System.Drawing.Color: ToArgbColor and ToNorrorelColor reuse
 * ArgbColor's lenient parser, while FromHexArgb and ToHexArgb convert strictly between eight-digit
 * AARRGGBB text and Color.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.Attributes.ColorAttributes;

public static class ColorExtensions
{
    public static ArgbColor ToArgbColor(this string hexValue)
    {
        return ArgbColor.FromHexValueOrName(hexValue);
    }
    
    public static NorrorelColor ToNorrorelColor(this string hexValue)
    {
        return new NorrorelColor(ToArgbColor(hexValue));
    }

    /// <summary>
    /// Stricter than ArgbColor.FromHexValueOrName: it accepts no names and no six-digit form, blank
    /// input throws instead of returning transparent, and surrounding whitespace is trimmed first.
    /// </summary>
    public static System.Drawing.Color FromHexArgb(this string hex)
    {
        if (string.IsNullOrWhiteSpace(hex))
            throw new ArgumentException("Hex string cannot be null or empty.", nameof(hex));

        // Normalize: remove leading '#' if present
        hex = hex.Trim();
        if (hex.StartsWith("#"))
            hex = hex.Substring(1);

        // Expect exactly 8 hex chars: AARRGGBB
        if (hex.Length != 8)
            throw new FormatException("Expected format #AARRGGBB (8 hex digits after '#').");

        // Parse each byte
        int alpha = Int32.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
        int red   = Int32.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
        int green = Int32.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
        int blue  = Int32.Parse(hex.Substring(6, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);

        // Each component comes from two hex digits, so it always lies in 0..255 as FromArgb
        // requires.
        return System.Drawing.Color.FromArgb(alpha, red, green, blue);
    }
    
    public static string ToHexArgb(this System.Drawing.Color color)
    {
        // Note: Color.ToArgb() returns a 32-bit integer in the form AARRGGBB
        return color.ToArgb().ToString("X8");
    }
}
