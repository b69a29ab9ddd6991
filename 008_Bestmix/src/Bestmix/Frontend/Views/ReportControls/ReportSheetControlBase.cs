using System.ComponentModel;
using System.Drawing;
using System.Linq;
using JetBrains.Annotations;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.WpfControls.Controls.Reporting.Helpers;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Reporting.Helpers;
using DevExpress.Utils.Serializing;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using DXFont = DevExpress.Drawing.DXFont;

namespace Bestmix.Frontend.Views.ReportControls
{
    /// <summary>
    /// Base class for report sheets (for each composition)
    /// </summary>
    /// <seealso cref="DevExpress.XtraReports.UI.XRTable" />
    public abstract class ReportSheetControlBase : XRTable
    {
        /// <summary>
        /// Called after the data of the sheet is validated
        /// </summary>
        public abstract void Build();
        /// <summary>
        /// If the data validation was <c>true</c>, <see cref="Build"/> will be called
        /// </summary>
        public abstract bool ValidateData();
        /// <summary>
        /// Layout state filled in by BuildTable before Build runs; derived classes read and update
        /// these while laying out rows. CurrentAvailableVerticalSpace is lowered as rows and
        /// spacers are added.
        /// </summary>
        public int Pagewidth;
        public int NumberOfSteps;
        public int TotalAvailableVerticalSpace;
        public int CurrentAvailableVerticalSpace;
        public int NumberOfColumnRepeats;
        public int NumberOfTableRepeats;

        /// <summary>
        /// Initializes the control
        /// </summary>
        public ReportSheetControlBase()
        {
            // Designer defaults; values restored from a saved layout are set after construction
            // and replace these.
            NumberOfDecimalsForValuesSmallerThan10 = 2;
            NumberOfDecimalsForValuesBetween10And100 = 2;
            NumberOfDecimalsForValuesGreaterOrEqualThan100 = 2;
            NumberOfDecimalsForMaterialWeights = 2;
            HeaderBackgroundColor = Color.LightGray;
            ColumnValueWidth = 50;
            ColumnSpacerWidth = 15;
            RowColor = Color.Transparent;
            AlternateRowColor = Color.Transparent;
            // Assigned before RowsKeepTogether so that setting RowsKeepTogether to true last
            // leaves headers off, since the two setters switch each other.
            RepeatHeaders = false;
            InsertWhitespaceBelowTable = true;
            RowsKeepTogether = true;
            ShowBorders = true;
        }
        /// <summary>
        /// Gets or sets the number of decimals for values that are lesser than ten.
        /// </summary>
        /// <value>
        /// The number of decimals for values that are lesser than ten.
        /// </value>
        [DisplayName("Decimals for values < 10")]
        [Category("Sheet")]
        [Browsable(true), Bindable(false)]
        [XtraSerializableProperty()]
        public int NumberOfDecimalsForValuesSmallerThan10 { get; set; }
        /// <summary>
        /// Gets or sets the number of decimals for values that are greater or equal than ten but smaller than 100.
        /// </summary>
        /// <value>
        /// The number of decimals for values that are greater or equal than ten but smaller than 100.
        /// </value>
        [DisplayName("Decimals for values >= 10")]
        [Category("Sheet")]
        [Browsable(true), Bindable(false)]
        [XtraSerializableProperty()]
        public int NumberOfDecimalsForValuesBetween10And100 { get; set; }
        /// <summary>
        /// Gets or sets the number of decimals for values that are great or equal than 100.
        /// </summary>
        /// <value>
        /// The number of decimals for values that are great or equal than at 100.
        /// </value>
        [DisplayName("Decimals for values >= 100")]
        [Category("Sheet")]
        [Browsable(true), Bindable(false)]
        [XtraSerializableProperty()]
        public int NumberOfDecimalsForValuesGreaterOrEqualThan100 { get; set; }
        /// <summary>
        /// Gets or sets the number of decimals for material weights.
        /// </summary>
        /// <value>
        /// The number of decimals for material weights.
        /// </value>
        [DisplayName("Decimals for material weights")]
        [Category("Sheet")]
        [Browsable(true), Bindable(false)]
        [XtraSerializableProperty()]
        public int NumberOfDecimalsForMaterialWeights { get; set; }
        /// <summary>
        /// Gets or sets the color of the header background.
        /// </summary>
        /// <value>
        /// The color of the header background.
        /// </value>
        [DisplayName("Header background color")]
        [Category("Sheet Design")]
        [Browsable(true), Bindable(false)]
        [XtraSerializableProperty()]
        public Color HeaderBackgroundColor { get; set; }
        /// <summary>
        /// Gets or sets the row extra white space.
        /// </summary>
        /// <value>
        /// The row extra white space.
        /// </value>
        [DisplayName("Row extra whitespace")]
        [Category("Sheet Design")]
        [Browsable(true), Bindable(false)]
        [XtraSerializableProperty()]
        public int RowExtraWhiteSpace { get; set; }
        /// <summary>
        /// Gets or sets the width of the value column.
        /// </summary>
        /// <value>
        /// The width of the value column.
        /// </value>
        [DisplayName("Width value")]
        [Category("Sheet Design")]
        [Browsable(true), Bindable(false)]
        [XtraSerializableProperty()]
        public int ColumnValueWidth { get; set; }
        /// <summary>
        /// Gets or sets the width of the spacer column.
        /// </summary>
        /// <value>
        /// The width of the spacer column.
        /// </value>
        [DisplayName("Width spacer")]
        [Category("Sheet Design")]
        [Browsable(true), Bindable(false)]
        [XtraSerializableProperty()]
        public int ColumnSpacerWidth { get; set; }
        /// <summary>
        /// Gets or sets the font.
        /// </summary>
        /// <value>
        /// The font.
        /// </value>
        [DisplayName("Font")]
        [Category("Sheet Design")]
        [Browsable(true), Bindable(false)]
        [XtraSerializableProperty()]
        public override DXFont Font { get => base.Font; set => base.Font = value; }
        /// <summary>
        /// Gets or sets the row header font.
        /// </summary>
        /// <value>
        /// The row header font.
        /// </value>
        [DisplayName("Row header font")]
        [Category("Sheet Design")]
        [Browsable(true), Bindable(false)]
        [XtraSerializableProperty()]
        public Font RowFont { get; set; }
        /// <summary>
        /// Gets or sets the column header font.
        /// </summary>
        /// <value>
        /// The column header font.
        /// </value>
        [DisplayName("Column header font")]
        [Category("Sheet Design")]
        [Browsable(true), Bindable(false)]
        [XtraSerializableProperty()]
        public Font ColumnFont { get; set; }
        /// <summary>
        /// Gets or sets the color of the row.
        /// </summary>
        /// <value>
        /// The color of the row.
        /// </value>
        [DisplayName("Row color")]
        [Category("Sheet Design")]
        [Browsable(true), Bindable(false)]
        [XtraSerializableProperty()]
        public Color RowColor { get; set; }
        /// <summary>
        /// Gets or sets the color of the alternate row.
        /// </summary>
        /// <value>
        /// The color of the alternate row.
        /// </value>
        [DisplayName("Alternate row color")]
        [Category("Sheet Design")]
        [Browsable(true), Bindable(false)]
        [XtraSerializableProperty()]
        public Color AlternateRowColor { get; set; }
        /// <summary>
        /// Backing field so the setter can enforce the header rules without recursing through the
        /// property.
        /// </summary>
        private bool _repeatHeaders;

        /// <summary>
        /// Gets or sets a value indicating whether [repeat headers].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [repeat headers]; otherwise, <c>false</c>.
        /// </value>
        [DisplayName("Repeat headers on each page")]
        [Category("Sheet Design")]
        [Browsable(true), Bindable(false)]
        [XtraSerializableProperty()]
        public bool RepeatHeaders
        {
            get { return _repeatHeaders; }
            set
            {
                _repeatHeaders = value;
                // Repeating headers needs a fixed row height to work out the space left on a page,
                // so a missing height defaults to 30. Keeping rows together is switched off
                // because the two options exclude each other.
                if (_repeatHeaders)
                {
                    if (!RowHeight.HasValue) RowHeight = 30;
                    RowsKeepTogether = false;
                }
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether [insert whitespace below table].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [insert whitespace below table]; otherwise, <c>false</c>.
        /// </value>
        [DisplayName("Insert whitespace below table")]
        [Category("Sheet Design")]
        [Browsable(true), Bindable(false)]
        [XtraSerializableProperty()]
        public bool InsertWhitespaceBelowTable { get; set; }
        /// <summary>
        /// RowsKeepTogether and RepeatHeaders exclude each other: turning this on switches
        /// RepeatHeaders off, and turning RepeatHeaders on switches this off. Setting either to
        /// false leaves the other unchanged.
        /// </summary>
        private bool _keepTogether;
        /// <summary>
        /// Gets or sets a value indicating whether rows should be kept together when printing a page.
        /// </summary>
        /// <value>
        ///   <c>true</c> if if rows should be kept together when printing a page; otherwise, <c>false</c>.
        /// </value>
        [DisplayName("Keep together")]
        [Category("Sheet Design")]
        [Browsable(true), Bindable(false)]
        [XtraSerializableProperty()]
        public bool RowsKeepTogether
        {
            get { return _keepTogether; }
            set
            {
                _keepTogether = value;
                // The RepeatHeaders setter only acts when its value is true, so this call cannot
                // loop back into this setter.
                if (_keepTogether) RepeatHeaders = false;
            }
        }
        /// <summary>
        /// Null means no fixed height; clearing the height also switches RepeatHeaders off, which
        /// RepeatTable relies on when it adds RowHeight.
        /// </summary>
        private int? _rowHeight;
        /// <summary>
        /// Gets or sets the height of the row.
        /// </summary>
        /// <value>
        /// The height of the row.
        /// </value>
        [DisplayName("Row height")]
        [Category("Sheet Design")]
        [Browsable(true), Bindable(false)]
        [XtraSerializableProperty()]
        public int? RowHeight
        {
            get { return _rowHeight; }
            set
            {
                _rowHeight = value;
                if (!_rowHeight.HasValue) RepeatHeaders = false;
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether borders should be shown.
        /// </summary>
        /// <value>
        /// <c>true</c> if borders should be shown; otherwise, <c>false</c>.
        /// </value>
        [DisplayName("Show borders")]
        [Category("Sheet Design")]
        [Browsable(true), Bindable(false)]
        [XtraSerializableProperty()]
        public virtual bool ShowBorders { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the header shouldn't be shown or should be underlined.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the header should be underline; otherwise, <c>false</c>.
        /// </value>
        [DisplayName("Underline header")]
        [Category("Sheet Design")]
        [Browsable(true), Bindable(false)]
        [XtraSerializableProperty()]
        public virtual bool UnderlineHeader { get; set; }

        /// <summary>
        /// Gets the formula.
        /// </summary>
        /// <value>
        /// The formula.
        /// </value>
        [CanBeNull]
        public Formula Formula { get; set; }
        /// <summary>
        /// Gets the visual loading sheet materials.
        /// </summary>
        /// <value>
        /// The visual loading sheet materials.
        /// </value>
        [CanBeNull]
        public ReportFormulaComposition Materials { get; set; }
        /// <summary>
        /// Gets or sets the number of decimals for values determiner.
        /// </summary>
        /// <value>
        /// The number of decimals for values determiner.
        /// </value>
        [CanBeNull]
        public NumberOfDecimalsDeterminer NumberOfDecimalsForValues { get; set; }
        /// <summary>
        /// Gets or sets from value.
        /// </summary>
        /// <value>
        /// From.
        /// </value>
        public double? From { get; set; }
        /// <summary>
        /// Gets or sets till value.
        /// </summary>
        /// <value>
        /// Till.
        /// </value>
        public double? Till { get; set; }
        /// <summary>
        /// Gets or sets the step value.
        /// </summary>
        /// <value>
        /// The step.
        /// </value>
        public double? Step { get; set; }
        /// <summary>
        /// Gets or sets the composition by.
        /// </summary>
        /// <value>
        /// The composition by.
        /// </value>
        public BestmixLoadingSheetCompositionBy CompositionBy { get; set; }

        /// <summary>
        /// The sheet is rebuilt from the report data each time it prints; nothing is built when
        /// validation fails.
        /// </summary>
        protected override void OnBeforePrint(CancelEventArgs e)
        {
            base.OnBeforePrint(e);

            if (!CheckData()) return;

            BuildTable();
        }

        /// <summary>
        /// Rows are cleared first so a failed validation never prints rows left over from an
        /// earlier pass.
        /// </summary>
        private bool CheckData()
        {
            Rows.Clear();
            InitializeData();
            return ValidateData();
        }

        /// <summary>
        /// Without a data source nothing is loaded and the decimals determiner is not created, so
        /// ValidateData must cope with null Formula, Materials and NumberOfDecimalsForValues.
        /// </summary>
        public virtual void InitializeData()
        {
            if (Report.DataSource == null) return;

            Formula = ReportControlHelper.GetFormulaFromReportDataSource(Report.DataSource as NorrorelReportDataSource);

            if (Formula != null)
            {
                Materials = Formula.ReportData.ReportComposition;

                From = Formula.VisualLoadingSheetReportFrom.ApplyWithTolerance();
                Till = Formula.VisualLoadingSheetReportTill.ApplyWithTolerance();
                Step = Formula.VisualLoadingSheetReportStep.ApplyWithTolerance();
                CompositionBy = Formula.LoadingSheetCompositionBy;

                // The step is normalised against the range after tolerance has been applied, so
                // GetNumberOfSteps gets a step that fits From and Till.
                Step = ReportControlHelper.NormalizeStep(From, Till, Step);
            }

            // Rebuilt on every pass so decimal settings changed in the designer take effect on the
            // next print.
            NumberOfDecimalsForValues = new NumberOfDecimalsDeterminer(NumberOfDecimalsForValuesSmallerThan10, NumberOfDecimalsForValuesBetween10And100, NumberOfDecimalsForValuesGreaterOrEqualThan100);
        }

        /// <summary>
        /// Runs only after ValidateData returned true, which must guarantee From, Till and Step
        /// have values, because they are read with .Value here.
        /// </summary>
        private void BuildTable()
        {
            BeginInit();

            // Page width and vertical space are measured from this control's current Left and Top
            // before any rows are added.
            Pagewidth = ReportControlHelper.GetPageWidth(RootReport, Left);
            NumberOfSteps = ReportControlHelper.GetNumberOfSteps(From.Value, Till.Value, Step.Value);
            TotalAvailableVerticalSpace = ReportControlHelper.TotalAvailableVerticalSpace(RootReport);
            CurrentAvailableVerticalSpace = ReportControlHelper.CurrentAvailableVerticalSpace(RootReport, Top);

            Rows.Clear();
            Borders = BorderSide.None;
            BackColor = Color.Transparent;

            // Derived classes build rows against the space values computed above; AdjustSize then
            // fits the table to the rows they added.
            Build();

            AdjustSize();
            EndInit();
        }

        /// <summary>
        /// Overload for sheets whose repeated tables are not tied to one material.
        /// </summary>
        public void RepeatTable(int? headerHeight)
        {
            RepeatTable(headerHeight, null, null, null);
        }

        public void RepeatTable(int? headerHeight, ReportFormulaCompositionValue material, MaterialInfo info, LoadingSheetCompositionRow compositionRow)
        {
            // Each repeat becomes one outer row that holds a nested sub-table, so one repeat can
            // be kept together or split as a whole.
            for (var tableRepeater = 0; tableRepeater < NumberOfTableRepeats; tableRepeater++)
            {
                var subTable = new XRTable { Width = Width };
                subTable.BeginInit();

                // When a header plus one row and the 16-unit spacer no longer fit, and more than
                // 15 units are left, the rest of the page is filled with an empty row so the table
                // starts on the next page with its header. Example: with 60 left, header 30 and
                // row 30, 60 < 76, so a 60-high filler row is added and the space is set to 0.
                if (RepeatHeaders && CurrentAvailableVerticalSpace < headerHeight + RowHeight + 16 && CurrentAvailableVerticalSpace > 15)
                {
                    var row = new XRTableRow { KeepTogether = false, Height = CurrentAvailableVerticalSpace };
                    subTable.Rows.Add(row);
                    CurrentAvailableVerticalSpace = 0;
                }

                BuildDetailTable(subTable, tableRepeater, material, info, compositionRow);

                var tableRow = new XRTableRow { KeepTogether = RowsKeepTogether, CanShrink = false, CanGrow = false, Width = Width };
                var tableCell = new XRTableCell { Width = Width };
                tableCell.Controls.Add(subTable);
                tableRow.Controls.Add(tableCell);
                Rows.Add(tableRow);

                if (InsertWhitespaceBelowTable)
                {
                    // The 16-unit spacer is subtracted from the tracked space so later page-break
                    // checks stay in step with the rows added.
                    ReportControlHelper.AddSpacerRow(Rows, 16);
                    CurrentAvailableVerticalSpace -= 16;
                }
                subTable.AdjustSize();
                subTable.EndInit();

            }
        }

        /// <summary>
        /// Builds the rows of one repeated detail table.
        /// </summary>
        public abstract void BuildDetailTable(XRTable subTable, int tableRepeater, ReportFormulaCompositionValue material, MaterialInfo info, LoadingSheetCompositionRow compositionRow);
    }
}
