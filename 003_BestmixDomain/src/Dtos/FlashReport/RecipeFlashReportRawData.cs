/*
 * Groups a recipe's raw flash report data into five typed collections: general, analysis,
 * composition, consolidated composition and parameters.
 */
using Bestmix.Domain.DomainInterfaces;

namespace Bestmix.Domain.Dtos.FlashReport
{
    public class RecipeFlashReportRawData : IFlashReportRawData
    {
        /// <summary>
        /// Each collection starts empty rather than null, so readers can enumerate them before any
        /// data is added; a setter can still replace one.
        /// </summary>
        public FlashReportRecipeDtoCollection RecipeGeneralData { get; set; } = new FlashReportRecipeDtoCollection();

        public FlashReportAnalysisDtoCollection RecipeAnalysisData { get; set; } = new FlashReportAnalysisDtoCollection();

        public FlashReportCompositionDtoCollection RecipeCompositionData { get; set; } = new FlashReportCompositionDtoCollection();

        public FlashReportConsolidatedCompositionDtoCollection RecipeConsolidatedCompositionData { get; set; } = new FlashReportConsolidatedCompositionDtoCollection();

        public FlashReportParameterDtoCollection RecipeParameterData { get; set; } = new FlashReportParameterDtoCollection();
    }
}
