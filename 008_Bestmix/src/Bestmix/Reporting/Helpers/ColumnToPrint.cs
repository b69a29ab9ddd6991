/*
 * Describes one table column to print: header text, cell values already formatted as strings, and
 * the width, font, text color and alignment for drawing them.
 */
using System.Collections.Generic;
using System.Drawing;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Reporting.Helpers;

public class ColumnToPrint
{
    public string HeaderText { get; set; }
    public List<string> FormattedValues { get; set; }
    public int Width { get; set; }
    public Font Font { get; set; }
    public Color TextColor { get; set; }
    public NorrorelAlignment Alignment { get; set; }
}
