/*
 * Builds a cross-tab report table at print time from three data tables named on the control: one
 * for row headers, one for column headers and one for the values at each row and column crossing.
 * On BeforePrint, CheckData validates the configured field names, and InitializeData loads the
 * combined records through ReportControlHelper.GetReportData. FillData then sorts and filters them
 * into dictionaries keyed by row id, column id and value slot, and BuildTable lays out one
 * sub-table per slice of columns that fits the page width, each with header rows, data rows and up
 * to three total rows. BuildHeader, BuildData and BuildSummaryRow share a running count of
 * remaining page height, which decides when headers are repeated.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.WpfControls.Controls.Reporting.Helpers;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Reporting;
using DevExpress.Drawing;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace Bestmix.Reporting.Reports.Table
{
    /// <summary>
    /// Abstract DevExpress table whose captions are looked up by id in a list of TText objects
    /// fetched from the application's API client. The designer-visible properties are serialized
    /// with the report layout. The printed content is rebuilt from scratch on every BeforePrint, so
    /// anything added to Rows by hand is discarded.
    /// </summary>
    public abstract class NorrorelReportTableControl<TText> : XRTable where TText : class, IListObjectWithCodeDesc
    {
        /// <summary>
        /// Set by the report's expression binding before printing (ReportControlRegistrar registers
        /// it for BeforePrint).
        /// </summary>
        [Bindable(true)]
        [Browsable(false)]
        public IEnumerable<object> ValueObjects { get; set; }

        /// <summary>
        /// Sets designer defaults. RowHeight and ColumnHeight are left null, so rows and header
        /// rows keep the default height unless a height is configured. RepeatHeaders and
        /// RowsKeepTogether start in a consistent state: the setters switch each other off.
        /// </summary>
        public NorrorelReportTableControl()
        {
            this.HeaderBackgroundColor = Color.DarkGray;

            // Assigning false here does nothing beyond storing the value. The setter only adjusts
            // heights and RowsKeepTogether when it is given true.
            this.RepeatHeaders = false;
            this.ColumnSpacerWidth = 15;
            this.RowColor = System.Drawing.Color.Transparent;
            this.AlternateRowColor = System.Drawing.Color.Transparent;
            // Decimal places used when formatting numeric values and totals, and also passed to
            // GetReportData.
            this.NumberOfDecimals = 2;
            this.ColumnValueWidth = 70;
            this.ColumnField1Width = 100;
            this.ColumnField2Width = 100;
            this.ColumnField3Width = 100;
            this.ColumnField4Width = 100;
            this.ColumnField5Width = 100;
            this.ColumnField6Width = 100;
            this.InsertWhitespaceBelowTable = true;
            // Setting this to true also forces RepeatHeaders back to false through the
            // RowsKeepTogether setter.
            this.RowsKeepTogether = true;
            this.ShowBorders = true;
        }

        #region Design properties

        [DisplayName("Header background color")]
        [Category("Table Design")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual Color HeaderBackgroundColor { get; set; }

        /// <summary>
        /// Passed to every header, value and total cell helper call. UnderlineHeader switches it
        /// off when enabled.
        /// </summary>
        [DisplayName("Show borders")]
        [Category("Table Design")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual bool ShowBorders { get; set; }

        private bool _underlineHeader;
        /// <summary>
        /// Passed to the bottom header row's cells. Turning it on also clears ShowBorders, but
        /// turning it off leaves ShowBorders as it is, so borders must be re-enabled separately.
        /// </summary>
        [DisplayName("Underline header")]
        [Category("Table Design")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual bool UnderlineHeader
        {
            get => _underlineHeader;
            set
            {
                _underlineHeader = value;
                if (_underlineHeader)
                    this.ShowBorders = false;
            }
        }

        private bool _repeatHeaders;
        /// <summary>
        /// Turning this on gives RowHeight and ColumnHeight a height of 30 when they are null,
        /// because the page-space bookkeeping needs real heights to decide when to repeat the
        /// header. It also clears RowsKeepTogether, since the two options exclude each other. The
        /// chain ends there: the height setters only react to null, and the RowsKeepTogether setter
        /// only reacts to true.
        /// </summary>
        [DisplayName("Repeat headers on each page")]
        [Category("Table Design")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual bool RepeatHeaders
        {
            get => _repeatHeaders;
            set
            {
                _repeatHeaders = value;
                if (_repeatHeaders)
                {
                    // Only null heights are filled in, so heights the designer has already set are
                    // kept.
                    if (this.RowHeight == null)
                        this.RowHeight = 30;

                    if (this.ColumnHeight == null)
                        this.ColumnHeight = 30;

                    // Setting RowsKeepTogether to false does not call back into RepeatHeaders, so
                    // there is no loop.
                    this.RowsKeepTogether = false;
                }
            }
        }

        [DisplayName("Insert whitespace below table")]
        [Category("Table Design")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual bool InsertWhitespaceBelowTable { get; set; }

        private bool _keepTogether;
        /// <summary>
        /// Copied to the KeepTogether flag of each outer row that wraps a sub-table. Enabling it
        /// switches RepeatHeaders off.
        /// </summary>
        [DisplayName("Keep together")]
        [Category("Table Design")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual bool RowsKeepTogether
        {
            get => _keepTogether;
            set
            {
                _keepTogether = value;
                if (_keepTogether)
                    this.RepeatHeaders = false;
            }
        }

        [DisplayName("Row extra whitespace")]
        [Category("Table Design")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual int RowExtraWhiteSpace { get; set; }

        private int? _rowHeight;
        /// <summary>
        /// Height of each data and total row; null leaves the default height and counts as 0 in the
        /// space bookkeeping. Clearing it turns RepeatHeaders off.
        /// </summary>
        [DisplayName("Row height")]
        [Category("Table Design")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual int? RowHeight
        {
            get => _rowHeight;
            set
            {
                _rowHeight = value;
                if (_rowHeight == null)
                    this.RepeatHeaders = false;
            }
        }

        private int? _columnHeight;
        /// <summary>
        /// Height of each header row; null leaves the default height and counts as 0 in the space
        /// bookkeeping. Clearing it turns RepeatHeaders off.
        /// </summary>
        [DisplayName("Column height")]
        [Category("Table Design")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual int? ColumnHeight
        {
            get => _columnHeight;
            set
            {
                _columnHeight = value;
                if (_columnHeight == null)
                    this.RepeatHeaders = false;
            }
        }

        [DisplayName("Width spacer")]
        [Category("Table Design")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual int ColumnSpacerWidth { get; set; }

        [DisplayName("Width value")]
        [Category("Table Design")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual int ColumnValueWidth { get; set; }

        [DisplayName("Width field 1")]
        [Category("Table Design")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual int ColumnField1Width { get; set; }

        [DisplayName("Width field 2")]
        [Category("Table Design")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual int ColumnField2Width { get; set; }

        [DisplayName("Width field 3")]
        [Category("Table Design")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual int ColumnField3Width { get; set; }

        [DisplayName("Width field 4")]
        [Category("Table Design")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual int ColumnField4Width { get; set; }

        [DisplayName("Width field 5")]
        [Category("Table Design")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual int ColumnField5Width { get; set; }

        [DisplayName("Width field 6")]
        [Category("Table Design")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual int ColumnField6Width { get; set; }

        [DisplayName("Decimals")]
        [Category("Table Design")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public int NumberOfDecimals { get; set; }

        [DisplayName("Font")]
        [Category("Table Design")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public override DXFont Font
        {
            get => base.Font;
            set => base.Font = value;
        }

        [DisplayName("Row header font")]
        [Category("Table Design")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual Font RowFont { get; set; }

        [DisplayName("Column header font")]
        [Category("Table Design")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual Font ColumnFont { get; set; }

        [DisplayName("Total font")]
        [Category("Table Design")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual Font TotalFont { get; set; }

        [DisplayName("Row color")]
        [Category("Table Design")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual Color RowColor { get; set; }

        [DisplayName("Alternate row color")]
        [Category("Table Design")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual Color AlternateRowColor { get; set; }

        #endregion

        #region Data properties

        [DisplayName("Caption text id")]
        [Category("Table Design")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual int? CaptionId { get; set; }

        private string _rowDataTable;
        /// <summary>
        /// Name of the data table supplying row ids and row header fields. Each of the three
        /// data-table setters passes the new name to DataColumnsConverter.Refresh. InitializeData
        /// does nothing without a row table.
        /// </summary>
        [DisplayName("Row data table")]
        [Category("Table Data")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        [TypeConverter(typeof(DataTablesConverter))]
        public virtual string RowDataTable
        {
            get => _rowDataTable;
            set
            {
                _rowDataTable = value;
                DataColumnsConverter.Refresh(_rowDataTable);
            }
        }

        private string _columnDataTable;
        [DisplayName("Column data table")]
        [Category("Table Data")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        [TypeConverter(typeof(DataTablesConverter))]
        public virtual string ColumnDataTable
        {
            get => _columnDataTable;
            set
            {
                _columnDataTable = value;
                DataColumnsConverter.Refresh(_columnDataTable);
            }
        }

        private string _valueDataTable;
        [DisplayName("Value data table")]
        [Category("Table Data")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        [TypeConverter(typeof(DataTablesConverter))]
        public virtual string ValueDataTable
        {
            get => _valueDataTable;
            set
            {
                _valueDataTable = value;
                DataColumnsConverter.Refresh(_valueDataTable);
            }
        }

        [DisplayName("Caption row field 1 text id")]
        [Category("Table Design")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual int? RowField1CaptionId { get; set; }

        [DisplayName("Caption row field 2 text id")]
        [Category("Table Design")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual int? RowField2CaptionId { get; set; }

        [DisplayName("Caption row field 3 text id")]
        [Category("Table Design")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual int? RowField3CaptionId { get; set; }

        [DisplayName("Caption row field 4 text id")]
        [Category("Table Design")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual int? RowField4CaptionId { get; set; }

        [DisplayName("Caption row field 5 text id")]
        [Category("Table Design")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual int? RowField5CaptionId { get; set; }

        [DisplayName("Caption row field 6 text id")]
        [Category("Table Design")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual int? RowField6CaptionId { get; set; }

        [DisplayName("Caption value A text id")]
        [Category("Table Design")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual int? ValueACaptionId { get; set; }

        [DisplayName("Caption value B text id")]
        [Category("Table Design")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual int? ValueBCaptionId { get; set; }

        [DisplayName("Value A")]
        [Category("Table Data")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        [TypeConverter(typeof(ValueDataColumnsConverter))]
        public virtual string Value { get; set; }

        [DisplayName("Value B")]
        [Category("Table Data")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        [TypeConverter(typeof(ValueDataColumnsConverter))]
        public virtual string ValueB { get; set; }

        [DisplayName("Row field 1")]
        [Category("Table Data")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        [TypeConverter(typeof(RowDataColumnsConverter))]
        public virtual string RowField1 { get; set; }

        [DisplayName("Row field 2")]
        [Category("Table Data")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        [TypeConverter(typeof(RowDataColumnsConverter))]
        public virtual string RowField2 { get; set; }

        [DisplayName("Row field 3")]
        [Category("Table Data")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        [TypeConverter(typeof(RowDataColumnsConverter))]
        public virtual string RowField3 { get; set; }

        [DisplayName("Row field 4")]
        [Category("Table Data")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        [TypeConverter(typeof(RowDataColumnsConverter))]
        public virtual string RowField4 { get; set; }

        [DisplayName("Row field 5")]
        [Category("Table Data")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        [TypeConverter(typeof(RowDataColumnsConverter))]
        public virtual string RowField5 { get; set; }

        [DisplayName("Row field 6")]
        [Category("Table Data")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        [TypeConverter(typeof(RowDataColumnsConverter))]
        public virtual string RowField6 { get; set; }

        [DisplayName("Row sort")]
        [Category("Table Data")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        [TypeConverter(typeof(RowDataColumnsConverter))]
        public virtual string RowSort { get; set; }

        [DisplayName("Row sorting")]
        [Category("Table Data")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual string RowSortingDirectionName { get; set; } = NorrorelReportSortingDirection.Ascending.Name;

        [DisplayName("Row filter")]
        [Category("Table Data")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        [TypeConverter(typeof(RowDataColumnsConverter))]
        public virtual string RowFilter { get; set; }

        [DisplayName("Row filter data")]
        [Category("Table Data")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual string RowFilterData { get; set; }

        [DisplayName("Advanced row filter")]
        [Category("Table Data")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual string AdvancedRowFilter { get; set; }

        [DisplayName("Column field 1")]
        [Category("Table Data")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        [TypeConverter(typeof(ColumnDataColumnsConverter))]
        public virtual string ColumnField1 { get; set; }

        [DisplayName("Column field 2")]
        [Category("Table Data")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        [TypeConverter(typeof(ColumnDataColumnsConverter))]
        public virtual string ColumnField2 { get; set; }

        [DisplayName("Column field 3")]
        [Category("Table Data")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        [TypeConverter(typeof(ColumnDataColumnsConverter))]
        public virtual string ColumnField3 { get; set; }

        [DisplayName("Column field 4")]
        [Category("Table Data")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        [TypeConverter(typeof(ColumnDataColumnsConverter))]
        public virtual string ColumnField4 { get; set; }

        [DisplayName("Column field 5")]
        [Category("Table Data")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        [TypeConverter(typeof(ColumnDataColumnsConverter))]
        public virtual string ColumnField5 { get; set; }

        [DisplayName("Column field 6")]
        [Category("Table Data")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        [TypeConverter(typeof(ColumnDataColumnsConverter))]
        public virtual string ColumnField6 { get; set; }

        [DisplayName("Column sort")]
        [Category("Table Data")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        [TypeConverter(typeof(ColumnDataColumnsConverter))]
        public virtual string ColumnSort { get; set; }

        [DisplayName("Column sorting")]
        [Category("Table Data")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual string ColumnSortingDirectionName { get; set; } = NorrorelReportSortingDirection.Ascending.Name;

        [DisplayName("Column filter")]
        [Category("Table Data")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        [TypeConverter(typeof(ColumnDataColumnsConverter))]
        public virtual string ColumnFilter { get; set; }

        [DisplayName("Column filter data")]
        [Category("Table Data")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual string ColumnFilterData { get; set; }

        [DisplayName("Advanced column filter")]
        [Category("Table Data")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual string AdvancedColumnFilter { get; set; }

        [DisplayName("Caption total field 1 text id")]
        [Category("Table Design")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual int? TotalField1CaptionId { get; set; }

        [DisplayName("Caption total field 2 text id")]
        [Category("Table Design")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual int? TotalField2CaptionId { get; set; }

        [DisplayName("Caption total field 3 text id")]
        [Category("Table Design")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual int? TotalField3CaptionId { get; set; }

        [DisplayName("Caption row total text id")]
        [Category("Table Design")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        public virtual int? RowTotalFieldCaptionId { get; set; }

        [DisplayName("Total field 1 A")]
        [Category("Table Data")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        [TypeConverter(typeof(ValueDataColumnsConverter))]
        public virtual string TotalField1 { get; set; }

        [DisplayName("Total field 1 B")]
        [Category("Table Data")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        [TypeConverter(typeof(ValueDataColumnsConverter))]
        public virtual string TotalField1B { get; set; }

        [DisplayName("Total field 2")]
        [Category("Table Data")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        [TypeConverter(typeof(ValueDataColumnsConverter))]
        public virtual string TotalField2 { get; set; }

        [DisplayName("Total field 2 B")]
        [Category("Table Data")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        [TypeConverter(typeof(ValueDataColumnsConverter))]
        public virtual string TotalField2B { get; set; }

        [DisplayName("Total field 3")]
        [Category("Table Data")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        [TypeConverter(typeof(ValueDataColumnsConverter))]
        public virtual string TotalField3 { get; set; }

        [DisplayName("Total field 3 B")]
        [Category("Table Data")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        [TypeConverter(typeof(ValueDataColumnsConverter))]
        public virtual string TotalField3B { get; set; }

        [DisplayName("Row total field")]
        [Category("Table Data")]
        [Browsable(true)]
        [Bindable(false)]
        [DevExpress.Utils.Serializing.XtraSerializableProperty()]
        [TypeConverter(typeof(ValueDataColumnsConverter))]
        public virtual string RowTotalField { get; set; }

        #endregion

        #region Related objects

        /// <summary>
        /// Caption texts, loaded on first use and reused for the life of the control.
        /// </summary>
        private IList<TText> _texts;

        /// <summary>
        /// Language used for caption lookups and passed to GetReportData; ReportControlHelper
        /// resolves it from the owning report.
        /// </summary>
        public int LanguageId => ReportControlHelper.GetReportLanguageId(this.Report);

        /// <summary>
        /// Blocks on the async API call to fetch all TText objects with no filter. Because of ??=,
        /// later calls reuse the stored list; a null result leaves the field null, so the fetch is
        /// tried again on the next call.
        /// </summary>
        public IList<TText> GetTexts() => _texts ??= AsyncHelpers.RunSync<IList<TText>>(async () => await ApiClient.GetListObjects<TText>((IApiFilter)null, false)); 

        private INorrorelApiClient ApiClient => NorrorelApplication.CurrentApplication.ApiClient;

        #endregion

        #region Data

        /// <summary>
        /// Printable value text keyed by (row id, column id, value slot 0 for A or 1 for B). It
        /// also receives the row-total column's sums under column id totalColumnIndex.
        /// </summary>
        private Dictionary<ResultValuesKey, string> _resultValues { get; set; }
        /// <summary>
        /// Running sums. For per-column totals the first key part is the total-row slot 0–2. For
        /// row totals the first key part is the row id and the column is totalColumnIndex.
        /// </summary>
        private Dictionary<ResultValuesKey, double> _totalValues { get; set; }
        /// <summary>
        /// Header texts per row id, taken from the first record seen for that id in sorted order.
        /// _columnData does the same per column id.
        /// </summary>
        private Dictionary<int, HeaderInfo> _rowData { get; set; }
        private Dictionary<int, HeaderInfo> _columnData { get; set; }
        /// <summary>
        /// Maps a display position (0, 1, 2, …) to a row id, in the order rows were first met after
        /// sorting. _columnIndexes does the same for columns. The values are nullable, and the
        /// layout loops treat a null lookup as an empty position.
        /// </summary>
        private Dictionary<int, int?> _rowIndexes { get; set; }
        private Dictionary<int, int?> _columnIndexes { get; set; }
        /// <summary>
        /// Sentinel column id for the row-total column. Header, data and total builders check for
        /// it to give that column full width and no per-column totals.
        /// </summary>
        private const int totalColumnIndex = -999;
        private List<ReportTableRow> _reportDataTable;
        private int _pagewidth;
        /// <summary>
        /// Total number of columns to lay out, counting the row-total column.
        /// </summary>
        private int _numberOfSteps;
        /// <summary>
        /// Width of the row-field block plus one spacer when any row field is shown. For example,
        /// fields 1 and 2 at width 100 with spacer 15 give 215.
        /// </summary>
        private int _columnWidth;
        /// <summary>
        /// Full printable height of a page, used to reset the counter below when a page is
        /// considered full.
        /// </summary>
        private int _totalAvailableVerticalSpace;
        /// <summary>
        /// Height still free on the current page, estimated as rows are added. BuildHeader,
        /// BuildData, BuildSummaryRow and the header-repeat callback all read and lower it.
        /// </summary>
        private int _currentAvailableVerticalSpace;

        /// <summary>
        /// A row field is shown only when its field name is set and its width is positive. Width 0
        /// hides the field, and all its cells, captions and stored header text with it.
        /// </summary>
        private bool _showRowField1 => !string.IsNullOrWhiteSpace(RowField1) && ColumnField1Width > 0;
        private bool _showRowField2 => !string.IsNullOrWhiteSpace(RowField2) && ColumnField2Width > 0;
        private bool _showRowField3 => !string.IsNullOrWhiteSpace(RowField3) && ColumnField3Width > 0;
        private bool _showRowField4 => !string.IsNullOrWhiteSpace(RowField4) && ColumnField4Width > 0;
        private bool _showRowField5 => !string.IsNullOrWhiteSpace(RowField5) && ColumnField5Width > 0;
        private bool _showRowField6 => !string.IsNullOrWhiteSpace(RowField6) && ColumnField6Width > 0;
        /// <summary>
        /// Column fields need only a name, since they share ColumnValueWidth.
        /// </summary>
        private bool _showColumnField1 => !string.IsNullOrWhiteSpace(ColumnField1);
        private bool _showColumnField2 => !string.IsNullOrWhiteSpace(ColumnField2);
        private bool _showColumnField3 => !string.IsNullOrWhiteSpace(ColumnField3);
        private bool _showColumnField4 => !string.IsNullOrWhiteSpace(ColumnField4);
        private bool _showColumnField5 => !string.IsNullOrWhiteSpace(ColumnField5);
        private bool _showColumnField6 => !string.IsNullOrWhiteSpace(ColumnField6);
        /// <summary>
        /// ColumnHeight times the number of visible row fields. Because the arithmetic is lifted
        /// over int?, the result is null when ColumnHeight is null and any row field is shown; a
        /// null makes the comparison in BuildTable false. For example, three visible row fields
        /// with ColumnHeight 30 give 90.
        /// </summary>
        private int? _headerHeight => (_showRowField1 ? ColumnHeight : 0) + (_showRowField2 ? ColumnHeight : 0) + (_showRowField3 ? ColumnHeight : 0) + (_showRowField4 ? ColumnHeight : 0) + (_showRowField5 ? ColumnHeight : 0) + (_showRowField6 ? ColumnHeight : 0);

        #endregion

        #region Build report table

        /// <summary>
        /// The order matters. CheckData clears the rows and validates the configuration, FillData
        /// needs the records CheckData loads, and BuildTable needs the dictionaries FillData fills.
        /// </summary>
        protected override void OnBeforePrint(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBeforePrint(e);

            // On failure, nothing more is built: the table prints whatever ValidateData left in
            // the freshly cleared Rows.
            if (!CheckData())
                return;

            FillData();

            BuildTable();
        }

        /// <summary>
        /// Runs three validations over the row, column and value tables, each given this.Rows and
        /// the same copy of the report's calculated fields. Because they are joined with
        /// &amp;&amp;, validation stops at the first table that fails. Data is loaded only when all
        /// three pass.
        /// </summary>
        private bool CheckData()
        {
            this.Rows.Clear();
            var calculatedFields = GetCalculatedFields();

            if (ReportControlHelper.ValidateData(
                ReportControlHelper.GetReportData(this.Report.DataSource as NorrorelReportDataSource, this.RowDataTable)?.ToList(),
                this.Rows, new List<TableFieldInfo>(),
                new List<TableFieldInfo>
                {
                    new TableFieldInfo(this.RowField1, NorrorelTranslateToken.Report_RowField1),
                    new TableFieldInfo(this.RowField2, NorrorelTranslateToken.Report_RowField2),
                    new TableFieldInfo(this.RowField3, NorrorelTranslateToken.Report_RowField3),
                    new TableFieldInfo(this.RowField4, NorrorelTranslateToken.Report_RowField4),
                    new TableFieldInfo(this.RowField5, NorrorelTranslateToken.Report_RowField5),
                    new TableFieldInfo(this.RowField6, NorrorelTranslateToken.Report_RowField6),
                    new TableFieldInfo(this.RowSort, NorrorelTranslateToken.Report_RowSort),
                    new TableFieldInfo(this.RowFilter, NorrorelTranslateToken.Report_RowFilter),
                }, calculatedFields)
                &&
                ReportControlHelper.ValidateData(
                ReportControlHelper.GetReportData(this.Report.DataSource as NorrorelReportDataSource, this.ColumnDataTable)?.ToList(),
                this.Rows, new List<TableFieldInfo>(),
                new List<TableFieldInfo>
                {
                    new TableFieldInfo(this.ColumnField1, NorrorelTranslateToken.Report_ColumnField1),
                    new TableFieldInfo(this.ColumnField2, NorrorelTranslateToken.Report_ColumnField2),
                    new TableFieldInfo(this.ColumnField3, NorrorelTranslateToken.Report_ColumnField3),
                    new TableFieldInfo(this.ColumnField4, NorrorelTranslateToken.Report_ColumnField4),
                    new TableFieldInfo(this.ColumnField5, NorrorelTranslateToken.Report_ColumnField5),
                    new TableFieldInfo(this.ColumnField6, NorrorelTranslateToken.Report_ColumnField6),
                    new TableFieldInfo(this.ColumnSort, NorrorelTranslateToken.Report_ColumnSort),
                    new TableFieldInfo(this.ColumnFilter, NorrorelTranslateToken.Report_ColumnFilter),
                }, calculatedFields)
                &&
                ReportControlHelper.ValidateData(
                ReportControlHelper.GetReportData(this.Report.DataSource as NorrorelReportDataSource, this.ValueDataTable)?.ToList(),
                this.Rows,
                new List<TableFieldInfo>
                {
                    new TableFieldInfo(this.Value, NorrorelTranslateToken.Report_ValueA),
                },
                new List<TableFieldInfo>
                {
                    new TableFieldInfo(this.ValueB, NorrorelTranslateToken.Report_ValueB),

                    new TableFieldInfo(this.TotalField1, NorrorelTranslateToken.Report_TotalField1A),
                    new TableFieldInfo(this.TotalField2, NorrorelTranslateToken.Report_TotalField2A),
                    new TableFieldInfo(this.TotalField3, NorrorelTranslateToken.Report_TotalField3A),

                    new TableFieldInfo(this.TotalField1B, NorrorelTranslateToken.Report_TotalField1B),
                    new TableFieldInfo(this.TotalField2B, NorrorelTranslateToken.Report_TotalField2B),
                    new TableFieldInfo(this.TotalField3B, NorrorelTranslateToken.Report_TotalField3B),

                    new TableFieldInfo(this.RowTotalField, NorrorelTranslateToken.Report_RowTotalField),
                }, calculatedFields))
            {
                InitializeData();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Loads the joined records and gives every lookup dictionary a new empty instance, so
        /// repeated prints do not mix in old values. The dictionaries are replaced only after
        /// records are returned.
        /// </summary>
        private void InitializeData()
        {
            // Without a data source or a row table there is nothing to load, and the method
            // returns before touching any field.
            if (this.Report.DataSource == null || RowDataTable == null)
                return;

            // A single call receives every field name, sort, filter, the language and the decimal
            // count, and returns one ReportTableRow per record, carrying row, column, value and
            // total parts.
            _reportDataTable = ReportControlHelper.GetReportData(
                GetCalculatedFields(),
                this.Report.DataSource as NorrorelReportDataSource,
                this.RowDataTable,
                this.ColumnDataTable,
                this.ValueDataTable,
                this.RowField1,this.RowField2,this.RowField3,this.RowField4,this.RowField5,this.RowField6,this.RowSort,this.RowFilter,
                this.ColumnField1, this.ColumnField2, this.ColumnField3, this.ColumnField4, this.ColumnField5, this.ColumnField6,this.ColumnSort,   this.ColumnFilter, 
                this.Value,  this.ValueB,
                this.TotalField1,this.TotalField2,this.TotalField3,
                this.TotalField1B,this.TotalField2B,this.TotalField3B,
                this.RowTotalField,this.AdvancedRowFilter, this.AdvancedColumnFilter, this.LanguageId, this.NumberOfDecimals);

            if (_reportDataTable == null)
                return;

            _resultValues = new Dictionary<ResultValuesKey, string>();
            _totalValues = new Dictionary<ResultValuesKey, double>();
            _rowData = new Dictionary<int, HeaderInfo>();
            _columnData = new Dictionary<int, HeaderInfo>();
            _rowIndexes = new Dictionary<int, int?>();
            _columnIndexes = new Dictionary<int, int?>();

            // With repeated headers, header rows that have no height of their own take the data
            // row height, so the page-space estimate has a real value for both.
            if (this.RepeatHeaders && this.RowHeight.HasValue && !this.ColumnHeight.HasValue)
                this.ColumnHeight = this.RowHeight;
        }

        /// <summary>
        /// Returns a new list holding the root report's calculated fields, so each caller gets its
        /// own list object.
        /// </summary>
        private List<CalculatedField> GetCalculatedFields()
        {
            List<CalculatedField> calculatedFields = new List<CalculatedField>();
            calculatedFields.AddRange(this.RootReport.CalculatedFields);

            return calculatedFields;
        }

        /// <summary>
        /// Picks how crossing values become text. Numeric values are parsed back from their string
        /// form and formatted with NumberOfDecimals; text that does not parse is passed on as null.
        /// All other values use plain ToString, and null stays null.
        /// </summary>
        private Func<object, string> CreateConverter(Type type)
        {
            if (type == typeof(double) || type == typeof(double?))
            {
                return obj => ReportControlHelper.FormatNumber((double.TryParse(obj?.ToString(), out var x) ? (double?)x : null), NumberOfDecimals);
            }
            else
            {
                return obj => obj?.ToString();
            }
        }

        /// <summary>
        /// Turns the loaded records into the lookup dictionaries used by the layout. Records pass
        /// both filters first. A row pass in row-sort order then stores values, row headers and
        /// totals. A column pass in column-sort order stores column headers. Finally the optional
        /// row-total column is appended. With no records at all, the dictionaries stay empty.
        /// </summary>
        private void FillData()
        {
            // Get type of column "ValueA" and create generic converter
            var firstRow = _reportDataTable?.FirstOrDefault();

            if (firstRow == null) return;

            // One converter is used for every value, chosen from the runtime type of the first
            // record's value A. A null value A counts as double?, so numeric formatting is
            // assumed.
            var converter = CreateConverter((firstRow.ValueA)?.GetType() ?? typeof(double?));

            int rowCounter = 0;
            int columnCounter = 0;

            // Null when no filter data is set. The Where below then drops every record if a filter
            // field is configured.
            var rowFilterData = RowFilterData?.Split(',').Select(x => x.Trim()).ToList();
            var columnFilterData = ColumnFilterData?.Split(',').Select(x => x.Trim()).ToList();

            // Deferred query: it is enumerated separately by the row pass and by the column pass.
            var dataTable = _reportDataTable.AsEnumerable().Where(row => string.IsNullOrWhiteSpace(RowFilter) || (rowFilterData?.Contains(row.RowFilter.Trim(), StringComparer.OrdinalIgnoreCase) ?? false))
                                                                     .Where(row => string.IsNullOrWhiteSpace(ColumnFilter) || (columnFilterData?.Contains(row.ColumnFilter.Trim(), StringComparer.OrdinalIgnoreCase) ?? false));

            // LINQ ordering is stable, and the later OrderByDescending becomes the primary key
            // while keeping the earlier order among ties. In ascending mode the descending keys
            // are all null, so the ascending order (numeric sort value, then text) survives. In
            // descending mode the ascending keys are all null, so only the descending sort
            // applies. With no sort field, or an unknown direction, every key is null and the data
            // order is kept.
            var rowRows = dataTable.OrderBy(row => RowSortingDirectionName == NorrorelReportSortingDirection.Ascending.Name && !string.IsNullOrWhiteSpace(RowSort) ? row.RowSortNumerical : (double?)null).ThenBy(row => RowSortingDirectionName == NorrorelReportSortingDirection.Ascending.Name && !string.IsNullOrWhiteSpace(RowSort) ? row.RowSort : null).OrderByDescending(row => RowSortingDirectionName == NorrorelReportSortingDirection.Descending.Name && !string.IsNullOrWhiteSpace(RowSort) ? row.RowSortNumerical : (double?)null).ThenByDescending(row => RowSortingDirectionName == NorrorelReportSortingDirection.Descending.Name && !string.IsNullOrWhiteSpace(RowSort) ? row.RowSort : null);

            // Several records may share a row id and column id. The first one in sorted order
            // supplies the printed values, while every record adds to the totals.
            foreach (var reportRow in rowRows)
            {
                int rowId = reportRow.RowId;
                int columnId = reportRow.ColumnId;
                var keyA = new ResultValuesKey(rowId, columnId, 0);
                if (!_resultValues.ContainsKey(keyA))
                {
                    _resultValues.Add(keyA, converter(reportRow.ValueA));
                }

                var keyB = new ResultValuesKey(rowId, columnId, 1);
                // Slot 1 is filled only when ValueB is configured, and BuildData reads slot 1 only
                // in that case.
                if (!string.IsNullOrWhiteSpace(this.ValueB) && !_resultValues.ContainsKey(keyB))
                {
                    _resultValues.Add(keyB, converter(reportRow.ValueB));
                }

                // Positions follow first appearance in sorted order. Sorted row ids 7, 3, 7, 5
                // give positions 0→7, 1→3 and 2→5.
                if (!_rowData.ContainsKey(rowId))
                {
                    // Hidden row fields are stored as null.
                    _rowData.Add(rowId, new HeaderInfo(_showRowField1 ? reportRow.RowField1 : null, _showRowField2 ? reportRow.RowField2 : null, _showRowField3 ? reportRow.RowField3 : null, _showRowField4 ? reportRow.RowField4 : null, _showRowField5 ? reportRow.RowField5 : null, _showRowField6 ? reportRow.RowField6 : null));
                    _rowIndexes.Add(rowCounter, (int?)rowId);
                    rowCounter++;
                }

                // The second argument selects the total row (0, 1 or 2) and the third selects the
                // A or B half. Each total is summed per column over all filtered records.
                FillTotalValues(columnId, 0, 0, this.TotalField1, reportRow.Total1A);
                FillTotalValues(columnId, 1, 0, this.TotalField2, reportRow.Total2A);
                FillTotalValues(columnId, 2, 0, this.TotalField3, reportRow.Total3A);

                FillTotalValues(columnId, 0, 1, this.TotalField1B, reportRow.Total1B);
                FillTotalValues(columnId, 1, 1, this.TotalField2B, reportRow.Total2B);
                FillTotalValues(columnId, 2, 1, this.TotalField3B, reportRow.Total3B);

                // Row totals go into the sentinel column, with the row id as the first key part.
                FillTotalValues(totalColumnIndex, rowId, 0, this.RowTotalField, reportRow.RowTotal);
            }

            var columnRows = dataTable.OrderBy(x => ColumnSortingDirectionName == NorrorelReportSortingDirection.Ascending.Name && !string.IsNullOrWhiteSpace(ColumnSort) ? x.ColumnSortNumerical : (double?)null).ThenBy(x => ColumnSortingDirectionName == NorrorelReportSortingDirection.Ascending.Name && !string.IsNullOrWhiteSpace(ColumnSort) ? x.ColumnSort : null).OrderByDescending(x => ColumnSortingDirectionName == NorrorelReportSortingDirection.Descending.Name && !string.IsNullOrWhiteSpace(ColumnSort) ? x.ColumnSortNumerical : (double?)null).ThenByDescending(x => ColumnSortingDirectionName == NorrorelReportSortingDirection.Descending.Name && !string.IsNullOrWhiteSpace(ColumnSort) ? x.ColumnSort : null);

            // A column's position comes from its first appearance in column-sort order.
            foreach (var reportRow in columnRows)
            {
                int columnId = reportRow.ColumnId;
                if (!_columnData.ContainsKey(columnId))
                {
                    _columnData.Add(columnId, new HeaderInfo(_showColumnField1 ? reportRow.ColumnField1 : null, _showColumnField2 ? reportRow.ColumnField2 : null, _showColumnField3 ? reportRow.ColumnField3 : null, _showColumnField4 ? reportRow.ColumnField4 : null, _showColumnField5 ? reportRow.ColumnField5 : null, _showColumnField6 ? reportRow.ColumnField6 : null));
                    _columnIndexes.Add(columnCounter, (int?)columnId);
                    columnCounter++;
                }
            }

            // The row-total column is appended after all real columns. Its header holds only the
            // caption text in Field1.
            if (!string.IsNullOrWhiteSpace(this.RowTotalField) && !_columnData.ContainsKey(totalColumnIndex))
            {
                _columnData.Add(totalColumnIndex, new HeaderInfo(ReportControlHelper.GetCaptionText(this.GetTexts(), this.RowTotalFieldCaptionId, this.LanguageId), null, null, null, null, null));
                _columnIndexes.Add(columnCounter, (int?)totalColumnIndex);
                columnCounter++;

                // Copies each summed row total into _resultValues through the same converter, so
                // BuildData prints it like an ordinary value under the sentinel column.
                _totalValues.Keys.Where(x => x.ColumnIndex == totalColumnIndex).ForEach(x => _resultValues.Add(x, converter(_totalValues.GetValueForKey(x))));
            }
        }

        /// <summary>
        /// Adds one record's total into _totalValues when the total field is configured, treating a
        /// null amount as 0. For example, amounts 2.5, null and 4 for one key raise its stored sum
        /// by 6.5. The sum starts from what GetValueForKey gives for a key that is not yet present.
        /// </summary>
        private void FillTotalValues(int columnIndex, int rowIndex, int valueIndex, string totalField, double? totalValue)
        {
            if (!string.IsNullOrWhiteSpace(totalField))
            {
                var key = new ResultValuesKey(rowIndex, columnIndex, valueIndex);
                var total = _totalValues.GetValueForKey(key);
                total += totalValue ?? 0;
                _totalValues[key] = total;
            }
        }

        /// <summary>
        /// Lays out the whole table. The outer table gets one wrapper row per sub-table, and each
        /// sub-table holds as many value columns as fit beside the row-field block on the page.
        /// Sub-table k shows column positions k×n to k×n+n−1, where n is the number of columns per
        /// sub-table, so with 4 per sub-table the second shows positions 4–7. Positions past the
        /// last column become blank spacer cells.
        /// </summary>
        private void BuildTable()
        {
            BeginInit();

            // The page width is measured from the control's Left position.
            _pagewidth = ReportControlHelper.GetPageWidth(RootReport, Left);
            _numberOfSteps = _columnData.Count;
            _columnWidth = (_showRowField1 ? ColumnField1Width : 0) + (_showRowField2 ? ColumnField2Width : 0) + (_showRowField3 ? ColumnField3Width : 0) + (_showRowField4 ? ColumnField4Width : 0) + (_showRowField5 ? ColumnField5Width : 0) + (_showRowField6 ? ColumnField6Width : 0) + (_showRowField1 || _showRowField2 || _showRowField3 || _showRowField4 || _showRowField5 || _showRowField6 ? this.ColumnSpacerWidth : 0);
            _totalAvailableVerticalSpace = ReportControlHelper.TotalAvailableVerticalSpace(this.RootReport);
            // The starting space depends on where the control sits on the page (its Top).
            _currentAvailableVerticalSpace = ReportControlHelper.CurrentAvailableVerticalSpace(this.RootReport, this.Top);

            Rows.Clear();
            // The outer table only stacks the sub-tables; borders and backgrounds come from the
            // cells inside them.
            Borders = DevExpress.XtraPrinting.BorderSide.None;
            BackColor = Color.Transparent;

            // Number of value columns per sub-table, derived from the page width, the row-block
            // width, the value width and the spacer.
            int numberOfColumnRepeats = ReportControlHelper.GetNumberOfColumnRepeats(_pagewidth, _columnWidth, ColumnValueWidth, ColumnSpacerWidth);
            // Number of sub-tables needed to show all _numberOfSteps columns at that count per
            // sub-table.
            int numberOfTableRepeats = ReportControlHelper.GetNumberOfTableRepeats(_numberOfSteps, numberOfColumnRepeats);
            Width = ReportControlHelper.GetTableControlWidth(_columnWidth, ColumnValueWidth, ColumnSpacerWidth, numberOfColumnRepeats);

            for (int tableRepeater = 0; tableRepeater < numberOfTableRepeats; tableRepeater++)
            {
                XRTable subTable = new XRTable() { Width = Width };
                subTable.BeginInit();

                // When repeating headers and the rest of the page cannot hold the header, one row
                // and 16 more, but more than 15 remains, a filler row uses up the rest. The
                // counter then drops to 0, which makes BuildHeader treat the header as the start
                // of a new page. A null _headerHeight or RowHeight makes the comparison false, so
                // no filler is added.
                if (RepeatHeaders && _currentAvailableVerticalSpace < _headerHeight + this.RowHeight + 16 && _currentAvailableVerticalSpace > 15)
                {
                    var spaceRow = new XRTableRow() { KeepTogether = false, Height = _currentAvailableVerticalSpace };
                    subTable.Rows.Add(spaceRow);
                    _currentAvailableVerticalSpace = 0;
                }

                // These three must run in this order. BuildData continues the row numbering and
                // the space counter left by BuildHeader, and BuildSummary continues from
                // BuildData's row count.
                BuildHeader(subTable, tableRepeater, numberOfColumnRepeats);
                int rowNumber = BuildData(subTable, tableRepeater, numberOfColumnRepeats);
                BuildSummary(subTable, tableRepeater, numberOfColumnRepeats, rowNumber);

                // The wrapper row neither grows nor shrinks; RowsKeepTogether decides whether the
                // whole sub-table stays on one page.
                XRTableRow subTableRow = new XRTableRow
                {
                    KeepTogether = RowsKeepTogether,
                    CanShrink = false,
                    CanGrow = false,
                    Width = Width,
                };

                var subTableCell = new XRTableCell
                {
                    Width = Width,
                };

                subTableCell.Controls.Add(subTable);

                subTableRow.Controls.Add(subTableCell);

                Rows.Add(subTableRow);

                if (InsertWhitespaceBelowTable)
                {
                    ReportControlHelper.AddSpacerRow(Rows, 16);
                    _currentAvailableVerticalSpace = _currentAvailableVerticalSpace - 16;
                }

                // The sub-table is sized after all its rows and its wrapper are in place.
                subTable.AdjustSize();
                subTable.EndInit();
            }

            AdjustSize();
            EndInit();
        }

        /// <summary>
        /// Adds up to three kinds of header row to a sub-table. The top row has CaptionId over the
        /// row block and column field 1 over each column. Middle rows hold the further column
        /// fields. A bottom row holds the row-field captions and either the value captions or the
        /// last shown column field. No header rows at all are built when no caption id and no
        /// column field is set.
        /// </summary>
        private void BuildHeader(XRTable subTable, int tableRepeater, int numberOfColumnRepeats)
        {
            if (this.CaptionId == null && ValueACaptionId == null && ValueBCaptionId == null && !_showColumnField1 && !_showColumnField2 && !_showColumnField3 && !_showColumnField4 && !_showColumnField5 && !_showColumnField6)
                return;

            XRTableRow row = new XRTableRow() { KeepTogether = true };

            // Without ColumnHeight the row keeps its default height and counts as 0 in the space
            // estimate.
            if (ColumnHeight != null)
            {
                row.Height = ColumnHeight.Value;
            }

            if (_showRowField1 || _showRowField2 || _showRowField3 || _showRowField4 || _showRowField5 || _showRowField6)
            {
                // The caption cell spans the widths of all visible row fields. The first true flag
                // here is only passed for this top row.
                ReportControlHelper.AddHeaderCell(row, ReportControlHelper.GetCaptionText(this.GetTexts(), this.CaptionId, this.LanguageId), (_showRowField1 ? ColumnField1Width : 0) + (_showRowField2 ? ColumnField2Width : 0) + (_showRowField3 ? ColumnField3Width : 0) + (_showRowField4 ? ColumnField4Width : 0) + (_showRowField5 ? ColumnField5Width : 0) + (_showRowField6 ? ColumnField6Width : 0), ColumnHeight, HeaderBackgroundColor, ColumnFont, TextAlignment.MiddleCenter, true, true, ShowBorders);

                ReportControlHelper.AddSpacerCell(row, ColumnSpacerWidth, ColumnHeight);
            }

            int start = tableRepeater * numberOfColumnRepeats;

            for (int i = 0; i < numberOfColumnRepeats; i++)
            {
                int? columnIndex = _columnIndexes.GetValueForKey(start + i);
                // For the row-total column, Field1 holds the RowTotalFieldCaptionId text.
                if (columnIndex != null)
                    ReportControlHelper.AddHeaderCell(row, _columnData[columnIndex.Value].Field1, ColumnValueWidth, ColumnHeight, HeaderBackgroundColor, ColumnFont, TextAlignment.MiddleCenter, true, DoesValueColumnNeedsLeftBorder(i), ShowBorders);
                else
                    ReportControlHelper.AddSpacerCell(row, ColumnValueWidth, ColumnHeight);

                ReportControlHelper.AddSpacerCell(row, ColumnSpacerWidth, ColumnHeight);
            }

            // A row that would leave at most one header height means a page break is assumed, so
            // the counter restarts from a full page before this row's height is subtracted. A null
            // ColumnHeight makes the comparison false.
            if (_currentAvailableVerticalSpace <= ColumnHeight)
                _currentAvailableVerticalSpace = _totalAvailableVerticalSpace;

            subTable.Rows.Add(row);
            _currentAvailableVerticalSpace = _currentAvailableVerticalSpace - (ColumnHeight ?? 0);

            // The count of leading visible column fields, plus one when a value A caption exists.
            // Middle rows are built for j from 2 up to one less than that. With column fields 1–3
            // and no value caption this gives 3, so there is one middle row (j = 2); with a value
            // A caption it gives 4, so there are two (j = 2, 3).
            int lastColumnIndex = GetLastShowColumnIndex() + (this.ValueACaptionId != null ? 1 : 0);

            for (int j = 2; j < lastColumnIndex; j++)
            {
                XRTableRow row2 = new XRTableRow() { KeepTogether = true };

                if (ColumnHeight != null)
                {
                    row2.Height = ColumnHeight.Value;
                }

                // The middle rows add the empty block cell and the spacer without checking whether
                // any row field is shown. The block cell's width is then 0.
                ReportControlHelper.AddHeaderCell(row2, null, (_showRowField1 ? ColumnField1Width : 0) + (_showRowField2 ? ColumnField2Width : 0) + (_showRowField3 ? ColumnField3Width : 0) + (_showRowField4 ? ColumnField4Width : 0) + (_showRowField5 ? ColumnField5Width : 0) + (_showRowField6 ? ColumnField6Width : 0), ColumnHeight, HeaderBackgroundColor, ColumnFont, TextAlignment.MiddleCenter, false, true, ShowBorders);

                ReportControlHelper.AddSpacerCell(row2, ColumnSpacerWidth, ColumnHeight);

                for (int i = 0; i < numberOfColumnRepeats; i++)
                {
                    int? columnIndex = _columnIndexes.GetValueForKey(start + i);
                    if (columnIndex != null)
                        ReportControlHelper.AddHeaderCell(row2, _columnData[columnIndex.Value].GetField(j), ColumnValueWidth, ColumnHeight, HeaderBackgroundColor, ColumnFont, TextAlignment.MiddleCenter, false, DoesValueColumnNeedsLeftBorder(i), ShowBorders);
                    else
                        ReportControlHelper.AddSpacerCell(row2, ColumnValueWidth, ColumnHeight);

                    ReportControlHelper.AddSpacerCell(row2, ColumnSpacerWidth, ColumnHeight);
                }

                if (_currentAvailableVerticalSpace <= ColumnHeight)
                    _currentAvailableVerticalSpace = _totalAvailableVerticalSpace;

                subTable.Rows.Add(row2);
                _currentAvailableVerticalSpace = _currentAvailableVerticalSpace - (ColumnHeight ?? 0);
            }

            // The bottom row is added when any row or value caption id is set or any column field
            // after the first is shown. Column field 1 alone, with no caption ids, yields only the
            // top row.
            if (this.RowField1CaptionId != null || this.RowField2CaptionId != null || this.RowField3CaptionId != null || this.RowField4CaptionId != null || this.RowField5CaptionId != null || this.RowField6CaptionId != null || this.ValueACaptionId != null || this.ValueBCaptionId != null || _showColumnField2 || _showColumnField3 || _showColumnField4 || _showColumnField5 || _showColumnField6)
            {
                XRTableRow row3 = new XRTableRow() { KeepTogether = true };

                if (ColumnHeight != null)
                {
                    row3.Height = ColumnHeight.Value;
                }

                // The flag in the position that receives DoesValueColumnNeedsLeftBorder for value
                // cells is true only for the first visible row field, so just the leftmost caption
                // asks for it.
                if (_showRowField1)
                    ReportControlHelper.AddHeaderCell(row3, ReportControlHelper.GetCaptionText(GetTexts(), this.RowField1CaptionId,LanguageId), ColumnField1Width, ColumnHeight, HeaderBackgroundColor, ColumnFont, TextAlignment.MiddleLeft, false, true, ShowBorders, this.UnderlineHeader);

                if (_showRowField2)
                    ReportControlHelper.AddHeaderCell(row3, ReportControlHelper.GetCaptionText(GetTexts(), this.RowField2CaptionId, LanguageId), ColumnField2Width, ColumnHeight, HeaderBackgroundColor, ColumnFont, TextAlignment.MiddleLeft, false, !_showRowField1, ShowBorders, this.UnderlineHeader);

                if (_showRowField3)
                    ReportControlHelper.AddHeaderCell(row3, ReportControlHelper.GetCaptionText(GetTexts(), this.RowField3CaptionId, LanguageId), ColumnField3Width, ColumnHeight, HeaderBackgroundColor, ColumnFont, TextAlignment.MiddleLeft, false, !_showRowField1 && !_showRowField2, ShowBorders, this.UnderlineHeader);

                if (_showRowField4)
                    ReportControlHelper.AddHeaderCell(row3, ReportControlHelper.GetCaptionText(GetTexts(), this.RowField4CaptionId, LanguageId), ColumnField4Width, ColumnHeight, HeaderBackgroundColor, ColumnFont, TextAlignment.MiddleLeft, false, !_showRowField1 && !_showRowField2 && !_showRowField3, ShowBorders, this.UnderlineHeader);

                if (_showRowField5)
                    ReportControlHelper.AddHeaderCell(row3, ReportControlHelper.GetCaptionText(GetTexts(), this.RowField5CaptionId, LanguageId), ColumnField5Width, ColumnHeight, HeaderBackgroundColor, ColumnFont, TextAlignment.MiddleLeft, false, !_showRowField1 && !_showRowField2 && !_showRowField3 && !_showRowField4, ShowBorders, this.UnderlineHeader);

                if (_showRowField6)
                    ReportControlHelper.AddHeaderCell(row3, ReportControlHelper.GetCaptionText(GetTexts(), this.RowField6CaptionId,LanguageId), ColumnField6Width, ColumnHeight, HeaderBackgroundColor, ColumnFont, TextAlignment.MiddleLeft, false, !_showRowField1 && !_showRowField2 && !_showRowField3 && !_showRowField4 && !_showRowField5, ShowBorders, this.UnderlineHeader);

                if (_showRowField1 || _showRowField2 || _showRowField3 || _showRowField4 || _showRowField5 || _showRowField6)
                    ReportControlHelper.AddSpacerCell(row3, ColumnSpacerWidth, ColumnHeight);

                for (int i = 0; i < numberOfColumnRepeats; i++)
                {
                    int? columnIndex = _columnIndexes.GetValueForKey(start + i);
                    if (columnIndex != null)
                    {

                        // Real columns get value captions when ValueACaptionId is set. The
                        // row-total column always shows its column header text instead.
                        if (ValueACaptionId != null && columnIndex.Value != totalColumnIndex)
                        {
                            // Integer halving: a width of 70 gives two cells of 35, while 71 also
                            // gives 35 and 35. Here the split depends on ValueBCaptionId, whereas
                            // data rows split on ValueB.
                            int width = this.ValueBCaptionId != null ? ColumnValueWidth / 2 : ColumnValueWidth;

                            ReportControlHelper.AddHeaderCell(row3, ReportControlHelper.GetCaptionText(GetTexts(), this.ValueACaptionId, LanguageId), width, ColumnHeight, HeaderBackgroundColor, ColumnFont, TextAlignment.MiddleLeft, false, DoesValueColumnNeedsLeftBorder(i), ShowBorders, this.UnderlineHeader);
                            if (ValueBCaptionId != null)
                                ReportControlHelper.AddHeaderCell(row3, ReportControlHelper.GetCaptionText(GetTexts(), this.ValueBCaptionId, LanguageId), width, ColumnHeight, HeaderBackgroundColor, ColumnFont, TextAlignment.MiddleLeft, false, true, ShowBorders, this.UnderlineHeader);
                        }
                        else
                        {
                            var headerInfo = _columnData[columnIndex.Value];
                            // Falls back to the last visible column field, so the column header
                            // ends directly above the values.
                            ReportControlHelper.AddHeaderCell(row3, GetLastShowColumnField(headerInfo), ColumnValueWidth, ColumnHeight, HeaderBackgroundColor, ColumnFont, TextAlignment.MiddleCenter, false, DoesValueColumnNeedsLeftBorder(i), ShowBorders, this.UnderlineHeader);
                        }
                    }
                    else
                    {
                        ReportControlHelper.AddSpacerCell(row3, ColumnValueWidth, ColumnHeight);
                    }

                    ReportControlHelper.AddSpacerCell(row3, ColumnSpacerWidth, ColumnHeight);
                }

                if (_currentAvailableVerticalSpace <= ColumnHeight)
                    _currentAvailableVerticalSpace = _totalAvailableVerticalSpace;

                subTable.Rows.Add(row3);
                _currentAvailableVerticalSpace = _currentAvailableVerticalSpace - (ColumnHeight ?? 0);
            }
        }

        /// <summary>
        /// Counts the column fields shown from field 1 onward, stopping at the first one not shown.
        /// If fields 1, 2 and 4 are set, it returns 2.
        /// </summary>
        private int GetLastShowColumnIndex()
        {
            if (!_showColumnField1)
                return 0;
            if (!_showColumnField2)
                return 1;
            if (!_showColumnField3)
                return 2;
            if (!_showColumnField4)
                return 3;
            if (!_showColumnField5)
                return 4;
            if (!_showColumnField6)
                return 5;

            return 6;
        }

        /// <summary>
        /// Picks the deepest column header text for the bottom header row, using the same
        /// stop-at-first-gap rule as GetLastShowColumnIndex. When only field 1 is shown it returns
        /// Field2, which FillData stored as null because field 2 is hidden.
        /// </summary>
        private string GetLastShowColumnField(HeaderInfo headerInfo)
        {
            if (!_showColumnField3)
                return headerInfo.Field2;
            if (!_showColumnField4)
                return headerInfo.Field3;
            if (!_showColumnField5)
                return headerInfo.Field4;
            if (!_showColumnField6)
                return headerInfo.Field5;

            return headerInfo.Field6;
        }

        /// <summary>
        /// True for every value column when a spacer width is set. Otherwise it is true only for
        /// the first column position, and only when no row field is shown.
        /// </summary>
        private bool DoesValueColumnNeedsLeftBorder(int columnRepeater)
        {
            return (!this._showRowField1 && !this._showRowField2 && !this._showRowField3 && !this._showRowField4 && !this._showRowField5 && !this._showRowField6 && columnRepeater == 0) || this.ColumnSpacerWidth > 0;
        }

        /// <summary>
        /// Adds one data row per row position, in the order FillData set. It returns the number of
        /// rows, which BuildSummary uses to keep the row numbering running into the total rows.
        /// _rowIndexes holds exactly the positions 0 to _rowData.Count − 1, since both are filled
        /// together.
        /// </summary>
        private int BuildData(XRTable subTable, int tableRepeater, int numberOfColumnRepeats)
        {
            int rowNumber = 0;
            // Same condition under which BuildHeader adds no rows. It is passed where BuildHeader
            // passes true only for its first row, so data rows take that role when there is no
            // header.
            bool noSecondCaption = this.CaptionId == null && this.ValueACaptionId == null && this.ValueBCaptionId == null && !_showColumnField1 && !_showColumnField2 && !_showColumnField3 && !_showColumnField4 && !_showColumnField5 && !_showColumnField6;
            for (rowNumber = 0; rowNumber < _rowData.Count; rowNumber++)
            {
                int? rowIndex = _rowIndexes.GetValueForKey(rowNumber);
                if (rowIndex != null)
                {
                    XRTableRow row = new XRTableRow() { KeepTogether = true };

                    if (RowHeight != null)
                        row.Height = RowHeight.Value;

                    // Runs before the row is added, so a repeated header lands above this row on
                    // the next page.
                    CheckHeaderRepeating(subTable, tableRepeater, numberOfColumnRepeats);

                    if (_showRowField1)
                        ReportControlHelper.AddHeaderCell(row, _rowData[rowIndex.Value].Field1, ColumnField1Width, RowHeight, rowNumber, RowColor, AlternateRowColor, RowFont, TextAlignment.MiddleLeft, noSecondCaption, true, ShowBorders);

                    if (_showRowField2)
                        ReportControlHelper.AddHeaderCell(row, _rowData[rowIndex.Value].Field2, ColumnField2Width, RowHeight, rowNumber, RowColor, AlternateRowColor, RowFont, TextAlignment.MiddleLeft, noSecondCaption, !_showRowField1, ShowBorders);

                    if (_showRowField3)
                        ReportControlHelper.AddHeaderCell(row, _rowData[rowIndex.Value].Field3, ColumnField3Width, RowHeight, rowNumber, RowColor, AlternateRowColor, RowFont, TextAlignment.MiddleLeft, noSecondCaption, !_showRowField1 && !_showRowField2, ShowBorders);

                    if (_showRowField4)
                        ReportControlHelper.AddHeaderCell(row, _rowData[rowIndex.Value].Field4, ColumnField4Width, RowHeight, rowNumber, RowColor, AlternateRowColor, RowFont, TextAlignment.MiddleLeft, noSecondCaption, !_showRowField1 && !_showRowField2 && !_showRowField3, ShowBorders);

                    if (_showRowField5)
                        ReportControlHelper.AddHeaderCell(row, _rowData[rowIndex.Value].Field5, ColumnField5Width, RowHeight, rowNumber, RowColor, AlternateRowColor, RowFont, TextAlignment.MiddleLeft, noSecondCaption, !_showRowField1 && !_showRowField2 && !_showRowField3 && !_showRowField4, ShowBorders);

                    if (_showRowField6)
                        ReportControlHelper.AddHeaderCell(row, _rowData[rowIndex.Value].Field6, ColumnField6Width, RowHeight, rowNumber, RowColor, AlternateRowColor, RowFont, TextAlignment.MiddleLeft, noSecondCaption, !_showRowField1 && !_showRowField2 && !_showRowField3 && !_showRowField4 && !_showRowField5, ShowBorders);

                    if (_showRowField1 || _showRowField2 || _showRowField3 || _showRowField4 || _showRowField5 || _showRowField6)
                        ReportControlHelper.AddSpacerCell(row, ColumnSpacerWidth, RowHeight);

                    int start = tableRepeater * numberOfColumnRepeats;
                    for (int i = 0; i < numberOfColumnRepeats; i++)
                    {
                        int? columnIndex = _columnIndexes.GetValueForKey(start + i);
                        if (columnIndex != null)
                        {
                            // The row-total column has only value slot 0 and always uses full
                            // width.
                            bool doColumnHaveTwoValues = !string.IsNullOrWhiteSpace(this.ValueB) && columnIndex.Value != totalColumnIndex;
                            string value = _resultValues.GetValueForKey(new ResultValuesKey(rowIndex.Value, columnIndex.Value, 0));
                            int columnValueWidth = doColumnHaveTwoValues ? ColumnValueWidth / 2 : ColumnValueWidth;
                            ReportControlHelper.AddValueCell(row, value, columnValueWidth, RowHeight, RowExtraWhiteSpace, rowNumber, RowColor, AlternateRowColor, noSecondCaption, DoesValueColumnNeedsLeftBorder(i), ShowBorders);
                            if (doColumnHaveTwoValues)
                            {
                                value = _resultValues.GetValueForKey(new ResultValuesKey(rowIndex.Value, columnIndex.Value, 1));
                                ReportControlHelper.AddValueCell(row, value, columnValueWidth, RowHeight, RowExtraWhiteSpace, rowNumber, RowColor, AlternateRowColor, noSecondCaption, true, ShowBorders);
                            }

                        }
                        else
                            ReportControlHelper.AddSpacerCell(row, ColumnValueWidth, RowHeight);

                        ReportControlHelper.AddSpacerCell(row, ColumnSpacerWidth, RowHeight);
                    }

                    subTable.Rows.Add(row);
                    // The space estimate is lowered after the row is added. A null RowHeight
                    // counts as 0, so the estimate does not move.
                    _currentAvailableVerticalSpace = _currentAvailableVerticalSpace - (RowHeight ?? 0);
                }
            }

            return rowNumber;
        }

        /// <summary>
        /// Passes the current free space by value. The two callbacks let the helper restart the
        /// counter from a full page and rebuild the header into the same sub-table. The rebuilt
        /// header lowers the counter again through BuildHeader's own bookkeeping.
        /// </summary>
        private void CheckHeaderRepeating(XRTable subTable, int tableRepeater, int numberOfColumnRepeats)
        {
            ReportControlHelper.CheckHeaderRepeating(
                subTable, 
                _currentAvailableVerticalSpace, 
                RowHeight, 
                ColumnHeight, 
                ColumnSpacerWidth, 
                RepeatHeaders, 
                () => _currentAvailableVerticalSpace = _totalAvailableVerticalSpace, 
                () => BuildHeader(subTable, tableRepeater, numberOfColumnRepeats));
        }

        /// <summary>
        /// Adds up to three total rows, in order. Each is built only when its A field is set, and
        /// each continues the row number left by the previous one.
        /// </summary>
        private void BuildSummary(XRTable subTable, int tableRepeater, int numberOfColumnRepeats, int rowNumber)
        {
            int start = tableRepeater * numberOfColumnRepeats;
            rowNumber = this.BuildSummaryRow(subTable, tableRepeater, numberOfColumnRepeats, rowNumber, start, 0, TotalField1, TotalField1B, TotalField1CaptionId);
            rowNumber = this.BuildSummaryRow(subTable, tableRepeater, numberOfColumnRepeats, rowNumber, start, 1, TotalField2, TotalField2B, TotalField2CaptionId);
            rowNumber = this.BuildSummaryRow(subTable, tableRepeater, numberOfColumnRepeats, rowNumber, start, 2, TotalField3, TotalField3B, TotalField3CaptionId);
        }

        /// <summary>
        /// Builds one total row. rowIndex is the total-row slot that FillTotalValues summed into.
        /// Sums are formatted with FormatNumber, whatever type the values had, and the row-total
        /// column gets a blank spacer instead of a total. Whether a cell is split into A and B
        /// halves depends on totalFieldB, not on ValueB.
        /// </summary>
        private int BuildSummaryRow(XRTable subTable, int tableRepeater, int numberOfColumnRepeats, int rowNumber, int initialStep, int rowIndex, string totalFieldA, string totalFieldB, int? totalFieldCaptionId)
        {
            if (!string.IsNullOrWhiteSpace(totalFieldA))
            {
                XRTableRow row = new XRTableRow() { KeepTogether = true };

                if (RowHeight != null)
                    row.Height = RowHeight.Value;

                CheckHeaderRepeating(subTable, tableRepeater, numberOfColumnRepeats);

                // The label cell is added only when one of the first three row fields is shown,
                // but its width covers all visible row fields.
                if (_showRowField1 || _showRowField2 || _showRowField3)
                {
                    ReportControlHelper.AddHeaderCell(row, ReportControlHelper.GetCaptionText(GetTexts(), totalFieldCaptionId, LanguageId), (_showRowField1 ? ColumnField1Width : 0) + (_showRowField2 ? ColumnField2Width : 0) + (_showRowField3 ? ColumnField3Width : 0) + (_showRowField4 ? ColumnField4Width : 0) + (_showRowField5 ? ColumnField5Width : 0) + (_showRowField6 ? ColumnField6Width : 0), RowHeight, HeaderBackgroundColor, this.TotalFont ?? this.RowFont, TextAlignment.MiddleLeft, false, true, ShowBorders);
                    ReportControlHelper.AddSpacerCell(row, ColumnSpacerWidth, RowHeight);
                }

                for (int i = 0; i < numberOfColumnRepeats; i++)
                {
                    int? columnIndex = _columnIndexes.GetValueForKey(initialStep + i);
                    if (columnIndex != null && columnIndex.Value != totalColumnIndex)
                    {
                        bool hasTwoValues = !string.IsNullOrWhiteSpace(totalFieldB);
                        string value = ReportControlHelper.FormatNumber(_totalValues.GetValueForKey(new ResultValuesKey(rowIndex, columnIndex.Value, 0)), NumberOfDecimals);
                        int valueWidth = hasTwoValues ? ColumnValueWidth / 2 : ColumnValueWidth;
                        ReportControlHelper.AddValueCell(row, value, valueWidth, RowHeight, RowExtraWhiteSpace, rowNumber, TotalFont, RowColor, AlternateRowColor, false, DoesValueColumnNeedsLeftBorder(i), ShowBorders);

                        if (hasTwoValues)
                        {
                            value = ReportControlHelper.FormatNumber(_totalValues.GetValueForKey(new ResultValuesKey(rowIndex, columnIndex.Value, 1)), NumberOfDecimals);
                            ReportControlHelper.AddValueCell(row, value, valueWidth, RowHeight, RowExtraWhiteSpace, rowNumber, TotalFont, RowColor, AlternateRowColor, false, true, ShowBorders);
                        }
                    }
                    else
                        ReportControlHelper.AddSpacerCell(row, ColumnValueWidth, RowHeight);

                    ReportControlHelper.AddSpacerCell(row, ColumnSpacerWidth, RowHeight);
                }

                // The number is increased before returning, so the next total row gets the
                // following number for its colour choice.
                rowNumber++;

                // A row that leaves at most one row height means a new page is assumed, so the
                // counter restarts from full-page space before this row is subtracted.
                if (_currentAvailableVerticalSpace <= RowHeight)
                    _currentAvailableVerticalSpace = _totalAvailableVerticalSpace;

                subTable.Rows.Add(row);
                _currentAvailableVerticalSpace = _currentAvailableVerticalSpace - (RowHeight ?? 0);

            }

            return rowNumber;
        }

        #endregion
    }
}
