/*
 * Field attribute giving a palette type and category; the parameterless constructor leaves both at
 * their enum defaults unless they are set as named arguments.
 */
using Norrorel.Framework.Enums;

namespace Norrorel.Framework.Attributes.ColorAttributes;

[AttributeUsage(AttributeTargets.Field)]
public class ColorPaletteAttribute : Attribute
{
    public NorrorelColorPaletteType Type { get; set; }
    
    public NorrorelColorPaletteCategory Category { get; set; }

    public ColorPaletteAttribute()
    {
    }

    public ColorPaletteAttribute(NorrorelColorPaletteType type, NorrorelColorPaletteCategory category)
    {
        Type = type;
        Category = category;
    }
}
