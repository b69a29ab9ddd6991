/*
 * Describes how a button bar is drawn, as a display mode and a glyph size, raises a change
 * notification for each, and offers two ready-made presets.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Enums.ButtonBar;

namespace Norrorel.Framework.Frontend.Classes;

public class NorrorelButtonBarStyle : OverwritableObject
{
    private ButtonBarDisplayMode displayMode;
    private ButtonBarGlyphSize glyphSize;

    public ButtonBarDisplayMode DisplayMode
    {
        get => displayMode;
        set
        {
            // Assigning the current value returns early, so listeners hear only real changes.
            if (displayMode == value) return;
            displayMode = value;
            NotifyOfPropertyChange(() => DisplayMode);
        }
    }

    public ButtonBarGlyphSize GlyphSize
    {
        get => glyphSize;
        set
        {
            if (glyphSize == value) return;
            glyphSize = value; 
            NotifyOfPropertyChange(() => GlyphSize);
        }
    }

    /// <summary>
    /// Small and Large are single shared instances; setting a property on one changes it for every
    /// user of that preset.
    /// </summary>
    public static NorrorelButtonBarStyle Small { get; } = new()
    {
        DisplayMode = ButtonBarDisplayMode.Glyph,
        GlyphSize = ButtonBarGlyphSize.Small
    };

    public static NorrorelButtonBarStyle Large { get; } = new()
    {
        DisplayMode = ButtonBarDisplayMode.GlyphAndText,
        GlyphSize = ButtonBarGlyphSize.Large
    };


}
