/*
 * Markup tokens for a small rich-text format: paired start and end tags for bold, italic,
 * underline, colours and rounded backgrounds, a self-closing word-break tag, and the bare tag
 * names.
 */
namespace Norrorel.Framework.Utilities;

public static class RichTextConstants
{
    public const string FormatIdentifier = "#";
    public const string WordBreakIdentifier = "~";
    public const string StartConfigurable = "<f>";
    public const string EndConfigurable = "</f>";

    public const string StartBold = "<b>";
    public const string EndBold = "</b>";

    public const string StartItalic = "<i>";
    public const string EndItalic = "</i>";

    public const string StartUnderline = "<u>";
    public const string EndUnderline = "</u>";

    public const string StartColorGray = "<color name=\"Grey\">";
    /// <summary>
    /// All colour end tags are "&lt;/color&gt;" and both background end tags are "&lt;/bg&gt;", so
    /// an end tag alone does not tell which colour or background was opened.
    /// </summary>
    public const string EndColorGray = "</color>";

    public const string StartColorWhite = "<color name=\"White\">";
    public const string EndColorWhite = "</color>";

    public const string StartRoundedBackgroundRed = "<bg name=\"Red\" rounded=\"true\">";
    public const string EndRoundedBackgroundRed = "</bg>";

    public const string StartRoundedBackgroundYellow = "<bg name=\"Yellow\" rounded=\"true\">";
    public const string EndRoundedBackgroundYellow = "</bg>";

    public const string WordBreak = "<bw/>";
    
    /// <summary>
    /// This is the Unicode soft hyphen U+00AD, an invisible optional break point that is shown as a
    /// hyphen only where a line actually breaks.
    /// </summary>
    public const string SoftHyphen = "\u00AD"; 
    public const string EscapeStyleIdentifiers = "\\";

    public const string BoldTagName = "b";
    public const string ItalicTagName = "i";
    public const string UnderlineTagName = "u";
    public const string WordBreakTagName = "bw";
    public const string ColorTagName = "color";
    public const string BackgroundTagName = "bg";
}
