/*
 * Builds a parametrics result grid as a DevExpress report table, rebuilt each time the control is
 * about to print. InitializeData reads a Parametrics object from the report's data source and
 * flattens its nested results (Z-axis block, Y-axis row, X-axis cell) into three lists of distinct
 * step values and a dictionary of formatted values keyed by their indices. BuildTable then splits
 * the X-axis steps into sub-tables of as many value columns as the page width allows, for each
 * block. Each sub-table is filled with header rows and value rows, and is wrapped in a row of this
 * outer table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.WpfControls.Controls.Reporting.Helpers;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Parametrics;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Reporting.Reports.Parametrics;
using Bestmix.Reporting.Reports.Table;
using DevExpress.Utils.Serializing;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.UserDesigner;

namespace Bestmix.Frontend.Views.ReportControls
{
    /// <summary>
    /// These attributes put the control in the report designer's toolbox, and the properties below
    /// are shown and saved with the report layout through their Browsable and
    /// XtraSerializableProperty attributes.
    /// </summary>
    [ToolboxItem(true)]
    [DisplayName("Parametrics control")]
    [XRToolboxSubcategory(-1, 12)]
    public class ReportParametricsControl : XRTable
    {
        #region Properties

        /// <summary>
        /// Decimal places used to format the X-axis step values in the column header row.
        /// </summary>
        [DisplayName("Decimals for X-axis parameter step values")]
        [Category("Parametrics")]
        [Browsable(true), Bindable(false), XtraSerializableProperty]
        public int NumberOfDecimalsForXaxis { get; set; }

        /// <summary>
        /// Decimal places used to format the Y-axis step values in the first cell of each value
        /// row.
        /// </summary>
        [DisplayName("Decimals for Y-axis parameter step values")]
        [Category("Parametrics")]
        [Browsable(true), Bindable(false), XtraSerializableProperty]
        public int NumberOfDecimalsForYaxis { get; set; }

        /// <summary>
        /// Decimal places used to format the Z-axis step value in the block header row.
        /// </summary>
        [DisplayName("Decimals for Z-axis parameter step values")]
        [Category("Parametrics")]
        [Browsable(true), Bindable(false), XtraSerializableProperty]
        public int NumberOfDecimalsForZaxis { get; set; }

        [DisplayName("Header background color")]
        [Category("Parametrics Design")]
        [Browsable(true), Bindable(false), XtraSerializableProperty]
        public Color HeaderBackgroundColor { get; set; }

        [DisplayName("Row extra whitespace")]
        [Category("Parametrics Design")]
        [Browsable(true), Bindable(false), XtraSerializableProperty]
        public int RowExtraWhiteSpace { get; set; }

        /// <summary>
        /// Width of each value column; it is also the width of the filler cell written in place of
        /// a value past the last step.
        /// </summary>
        [DisplayName("Width value")]
        [Category("Parametrics Design")]
        [Browsable(true), Bindable(false), XtraSerializableProperty]
        public int ColumnValueWidth { get; set; }

        [DisplayName("Width spacer")]
        [Category("Parametrics Design")]
        [Browsable(true), Bindable(false), XtraSerializableProperty]
        public int ColumnSpacerWidth { get; set; }

        /// <summary>
        /// Overridden only to carry the designer attributes; getting and setting go straight to the
        /// base font.
        /// </summary>
        [DisplayName("Font")]
        [Category("Parametrics Design")]
        [Browsable(true), Bindable(false), XtraSerializableProperty]
        public override DevExpress.Drawing.DXFont Font
        {
            get => base.Font;

            set => base.Font = value;
        }

        [DisplayName("Row color")]
        [Category("Parametrics Design")]
        [Browsable(true), Bindable(false), XtraSerializableProperty]
        public Color RowColor { get; set; }

        [DisplayName("Alternate row color")]
        [Category("Parametrics Design")]
        [Browsable(true), Bindable(false), XtraSerializableProperty]
        public Color AlternateRowColor { get; set; }

        [DisplayName("Show code")]
        [Category("Parametrics Design")]
        [Browsable(true), Bindable(false), XtraSerializableProperty]
        public bool ShowCode { get; set; }

        [DisplayName("Show description")]
        [Category("Parametrics Design")]
        [Browsable(true), Bindable(false), XtraSerializableProperty]
        public bool ShowDescription { get; set; }

        [DisplayName("Show unit")]
        [Category("Parametrics Design")]
        [Browsable(true), Bindable(false), XtraSerializableProperty]
        public bool ShowUnit { get; set; }

        [DisplayName("Subheader background color")]
        [Category("Parametrics Design")]
        [Browsable(true), Bindable(false), XtraSerializableProperty]
        public Color SubHeaderBackgroundColor { get; set; }

        /// <summary>
        /// Width of the first column, which holds the Y-axis caption and the row step values; added
        /// to ColumnSpacerWidth it is the fixed part passed to the width helpers.
        /// </summary>
        [DisplayName("Width first column")]
        [Category("Parametrics Design")]
        [Browsable(true), Bindable(false), XtraSerializableProperty]
        public int ColumnDescriptionWidth { get; set; }

        [DisplayName("Show borders")]
        [Category("Parametrics Design")]
        [Browsable(true), Bindable(false), XtraSerializableProperty]
        public virtual bool ShowBorders { get; set; }

        #endregion

        /// <summary>
        /// Sets the designer defaults; RowExtraWhiteSpace is not set here and so starts at 0.
        /// </summary>
        public ReportParametricsControl()
        {
            NumberOfDecimalsForXaxis = 2;
            NumberOfDecimalsForYaxis = 2;
            NumberOfDecimalsForZaxis = 2;

            HeaderBackgroundColor = Color.DarkGray;
            ColumnValueWidth = 70;
            ColumnSpacerWidth = 15;
            RowColor = Color.Transparent;
            AlternateRowColor = Color.Transparent;
            ShowCode = true;
            ShowDescription = true;
            ShowUnit = true;
            SubHeaderBackgroundColor = Color.LightGray;
            ColumnDescriptionWidth = 150;
            ShowBorders = true;
        }

        /// <summary>
        /// Set by InitializeData from the report data source, replacing any value assigned from
        /// outside.
        /// </summary>
        public Parametrics Parametrics { get; set; }
        /// <summary>
        /// Distinct X-axis steps in the order first met; a step's index is its column position and
        /// the third part of a ResultValues key.
        /// </summary>
        private List<double?> StepValues { get; set; }
        /// <summary>
        /// Distinct Y-axis steps in first-met order; the index is the value row and the second part
        /// of a ResultValues key.
        /// </summary>
        private List<double?> RowValues { get; set; }
        /// <summary>
        /// Distinct Z-axis steps in first-met order; the index is the block. It holds a single null
        /// when no result has a Z step.
        /// </summary>
        private List<double?> BlockValues { get; set; }
        /// <summary>
        /// Formatted cell values keyed by block, row and step indices taken from the three lists
        /// above.
        /// </summary>
        private Dictionary<ResultValuesKey, string> ResultValues { get; set; }
        private string CaptionInputParameterXaxis { get; set; }
        private string CaptionInputParameterYaxis { get; set; }
        private string CaptionInputParameterZaxis { get; set; }
        /// <summary>
        /// Cached StepValues.Count, read by every builder to tell real columns from filler ones.
        /// </summary>
        private int NumberOfSteps;

        /// <summary>
        /// The table is rebuilt on every print from the current data, so rows from an earlier print
        /// never carry over.
        /// </summary>
        protected override void OnBeforePrint(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBeforePrint(e);

            if (!CheckData())
                return;

            BuildTable();
        }


        #region Private methods

        /// <summary>
        /// Clears the rows first, so a print without data leaves an empty table rather than the
        /// previous grid.
        /// </summary>
        private bool CheckData()
        {
            Rows.Clear();

            InitializeData();

            // Returns false when InitializeData found no data source or no result, so BuildTable
            // does not run.
            return Report.DataSource is not null && Parametrics?.ReportData.ReportParametricsResult is not null;
        }

        /// <summary>
        /// Public, so it can also be called outside the print path; it needs Report to be set.
        /// </summary>
        public void InitializeData()
        {
            if (Report.DataSource is null)
                return;

            // Takes the first Parametrics value in the first entry of the data source. A data
            // source of another type, or no Parametrics found, gives null.
            Parametrics = (Report.DataSource as NorrorelReportDataSource)?[0].Where(x => x.Value is Parametrics).Select(x => x.Value).FirstOrDefault() as Parametrics;

            // With no result, the lists keep the values of the previous print, or stay null on a
            // first print, and CheckData stops BuildTable from running.
            if (Parametrics?.ReportData.ReportParametricsResult is null)
                return;

            StepValues = new List<double?>();
            RowValues = new List<double?>();
            BlockValues = new List<double?>();
            ResultValues = new Dictionary<ResultValuesKey, string>();

            // The report's language id is passed to FormatForReport for each value.
            int reportLanguageId = ReportControlHelper.GetReportLanguageId(Report);

            foreach (ParametricsEquationResult parametricsEquationResult in Parametrics.ReportData.ReportParametricsResult)
            {
                // Results sharing the same Z step map to the same block index, so their rows end
                // up in one block.
                int blockIndex = AddToValuesList(parametricsEquationResult.StepZaxis, BlockValues);

                foreach (ParametricsEquationResultRow rowResult in parametricsEquationResult.ParametricsEquationResultRowCollection)
                {
                    int valueRowIndex = AddToValuesList(rowResult.StepYaxis, RowValues);

                    foreach (ParametricsEquationResultCell cellResult in rowResult.CellValues)
                    {
                        int stepIndex = AddToValuesList(cellResult.StepXaxis, StepValues);

                        // The key uses list indices, not step values, so BuildValues can look
                        // cells up by position.
                        ResultValues.Add(new ResultValuesKeyWithBlock(blockIndex, valueRowIndex, stepIndex), cellResult.ParameterValue.ReportValueFormatted.FormatForReport(reportLanguageId));
                    }
                }
            }

            CaptionInputParameterXaxis = ConstructInputParametersCaption(Parametrics.ParametricsByDomainTypeNameXaxis, Parametrics.ParameterXaxis, Parametrics.IngredientXaxis);
            CaptionInputParameterYaxis = ConstructInputParametersCaption(Parametrics.ParametricsByDomainTypeNameYaxis, Parametrics.ParameterYaxis, Parametrics.IngredientYaxis);
            CaptionInputParameterZaxis = ConstructInputParametersCaption(Parametrics.ParametricsByDomainTypeNameZaxis, Parametrics.ParameterZaxis, Parametrics.IngredientZaxis);

            // NumberOfSteps is only set here, after all X steps have been collected.
            NumberOfSteps = StepValues.Count;
        }

        /// <summary>
        /// Builds the axis caption from code, description and unit according to ShowCode,
        /// ShowDescription and ShowUnit.
        /// </summary>
        private string ConstructInputParametersCaption(string parametricsByDomainTypeNameaxis, ListParameter parameterAxis, ListIngredient ingredientAxis)
        {
            // Returns null when the axis has no domain type name or neither a parameter nor an
            // ingredient, which is the case for an unused axis.
            if (parametricsByDomainTypeNameaxis is null || parameterAxis is null && ingredientAxis is null)
                return null;

            // The domain type name decides the source: it must equal the Parameter type name to
            // use the parameter, and any other name uses the ingredient.
            string inputParametersCodeCaption = !ShowCode ? null : parametricsByDomainTypeNameaxis == BestmixDomainType.Parameter.Name ? parameterAxis.Code : ingredientAxis.Code;
            string inputParametersDescriptionCaption = !ShowDescription ? null : parametricsByDomainTypeNameaxis == BestmixDomainType.Parameter.Name ? parameterAxis.DescriptionText : ingredientAxis.DescriptionText;
            // Only parameters supply a unit; ingredients always give null here.
            string inputParametersUnitCaption = !ShowUnit ? null : parametricsByDomainTypeNameaxis == BestmixDomainType.Parameter.Name ? parameterAxis.Unit?.DescriptionText : null;
            // The separator is only added when both code and description are shown.
            string inputParametersJoinStringCaption = ShowCode && ShowDescription ? " - " : null;

            // For code "P1", description "Protein" and unit "%" this gives "P1 - Protein %"; with
            // no unit the space before it is trimmed, giving "P1 - Protein".
            return $"{inputParametersCodeCaption}{inputParametersJoinStringCaption}{inputParametersDescriptionCaption} {inputParametersUnitCaption}".TrimEnd();
        }

        /// <summary>
        /// Adds the value only if it is not already in the list and returns its index, so repeats
        /// reuse one position. For [0.5, 1.0], adding 1.0 returns 1 and adding 2.0 appends it and
        /// returns 2. A null value is stored and indexed like any other.
        /// </summary>
        private int AddToValuesList(double? value, List<double?> values)
        {
            if (!values.Contains(value))
                values.Add(value);

            return values.IndexOf(value);
        }

        private void BuildTable()
        {
            // BeginInit and EndInit bracket all row changes so the table handles them as one
            // batch.
            BeginInit();

            int pageWidth = ReportControlHelper.GetPageWidth(RootReport, Left);

            int columnWidth = ColumnDescriptionWidth + ColumnSpacerWidth;

            Rows.Clear();

            // The outer table only wraps the sub-tables, so it gets no border or fill of its own;
            // borders and colors come from the sub-table cells.
            Borders = BorderSide.None;
            BackColor = Color.Transparent;

            // The helper's result is the number of value columns each sub-table holds for this
            // page width.
            var numberOfColumnRepeats = ReportControlHelper.GetNumberOfColumnRepeats(pageWidth, columnWidth, ColumnValueWidth, ColumnSpacerWidth);
            // The number of sub-tables needed to show all NumberOfSteps X steps with that many
            // columns each.
            var numberOfTableRepeats = ReportControlHelper.GetNumberOfTableRepeats(NumberOfSteps, numberOfColumnRepeats);

            Width = ReportControlHelper.GetTableControlWidth(columnWidth, ColumnValueWidth, ColumnSpacerWidth, numberOfColumnRepeats);

            // Math.Max keeps one pass when BlockValues is empty, which happens when the result
            // list has no entries; headers are then built with no value rows.
            for (int j = 0; j < Math.Max(1, BlockValues.Count); j++)
            {
                for (int i = 0; i < numberOfTableRepeats; i++)
                {
                    XRTable subTable = new();                    

                    subTable.Width = Width;

                    BuildData(subTable, i, numberOfColumnRepeats, j);

                    // KeepTogether on the wrapper row keeps a whole sub-table on one page.
                    XRTableRow rowWrapper = new() { KeepTogether = true };

                    XRTableCell cellWrapper = new() { Width = Width };
                    cellWrapper.Controls.Add(subTable);

                    rowWrapper.Controls.Add(cellWrapper);

                    Rows.Add(rowWrapper);

                    // A spacer row follows each sub-table, so blocks and column chunks are
                    // visually separated.
                    ReportControlHelper.AddSpacerRow(Rows, ColumnSpacerWidth);
                }
            }

            EndInit();
        }

        /// <summary>
        /// Adds rows to one sub-table in order: optional Z-axis header, X-axis caption, Y-axis
        /// caption with X step values, then the value rows.
        /// </summary>
        private void BuildData(XRTable subTable, int tableRepeater, int numberOfColumnRepeats, int blockIndex)
        {
            // First X step shown in this sub-table; with 5 columns per sub-table, sub-table 2
            // starts at step 10.
            int initialStep = tableRepeater * numberOfColumnRepeats;

            // The Z-axis header is only built when at least one block has a real step value.
            if(BlockValues.Where(x => x.HasValue).Any())
                BuildInputParameter3Header(subTable, numberOfColumnRepeats, initialStep, blockIndex);

            BuildInputParameter1Header(subTable, numberOfColumnRepeats, initialStep);

            BuildInputParameter2Header(subTable, numberOfColumnRepeats, initialStep);

            BuildValues(subTable, numberOfColumnRepeats, blockIndex, initialStep);
        }

        /// <summary>
        /// Writes one row per Y step: the formatted step in the first column, then a value or
        /// filler cell and a spacer for each column.
        /// </summary>
        private void BuildValues(XRTable subTable, int numberOfColumnRepeats, int blockIndex, int initialStep)
        {
            // i is the 0-based row index used in the dictionary key, while rowIndex is the 1-based
            // number passed with the two row colors.
            int i = 0;
            int rowIndex = 0;

            foreach(double? value in RowValues)
            {
                rowIndex++;

                XRTableRow rowWrapper = new() { KeepTogether = true };

                ReportControlHelper.AddHeaderCell(rowWrapper, ReportControlHelper.FormatNumber(value, NumberOfDecimalsForYaxis), ColumnDescriptionWidth, null, rowIndex, RowColor, AlternateRowColor, Font, TextAlignment.MiddleLeft, false, true, ShowBorders);
                ReportControlHelper.AddSpacerCell(rowWrapper, ColumnSpacerWidth);

                for (int j = 0; j < numberOfColumnRepeats; ++j)
                {
                    // Columns past the last step get a filler cell of the same width, so the last
                    // sub-table keeps the same column layout as the others.
                    if (initialStep + j >= NumberOfSteps)
                        ReportControlHelper.AddSpacerCell(rowWrapper, ColumnValueWidth);
                    else
                    {
                        // Every block, row and step combination in range must have an entry,
                        // because the dictionary indexer throws KeyNotFoundException on a missing
                        // key.
                        string resultsValueFormatted = ResultValues[new ResultValuesKeyWithBlock(blockIndex, i, initialStep + j)];

                        ReportControlHelper.AddValueCell(rowWrapper, resultsValueFormatted, ColumnValueWidth, null, RowExtraWhiteSpace, rowIndex, RowColor, AlternateRowColor, false, ColumnSpacerWidth > 0, ShowBorders);

                    }

                    ReportControlHelper.AddSpacerCell(rowWrapper, ColumnSpacerWidth);
                }

                subTable.Rows.Add(rowWrapper);
                i++;
            }
        }

        /// <summary>
        /// Writes the X-axis caption as one cell spanning only the columns that hold real steps in
        /// this sub-table.
        /// </summary>
        private void BuildInputParameter1Header(XRTable subTable, int numberOfColumnRepeats, int initialStep)
        {
            XRTableRow rowWrapperInputParameter1 = new() { KeepTogether = true };

            ReportControlHelper.AddSpacerCell(rowWrapperInputParameter1, ColumnDescriptionWidth);
            ReportControlHelper.AddSpacerCell(rowWrapperInputParameter1, ColumnSpacerWidth);

            // With 7 steps and 5 columns, the second sub-table starts at step 5 and gets min(2, 5)
            // = 2 real columns and 3 filler ones.
            var remainingNumberOfSteps = Math.Min(NumberOfSteps - initialStep, numberOfColumnRepeats);
            var remainingNumberOfColumnRepeats = numberOfColumnRepeats - remainingNumberOfSteps;
            var columnWidthWithSpacer = ColumnValueWidth + ColumnSpacerWidth;

            // The span is the real columns plus their spacers minus the last spacer, so it ends
            // flush with the last value cell: 2 × (70 + 15) − 15 = 155 with the default widths.
            ReportControlHelper.AddHeaderCell(rowWrapperInputParameter1, CaptionInputParameterXaxis, remainingNumberOfSteps * columnWidthWithSpacer - ColumnSpacerWidth, null, SubHeaderBackgroundColor, Font, TextAlignment.MiddleLeft, !BlockValues.Where(x => x.HasValue).Any(), true, ShowBorders);
            // The trailing spacer fills the rest so the row matches the value rows: 3 × 85 + 15 =
            // 270, and 150 + 15 + 155 + 270 = 590 = 150 + 15 + 5 × 85.
            ReportControlHelper.AddSpacerCell(rowWrapperInputParameter1, (remainingNumberOfColumnRepeats * columnWidthWithSpacer) + ColumnSpacerWidth);


            subTable.Rows.Add(rowWrapperInputParameter1);
        }

        /// <summary>
        /// Writes the Y-axis caption in the first column, then each X step value as a column header
        /// for this sub-table's range.
        /// </summary>
        private void BuildInputParameter2Header(XRTable subTable, int numberOfColumnRepeats, int initialStep)
        {
            XRTableRow rowWrapperInputParameter2 = new() { KeepTogether = true };

            ReportControlHelper.AddHeaderCell(rowWrapperInputParameter2, CaptionInputParameterYaxis, ColumnDescriptionWidth, null, SubHeaderBackgroundColor, Font, TextAlignment.MiddleLeft, true, true, ShowBorders);
            ReportControlHelper.AddSpacerCell(rowWrapperInputParameter2, ColumnSpacerWidth);

            for (int j = 0; j < numberOfColumnRepeats; ++j)
            {
                // Same filler rule as the value rows, so headers line up with the value columns.
                if (initialStep + j >= NumberOfSteps)
                    ReportControlHelper.AddSpacerCell(rowWrapperInputParameter2, ColumnValueWidth);
                else
                    ReportControlHelper.AddHeaderCell(rowWrapperInputParameter2, ReportControlHelper.FormatNumber(StepValues[initialStep + j], NumberOfDecimalsForXaxis), ColumnValueWidth, null, SubHeaderBackgroundColor, Font, TextAlignment.MiddleCenter, false, ColumnSpacerWidth > 0, ShowBorders);

                ReportControlHelper.AddSpacerCell(rowWrapperInputParameter2, ColumnSpacerWidth);
            }

            subTable.Rows.Add(rowWrapperInputParameter2);
        }

        /// <summary>
        /// Writes the Z-axis caption and the current block's step value, the value spanning the
        /// real columns the same way as the X-axis caption row.
        /// </summary>
        private void BuildInputParameter3Header(XRTable subTable, int numberOfColumnRepeats, int initialStep, int blockIndex)
        {
            XRTableRow rowWrapperInputParameter3 = new() { KeepTogether = true };

            ReportControlHelper.AddHeaderCell(rowWrapperInputParameter3, CaptionInputParameterZaxis, ColumnDescriptionWidth, null, HeaderBackgroundColor, Font, TextAlignment.MiddleLeft, true, true, ShowBorders);
            ReportControlHelper.AddSpacerCell(rowWrapperInputParameter3, ColumnSpacerWidth);

            var remainingNumberOfSteps = Math.Min(NumberOfSteps - initialStep, numberOfColumnRepeats);

            // The block's Z step is read by blockIndex, which is a valid position because the loop
            // in BuildTable runs over BlockValues.
            ReportControlHelper.AddHeaderCell(rowWrapperInputParameter3, ReportControlHelper.FormatNumber(BlockValues[blockIndex], NumberOfDecimalsForZaxis), (remainingNumberOfSteps * (ColumnValueWidth + ColumnSpacerWidth)) - ColumnSpacerWidth, null, HeaderBackgroundColor, Font, TextAlignment.MiddleLeft, true, ColumnSpacerWidth > 0, ShowBorders);
            ReportControlHelper.AddSpacerCell(rowWrapperInputParameter3, ((numberOfColumnRepeats - remainingNumberOfSteps) * (ColumnValueWidth + ColumnSpacerWidth)) + ColumnSpacerWidth);

            subTable.Rows.Add(rowWrapperInputParameter3);
        }
        #endregion
    }

}
