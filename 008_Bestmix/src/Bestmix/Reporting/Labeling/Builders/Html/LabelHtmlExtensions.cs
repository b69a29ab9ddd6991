/*
 * String extensions that post-process label HTML by plain text replacement, with no parsing. They
 * strip body, paragraph, pre and break tags, turn tildes into soft hyphens, and wrap text in
 * style, alignment, pre and table-cell styling. Each method returns a new string, so calls can be
 * chained.
 */
using Bestmix.Domain.Blobs.Labels;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;

namespace Bestmix.Reporting.Labeling.Builders.Html;

public static class LabelHtmlExtensions {


    /// <summary>
    /// Null or whitespace input is returned unchanged. Each closing paragraph becomes a span plus a
    /// line break, and the last break is then cut off, so "&lt;body&gt;&lt;p
    /// class='a'&gt;x&lt;/p&gt;&lt;/body&gt;" becomes "&lt;span class='a'&gt;x&lt;/span&gt;".
    /// </summary>
    public static string RemoveBodyAndParagraphsAndPre(this string html, bool removePreTags=false)
    {
        if (string.IsNullOrWhiteSpace(html))
            return html;

        string returnString = html.Trim();
        returnString = returnString.Replace("<body>", string.Empty);
        returnString = returnString.Replace("</body>", string.Empty);
        returnString = returnString.Trim();

        // Only opening tags followed by a space, meaning tags with attributes, are matched here.
        returnString = returnString.Replace("<p ", "<span ");
        returnString = returnString.Replace("</p>", "</span><br/>");

        if (removePreTags)
        {
            returnString = returnString.Replace("<pre>", string.Empty);
            returnString = returnString.Replace("</pre>", string.Empty);
        }

        returnString = returnString.Trim();
        // The number 5 is the length of "<br/>", so exactly one trailing break is removed.
        if (returnString.EndsWith("<br/>"))
            returnString = returnString.Remove(returnString.Length - 5);

        return returnString;
    }

    /// <summary>
    /// Removes only the "&lt;br&gt;" and "&lt;/br&gt;" spellings and the body tags; "&lt;br/&gt;"
    /// is left in place.
    /// </summary>
    public static string RemoveBreaks(this string html)
    {
        if (string.IsNullOrWhiteSpace(html))
            return html;

        string returnString = html.Trim();
        returnString = returnString.Replace("<br>", string.Empty);
        returnString = returnString.Replace("</br>", string.Empty);
        returnString = returnString.Trim();

        returnString = returnString.Replace("<body>", string.Empty);
        returnString = returnString.Replace("</body>", string.Empty);
        returnString = returnString.Trim();

        return returnString;
    }

    /// <summary>
    /// A tilde marks a place where the word may break; it becomes the HTML soft hyphen entity.
    /// </summary>
    public static string ApplySoftHyphens(this string html)
    {
        return html.Replace("~", "&shy;");
    }

    /// <summary>
    /// Wraps the text in bold, then italic, then underline tags, then an outer span. Bold plus
    /// italic gives "&lt;span ...&gt;&lt;i&gt;&lt;b&gt;x&lt;/b&gt;&lt;/i&gt;&lt;/span&gt;". The
    /// font size is written in points.
    /// </summary>
    public static string ApplyStyle(this string html, LabelStyle style)
    {
        var textColor = style.FontColor.ToHtmlStyleColor();
        var backColor = style.BackColor.ToHtmlStyleColor();


        string innerText = html;

        if (style.IsBold)
            innerText = "<b>" + innerText + "</b>";

        if (style.IsItalic)
            innerText = "<i>" + innerText + "</i>";

        if (style.IsUnderline)
            innerText = "<u>" + innerText + "</u>";

        innerText=
            $"<span style=\"font-family:{style.Font.FontName};font-size:{style.FontSize}pt;color:{textColor};background-color:{backColor};\">{innerText}</span>";

        return innerText;
    }

    public static string ApplyAlignment(this string html, NorrorelAlignment alignment)
    {
        string result = html;

        // Left alignment, and any value not listed here, returns the input unchanged.
        if (alignment == NorrorelAlignment.Center)
            result = "<center>" + html + "</center>";
        else if (alignment == NorrorelAlignment.Right)
            result = "<div style=\"text-align:right\">" + html + "</div>";
        else if (alignment == NorrorelAlignment.Justify)
            result = "<div style=\"text-align:justify\">" + html + "</div>";

        return result;
    }

    public static string ApplyPreTags(this string html)
    {
        string result = "<pre>" + html + "</pre>";
        return result;
    }

    /// <summary>
    /// Adds an inline style to every th and td tag so header and body cells get their own colours
    /// and font settings.
    /// </summary>
    public static string ApplyStyleHeaderTable(this string html, LabelStyle bodyStyle, LabelStyle headerStyle)
    {
        string result = html;

        string headerTag = "<th style=\"";
        headerTag += "color:" + headerStyle.FontColor.ToHtmlStyleColor() + "; ";
        headerTag += "background-color:" + headerStyle.BackColor.ToHtmlStyleColor() + "; ";

        // Header cells are bold by default in HTML, so only a non-bold header style needs to write
        // font-weight normal.
        if (!headerStyle.IsBold)
            headerTag += "font-weight:normal; ";
        if (headerStyle.IsItalic)
            headerTag += "font-style:italic; ";
        if (headerStyle.IsUnderline)
            headerTag += "text-decoration:underline; ";
        headerTag += "\"";

        // Both forms are handled: "<th " with attributes keeps them after the style, and a bare
        // "<th>" is closed directly.
        result = result.Replace("<th ", headerTag + " ").Replace("<th>", headerTag + ">");


        string bodyTag = "<td style=\"";
        bodyTag += "color:" + bodyStyle.FontColor.ToHtmlStyleColor() + "; ";
        bodyTag += "background-color:" + bodyStyle.BackColor.ToHtmlStyleColor() + "; ";

        if (bodyStyle.IsBold)
            bodyTag += "font-weight:bold; ";
        if (bodyStyle.IsItalic)
            bodyTag += "font-style:italic; ";
        if(bodyStyle.IsUnderline)
            bodyTag += "text-decoration:underline; ";
        bodyTag += "\"";

        // Matching "<td" covers both "<td>" and "<td ...>", because the inserted style attribute
        // ends with a quote and the rest of the tag follows it.
        result = result.Replace("<td", bodyTag);


        return result;

    }

    /// <summary>
    /// With useTemporaryTag set, bracketed markers such as "[#B#]" are written in place of HTML
    /// tags. The two italic and underline methods below follow the same pattern.
    /// </summary>
    public static string SurroundWithBoldIfNecessary(this string html, bool showBold, bool useTemporaryTag = false)
    {

        if (showBold && useTemporaryTag)
            return "[#B#]" + html + "[/#B#]";
        else if (showBold)
            return "<b>" + html + "</b>";
        else
            return html;
    }

    public static string SurroundWithItalicsIfNecessary(this string html, bool showItalic , bool useTemporaryTag)
    {
        if (showItalic && useTemporaryTag)
            return "[#I#]" + html + "[/#I#]";
        else if (showItalic)
            return "<i>" + html + "</i>";
        else
            return html;
    }

    public static string SurroundWithUnderlineIfNecessary(this string html, bool showUnderline,  bool useTemporaryTag)
    {
        if (showUnderline && useTemporaryTag)
            return "[#U#]" + html + "[/#U#]";
        else if (showUnderline)
            return "<u>" + html + "</u>";
        else
            return html;
    }
}
