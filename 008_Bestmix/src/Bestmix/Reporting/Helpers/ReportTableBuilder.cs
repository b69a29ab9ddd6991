/*
 * Lays out column values as a DevExpress report table. Columns too wide for one page are split
 * into stacked sub-tables, and rows are paginated by hand. BuildTable groups the columns by width
 * first. It then fills one nested XRTable per group with an optional title row, a header row and
 * data rows, passing a ref counter of the space left on the current page. When that counter runs
 * low, a filler row or a repeated header starts the next page and the counter resets to a full
 * page. Each sub-table sits in a single-cell row of the main table.
 */
using System.Drawing;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.WpfControls.Controls.Reporting.Helpers;
using DevExpress.Drawing;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;


namespace Bestmix.Reporting.Helpers;

public class ReportTableBuilder
{
    private readonly XtraReport _report;
    private readonly XRTable _mainTable;
    private List<List<ColumnToPrint>> _subTablesToPrint;
    private readonly int _pageWidth;
    /// <summary>
    /// Height of a full page body, used to reset the running space counter after a page break; the
    /// first page instead starts from GetCurrentAvailableVerticalSpace.
    /// </summary>
    private readonly int _totalAvailableVerticalSpace;
    private readonly ReportTableSettings _settings;
    /// <summary>
    /// Row count taken from the first column; every column must have the same count.
    /// </summary>
    private int _totalNumberOfRows = 0;


    public ReportTableBuilder(XRTable table, ReportTableSettings settings)
    {
        _report = table.RootReport;
        _mainTable = table;
        _settings = settings;
        _pageWidth = ReportControlHelper.GetPageWidth(_report, table.Left);
        _totalAvailableVerticalSpace = ReportControlHelper.TotalAvailableVerticalSpace(_report);
    }


    /// <summary>
    /// Needs at least one column, because First throws on an empty list. The row count must be set
    /// before splitting, since SplitColumnsInSubtablesToPrint checks every column against it. With
    /// zero rows the inner loop never runs, so each sub-table gets no header.
    /// </summary>
    public void BuildTable(List<ColumnToPrint> allColumnsToPrint)
    {
        _totalNumberOfRows = allColumnsToPrint.First().FormattedValues.Count;
        _subTablesToPrint = SplitColumnsInSubtablesToPrint(allColumnsToPrint);
        _mainTable.BeginInit();
        _mainTable.KeepTogether = true;
        _mainTable.Rows.Clear();
        _mainTable.Borders = BorderSide.None;
        _mainTable.BackColor = Color.Transparent;
        // Space on the first page starts below the main table's top offset and the report header
        // band.
        int currentAvailableVerticalSpace = GetCurrentAvailableVerticalSpace(_mainTable.Top);
        for (int subTableIndex = 0; subTableIndex < _subTablesToPrint.Count; subTableIndex++)
        {
            XRTable subTable = new() { Width = _pageWidth };
            subTable.BeginInit();
            List<ColumnToPrint> columnsToPrint = _subTablesToPrint[subTableIndex];
            // i advances only inside BuildDataRows, which stops when the page is nearly full; the
            // header is rebuilt for the next page only if RepeatHeaders is set.
            for (int i = 0; i < _totalNumberOfRows;)
            {
                if (i == 0 || _settings.RepeatHeaders)
                    BuildHeader(subTable, columnsToPrint, ref currentAvailableVerticalSpace);

                BuildDataRows(subTable, columnsToPrint, ref currentAvailableVerticalSpace, ref i);
            }

            XRTableRow row = new()
            {
                KeepTogether = !_settings.RepeatHeaders,
                CanShrink = false,
                CanGrow = true,
                Width = _pageWidth
            };
            XRTableCell cell = new() { Width = _pageWidth };
            cell.Controls.Add(subTable);
            row.Controls.Add(cell);
            _mainTable.Rows.Add(row);
            // A 16-high spacer row separates consecutive sub-tables and is charged against the
            // current page; none follows the last sub-table.
            if (subTableIndex < _subTablesToPrint.Count - 1)
            {
                AddSpacerRow(_mainTable.Rows, 16);
                currentAvailableVerticalSpace -= 16;
            }

            subTable.AdjustSize();
            subTable.EndInit();
        }

        _mainTable.AdjustSize();
        _mainTable.EndInit();
    }


    /// <summary>
    /// Example: with TotalHeaderHeight 40, DataRowHeight 20 and 50 left, the header plus one row
    /// cannot fit. A 50-high filler row takes the rest of the page, and the counter resets to a
    /// full page before the header is charged.
    /// </summary>
    private void BuildHeader(XRTable subTable, List<ColumnToPrint> columnsToPrint, ref int availableVerticalSpace)
    {
        if (availableVerticalSpace < _settings.TotalHeaderHeight + _settings.DataRowHeight && availableVerticalSpace > 0)
        {
            XRTableRow xrTableRow = new()
            {
                KeepTogether = false,
                Height = availableVerticalSpace
            };
            subTable.Rows.Add(xrTableRow);
            availableVerticalSpace = _totalAvailableVerticalSpace;
        }

        XRTableRow row = new() { KeepTogether = true };
        row.Height = _settings.HeaderRowHeight;
        int totalWidth = 0;
        for (int i = 0; i < columnsToPrint.Count; i++)
        {
            ColumnToPrint columnToPrint = columnsToPrint[i];
            // The header row gets a top border only when no title row sits above it; with a
            // nonzero spacer, every column draws its own left edge.
            var borders = GetBorderSides(!_settings.ShowTableTitle, i == 0 || _settings.ColumnSpacerWidth != 0,
                _settings.ShowBorders, _settings.UnderlineHeader);
            AddHeaderCell(row, columnToPrint.HeaderText, columnToPrint.Width, _settings.HeaderBackgroundColor,
                _settings.HeaderFont, borders, columnToPrint.Alignment);
            totalWidth += columnToPrint.Width;
            if (i < columnsToPrint.Count - 1)
            {
                // Spacer cells keep an underline continuous across column gaps; AddEmptyCell adds
                // nothing when the spacer width is 0.
                AddEmptyCell(row, _settings.ColumnSpacerWidth, _settings.DataRowHeight, _settings.UnderlineHeader);
                totalWidth += _settings.ColumnSpacerWidth;
            }
        }

        // The title spans the summed header and spacer widths and is added above the header row.
        if (_settings.ShowTableTitle)
        {
            XRTableRow tableTitleRow = new() { KeepTogether = true };
            tableTitleRow.Height = _settings.HeaderRowHeight;
            var borders = GetBorderSides(true, true, _settings.ShowBorders, false);
            AddHeaderCell(tableTitleRow, _settings.TableTitleText, totalWidth, _settings.HeaderBackgroundColor,
                _settings.TableTitleFont, borders);
            if (availableVerticalSpace <= _settings.DataRowHeight)
                availableVerticalSpace = _totalAvailableVerticalSpace;
            subTable.Rows.Add(tableTitleRow);
            availableVerticalSpace -= tableTitleRow.Height;
        }

        // A counter at or below one data row is treated as a full page, so it restarts from a full
        // page before this row is charged.
        if (availableVerticalSpace <= _settings.DataRowHeight)
            availableVerticalSpace = _totalAvailableVerticalSpace;
        subTable.Rows.Add(row);
        availableVerticalSpace -= row.Height;
    }


    /// <summary>
    /// Appends rows from rowIndex onward and advances rowIndex by ref so BuildTable can resume. It
    /// returns once no more than one data row of space is left.
    /// </summary>
    private void BuildDataRows(XRTable subTable, List<ColumnToPrint> columnsToPrint, ref int availableVerticalSpace,
        ref int rowIndex)
    {
        // Rows that continue after a break without a repeated header get a top border on their
        // first row.
        bool firstVisibleRow = rowIndex > 0 && !_settings.RepeatHeaders;
        for (int j = rowIndex; j < _totalNumberOfRows; j++)
        {
            XRTableRow xrTableRow1 = new()
            {
                KeepTogether = true
            };
            xrTableRow1.Height = _settings.DataRowHeight;
            for (int i = 0; i < columnsToPrint.Count; i++)
            {
                ColumnToPrint columnToPrint = columnsToPrint[i];
                string formattedValue = columnToPrint.FormattedValues[j];
                bool firstColumn = i == 0 || _settings.ColumnSpacerWidth != 0;
                Font cellFont = columnToPrint.Font;
                BorderSide borders = GetBorderSides(firstVisibleRow, firstColumn, _settings.ShowBorders, false);
                AddValueCell(xrTableRow1, formattedValue, columnToPrint.Width, cellFont, columnToPrint.TextColor,
                    borders, j, columnToPrint.Alignment);
                if (i < columnsToPrint.Count - 1)
                    ReportControlHelper.AddSpacerCell(xrTableRow1, _settings.ColumnSpacerWidth,
                        _settings.DataRowHeight, false);
            }

            subTable.Rows.Add(xrTableRow1);
            rowIndex++;
            firstVisibleRow = false;
            availableVerticalSpace -= _settings.DataRowHeight;
            if (availableVerticalSpace > _settings.DataRowHeight) continue;
            return;
        }
    }

    private void AddHeaderCell(XRTableRow dataRow, string text, int width, Color rowColor, Font? font, BorderSide borders,
        NorrorelAlignment alignment = null)
    {
        alignment ??= NorrorelAlignment.Center;
        // Padding is 5 left and 5 right at 96 dpi, with none above or below; a missing alignment
        // means centred.
        XRTableCell cell = new()
        {
            Text = text,
            Width = width,
            TextAlignment = ConvertAligment(alignment),
            Padding = new PaddingInfo(5.0f, 5.0f, 0.0f, 0.0f, 96f),
            Borders = borders,
            WordWrap = _settings.AllowHeaderWrapping
        };
        cell.BackColor = rowColor;
        cell.Height = _settings.DataRowHeight;
        cell.TextTrimming = DXStringTrimming.EllipsisCharacter;
        cell.CanShrink = false;
        cell.CanGrow = _settings.AllowHeaderWrapping;
        if (font != null)
            cell.Font = font;
        dataRow.Cells.Add(cell);
    }


    /// <summary>
    /// With bold set, the cell takes a bold copy of the given font, or of the cell's own font when
    /// none is given.
    /// </summary>
    private void AddValueCell(XRTableRow dataRow, string text, int width, Font font, Color color, BorderSide borders,
        int rowIndex, NorrorelAlignment alignment = null, bool bold = false)
    {
        alignment ??= NorrorelAlignment.Center;
        XRTableCell cell = new()
        {
            Text = text,
            Width = width,
            TextAlignment = ConvertAligment(alignment),
            Padding = new PaddingInfo(5.0f, 5.0f, 0.0f, 0.0f, 96f),
            Borders = borders,
            ForeColor = color,
            WordWrap = _settings.AllowTextWrapping
        };
        if (bold)
        {
            font ??= (Font)cell.Font;
            cell.Font = new Font(font.FontFamily, font.Size, FontStyle.Bold);
        }
        else if (font != null)
            cell.Font = font;

        // Shading follows the absolute row index: rows 0, 2, 4 use AlternateRowColor and rows 1, 3
        // use RowColor, so the pattern carries across page breaks.
        if (rowIndex % 2 == 0)
            cell.BackColor = _settings.AlternateRowColor;
        else
            cell.BackColor = _settings.RowColor;
        cell.Height = _settings.DataRowHeight;
        cell.TextTrimming = DXStringTrimming.EllipsisCharacter;
        cell.CanShrink = false;
        cell.CanGrow = _settings.AllowTextWrapping;
        dataRow.Cells.Add(cell);
    }


    /// <summary>
    /// Only Center and Left are matched; any other value maps to right alignment.
    /// </summary>
    private TextAlignment ConvertAligment(NorrorelAlignment alignment)
    {
        if (alignment == NorrorelAlignment.Center)
            return TextAlignment.MiddleCenter;

        if (alignment == NorrorelAlignment.Left)
            return TextAlignment.MiddleLeft;

        return TextAlignment.MiddleRight;
    }

    /// <summary>
    /// A zero width adds no cell; a given height is fixed, so the cell neither shrinks nor grows.
    /// </summary>
    private void AddEmptyCell(XRTableRow dataRow, int width, int? height, bool underline = false)
    {
        if (width == 0)
            return;
        XRTableCell cell = new()
        {
            Width = width,
            Borders = underline ? BorderSide.Bottom : BorderSide.None
        };
        if (height.HasValue)
        {
            cell.Height = height.Value;
            cell.CanShrink = false;
            cell.CanGrow = false;
        }

        dataRow.Cells.Add(cell);
    }


    /// <summary>
    /// Borderless gap row that may split across pages; its one cell holds a space in a 6-point
    /// font.
    /// </summary>
    private void AddSpacerRow(XRTableRowCollection rows, int height)
    {
        XRTableRow row = new()
        {
            Borders = BorderSide.None,
            Height = height,
            KeepTogether = false,
            CanGrow = false
        };
        row.Font = new DXFont(row.Font.Name, 6.0f);
        row.Cells.Add(new XRTableCell() { Text = " " });
        rows.Add(row);
    }

    /// <summary>
    /// Each cell draws only its right and bottom edges, adding the top in the first row and the
    /// left in the first column, so neighbours never double a line. Underline overrides this with a
    /// bottom line, and ShowBorders false gives none.
    /// </summary>
    private BorderSide GetBorderSides(bool firstRow, bool firstColumn, bool showBorders, bool underline)
    {
        if (underline)
            return BorderSide.Bottom;

        if (!showBorders)
            return BorderSide.None;
        if (firstRow & firstColumn)
            return BorderSide.All;
        if (firstRow)
            return BorderSide.Top | BorderSide.Right | BorderSide.Bottom;
        return firstColumn
            ? BorderSide.Left | BorderSide.Right | BorderSide.Bottom
            : BorderSide.Right | BorderSide.Bottom;
    }

    /// <summary>
    /// Page height minus margins and any non-empty page header and footer bands, converted to
    /// tenths of a millimetre.
    /// </summary>
    private int GetTotalAvailableVerticalSpace()
    {
        double dpiFactor = GetDpiFactor();
        Band band1 = _report.Bands.FirstOrDefault(x => x is PageHeaderBand);
        Band band2 = _report.Bands.FirstOrDefault(x => x is PageFooterBand);
        int totalAvailableVerticalSpace = (int)((_report.PageHeight - _report.Margins.Top - _report.Margins.Bottom -
                                                 GetBandHeight(band1) -
                                                 GetBandHeight(band2)) / dpiFactor);
        return totalAvailableVerticalSpace;
    }

    private int GetCurrentAvailableVerticalSpace(int topStartingPoint)
    {
        Band reportHeaderBand = _report.Bands.FirstOrDefault(x => x is ReportHeaderBand);
        double dpiFactor = GetDpiFactor();
        int totalAvailableVerticalSpace = GetTotalAvailableVerticalSpace();
        int currentAvailableVerticalSpace =
            totalAvailableVerticalSpace -
            (int)((topStartingPoint + GetBandHeight(reportHeaderBand)) / dpiFactor);
        return currentAvailableVerticalSpace;
    }

    private int GetPageWidth(int leftStartingPoint)
    {
        double dpiFactor = GetDpiFactor();
        return (int)(_report.Right / dpiFactor - leftStartingPoint / dpiFactor);
    }

    /// <summary>
    /// For HundredthsOfAnInch the factor is 100/254, so dividing 100 units by it gives 254 tenths
    /// of a millimetre.
    /// </summary>
    private double GetDpiFactor() =>
        _report.ReportUnit.ToDpi() / ReportUnit.TenthsOfAMillimeter.ToDpi();

    /// <summary>
    /// A missing band, or one with no controls, counts as zero height.
    /// </summary>
    private int GetBandHeight(Band band)
    {
        if ((band?.Controls.Count ?? 0) == 0) return 0;
        return band.Height;
    }

    /// <summary>
    /// Groups columns greedily. A column opens a new group when its width exceeds what is left, and
    /// each placed column also uses one spacer width. Example, with page 1000, spacer 10 and widths
    /// 400, 400, 300: the first opens a group leaving 590, the second fits leaving 180, the third
    /// opens a second group. A column wider than the page gets a group of its own.
    /// </summary>
    private List<List<ColumnToPrint>> SplitColumnsInSubtablesToPrint(List<ColumnToPrint> allColumnsToPrint)
    {
        List<List<ColumnToPrint>> columnsToPrint1 = [];
        List<ColumnToPrint> columnsToPrint2 = null;
        int initialWidth = 0;
        foreach (ColumnToPrint columnToPrint in allColumnsToPrint)
        {
            Ensure.That(columnToPrint.FormattedValues.Count == _totalNumberOfRows,
                "All columns must have save amount of elements in their 'FormattedValues'");
            if (columnToPrint.Width > initialWidth)
            {
                columnsToPrint2 = [];
                columnsToPrint1.Add(columnsToPrint2);
                initialWidth = _pageWidth;
            }

            columnsToPrint2.Add(columnToPrint);
            initialWidth = initialWidth - columnToPrint.Width - _settings.ColumnSpacerWidth;
        }

        return columnsToPrint1;
    }
}
