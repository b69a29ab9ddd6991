/*
 * Numbers each kind of report control explicitly, from 0 through 41 with no gaps, so a member's
 * numeric value does not depend on its place in the declaration.
 */
namespace Bestmix.Reporting.Common
{
  public enum ReportControlPosition
  {
    ReportLabelingProductFieldControl = 0,
    /// <summary>
    /// ReportLibraryControl stays at 1, apart from the library text, formatted text and image
    /// controls at 34 to 36 and their Item counterparts at 39 to 41.
    /// </summary>
    ReportLibraryControl = 1,
    ReportParameterControl = 2,
    ReportNutrientControl = 3,
    ReportRecipeNutrientControl = 4,
    ReportRationNutrientControl = 5,
    ReportProductNutrientControl = 6,
    ReportProductionOrderNutrientControl = 7,
    ReportLoadingSheetControl = 8,
    ReportLoadingSheetTransposedControl = 9,
    ReportMoistureSheetControl = 10,
    ReportRationInterpolationControl = 11,
    ReportParametricsControl = 12,
    ReportTableControl = 13,
    ReportGeneralConstraintControl = 14,
    ReportTableParameterControl = 15,
    ReportTableParameterGraphControl = 16,
    ReportLabelingParameterControl = 17,
    ReportLabelingNutrientControl = 18,
    ReportLabelingServingControl = 19,
    ReportLabelingTableParameterControl = 20,
    ReportAnalysisLayoutControl = 21,
    ReportAllergenLayoutControl = 22,
    ReportClaimLayoutControl = 23,
    ReportCompositionLayoutControl = 24,
    ReportCombinationLayoutControl = 25,
    ReportConditionalTextLayoutControl = 26,
    ReportServingLayoutControl = 27,
    ReportTextLayoutControl = 28,
    ReportGhsLayoutControl = 29,
    ReportGhsPictogramControl = 30,
    ReportCompendiumLayoutControl = 31,
    ReportPackagingLayoutControl = 32,
    ReportParameterBarcodeControl = 33,
    ReportLibraryMultilineTextControl = 34,
    ReportLibraryFormattedTextControl = 35,
    ReportLibraryImageControl = 36,
    ReportChartGaugeControl = 37,
    ReportChartPieControl = 38,
    ItemReportLibraryMultilineTextControl = 39,
    ItemReportLibraryFormattedTextControl = 40,
    /// <summary>
    /// A new member would take 42; renumbering existing members changes which member a given number
    /// converts to.
    /// </summary>
    ItemReportLibraryImageControl = 41,
  }
}
