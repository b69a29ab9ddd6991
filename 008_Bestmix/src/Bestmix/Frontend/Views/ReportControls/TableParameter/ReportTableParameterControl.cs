/*
 * Prints one table-valued parameter from the report's data source as a grid that wraps sideways
 * into stacked sub-tables when its columns do not fit the page. On each print, OnBeforePrint
 * clears the generated rows and InitializeData picks the parameter value. BuildTable turns the
 * value rows and reference rows into a flat list of columns: a value column per table parameter,
 * plus an optional reference column and an optional difference column. Columns are dealt out in
 * groups of equal size, each group becoming a nested XRTable with two header rows and one data row
 * per table index. BuildTable, BuildHeader and BuildData share a running count of vertical page
 * space that decides where filler rows and repeated headers go.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.WpfControls.Controls.Reporting.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.UserDesigner;
using System.ComponentModel;
using System.Drawing;
using Serializing = DevExpress.Utils.Serializing;

namespace Bestmix.Frontend.Views.ReportControls.TableParameter;

/// <summary>
/// Report control whose Table Design properties are saved with the report layout. Several of their
/// setters change other properties, so the final combination depends on the order in which the
/// properties are assigned.
/// </summary>
[ToolboxItem(true), DisplayName("Table parameter control"), XRToolboxSubcategory(-1, 15)]
public class ReportTableParameterControl : XRTable
{
    /// <summary>
    /// InitializeData compares this with the ParameterId of each value returned for
    /// ReportBindingExpression, and the first match is printed.
    /// </summary>
    [DisplayName("Parameter id")]
    [Category("Table Design")]
    [Browsable(true)]
    [Bindable(false)]
    [Serializing.XtraSerializableProperty]
    public int ParameterId { get; set; } = -1;

    /// <summary>
    /// When null or empty, InitializeData leaves no value selected, so OnBeforePrint builds no
    /// rows.
    /// </summary>
    [DisplayName("Report binding expression")]
    [Category("Table Design")]
    [Browsable(true)]
    [Bindable(false)]
    [Serializing.XtraSerializableProperty]
    public string? ReportBindingExpression { get; set; }

    [DisplayName("Header background color")]
    [Category("Table Design")]
    [Browsable(true)]
    [Bindable(false)]
    [Serializing.XtraSerializableProperty]
    public Color HeaderBackgroundColor { get; set; }

    /// <summary>
    /// Shared width of every value, reference, difference and filler cell; all column slots are
    /// equally wide.
    /// </summary>
    [DisplayName("Width value")]
    [Category("Table Design")]
    [Browsable(true)]
    [Bindable(false)]
    [Serializing.XtraSerializableProperty]
    public int ColumnValueWidth { get; set; }

    /// <summary>
    /// Width of the spacer cell that follows every column slot, including the last slot of a
    /// sub-table.
    /// </summary>
    [DisplayName("Width spacer")]
    [Category("Table Design")]
    [Browsable(true)]
    [Bindable(false)]
    [Serializing.XtraSerializableProperty]
    public int ColumnSpacerWidth { get; set; }

    /// <summary>
    /// Used for data cells of ordinary columns; columns marked IsIndex use IndexFont instead.
    /// </summary>
    [DisplayName("Font")]
    [Category("Table Design")]
    [Browsable(true)]
    [Bindable(false)]
    [Serializing.XtraSerializableProperty]
    public override DevExpress.Drawing.DXFont Font
    {
        get => base.Font;
        set => base.Font = value;
    }

    [DisplayName("Index font")]
    [Category("Table Design")]
    [Browsable(true)]
    [Bindable(false)]
    [Serializing.XtraSerializableProperty]
    public Font IndexFont { get; set; }

    /// <summary>
    /// Used for both header rows: the parameter description row and the column label row.
    /// </summary>
    [DisplayName("Column header font")]
    [Category("Table Design")]
    [Browsable(true)]
    [Bindable(false)]
    [Serializing.XtraSerializableProperty]
    public Font ColumnFont { get; set; }

    /// <summary>
    /// Passed to each value cell together with AlternateRowColor and the row's position in the
    /// sub-table.
    /// </summary>
    [DisplayName("Row color")]
    [Category("Table Design")]
    [Browsable(true)]
    [Bindable(false)]
    [Serializing.XtraSerializableProperty]
    public Color RowColor { get; set; }

    [DisplayName("Alternate row color")]
    [Category("Table Design")]
    [Browsable(true)]
    [Bindable(false)]
    [Serializing.XtraSerializableProperty]
    public Color AlternateRowColor { get; set; }

    [DisplayName("Show borders")]
    [Category("Table Design")]
    [Browsable(true)]
    [Bindable(false)]
    [Serializing.XtraSerializableProperty]
    public virtual bool ShowBorders { get; set; }

    /// <summary>
    /// Adds a spacer row of 16 after each sub-table and subtracts those 16 from the remaining page
    /// space.
    /// </summary>
    [DisplayName("Insert whitespace below table")]
    [Category("Table Design")]
    [Browsable(true)]
    [Bindable(false)]
    [Serializing.XtraSerializableProperty]
    public virtual bool InsertWhitespaceBelowTable { get; set; }

    /// <summary>
    /// Excludes RepeatHeaders: turning this on turns RepeatHeaders off, and turning RepeatHeaders
    /// on turns this off. Turning either one off leaves the other unchanged. The value becomes
    /// KeepTogether of the outer row that wraps each sub-table.
    /// </summary>
    [DisplayName("Keep together")]
    [Category("Table Design")]
    [Browsable(true)]
    [Bindable(false)]
    [Serializing.XtraSerializableProperty]
    public virtual bool RowsKeepTogether
    {
        get
        {
            return _keepTogether;
        }
        set
        {
            _keepTogether = value;
            if (_keepTogether)
                RepeatHeaders = false;
        }
    }

    /// <summary>
    /// Turning this on forces ShowBorders off. A later assignment of ShowBorders = true is not
    /// blocked. The flag goes to the column header cells and to the spacers between headers.
    /// </summary>
    [DisplayName("Underline header")]
    [Category("Table Design")]
    [Browsable(true)]
    [Bindable(false)]
    [Serializing.XtraSerializableProperty]
    public virtual bool UnderlineHeader
    {
        get
        {
            return _underlineHeader;
        }
        set
        {
            _underlineHeader = value;
            if (_underlineHeader)
                ShowBorders = false;
        }
    }

    /// <summary>
    /// Space planning for repeated headers needs known row heights. Turning this on therefore fills
    /// any missing height with 30 and turns RowsKeepTogether off.
    /// </summary>
    [DisplayName("Repeat headers on each page")]
    [Category("Table Design")]
    [Browsable(true)]
    [Bindable(false)]
    [Serializing.XtraSerializableProperty]
    public virtual bool RepeatHeaders
    {
        get
        {
            return _repeatHeaders;
        }
        set
        {
            _repeatHeaders = value;
            if (_repeatHeaders)
            {
                // Only missing heights are filled, so explicitly set heights survive. A non-null
                // height never resets RepeatHeaders, so these assignments do not switch it back
                // off.
                if (!RowHeight.HasValue)
                    RowHeight = 30;

                if (!ColumnHeight.HasValue)
                    ColumnHeight = 30;

                RowsKeepTogether = false;
            }
        }
    }

    /// <summary>
    /// Null lets data rows size themselves and subtracts 0 per row from the page space. Setting
    /// null also turns RepeatHeaders off.
    /// </summary>
    [DisplayName("Row height")]
    [Category("Table Design")]
    [Browsable(true)]
    [Bindable(false)]
    [Serializing.XtraSerializableProperty]
    public virtual int? RowHeight
    {
        get
        {
            return _rowHeight;
        }
        set
        {
            _rowHeight = value;
            if (!_rowHeight.HasValue)
                RepeatHeaders = false;
        }
    }

    /// <summary>
    /// Height of each of the two header rows. Null subtracts nothing for headers and turns
    /// RepeatHeaders off.
    /// </summary>
    [DisplayName("Column height")]
    [Category("Table Design")]
    [Browsable(true)]
    [Bindable(false)]
    [Serializing.XtraSerializableProperty]
    public virtual int? ColumnHeight
    {
        get
        {
            return _columnHeight;
        }
        set
        {
            _columnHeight = value;
            if (!_columnHeight.HasValue)
                RepeatHeaders = false;
        }
    }

    [DisplayName("Row extra whitespace")]
    [Category("Table Design")]
    [Browsable(true)]
    [Bindable(false)]
    [Serializing.XtraSerializableProperty]
    public virtual int RowExtraWhiteSpace { get; set; }

    /// <summary>
    /// Language used for every description lookup and value formatting in this control.
    /// </summary>
    private int GetLanguageId()
    {
        return this.Report.GetReportLanguageId();
    }

    /// <summary>
    /// Height of both header rows together, for example 60 when ColumnHeight is 30. It is null when
    /// ColumnHeight is null, which makes the comparison in BuildTable false.
    /// </summary>
    private int? _headerHeight => ColumnHeight * 2;

    private bool _keepTogether;
    private bool _underlineHeader;
    private bool _repeatHeaders;

    private int? _rowHeight;
    private int? _columnHeight;

    /// <summary>
    /// Value selected by InitializeData for the current print; null means there is nothing to
    /// print.
    /// </summary>
    private ParameterValue? _tableParameterValue;

    private int _pagewidth;
    private int _columnWidth;

    /// <summary>
    /// The total is the space of a full page. The current value is what remains on the page being
    /// filled: it drops as rows are added and is reset to the total when a header row would not
    /// fit.
    /// </summary>
    private int _totalAvailableVerticalSpace;
    private int _currentAvailableVerticalSpace;

    /// <summary>
    /// RepeatHeaders is cleared before RowsKeepTogether is set, so the defaults end with
    /// keep-together on and header repetition off, and both heights stay null.
    /// </summary>
    public ReportTableParameterControl()
    {
        HeaderBackgroundColor = Color.DarkGray;
        ColumnValueWidth = 70;
        ColumnSpacerWidth = 15;
        RowColor = Color.Transparent;
        AlternateRowColor = Color.Transparent;
        ShowBorders = true;
        RepeatHeaders = false;
        InsertWhitespaceBelowTable = true;
        RowsKeepTogether = true;
    }

    /// <summary>
    /// Rebuilds from scratch on every print so rows from an earlier pass do not pile up. When there
    /// are no value rows, the table is left with no rows at all.
    /// </summary>
    protected override void OnBeforePrint(CancelEventArgs e)
    {
        base.OnBeforePrint(e);

        this.Rows.Clear();
        InitializeData();

        TableParameterRowCollection tableParameterValueRows = GetTableParameterValueRows();
        TableParameterRowCollection tableParameterReferenceRows = GetTableParameterReferenceRows();

        if (!tableParameterValueRows.Any())
            return;

        BuildTable(tableParameterValueRows, tableParameterReferenceRows);
    }

    /// <summary>
    /// The null-forgiving operator holds because this runs only after value rows were found, and
    /// those require a selected value.
    /// </summary>
    private ParameterTableData GetTableData() => _tableParameterValue!.Parameter.TableData;

    private List<ColumnToPrint> GetColumnsToPrint(TableParameterRowCollection valueRows, TableParameterRowCollection referenceRows)
    {
        // Row indexes in ascending order. Every column's FormattedValues follows this order, so
        // position i in any column refers to the same table row. Reference rows whose index has no
        // value row are not printed.
        List<int> indexesToPrint = valueRows.Select(x => x.Index).OrderBy(index => index).ToList();
        // Lookup of cells by (row index, parameter id). ToDictionary throws if the same pair
        // occurs twice within one collection.
        Dictionary<(int rowIndex,int parameterId),TableParameterCellValue?> valuesByRowIndexAndParameter = valueRows.SelectMany(row => row.ParameterValues.Select(cellValue =>(row.Index, cellValue))).ToDictionary(x => (x.Index, x.cellValue.ParameterId), x => (TableParameterCellValue?)x.cellValue);
        Dictionary<(int rowIndex, int parameterId), TableParameterCellValue?> referenceValuesByRowIndexAndParameter = referenceRows.SelectMany(row => row.ParameterValues.Select(cellValue => (row.Index, cellValue))).ToDictionary(x => (x.Index, x.cellValue.ParameterId), x => (TableParameterCellValue?)x.cellValue);

        // Column order follows TableData.ParameterIds, and each parameter contributes one to three
        // adjacent columns.
        List<ColumnToPrint> columnsToPrint = GetTableData().ParameterIds.SelectMany(par => GetColumnsForParameter(par, indexesToPrint,valuesByRowIndexAndParameter,referenceValuesByRowIndexAndParameter)).ToList();
        return columnsToPrint;
    }

    /// <summary>
    /// One printed column: a header label plus one formatted string per entry of indexesToPrint. An
    /// entry is null where the row has no cell.
    /// </summary>
    private class ColumnToPrint
    {
        public bool IsIndex { get; set; }
        public string HeaderText { get; set; }
        public List<string?> FormattedValues { get; set; }
    }

    /// <summary>
    /// Builds the value column for one table parameter, then the reference column if it allows
    /// references, then the difference column if its type has a meaningful difference.
    /// </summary>
    private IEnumerable<ColumnToPrint> GetColumnsForParameter(ParameterTableIdValue par,List<int> indexesToPrint, Dictionary<(int rowIndex,int parameterId),TableParameterCellValue?> valuesByRowIndexAndParameter,Dictionary<(int rowIndex,int parameterId),TableParameterCellValue?> referenceValuesByRowIndexAndParameter)
    {
        List<ColumnToPrint> columnsToPrint = [];

        string headerText = GetParameterHeaderText(par.Parameter);
        columnsToPrint.Add(new ColumnToPrint() { IsIndex = par.IsIndex, HeaderText = headerText, FormattedValues = indexesToPrint.Select(index =>
        {
            TableParameterCellValue? value = valuesByRowIndexAndParameter.GetValueForKey((index, par.ParameterId));
            return value?.FormatForReport(value?.Value,GetLanguageId());
        }
        ).ToList() });

        // The reference column's header is built from the parameter's header text. Its cells come
        // from the reference rows at the same indexes.
        if (par.AllowReference)
        {
            columnsToPrint.Add(new ColumnToPrint() {HeaderText = BestmixToken.Field_RefAndDescription.WithParamsToLower(headerText.AsToken()), FormattedValues = indexesToPrint.Select(index =>
                 {
                     TableParameterCellValue? value = referenceValuesByRowIndexAndParameter.GetValueForKey((index, par.ParameterId));
                     return value?.FormatForReport(value?.Value, GetLanguageId());
                 }).ToList()});

            // A difference column is only possible next to a reference column, because it
            // subtracts the reference cell from the value cell.
            if (par.Parameter.TypeHasMeaningfulDifference)
            {
                columnsToPrint.Add(new ColumnToPrint()
                {
                    HeaderText = BestmixToken.Field_Diff.WithParamsToLower(headerText.AsToken()),
                    FormattedValues = indexesToPrint.Select(index =>
                    {
                        TableParameterCellValue? value = valuesByRowIndexAndParameter.GetValueForKey((index, par.ParameterId));
                        TableParameterCellValue? refValue = referenceValuesByRowIndexAndParameter.GetValueForKey((index, par.ParameterId));

                        // Lifted subtraction: the result is null if either cell is missing or does
                        // not hold a boxed double. For example, 12.5 and 10.0 give 2.5, and 12.5
                        // with no reference gives null.
                        double? diff = (value?.Value as double?) - (refValue?.Value as double?);
                        // Formatting uses the value cell's data type and falls back to the
                        // reference cell. With neither cell present, the entry is null.
                        IHasDataType? hasDataType = value ?? refValue;

                        return hasDataType?.FormatForReport(diff, GetLanguageId());
                    }
                    ).ToList()
                });
            }
        }
        return columnsToPrint;
    }

    /// <summary>
    /// Returns an empty collection when no value is selected, the value is not of Table type, or
    /// VisualValue is not a TableParameterValue. An empty result makes OnBeforePrint skip building.
    /// </summary>
    private TableParameterRowCollection GetTableParameterValueRows()
    {
        if (_tableParameterValue is not null && _tableParameterValue.DataType == NorrorelDataType.Table)
        {
            if (_tableParameterValue.VisualValue is TableParameterValue tableParameterValue)
            {
                return tableParameterValue.TableParameterRowCollection;
            }
            return [];
        }
        return [];
    }

    /// <summary>
    /// Same checks on ReferenceVisualValue. An empty result only leaves the reference and
    /// difference cells blank.
    /// </summary>
    private TableParameterRowCollection GetTableParameterReferenceRows()
    {
        if (_tableParameterValue is not null && _tableParameterValue.DataType == NorrorelDataType.Table)
        {
            if (_tableParameterValue.ReferenceVisualValue is TableParameterValue tableParameterValue)
            {
                return tableParameterValue.TableParameterRowCollection;
            }
            return [];
        }
        return [];
    }

    /// <summary>
    /// Resets first, so a missing data source or binding expression leaves no value rather than the
    /// one from a previous print.
    /// </summary>
    public void InitializeData()
    {
        _tableParameterValue = null;

        if (this.Report.DataSource is null)
            return;

        if (ReportBindingExpression.IsNotNullOrEmpty())
        {
            // If the data returned for the expression is not a ParameterValueCollection, the value
            // stays null.
            if ((this.Report.DataSource as NorrorelReportDataSource).GetReportData(ReportBindingExpression) is ParameterValueCollection parameterValues)
            {
                ParameterValue? value = parameterValues.FirstOrDefault(x => x.ParameterId == ParameterId);
                _tableParameterValue = value;
            }
        }
    }

    private void BuildTable(TableParameterRowCollection valueRows, TableParameterRowCollection referenceRows)
    {
        this.BeginInit();
        // Page width is measured from the control's Left position, so a control placed further
        // right gets less width.
        this._pagewidth = this.RootReport.GetPageWidth(this.Left);

        var columnsToPrint = GetColumnsToPrint(valueRows, referenceRows);
        int numberOfColumns = columnsToPrint.Count;

        _columnWidth = 0;

        _totalAvailableVerticalSpace = this.RootReport.TotalAvailableVerticalSpace();
        _currentAvailableVerticalSpace = this.RootReport.CurrentAvailableVerticalSpace(this.Top);

        this.Rows.Clear();

        // The outer table only holds the sub-tables; the visible borders and colours come from the
        // sub-table cells.
        this.Borders = BorderSide.None;
        this.BackColor = Color.Transparent;

        // Bepaal aan de hand van de pagina breedte en kolom breedte het aantal kolommen per tabel (sub tabel)
        int numberOfColumnRepeats = ReportControlHelper.GetNumberOfColumnRepeats(_pagewidth, _columnWidth, ColumnValueWidth, ColumnSpacerWidth);

        // Bepaal het aantal tabellen NA het bepalen van het aantal kolommen per tabel
        int numberOfTables = ReportControlHelper.GetNumberOfTableRepeats(numberOfColumns, numberOfColumnRepeats);

        // Bepaal de breedte van de tabel aan de hand van het aantal tabellen
        this.Width = ReportControlHelper.GetTableControlWidth(_columnWidth, ColumnValueWidth, ColumnSpacerWidth, numberOfColumnRepeats);

        // Each pass handles the next group of numberOfColumnRepeats columns. All sub-tables have
        // the same slots and width, and the last group is padded with filler cells.
        for (int tableRepeater = 0; tableRepeater < numberOfTables; tableRepeater++)
        {
            // maak de nieuwe sub tabel aan
            var subTable = new XRTable() { Width = this.Width };

            subTable.BeginInit();

            // Als de headers gerepeat moeten worden en er is minder ruimte over dan minimaal nodig is om de headers af te drukken:
            // Voeg een lege hoogte in die het totaal aantal ruimte op deze pagina opvult (er is dus een paginabreak)
            if (RepeatHeaders && _currentAvailableVerticalSpace < _headerHeight + RowHeight + 16 && _currentAvailableVerticalSpace > 15)
            {
                // Example: with ColumnHeight 30 and RowHeight 30, at least 106 is needed. With 100
                // left, a filler row of 100 pushes the headers to the next page and sets the space
                // to 0, which BuildHeader then resets to a full page.
                XRTableRow emptyRow = new XRTableRow() { KeepTogether = false, Height = _currentAvailableVerticalSpace };
                subTable.Rows.Add(emptyRow);

                _currentAvailableVerticalSpace = 0;
            }

            // construeer de header regels
            BuildHeader(subTable, columnsToPrint, tableRepeater, numberOfColumnRepeats);

            // Construeer de data regels
            BuildData(subTable, columnsToPrint, tableRepeater, numberOfColumnRepeats);

            // Maak de hoofdrij aan en spreid hem uit over de breedte van alle kolommen
            var mainTableRow = new XRTableRow() { KeepTogether = RowsKeepTogether, CanShrink = false, CanGrow = false, Width = this.Width };
            // Each sub-table sits in the single cell of one outer row, so RowsKeepTogether applies
            // to the whole sub-table at once.
            var cell = new XRTableCell() { Width = this.Width };

            cell.Controls.Add(subTable);
            mainTableRow.Controls.Add(cell);

            this.Rows.Add(mainTableRow);

            if (InsertWhitespaceBelowTable)
            {
                this.Rows.AddSpacerRow(16);
                _currentAvailableVerticalSpace -= 16;
            }

            // Sizing happens after all header and data rows exist, so the sub-table's height
            // covers them.
            subTable.AdjustSize();
            subTable.EndInit();
        }

        this.AdjustSize();
        this.EndInit();
    }

    /// <summary>
    /// Appends a column label row and, above it, a row with the parameter description spanning the
    /// occupied slots. BuildData calls it again through the header-repeat callback.
    /// </summary>
    private void BuildHeader(XRTable subTable, List<ColumnToPrint> columnsToPrint, int tableRepeater, int numberOfColumnRepeats)
    {
        var headerParameterRow = new XRTableRow() { KeepTogether = true }; // rij voor het parameternaam
        if (ColumnHeight is not null)
            headerParameterRow.Height = ColumnHeight.Value;

        var headerColumnRow = new XRTableRow() { KeepTogether = true }; // rij voor het kolom label (index of referentie/verschil)
        if (ColumnHeight is not null)
            headerColumnRow.Height = ColumnHeight.Value;

        // First column number covered by this sub-table. Example: with 3 slots per sub-table,
        // sub-table 1 covers columns 3, 4 and 5.
        int numberOfXRTableCellsToRepeatOrderBy = tableRepeater * numberOfColumnRepeats;
        int totalParameterWidth = 0;
        int totalSpaceWidth = 0;
        for (int columnRepeater = 0; columnRepeater < numberOfColumnRepeats; columnRepeater++) // tussen de kolommen de spacer invoegen
        {
            int XRTableCellToRepeat = numberOfXRTableCellsToRepeatOrderBy + columnRepeater; // het huidige nummer van de kolom waarin het label en de waarden zullen worden ingevoegd

            // check of deze cel moet worden ingevuld met betreffende waarde, of dat hij leeg moet worden gelaten in verband met dat de param minder kolommen heeft dan een andere
            if (columnsToPrint.Count-1 < XRTableCellToRepeat)
            {
                headerColumnRow.AddSpacerCell(ColumnValueWidth, ColumnHeight);
                totalSpaceWidth += ColumnValueWidth + ColumnSpacerWidth;
            }
            else
            {
                ColumnToPrint columnToPrint = columnsToPrint[XRTableCellToRepeat];
                headerColumnRow.AddHeaderCell(columnToPrint.HeaderText, ColumnValueWidth, ColumnHeight, HeaderBackgroundColor, ColumnFont, TextAlignment.MiddleCenter, false, columnRepeater == 0 || ColumnSpacerWidth != 0, ShowBorders,UnderlineHeader);

                // The width of the last filled slot, and of the last column, leaves its spacer to
                // the filler part. Example: 5 columns, 3 slots, widths 70 and 15. Sub-table 0
                // gives 85+85+70 = 240 plus spacer 15. Sub-table 1 gives 85+70 = 155 plus 15+85 =
                // 100. Both total 255.
                if (columnRepeater != numberOfColumnRepeats-1 && columnsToPrint.Count - 1 != XRTableCellToRepeat)
                {
                    totalParameterWidth += ColumnValueWidth + ColumnSpacerWidth; // ignore de breedte van de laatste value cell (deze heeft namelijk geen spacer na zich, dus voegt het aantal kolombreedtes + aantal spacerbreedtes NIET de breedte van de subtabel op)
                }
                else
                {
                    totalSpaceWidth += ColumnSpacerWidth;
                    totalParameterWidth += ColumnValueWidth;
                }
            }

            // de spacer tussen de kolommen
            headerColumnRow.AddSpacerCell(ColumnSpacerWidth, ColumnHeight,UnderlineHeader && columnRepeater + 1 < numberOfColumnRepeats && columnsToPrint.Count - 1 > XRTableCellToRepeat);
        }

        // Voeg de paramnaam label in
        headerParameterRow.AddHeaderCell(_tableParameterValue!.Parameter.Description.GetText(GetLanguageId()), totalParameterWidth, ColumnHeight, HeaderBackgroundColor, ColumnFont, TextAlignment.MiddleCenter, true, true, ShowBorders);

        // Filler that makes the description row as wide as the label row, which has one value cell
        // and one spacer per slot.
        headerParameterRow.AddSpacerCell(totalSpaceWidth, ColumnHeight);

        // A header row that would not fit is treated as starting a new page, so the space is reset
        // to a full page. When ColumnHeight is null, the comparison is false and nothing is
        // deducted.
        if (_currentAvailableVerticalSpace <= ColumnHeight)
            _currentAvailableVerticalSpace = _totalAvailableVerticalSpace;

        subTable.Rows.Add(headerParameterRow);
        _currentAvailableVerticalSpace -= ColumnHeight ?? 0;

        if (_currentAvailableVerticalSpace <= ColumnHeight)
            _currentAvailableVerticalSpace = _totalAvailableVerticalSpace;

        subTable.Rows.Add(headerColumnRow);
        _currentAvailableVerticalSpace -= ColumnHeight ?? 0;
    }

    /// <summary>
    /// Appends the unit description when the parameter has a unit, for example "Moisture" with unit
    /// "%" gives "Moisture - %".
    /// </summary>
    private string GetParameterHeaderText(ListParameter parameter)
    {
        string parameterDescription = parameter.Description.GetText(GetLanguageId());
        if (parameter.UnitId.HasValue)
            parameterDescription += " - " + parameter.Unit.Description.GetText(GetLanguageId());

        return parameterDescription;
    }

    /// <summary>
    /// One data row per entry of indexesToPrint. The count is read from the first column because
    /// every column has the same length.
    /// </summary>
    private void BuildData(XRTable subTable, List<ColumnToPrint> columnsToPrint, int tableRepeater, int numberOfColumnRepeats)
    {
        for (int rowNumber = 0; rowNumber < columnsToPrint.First().FormattedValues.Count;rowNumber++)
        {
            var dataRow = new XRTableRow() { KeepTogether = true }; // rij voor het kolom label (index of referentie/verschil)
            if (RowHeight is not null)
                dataRow.Height = RowHeight.Value;

            // The helper gets the current space, both heights and RepeatHeaders, plus two
            // callbacks. One callback resets the running space to a full page and the other
            // appends the header rows again to this sub-table.
            subTable.CheckHeaderRepeating(_currentAvailableVerticalSpace, RowHeight, ColumnHeight, ColumnSpacerWidth, RepeatHeaders, () => _currentAvailableVerticalSpace = _totalAvailableVerticalSpace, () => BuildHeader(subTable, columnsToPrint, tableRepeater, numberOfColumnRepeats));

            int numberOfXRTableCellsToRepeatOrderBy = tableRepeater * numberOfColumnRepeats;
            // Row count before this row is added, including header and filler rows. It is passed
            // with RowColor and AlternateRowColor to each value cell.
            int rowColorCount = subTable.Rows.Count;
            for (int columnRepeater = 0; columnRepeater < numberOfColumnRepeats; columnRepeater++) // tussen de kolommen de spacer invoegen
            {
                int XRTableCellToRepeat = numberOfXRTableCellsToRepeatOrderBy + columnRepeater; // het huidige nummer van de kolom waarin het label en de waarden zullen worden ingevoegd

                // check of deze cel moet worden ingevuld met betreffende waarde, of dat hij leeg moet worden gelaten in verband met dat de param minder kolommen heeft dan een andere
                if (columnsToPrint.Count - 1 < XRTableCellToRepeat)
                    dataRow.AddSpacerCell(ColumnValueWidth, RowHeight);
                else
                {
                    string value = columnsToPrint[XRTableCellToRepeat].FormattedValues[rowNumber];

                    // Same flag that BuildHeader passes for the matching header cell, so header
                    // and data cells in a slot agree.
                    bool underline = columnRepeater == 0 || ColumnSpacerWidth != 0;
                    Font font = columnsToPrint[XRTableCellToRepeat].IsIndex ? IndexFont : Font;
                    dataRow.AddValueCell(value, ColumnValueWidth, RowHeight, RowExtraWhiteSpace, rowColorCount, font, RowColor, AlternateRowColor, false, underline, ShowBorders);
                }

                // A spacer follows every slot, filled or not, matching the header row's layout.
                dataRow.AddSpacerCell(ColumnSpacerWidth, RowHeight);
            }

            subTable.Rows.Add(dataRow);
            // Only a fixed RowHeight is deducted; when it is null, data rows do not reduce the
            // tracked page space.
            _currentAvailableVerticalSpace -= RowHeight ?? 0;
        }
    }
}
