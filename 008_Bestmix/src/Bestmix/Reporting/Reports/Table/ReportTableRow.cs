/*
 * One flat record of a cross table, pairing a row header and a column header with the cell values.
 * Each side carries an id, six label fields, a filter, and both a text and a nullable numeric sort
 * key. The values come as an A/B pair of objects, followed by three A/B pairs of nullable totals
 * and a row total.
 */
namespace Bestmix.Reporting.Reports.Table;

public class ReportTableRow
{
    public int RowId { get; set; }
    public string RowField1 { get; set; }
    public string RowField2 { get; set; }
    public string RowField3 { get; set; }
    public string RowField4 { get; set; }
    public string RowField5 { get; set; }
    public string RowField6 { get; set; }
    public string RowSort { get; set; }
    public double? RowSortNumerical { get; set; }
    public string RowFilter { get; set; }
    public int ColumnId { get; set; }
    public string ColumnField1 { get; set; }
    public string ColumnField2 { get; set; }
    public string ColumnField3 { get; set; }
    public string ColumnField4 { get; set; }
    public string ColumnField5 { get; set; }
    public string ColumnField6 { get; set; }
    public string ColumnSort { get; set; }
    public double? ColumnSortNumerical { get; set; }
    public string ColumnFilter { get; set; }
    public object ValueA { get; set; }
    public object ValueB { get; set; }
    public double? Total1A { get; set; }
    public double? Total1B { get; set; }
    public double? Total2A { get; set; }
    public double? Total2B { get; set; }
    public double? Total3A { get; set; }
    public double? Total3B { get; set; }
    public double? RowTotal { get; set; }
}
