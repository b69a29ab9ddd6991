/*
 * Holds a category index and the display-name strings for report controls as compile-time
 * constants. Because they are const, their values are copied into each assembly that uses them
 * when that assembly is compiled, so a changed value takes effect there only after a rebuild.
 * Several names repeat, so a display name alone does not always identify one control kind.
 */
using System;

namespace Bestmix.Reporting
{
    public static class ReportControlManager
    {
        public const Int32 ReportControlCategoryIndex = -1;

        /// <summary>
        /// The compiler does not link these names to ReportControlPosition; a constant matches a
        /// control kind only by its name.
        /// </summary>
        public const String NorrorelReportLabelControlDisplayName = "Label control";
        public const String ReportLabelMultilingualDisplayName = "Report label multilingual";
        public const String ReportParameterControlDisplayName = "Parameter property label";
        /// <summary>
        /// Six constants here, for the general, recipe, ration, product, production order and
        /// labeling nutrient controls, share this text and cannot be told apart by it.
        /// </summary>
        public const String ReportNutrientControlDisplayName = "Nutrient property label";
        public const String ReportRecipeNutrientControlDisplayName = "Nutrient property label";
        public const String ReportRationNutrientControlDisplayName = "Nutrient property label";
        public const String ReportProductNutrientControlDisplayName = "Nutrient property label";
        public const String ReportProductionOrderNutrientControlDisplayName = "Nutrient property label";
        public const String ReportLoadingSheetControlDisplayName = "Loading sheet control";
        public const String ReportLoadingSheetTransposedControlDisplayName = "Loading sheet transposed control";
        public const String ReportMoistureSheetControlDisplayName = "Moisture sheet control";
        public const String ReportParametricsControlDisplayName = "Parametrics control";
        public const String ReportTableControlDisplayName = "Report table control";
        public const String ReportGeneralConstraintControlDisplayName = "General constraint property label";
        public const String ReportTableParameterControlDisplayName = "Table parameter control";
        public const String ReportTableParameterGraphControlDisplayName = "Table parameter graph";        
        public const String ReportRationInterpolationControlDisplayName = "Ration interpolation control";

        public const String ReportChartGaugeControlDisplayName = "Gauge graph";
        public const String ReportChartPieControlDisplayName = "Pie graph";
        /// <summary>
        /// These three Item library names are repeated by the library text, formatted text and
        /// image constants below, so both sets of library controls carry the same labels.
        /// </summary>
        public const String ItemReportLibraryFormattedTextControlDisplayName = "Library text label formatted";
        public const String ItemReportLibraryMultilineTextControlDisplayName = "Library text label";
        public const String ItemReportLibraryImageControlDisplayName = "Library image box";
        
        public const String ReportAnalysisLayoutControlDisplayName = "Analysis layout control";
        public const String ReportCombinationLayoutControlDisplayName = "Combination layout control";
        public const String ReportCompositionLayoutControlDisplayName = "Composition layout control";
        public const String ReportConditionalTextLayoutControlDisplayName = "Conditional text layout control";
        public const String ReportTextLayoutControlDisplayName = "Text layout control";
        public const String ReportGhsLayoutControlDisplayName = "GHS layout control";

        public const String ReportAllergenLayoutControlDisplayName = "Allergen layout control";
        public const String ReportServingLayoutControlDisplayName = "Serving layout control";
        public const String ReportGhsPictogramControlDisplayName = "GHS pictogram control";
        public const String ReportCompendiumLayoutControlDisplayName = "Compendium layout control";
        public const String ReportParameterBarcodeControlDisplayName = "Barcode control";

        public const String ReportLabelingNutrientControlDisplayName = "Nutrient property label";
        public const String ReportLabelingServingControlDisplayName = "Serving property label";
        /// <summary>
        /// Same text as ReportParameterControlDisplayName, so the general and labeling parameter
        /// controls are labeled alike.
        /// </summary>
        public const String ReportLabelingParameterControlDisplayName = "Parameter property label";
        /// <summary>
        /// Same text as ReportTableParameterControlDisplayName.
        /// </summary>
        public const String ReportLabelingTableParameterControlDisplayName = "Table parameter control";
        public const String ReportLibraryTextControlDisplayName = "Library text label";
        public const String ReportLibraryRtfControlDisplayName = "Library text label formatted";
        public const String ReportLibraryImageControlDisplayName = "Library image box";
        public const String ReportClaimLayoutControlDisplayName = "Claim layout control";
        
        public const String ReportPackagingLayoutControlDisplayName = "Packaging layout control";
    }
}
