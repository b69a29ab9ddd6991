/*
 * Text styles for display, plus helpers that build a field name from a color: GetByColorName
 * prefixes 'Color', and GetByBackgroundName prefixes 'RoundedBackground' or 'Background' before
 * passing the name to GetByName.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.NorrorelEnums;

public class NorrorelTextStyle : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("None")]
    public static NorrorelTextStyle None;

    [DefaultTranslation("Bold")]
    public static NorrorelTextStyle Bold;

    [DefaultTranslation("Italic")]
    public static NorrorelTextStyle Italic;

    [DefaultTranslation("Underline")]
    public static NorrorelTextStyle Underline;

    [DefaultTranslation("Color green")]
    public static NorrorelTextStyle ColorGreen;

    [DefaultTranslation("Color gray")]
    public static NorrorelTextStyle ColorGray;

    [DefaultTranslation("Color white")]
    public static NorrorelTextStyle ColorWhite;

    [DefaultTranslation("Rounded background red")]
    public static NorrorelTextStyle RoundedBackgroundRed;

    [DefaultTranslation("Rounded background yellow")]
    public static NorrorelTextStyle RoundedBackgroundYellow;

    /// <summary>
    /// Example: 'Green' becomes 'ColorGreen' and returns ColorGreen.
    /// </summary>
    public static NorrorelTextStyle GetByColorName(string colorName)
    {
        return GetByName("Color" + colorName);
    }

    /// <summary>
    /// Example: ('Red', true) looks up 'RoundedBackgroundRed'; with rounded false the name is
    /// 'BackgroundRed', and no field by that name is declared in this class.
    /// </summary>
    public static NorrorelTextStyle GetByBackgroundName(string colorName, bool rounded)
    {
        return GetByName(rounded ? "RoundedBackground" + colorName : "Background" + colorName);
    }

    public static NorrorelTextStyle GetByName(string name)
    {
        return GetByName<NorrorelTextStyle>(name);
    }

    public static List<NorrorelTextStyle> GetAll()
    {
        return GetAll<NorrorelTextStyle>();
    }

    public NorrorelTranslateToken TranslateToken { get; set; }
}
