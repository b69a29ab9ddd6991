/*
 * Exposes the DevExpress predefined chart palettes for lookup by their serializable type name. The
 * static constructor scans the assembly that holds PredefinedPalette once, creates an instance of
 * each class derived from it, and stores them in PredefinedPalettes. The instance methods find a
 * palette by TypeNameSerializable and copy its colors into a color-edit CustomPalette, a list of
 * Colors, or a list of color strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Editors;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.Charting;

public class NorrorelChartPaletteHelper
{
    /// <summary>
    /// Public and settable, so replacing the list changes what every instance searches.
    /// </summary>
    public static List<PredefinedPalette> PredefinedPalettes { get; set; }

    static NorrorelChartPaletteHelper()
    {
        var paletteList = new List<PredefinedPalette>();

        // Specify criteria that a type must meet in order to be included in the return collection.
        Func<Type, bool> IsPublicAndInNameSpace = (Type myType) => 
            myType.IsClass &&
            myType.IsSubclassOf(typeof(PredefinedPalette));

        foreach (var palette in Assembly.GetAssembly(typeof(PredefinedPalette)).GetTypes().Where(IsPublicAndInNameSpace))
        {
            var paletteInstance = (PredefinedPalette)Activator.CreateInstance(palette);
            paletteList.Add(paletteInstance);
        }

        PredefinedPalettes = paletteList;
    }

    public CustomPalette GetColorEditCustomPaletteFromPredefined(string name, string label)
    {
        // The first palette with a matching name wins. No match returns null here, while
        // GetColorsForChartPalette returns an empty list for the same case.
        var palette = PredefinedPalettes.FirstOrDefault(p => p.TypeNameSerializable == name);
        if (palette == null)
        {
            return null;
        }

        var colors = new List<Color>();
        // Copies by index from 0 to Count - 1, keeping the palette's color order.
        for (var i = 0; i < palette.Count; i++)
        {
            colors.Add(palette[i]);
        }

        return new CustomPalette(label, colors);
    }

    public List<Color> GetColorsForChartPalette(string paletteName)
    {
        var colors = new List<Color>();
        var palette = PredefinedPalettes.FirstOrDefault(p => p.TypeNameSerializable == paletteName);
        if (palette != null)
        {
            for (var i = 0; i < palette.Count; i++)
            {
                colors.Add(palette[i]);
            }
        }
        return colors;
    }

    public List<string> GetColorNamesForChartPalette(string paletteName)
    {
        var colorNames = new List<string>();
        // Color.ToString gives the "#AARRGGBB" hex form, so opaque white becomes "#FFFFFFFF". An
        // unknown palette name yields an empty list.
        GetColorsForChartPalette(paletteName).ForEach(c => 
            { colorNames.Add(c.ToString()); });
        return colorNames;
    }

}
