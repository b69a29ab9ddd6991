namespace Norrorel.Framework.Attributes.ColorAttributes;

/// <summary>
/// Marks an enum member with one or more color names.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class ColorNamesAttribute : Attribute
{
    //
    // Summary:
    //     Gets or sets a List<string> containing the names of the colors associated with
    //     this enum member.
    public List<string> ColorNames { get; set; } 

    //
    // Summary:
    //     Initializes an instance of the ColorNamesAttribute class.
    public ColorNamesAttribute()
    {
    }

    //
    // Summary:
    //     Initializes an instance of the ColorNamesAttribute class, using the
    //     associated color names.
    //
    // Parameters:
    //   colorNames:
    //     The names of the colors associated with this enum member.
    public ColorNamesAttribute(params string[] colorNames)
    {
        // Calling with no arguments gives an empty list; the parameterless constructor leaves the
        // list null.
        ColorNames = colorNames.ToList();
    }
}
