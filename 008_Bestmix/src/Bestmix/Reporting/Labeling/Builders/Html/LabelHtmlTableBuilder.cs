/*
 * Builds an HTML table step by step in a private StringBuilder. Callers add the table start, rows,
 * header and body cells, or raw HTML in order, then read the result with ToString.
 */
using Norrorel.Framework.NorrorelEnums;
using System.Text;

namespace Bestmix.Reporting.Labeling.Builders.Html;

public class LabelHtmlTableBuilder
{

    private StringBuilder sb = new StringBuilder();

    public LabelHtmlTableBuilder()
    {
    }

    public override string ToString() => sb.ToString();
    /// <summary>
    /// Clear swaps in a new StringBuilder, so the next output starts empty.
    /// </summary>
    public void Clear() => sb = new StringBuilder();

    public void AddTableStart(int? tableWidth = null)
    {
        // With a width, the table uses a fixed layout; the width is written without a unit.
        if (!tableWidth.HasValue)
            sb.Append("<table>");
        else
            sb.Append($"<table style='table-layout: fixed;width:{tableWidth}'>");
    }

    public void AddTableEnd()
    {
        sb.Append("</table>");
    }

    public void AddTableRowStart() => sb.Append("<tr>");
    /// <summary>
    /// Each row ends with a line break in the output text.
    /// </summary>
    public void AddTableRowEnd() => sb.AppendLine("</tr> ");

    public void AddEmptyRow(int heightInPixels)
    {
        sb.Append($"<tr><td style='height:{heightInPixels}px'></td></tr> ");
    }

    public void AddTableCell(string content, int widthInPixels, NorrorelAlignment alignment,
        bool showBold = false, int? indentationLevel = null)
    {
        // Each indentation level adds 16 pixels of left padding, so level 2 gives 32px. A null or
        // zero level makes the value null or 0, and no padding is written.
        int? indentationLevelInPixels = indentationLevel * 16;

        var paddingValue = indentationLevelInPixels > 0 ? $"padding-left:{indentationLevelInPixels}px;" : string.Empty;
        var boldTag = showBold ? "font-weight: bold;" : string.Empty;
        sb.Append(
            $"<td style='width:{widthInPixels}px;{boldTag}{paddingValue}' align='{alignment}' valign='top'>{content ?? ""}</td> ");
    }

    /// <summary>
    /// A call with exactly three arguments picks this overload over the one below, because C#
    /// prefers the candidate that needs no default parameters. Such a header gets no colspan.
    /// </summary>
    public void AddTableHeader(string content, int widthInPixels, NorrorelAlignment alignment)
    {
        sb.Append($"<th style='width:{widthInPixels}px' align='{alignment}' valign='top'>{content}</th> ");
    }

    public void AddTableHeader(string content, int widthInPixels, NorrorelAlignment alignment = null, int span = 1)
    {
        sb.Append($"<th style='width:{widthInPixels}px' align='{alignment}' valign='top' colspan='{span}'>{content}</th> ");
    }

    /// <summary>
    /// Same as the spanning header, but with a one-pixel solid black bottom border added to the
    /// inline style.
    /// </summary>
    public void AddTableHeaderWithBottomBorder(string content, int widthInPixels, NorrorelAlignment alignment = null,
        int span = 1)
    {
        sb.Append(
            $"<th align='{alignment}' valign='top' colspan='{span}' style='width:{widthInPixels}px;border-bottom: 1px solid black;'>{content}</th> ");
    }

    public void AddTableCell(string content, NorrorelAlignment alignment)
    {
        sb.Append($"<td align='{alignment}' valign='top'>{content ?? ""}</td> ");
    }

    public void AddHtml(string html)
    {
        sb.Append(html);
    }

    public void AddNewLine()
    {
        sb.Append("<br />");
    }
}
