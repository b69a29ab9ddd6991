/*
 * Builds a moisture sheet in a DevExpress report: for every material whose loading-sheet
 * composition row is visible, it makes a table whose rows cover a dry-matter band around the
 * material's own dry-matter value and whose columns are the sheet's step values. Build sets the
 * column flags and widths, joins the materials to their info and composition rows, and hands each
 * match to RepeatTable with a two-row header height. BuildDetailTable then writes the header rows
 * and the data rows for one table repeat. Step cells are read from StepValues, which
 * InitializeData creates from the formula. Page breaks are tracked through
 * CurrentAvailableVerticalSpace, which each added row reduces by RowHeight.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Frontend.WpfControls.Controls.Reporting.Helpers;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Reporting.Helpers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.TranslateTokens;
using BestmixToken = Bestmix.Domain.TranslateTokens.BestmixToken;
using DevExpress.XtraReports.UI;
using DevExpress.Utils.Serializing;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UserDesigner;

namespace Bestmix.Frontend.Views.ReportControls
{
    /// <summary>
    /// Offered in the report designer toolbox. The four width properties below are serialized with
    /// the layout and can be edited in the designer, and a width of 0 hides that column.
    /// </summary>
    [ToolboxItem(true)]
    [DisplayName("Moisture sheet control")]
    [XRToolboxSubcategory(-1, 10)]
    public class ReportMoistureSheetControl : ReportSheetControlBase
    {
        #region SheetDesign

        /// <summary>
        /// Set in Build from the code and description widths and read by every header and data row,
        /// so Build has to run before the tables are built.
        /// </summary>
        private bool ShowCode;
        private bool ShowDescription;
        /// <summary>
        /// Total width of the material block including its trailing spacer. It is used to work out
        /// how many step columns fit and to size the control.
        /// </summary>
        private int ColumnMaterialWidth;
        /// <summary>
        /// Width of each step column in the step caption row. Build sets it to ColumnValueWidth,
        /// the width the other rows use for the same columns, so the cells line up.
        /// </summary>
        private int _columnValuePlusScaleWidth;

        /// <summary>
        /// Default widths are 50 for each weight column, 100 for code and 200 for description.
        /// </summary>
        public ReportMoistureSheetControl()
        {
            ColumnMaterialWeightWidthAsFed = 50;
            ColumnMaterialWeightWidthDM = 50;
            ColumnMaterialCodeWidth = 100;
            ColumnMaterialDescriptionWidth = 200;
        }

        [DisplayName("Width material weight as fed")]
        [Category("Sheet Design")]
        [Browsable(true)]
        [Bindable(false)]
        [XtraSerializableProperty]
        public int ColumnMaterialWeightWidthAsFed { get; set; }

        [DisplayName("Width material weight DM")]
        [Category("Sheet Design")]
        [Browsable(true)]
        [Bindable(false)]
        [XtraSerializableProperty]
        public int ColumnMaterialWeightWidthDM { get; set; }

        [DisplayName("Width material code")]
        [Category("Sheet Design")]
        [Browsable(true)]
        [Bindable(false)]
        [XtraSerializableProperty]
        public int ColumnMaterialCodeWidth { get; set; }

        [DisplayName("Width material description")]
        [Category("Sheet Design")]
        [Browsable(true)]
        [Bindable(false)]
        [XtraSerializableProperty]
        public int ColumnMaterialDescriptionWidth { get; set; }



        #endregion SheetDesign

        /// <summary>
        /// Values for the step cells, keyed by material, step column, dry-matter row and
        /// concentrate flag. It stays null until InitializeData sees a formula.
        /// </summary>
        private DryMatterStepValuesContainer StepValues { get; set; }

        /// <summary>
        /// Two rows per header: the step captions and the column captions. The value is null when
        /// RowHeight is null.
        /// </summary>
        private int? _headerHeight => RowHeight * 2;

        /// <summary>
        /// True when at least one material-side column has a width. This decides whether the
        /// spanning caption cell is drawn and whether step cells are treated as a first column.
        /// </summary>
        private bool ShowCaptionColumns => ShowCode || ShowDescription || ColumnMaterialWeightWidthDM > 0 || ColumnMaterialWeightWidthAsFed > 0;

        /// <summary>
        /// The materials, StepValues, rows and the From/Till/Step range are passed to the shared
        /// helper as they stand. StepValues is still null when no formula was present.
        /// </summary>
        public override bool ValidateData()
        {
            return ReportControlHelper.ValidateData(Materials, StepValues, Rows, From, Till, Step);
        }

        public override void InitializeData()
        {
            base.InitializeData();

            //Conditionele data komt anders te vervallen...
            if (Formula != null)
            {
                // StepValues is rebuilt from the formula's moisture sheet only when a formula is
                // present; otherwise the earlier container is kept.
                StepValues = new DryMatterStepValuesContainer(Formula.ReportMoistureSheet);
            }
        }

        public override void Build()
        {
            // A width of 0 or less hides the code or description column. These flags are
            // recomputed on each Build from the current property values.
            ShowCode = ColumnMaterialCodeWidth > 0;
            ShowDescription = ColumnMaterialDescriptionWidth > 0;

            // withColumnSpacerWidth true adds the spacer after the material block. BuildHeader
            // asks for the same width without it for the spanning caption.
            ColumnMaterialWidth = ReportControlHelper.GetMaterialHeaderWidth(withColumnSpacerWidth: true, columnSpacerWidth: ColumnSpacerWidth,
                columnMaterialWeightWidthAsFed: ColumnMaterialWeightWidthAsFed,
                columnMaterialWeightWidthOnDM: ColumnMaterialWeightWidthDM,
                columnMaterialCodeWidth: ColumnMaterialCodeWidth,
                columnMaterialDescriptionWidth: ColumnMaterialDescriptionWidth);
            _columnValuePlusScaleWidth = ColumnValueWidth;
            // Worked out from the page width, the material block width, the value column width and
            // the spacer. Each table repeat shows this many consecutive steps.
            NumberOfColumnRepeats = ReportControlHelper.GetNumberOfColumnRepeats(Pagewidth, ColumnMaterialWidth, _columnValuePlusScaleWidth, ColumnSpacerWidth);
            
            // reken hoevaak de tabel herhaald moet worden dus helaas bewerkelijk omdat
            //een sheet met ingrediënmten met een rij meer per X stappen korter is, hierdoor is hier niet met een eenvoudige deling te herkennen wanneer een tabel herbekkend is.
            NumberOfTableRepeats = ReportControlHelper.GetNumberOfTableRepeats(NumberOfSteps, NumberOfColumnRepeats);

            // bepaal of het geheel breder is dan ruimte beschikbaar is, zo niet, dan moet het extra kolommen
            Width = ReportControlHelper.GetTableControlWidth(ColumnMaterialWidth, _columnValuePlusScaleWidth, ColumnSpacerWidth, NumberOfColumnRepeats);

            // Left joins on DomainKey, so every material is kept even without matching info or a
            // composition row; in that case materialInfo or composition is null. A key that
            // matches several entries on the right side yields one result per match.
            var compositions =
                Materials.GroupJoin(Formula.FormulaMaterialInfos,
                        m => m.CompositionValue.DomainKey, mi => mi.DomainKey,
                        (material, leftJoined) => new { material, leftJoined })
                    .SelectMany(a => a.leftJoined.DefaultIfEmpty(), (a, materialInfo) => new { a.material, materialInfo })
                    .GroupJoin(Formula.LoadingSheetComposition, a => a.material.CompositionValue.DomainKey,
                        composition => composition.DomainKey, (a, leftJoinedComposition) => new { a.material, a.materialInfo, leftJoinedComposition })
                    .SelectMany(a => a.leftJoinedComposition.DefaultIfEmpty(), (a, composition) => new { a.material, a.materialInfo, composition });
            // Only materials with a composition row marked visible in the ration sheet get a
            // table. Materials without a row are dropped here, so BuildData reads compositionRow
            // without a null check.
            foreach (var composition in compositions.Where(c => c.composition != null && c.composition.IsVisibleInRationSheet.IsTrue()))
            {
                // The header height passed here is RowHeight times two, matching the two rows
                // BuildHeader adds.
                RepeatTable(_headerHeight, composition.material, composition.materialInfo, composition.composition);
            }
        }

        /// <summary>
        /// Fills one repeat of a material's table: the two header rows first, then the dry-matter
        /// rows. Both use the same tableRepeater, so their step columns agree.
        /// </summary>
        public override void BuildDetailTable(XRTable subTable, int tableRepeater, ReportFormulaCompositionValue material, MaterialInfo info, LoadingSheetCompositionRow compositionRow)
        {
            BuildHeader(subTable, tableRepeater, NumberOfColumnRepeats);
            BuildData(subTable, tableRepeater, NumberOfColumnRepeats, material, info, compositionRow);
        }

        /// <summary>
        /// Adds two rows: step captions with a caption cell spanning the material block, then
        /// column captions with an amount caption under each step. Each row takes RowHeight from
        /// the vertical space budget. BuildData calls this again when a page fills and
        /// RepeatHeaders is set.
        /// </summary>
        private void BuildHeader(XRTable subTable, int tableRepeater, int numberOfColumnRepeats)
        {
            XRTableRow headerRow = new XRTableRow() {KeepTogether = true};
            if (RowHeight != null)
                headerRow.Height = (int) RowHeight;

            if (ShowCaptionColumns)
            {
                ReportControlHelper.AddHeaderCell(headerRow, ReportControlHelper.GetMainHeaderText(CompositionBy),
                    ReportControlHelper.GetMaterialHeaderWidth(withColumnSpacerWidth: false, columnSpacerWidth:ColumnSpacerWidth,
                        columnMaterialWeightWidthAsFed: ColumnMaterialWeightWidthAsFed,
                        columnMaterialWeightWidthOnDM: ColumnMaterialWeightWidthDM,
                        columnMaterialCodeWidth: ColumnMaterialCodeWidth,
                        columnMaterialDescriptionWidth: ColumnMaterialDescriptionWidth), RowHeight, HeaderBackgroundColor, ColumnFont,
                    TextAlignment.MiddleCenter, true, true, showBorders: ShowBorders);
            }
            ReportControlHelper.AddSpacerCell(headerRow, ColumnSpacerWidth, RowHeight);
            
            // Index of the first step shown in this repeat. For example, repeat 2 with 5 columns
            // per repeat starts at step 10, and repeat 0 starts at step 0.
            int cumulatedSteps = tableRepeater * numberOfColumnRepeats;
            for (int exLoop = 0; exLoop < numberOfColumnRepeats; ++exLoop)
            {
                // When the helper reports this column as filler, a blank spacer of the same width
                // keeps the columns of every repeat aligned.
                if (ReportControlHelper.FillWithSpacer(From, Till, Step, cumulatedSteps, exLoop))
                {
                    ReportControlHelper.AddSpacerCell(headerRow, _columnValuePlusScaleWidth, RowHeight);
                }
                else
                {
                    // The caption is the step value computed from From and Step for column
                    // cumulatedSteps + exLoop. The cell counts as a first column when a spacer
                    // separates it from its neighbour or no material columns are shown.
                    ReportControlHelper.AddHeaderCell(headerRow, ReportControlHelper.CalculateStepValue(From, Step, cumulatedSteps, exLoop).ToString(),
                        _columnValuePlusScaleWidth, RowHeight, HeaderBackgroundColor, ColumnFont, TextAlignment.MiddleCenter, true, ColumnSpacerWidth > 0 || !ShowCaptionColumns, 
                        showBorders: ShowBorders);
                }
                ReportControlHelper.AddSpacerCell(headerRow, ColumnSpacerWidth, RowHeight);
            }

            // When at most one row height is left, the budget resets to a full page and this row
            // counts as the start of that page. With a null RowHeight the lifted comparison is
            // false and nothing is subtracted.
            if (CurrentAvailableVerticalSpace <= RowHeight)
                CurrentAvailableVerticalSpace = TotalAvailableVerticalSpace;
            subTable.Rows.Add(headerRow);
            CurrentAvailableVerticalSpace -= RowHeight.GetValueOrDefault();
            //Composition rows
            XRTableRow compositionRow = new XRTableRow(){KeepTogether = true};
            if (RowHeight != null)
                compositionRow.Height = (int) RowHeight;
            // Each caption is added only if its column is shown. firstColumn goes to the first
            // visible column in the order code, description, DM, as fed, which matches the data
            // cells in BuildData.
            if (ShowCode)
                ReportControlHelper.AddHeaderCell(compositionRow, NorrorelTranslateToken.Field_Code.TokenTranslatedValue, ColumnMaterialCodeWidth, RowHeight, HeaderBackgroundColor, ColumnFont, TextAlignment.MiddleLeft,
                    firstRow: false, firstColumn: true, showBorders: ShowBorders, underlineHeader: UnderlineHeader);
            if (ShowDescription)
                ReportControlHelper.AddHeaderCell(compositionRow, NorrorelTranslateToken.Field_Description.TokenTranslatedValue, ColumnMaterialDescriptionWidth, RowHeight, HeaderBackgroundColor, ColumnFont,
                    TextAlignment.MiddleLeft, firstRow: false, firstColumn: !ShowCode, showBorders: ShowBorders, underlineHeader: UnderlineHeader);
            if (ColumnMaterialWeightWidthDM > 0)
                ReportControlHelper.AddHeaderCell(compositionRow, BestmixToken.Report_DM.TokenTranslatedValue, ColumnMaterialWeightWidthDM, RowHeight, HeaderBackgroundColor, ColumnFont,
                    TextAlignment.MiddleCenter, firstRow: false, firstColumn: !ShowCode && !ShowDescription, showBorders: ShowBorders, underlineHeader: UnderlineHeader);
            if (ColumnMaterialWeightWidthAsFed > 0)
                ReportControlHelper.AddHeaderCell(compositionRow, BestmixToken.Report_AsFed.TokenTranslatedValue, ColumnMaterialWeightWidthAsFed, RowHeight, HeaderBackgroundColor, ColumnFont,
                    TextAlignment.MiddleCenter, firstRow: false, firstColumn: !ShowCode && !ShowDescription && !(ColumnMaterialWeightWidthDM > 0), showBorders: ShowBorders, underlineHeader: UnderlineHeader);
            ReportControlHelper.AddSpacerCell(compositionRow, ColumnSpacerWidth, RowHeight);
            for (int exLoop = 0; exLoop < numberOfColumnRepeats; ++exLoop)
            {
                if (ReportControlHelper.FillWithSpacer(From, Till, Step, cumulatedSteps, exLoop))
                {
                    ReportControlHelper.AddSpacerCell(compositionRow, ColumnValueWidth, RowHeight);
                }
                else
                {
                    // The same FillWithSpacer test as in the step row keeps the amount captions
                    // under the same columns.
                    ReportControlHelper.AddHeaderCell(compositionRow, BestmixToken.Report_Amount, 
                        ColumnValueWidth, RowHeight, HeaderBackgroundColor, ColumnFont, TextAlignment.MiddleCenter, firstRow: false,
                        firstColumn: ColumnSpacerWidth > 0 || !ShowCaptionColumns, showBorders: ShowBorders, underlineHeader: UnderlineHeader);
                }
                ReportControlHelper.AddSpacerCell(compositionRow, ColumnSpacerWidth, RowHeight);
            }

            if (CurrentAvailableVerticalSpace <= RowHeight)
                CurrentAvailableVerticalSpace = TotalAvailableVerticalSpace;
            subTable.Rows.Add(compositionRow);
            CurrentAvailableVerticalSpace -= RowHeight.GetValueOrDefault();
        }

        private void BuildData(XRTable subTable, int tableRepeater, int numberOfColumnRepeats, ReportFormulaCompositionValue material, MaterialInfo info, LoadingSheetCompositionRow compositionRow)
        {
            // absolute is the as-fed amount and valueOnDM is the material's dry-matter value in
            // the ration. The composition row gives the width and step of the dry-matter band.
            double? absolute = material.Absolute;
            double? valueOnDM = material.MaterialDMValue;
            double? dryMatterRange = compositionRow.VisualDryMatterRange;
            double? dryMatterStep = compositionRow.VisualDryMatterStep;

            // The band is centred on the material's dry-matter value; for example, DM 80 with
            // range 10 gives 75 to 85.
            double? dryMatterLo = valueOnDM - (dryMatterRange / 2);
            double? dryMatterHi = valueOnDM + (dryMatterRange / 2);
            // The casts need the DM value, range and step to be set; a null here throws
            // InvalidOperationException.
            int dryMatterSteps = ReportControlHelper.GetNumberOfSteps((double) dryMatterLo, (double) dryMatterHi, (double) dryMatterStep);
            // FillAmounts may add a row for the material's own value, so its returned count
            // replaces the one from GetNumberOfSteps and bounds the row loop.
            // valueInRationStepNumber is the 1-based row that holds the ration's own value.
            dryMatterSteps = FillAmounts(absolute, valueOnDM, dryMatterStep, dryMatterLo, dryMatterSteps, out double[] amounts, out double[] amountsOnDM, out int valueInRationStepNumber);

            for (int loop = 1; loop <= dryMatterSteps; ++loop)
            {
                XRTableRow row = new XRTableRow(){KeepTogether = true};
                if (RowHeight != null)
                    row.Height = (int) RowHeight;
                // When the page budget runs out, the budget resets and, if RepeatHeaders is set,
                // both header rows are repeated before this row.
                if (CurrentAvailableVerticalSpace <= RowHeight)
                {
                    CurrentAvailableVerticalSpace = TotalAvailableVerticalSpace;
                    if (RepeatHeaders)
                        BuildHeader(subTable, tableRepeater, numberOfColumnRepeats);
                }
                
                // Code and description are printed only on the first dry-matter row. Later rows
                // get empty cells in the same alternating colours.
                if (ShowCode)
                    ReportControlHelper.AddHeaderCell(row, loop == 1 ? material.MaterialCode : "", ColumnMaterialCodeWidth, RowHeight, loop, RowColor, AlternateRowColor, RowFont, TextAlignment.MiddleLeft,
                        firstRow: false, firstColumn: true, showBorders: ShowBorders);
                if (ShowDescription)
                    ReportControlHelper.AddHeaderCell(row, loop == 1 ? material.MaterialDescription : "", ColumnMaterialDescriptionWidth, RowHeight, loop, RowColor, AlternateRowColor, RowFont, TextAlignment.MiddleLeft,
                        firstRow: false, firstColumn: !ShowCode, showBorders: ShowBorders);
                // The DM cell of the row that holds the ration's own value is flagged through loop
                // == valueInRationStepNumber.
                if (ColumnMaterialWeightWidthDM > 0)
                    ReportControlHelper.AddValueCell(row, amountsOnDM[loop - 1], NumberOfDecimalsForMaterialWeights, ColumnMaterialWeightWidthDM, RowHeight, RowExtraWhiteSpace, Font,
                        loop == valueInRationStepNumber, loop, RowColor, AlternateRowColor, false, !ShowCode && !ShowDescription, showBorders: ShowBorders);

                if (ColumnMaterialWeightWidthAsFed > 0)
                    ReportControlHelper.AddValueCell(row, amounts[loop - 1], NumberOfDecimalsForMaterialWeights, ColumnMaterialWeightWidthAsFed, RowHeight, RowExtraWhiteSpace, loop,
                        RowColor, AlternateRowColor,
                        false, !ShowCode && !ShowDescription && ColumnMaterialWeightWidthDM <= 0, showBorders: ShowBorders);
                ReportControlHelper.AddSpacerCell(row, ColumnSpacerWidth, RowHeight);

                int cumulatedSteps = tableRepeater * numberOfColumnRepeats;
                for (int exLoop = 0; exLoop < numberOfColumnRepeats; ++exLoop)
                {
                    if (ReportControlHelper.FillWithSpacer(From, Till, Step, cumulatedSteps, exLoop))
                    {
                        ReportControlHelper.AddSpacerCell(row, ColumnValueWidth, RowHeight);
                    }
                    else
                    {
                        // Step numbers in the key are 1-based (cumulatedSteps + exLoop + 1). loop
                        // is the 1-based dry-matter row and includes any inserted ration row.
                        var valueInRation = StepValues[new DryMatterStepValuesKey(material.MaterialTypedId, cumulatedSteps + exLoop + 1, loop, material.CompositionValue.IsConcentrate)];
                        ReportControlHelper.AddValueCell(row, valueInRation, NumberOfDecimalsForValues.Determine(valueInRation), ColumnValueWidth, RowHeight,
                            RowExtraWhiteSpace, loop, RowColor, AlternateRowColor, false, ColumnSpacerWidth > 0 || !ShowCaptionColumns, showBorders: ShowBorders);
                    }
                    ReportControlHelper.AddSpacerCell(row, ColumnSpacerWidth, RowHeight);
                }
                // The row is added after its page check, so a repeated header lands before the row
                // that starts the new page.
                subTable.Rows.Add(row);
                CurrentAvailableVerticalSpace -= RowHeight.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Fill arrays with amounts for both ways of interpretation of ration
        /// </summary>
        /// <param name="valueAsFed">Value as fed given by the user, is constant factor for all steps</param>
        /// <param name="valueOnDM">Value on dry matter given by the user, is constant factor for all steps</param>
        /// <param name="dryMatterStep">The value for step the user has given</param>
        /// <param name="dryMatterFrom">The value the step begins counting from, because steps-k can be negative</param>
        /// <param name="dryMatterNumberOfSteps">How many steps the table will print, this amount can be changed, if one of the steps is equal to the value on DM given by the user</param>
        /// <param name="amounts">Holds values given op as fed basis</param>
        /// <param name="amountsOnDM">Holds values given op DM basis</param>
        /// <param name="valueInRationStepNumber">The number of the step where the value lands on</param>
        private static int FillAmounts(double? valueAsFed, double? valueOnDM, double? dryMatterStep, double? dryMatterFrom, int dryMatterNumberOfSteps,
            out double[] amounts, out double[] amountsOnDM, out int valueInRationStepNumber)
        {
            // Each array has one spare slot for the row that may be inserted for the ration's own
            // dry-matter value.
            amounts = new double[dryMatterNumberOfSteps + 1];
            amountsOnDM = new double[dryMatterNumberOfSteps + 1];
            bool markerFound = false;
            int adder = 0;
            valueInRationStepNumber = 0;
            // The loop runs for the planned step count, which grows by one when a row is inserted,
            // and keeps going until the ration's value has been placed.
            for (int loop = 1; loop <= dryMatterNumberOfSteps || !markerFound; ++loop)
            {
                // adder counts the grid steps used so far. It is not advanced on the inserted row,
                // so the grid value skipped there is used on the next pass.
                double? dryMatterValue = dryMatterFrom + ((double) adder * dryMatterStep);
                double amountFed = 0;
                double amountDM = 0;
                // On the first grid value above the ration's DM, a row with the user's own as-fed
                // and DM values is inserted before it. Trace with from 75, step 2, DM 80 and 6
                // steps: rows 75, 77, 79, then the inserted 80 row as step 4, then 81, 83, 85, and
                // the method returns 7.
                if (!markerFound && dryMatterValue > valueOnDM)
                {
                    amountFed = (double) valueAsFed;
                    amountDM = (double) valueOnDM;
                    valueInRationStepNumber = loop;
                    ++dryMatterNumberOfSteps;
                    markerFound = true;
                }
                else
                {
                    // A grid value within the tolerance of the DM counts as the ration's own row,
                    // so no row is inserted and the count stays the same. For example, from 76
                    // with step 2 and DM 80 marks row 3.
                    ++adder;
                    //ghost is close to find, give check a bigger leeway then 0 (can also be left out, but RATION5D-4, 5, 6 proofs that this step is necessary!!!
                    if (Math.Abs((double) dryMatterValue - (double) valueOnDM) < 0.000000001)
                    {
                        markerFound = true;
                        valueInRationStepNumber = loop;
                    }

                    // The as-fed amount is scaled so that amount × dry-matter value stays equal to
                    // asFed × DM. For example, 10 × 80 / 75 = 10.667 at 75 and 10 × 80 / 85 =
                    // 9.412 at 85; on an exact match the result is asFed itself.
                    amountFed = (double) valueAsFed * (double) valueOnDM / (double) dryMatterValue;
                    amountDM = (double) dryMatterValue;
                }

                amounts[loop - 1] = amountFed;
                amountsOnDM[loop - 1] = amountDM;
            }

            // The caller uses this count, not the one it passed in, as the number of rows to
            // print.
            return dryMatterNumberOfSteps;
        }
    }
}
