/*
 * Renders a report table of rations sorted by one chosen parameter, with one row per
 * non-concentrate material and one column per step of that parameter from From to Till.
 * InitializeData selects the rations, collects the material rows, fixes From, Till and Step, and
 * fills StepValues. Each ration's amounts go in the column at or just above its parameter value,
 * and the columns between two rations are filled by linear interpolation. Build works out how many
 * value columns fit on the page and how many stacked sub-tables that needs. BuildDetailTable then
 * writes each sub-table as a header of step values followed by material rows, reading the state
 * InitializeData left behind.
 */
using DevExpress.Utils.Serializing;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.UserDesigner;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Norrorel.Framework.Frontend.WpfControls.Controls.Reporting.Helpers;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Bestmix.Reporting.Helpers;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Reporting;

namespace Bestmix.Frontend.Views.ReportControls
{
    [ToolboxItem(true), DisplayName("Ration interpolation control")]
    [XRToolboxSubcategory(-1, 11)]
    public class ReportRationInterpolationControl : ReportSheetControlBase
    {
        #region Fields

        /// <summary>
        /// Set in Build: a code or description column is shown only when its configured width is
        /// above zero.
        /// </summary>
        private bool ShowCode;
        private bool ShowDescription;
        /// <summary>
        /// Total width of the material caption columns, computed in Build and used to work out how
        /// many value columns fit beside them.
        /// </summary>
        private int ColumnMaterialWidth;
        private int _columnValuePlusScaleWidth;
        /// <summary>
        /// Rations selected in InitializeData, ordered ascending by the chosen parameter;
        /// FillValues and BuildHeader both read them.
        /// </summary>
        private List<Formula> formulas;

        /// <summary>
        /// Caption texts, filled on the first GetTexts call and reused afterwards.
        /// </summary>
        private IList<ListLibrary> _texts;

        #endregion

        #region Constructor 

        /// <summary>
        /// Defaults give visible code and description columns and a requested step of 10, which
        /// InitializeData may still normalise.
        /// </summary>
        public ReportRationInterpolationControl()
        {
            ColumnMaterialCodeWidth = 100;
            ColumnMaterialDescriptionWidth = 200;
            StepValue = 10; 
        }

        #endregion

        #region Properties 

        [DisplayName("Width material code"), Category("Sheet Design"), Browsable(true), Bindable(false), XtraSerializableProperty()]
        public int ColumnMaterialCodeWidth { get; set; }

        [DisplayName("Width material description"), Category("Sheet Design"), Browsable(true), Bindable(false), XtraSerializableProperty()]
        public int ColumnMaterialDescriptionWidth { get; set; }

        /// <summary>
        /// Selects the ration parameter that orders the rations and provides the column step
        /// values; rations without a value for it are left out.
        /// </summary>
        [DisplayName("Parameter id"), Category("Sheet Design"), Browsable(true), Bindable(false), XtraSerializableProperty()]
        public int? ParameterId { get; set; }

        /// <summary>
        /// Requested step only; InitializeData passes it through ReportControlHelper.NormalizeStep
        /// to get the Step actually used.
        /// </summary>
        [DisplayName("Step"), Category("Sheet Design"), Browsable(true), Bindable(false), XtraSerializableProperty()]
        public int StepValue { get; set; }

        /// <summary>
        /// Identifies the caption text shown above the material columns, looked up in the report
        /// language.
        /// </summary>
        [DisplayName("Caption text id"), Category("Sheet Design"), Browsable(true), Bindable(false), XtraSerializableProperty()]
        public int? CaptionId { get; set; }

        public int LanguageId => this.Report.GetReportLanguageId();

        public IList<ListLibrary> GetTexts()
        {
            // Fetched once with a blocking call and kept in _texts, so later calls return the
            // cached list without calling the API again.
            return _texts ??= AsyncHelpers.RunSync(async () => await ApiClient.GetListObjects<ListLibrary>(
                filter: null,
                forceRefetch: false
            ));
        }

        #endregion

        #region Private Methods 

        /// <summary>
        /// Material amounts keyed by material and 1-based step index, built by FillValues and read
        /// cell by cell in BuildData.
        /// </summary>
        private StepValuesContainer StepValues { get; set; }

        private int? _headerHeight => RowHeight;

        private bool ShowCaptionColumns => ShowCode || ShowDescription;

        private INorrorelApiClient ApiClient => NorrorelApplication.CurrentApplication.ApiClient;

        // Controleert of er wel echt waarden zijn. Dat is niet bij alle rapportjes het geval.
        public override bool ValidateData()
        {
            return ReportControlHelper.ValidateData<StepValuesKey>(Materials, StepValues, Rows, From, Till, Step);
        }

        // Overridden methode waarmee Step kan worden bepaald. 
        public override void InitializeData()
        {
            if (this.Report.DataSource is null) return;

            // Keeps only rations not formulated as concentrate that have a value for the chosen
            // parameter, sorted ascending by that value; FillValues needs this order because its
            // step index only moves forward.
            formulas = ReportControlHelper.GetRationsFromReportDataSource(this.Report.DataSource as NorrorelReportDataSource).Where(x =>
                x.FormulateAsConcentrate == false && x.ParameterValues.FirstOrDefault(y => y.ParameterId == ParameterId)?.HasValue == true)
                .OrderBy(x => x.ParameterValues.FirstOrDefault(y => y.ParameterId == ParameterId)?.Value as double?).ToList();

            // materiaalcomponenten verzamelen: alle componenten in alle rantsoenen die op de x-as gaan vallen. 
            // Die componenten krijgen elk 1 rij.

            if (formulas is not null)
            {
                Materials = new ReportFormulaComposition();
                // One row per material: the non-concentrate composition lines of all rations,
                // deduplicated by MaterialTypedId, keeping the first occurrence.
                Materials.AddRange(formulas.SelectMany(x => x.ReportData.ReportComposition.Where(y => !y.CompositionValue.IsConcentrate))
                   .GroupBy(x => x.MaterialTypedId).Select(x => x.First()));

                // determine From, Till en Step 
                var parameters = formulas.SelectMany(x => x.ParameterValues.Where(y => y.ParameterId == ParameterId));
                // The lowest and highest displayed parameter values, passed through
                // ApplyWithTolerance, bound the column range.
                From = parameters.Min(x => x.VisualValue as double?).ApplyWithTolerance();
                Till = parameters.Max(x => x.VisualValue as double?).ApplyWithTolerance();

                // Step first takes the designer value and is then replaced by the step normalised
                // for the From to Till range.
                Step = StepValue;
                Step = ReportControlHelper.NormalizeStep(From, Till, Step);
            }

            // Value cells pick their number of decimals by the size of the value, using the three
            // configured decimal counts.
            NumberOfDecimalsForValues = new NumberOfDecimalsDeterminer(
                NumberOfDecimalsForValuesSmallerThan10,
                NumberOfDecimalsForValuesBetween10And100,
                NumberOfDecimalsForValuesGreaterOrEqualThan100);

            // vul de hele stepvaluescontainer
            StepValues = FillValues(formulas);
        }

        /// <summary>
        /// Walks the sorted rations once, storing each ration's amounts in its own column and
        /// interpolating the columns between it and the previous ration; the resulting rows become
        /// the StepValues lookup.
        /// </summary>
        private StepValuesContainer FillValues(List<Formula> formulas)
        {
            var report = new List<ReportLoadingSheetRow>();
            // stepIndex is the 0-based column of the current ration; previousRationStepIndex is
            // the 1-based column of the previous one, and 0 before the first ration.
            int stepIndex = 0, previousRationStepIndex = 0;
            foreach (var formula in formulas)
            {
                var endValue = (formula.ParameterValues.FirstOrDefault(y => y.ParameterId == ParameterId)?.VisualValue as double?).ApplyWithTolerance();

                // The while loop below moves stepIndex to the first column whose step value is at
                // or above the ration's value, and never moves it back because rations are sorted.
                // With From 100, Step 10 and a value of 130 it stops at 3.
                if (endValue is not null)
                {
                    while (From + stepIndex * Step < endValue) stepIndex++;
                    
                    // The ration's own amounts are stored with the 1-based column stepIndex + 1.
                    foreach (var row in formula.ReportData.ReportComposition.Where(x => !x.CompositionValue.IsConcentrate))
                    {
                        report.Add(new ReportLoadingSheetRow
                        {
                            MaterialId = row.MaterialTypedId.Id,
                            MaterialTypeName = row.MaterialTypeName,
                            Value = row.Absolute,
                            StepIndex = stepIndex + 1
                        });
                    }
                    
                    // When the ration sits in the column right after the previous one, stepIndex
                    // equals previousRationStepIndex and there is no gap to fill; the first ration
                    // also skips this because both are 0.
                    if (stepIndex != previousRationStepIndex)
                    {
                        // Fills the 1-based columns previousRationStepIndex + 1 up to stepIndex,
                        // the ones strictly between the two rations; if both rations share a
                        // column this range is empty.
                        for (var index = previousRationStepIndex; index < stepIndex; index++)
                        {
                            foreach (var material in Materials)
                            {
                                // A material missing from either ration counts as 0, so its amount
                                // ramps in or out linearly.
                                var startValue = report.FirstOrDefault(x =>
                                    x.MaterialTypedId == material.MaterialTypedId && x.StepIndex == previousRationStepIndex)?.Value ?? 0;

                                var endValue2 = report.FirstOrDefault(x =>
                                    x.MaterialTypedId == material.MaterialTypedId && x.StepIndex == stepIndex + 1)?.Value ?? 0;

                                // Linear interpolation over stepIndex - previousRationStepIndex +
                                // 1 intervals. With the previous ration in column 1 at 20 and the
                                // current one in column 4 at 50, the divisor is 3, so columns 2
                                // and 3 get 30 and 40.
                                var interpolatedValue = startValue + (endValue2 - startValue) /
                                                        (stepIndex - previousRationStepIndex + 1) *
                                                        (index + 1 - previousRationStepIndex);

                                report.Add(new ReportLoadingSheetRow
                                {
                                    MaterialId = material.MaterialTypedId.Id,
                                    MaterialTypeName = material.MaterialTypeName,
                                    Value = interpolatedValue,
                                    StepIndex = index + 1
                                });
                            }
                        }
                    }

                    // This ration's 1-based column becomes the interpolation start for the next
                    // ration.
                    previousRationStepIndex = stepIndex + 1;
                }
            }

            return new StepValuesContainer(report);
        }

        #endregion

        #region Protected Methods 
        
        public override void Build()
        {
            // A width of zero or less hides that column.
            ShowCode = ColumnMaterialCodeWidth > 0;
            ShowDescription = ColumnMaterialDescriptionWidth > 0;

            ColumnMaterialWidth = ReportControlHelper.GetMaterialHeaderWidth(true, ColumnSpacerWidth, 0, 0, ColumnMaterialCodeWidth, ColumnMaterialDescriptionWidth);
            _columnValuePlusScaleWidth = ColumnValueWidth;

            // Fixes how many value columns fit beside the material columns within the page width,
            // then how many stacked sub-tables are needed to show every step.
            NumberOfColumnRepeats = ReportControlHelper.GetNumberOfColumnRepeats(Pagewidth, ColumnMaterialWidth, _columnValuePlusScaleWidth, ColumnSpacerWidth);
            NumberOfTableRepeats = ReportControlHelper.GetNumberOfTableRepeats(NumberOfSteps, NumberOfColumnRepeats);
            Width = ReportControlHelper.GetTableControlWidth(ColumnMaterialWidth, _columnValuePlusScaleWidth, ColumnSpacerWidth, NumberOfColumnRepeats);

            // The header row height used here equals RowHeight.
            RepeatTable(_headerHeight);
        }

        /// <summary>
        /// The material, info and compositionRow arguments are not used; each sub-table gets its
        /// own header and then one row per material for its slice of columns.
        /// </summary>
        public override void BuildDetailTable(XRTable subTable, int tableRepeater, ReportFormulaCompositionValue material, MaterialInfo info, LoadingSheetCompositionRow compositionRow)
        {
            BuildHeader(subTable, tableRepeater, NumberOfColumnRepeats);
            BuildData(subTable, tableRepeater, NumberOfColumnRepeats);
        }
        
        private void BuildHeader(XRTable subTable, int tableRepeater, int numberOfColumnRepeats)
        {
            // Decimals for the header step values come from the parameter definition on the first
            // ration.
            var parameter = formulas.FirstOrDefault()?.ParameterValues.FirstOrDefault(x => x.ParameterId == ParameterId)?.Parameter;

            // maak een nieuwe headerrow, een subtable wordt altijd voorzien van een header
            XRTableRow headerRow = new XRTableRow { KeepTogether = true };
            if (RowHeight.HasValue) headerRow.Height = RowHeight.Value;

            // toevoegen caption als er codes of descriptions getoond moeten worden
            if (ShowCaptionColumns) headerRow.AddHeaderCell(GetTexts().GetCaptionText(CaptionId, LanguageId), ReportControlHelper.GetMaterialHeaderWidth(false, ColumnSpacerWidth, 0, 0, ColumnMaterialCodeWidth, ColumnMaterialDescriptionWidth), RowHeight, HeaderBackgroundColor, ColumnFont, TextAlignment.MiddleCenter, true, true, ShowBorders, UnderlineHeader);

            // toevoegen spacweer
            headerRow.AddSpacerCell(ColumnSpacerWidth, RowHeight);

            // toevoegen stepvalues
            int startstep = tableRepeater * numberOfColumnRepeats;
            // Sub-table tableRepeater starts at step tableRepeater * numberOfColumnRepeats, so
            // with 5 columns per sub-table the second starts at step 5. Each cell is followed by a
            // spacer cell, and cells the helper marks get an empty spacer of the value width so
            // the columns stay aligned.
            for (int cell = 0; cell < numberOfColumnRepeats; cell++)
            {
                if (ReportControlHelper.FillWithSpacer(From, Till, Step, startstep, cell)) headerRow.AddSpacerCell(_columnValuePlusScaleWidth, RowHeight); else
                headerRow.AddHeaderCell(ReportControlHelper.CalculateStepValue(From, Step, startstep, cell).FormatWithNumberOfDecimals(parameter.NumberOfDecimalsOnReport), _columnValuePlusScaleWidth, RowHeight, HeaderBackgroundColor, ColumnFont, TextAlignment.MiddleCenter, true, ColumnSpacerWidth > 0 || !ShowCaptionColumns, ShowBorders, UnderlineHeader);
                headerRow.AddSpacerCell(ColumnSpacerWidth, RowHeight);
            }
            // reset CurrentavailableVerticalSpace als het niet meer in header past
            if (CurrentAvailableVerticalSpace <= RowHeight) CurrentAvailableVerticalSpace = TotalAvailableVerticalSpace;

            // header toevoegen aan subTable en CurrentAvailableVerticalSpace bijwerken
            subTable.Rows.Add(headerRow);
            // The header's height is taken from the space left before the next page reset.
            CurrentAvailableVerticalSpace -= RowHeight.GetValueOrDefault();
        }

        private void BuildData(XRTable subTable, int tableRepeater, int numberOfColumnRepeats)
        {
            int rowNumber = 0;
            // Rows follow the order in which InitializeData collected the materials.
            foreach (var material in (List<ReportFormulaCompositionValue>)Materials)
            {
                // rownumber gebruiken om rij te bepalen voor kleuren later
                rowNumber++;

                // nieuwe datarij maken
                XRTableRow row = new XRTableRow { KeepTogether = true };
                if (RowHeight.HasValue) row.Height = RowHeight.Value;

                // als nieuwe row minder of gelijk is aan niet-gebruikte beschikbare ruimte, dan pas verder werken, anders bijwerken (resetten) en header toevoegen
                if (CurrentAvailableVerticalSpace <= RowHeight)
                {
                    // When the row no longer fits, counting restarts from a full page, and a
                    // header is added first if RepeatHeaders is set.
                    CurrentAvailableVerticalSpace = TotalAvailableVerticalSpace;
                    if (RepeatHeaders) BuildHeader(subTable, tableRepeater, numberOfColumnRepeats);
                }

                // Vullen caption col van Header en data row met informatie uit Blobs en code en description voor het eerste veld
                if (ShowCode) row.AddHeaderCell(material.MaterialCode, ColumnMaterialCodeWidth, RowHeight, rowNumber, RowColor, AlternateRowColor, RowFont, TextAlignment.MiddleLeft, false, true, ShowBorders, false);
                // The description cell gets true for the flag that the code cell passes as true
                // only when no code cell comes before it.
                if (ShowDescription) row.AddHeaderCell(material.MaterialDescription, ColumnMaterialDescriptionWidth, RowHeight, rowNumber, RowColor, AlternateRowColor, RowFont, TextAlignment.MiddleLeft, false, !ShowCode, ShowBorders, false);
                row.AddSpacerCell(ColumnSpacerWidth, RowHeight);

                // voor het vaste aantal steps de waardes invullen in de tabel
                int startstep = tableRepeater * numberOfColumnRepeats;
                for (int cell = 0; cell < numberOfColumnRepeats; cell++)
                {
                    if (ReportControlHelper.FillWithSpacer(From, Till, Step, startstep, cell)) row.AddSpacerCell(ColumnValueWidth, RowHeight); else
                    {
                        // The key's step index startstep + cell + 1 matches the 1-based StepIndex
                        // that FillValues stores.
                        var value = StepValues[new StepValuesKey(material.MaterialTypedId, startstep + cell + 1, material.CompositionValue.IsConcentrate)];
                        row.AddValueCell(value, NumberOfDecimalsForValues.Determine(value), ColumnValueWidth, RowHeight,
                            RowExtraWhiteSpace, rowNumber, RowColor, AlternateRowColor, false, ColumnSpacerWidth > 0 || !ShowCaptionColumns, ShowBorders);

                    }
                    row.AddSpacerCell(ColumnSpacerWidth, RowHeight);
                }
                // datarij toevoegen aan datatable en CurrentAvailableVerticalSpace bijwerken
                subTable.Rows.Add(row);
                // Each row subtracts its height, so the check above can tell when the space runs
                // out.
                CurrentAvailableVerticalSpace -= RowHeight.GetValueOrDefault();
            }
        }

        #endregion
      
    }
}
