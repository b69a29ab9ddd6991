/*
 * Plain holder for recipe parameter settings. AuditEventRecipeSaved.GetRecipeParameterSettings
 * fills it in full, while AuditEventRecipeDimensionSaved fills only FormulaSwingUseConstraints.
 */
namespace Bestmix.Domain.Dtos.AuditTrail.Events.SavedEvents.Recipe
{
    public class AuditRecipeParameterSettings
    {
        public bool? AutocorrectHighestAmount { get; set; }
        public double? BatchWeight { get; set; }
        public bool? BlockedRecipe { get; set; }
        public string CompositionStateIncName { get; set; }
        public string CompositionStateName { get; set; }
        public string EvaporationMethodName { get; set; }
        public double? Evaporation { get; set; }
        public double? EvaporationTill { get; set; }
        /// <summary>
        /// Set only when the saved feeding-rate type is DM, and FeedingRate gets the value only for
        /// type Weight. When the recipe event fills this object, at most one of the two is
        /// non-null.
        /// </summary>
        public double? FeedingRateOnDM { get; set; }
        public double? FeedingRate { get; set; }
        public bool? FormulaSwingUseConstraints { get; set; }
        public double? InclusionRate { get; set; }
        public double? InclusionRateDM { get; set; }
        public bool? OptimizeMinPricePerRefNutr { get; set; }
        public string PricelistSourceName { get; set; }
        public int? ReferenceNutrientId { get; set; }
        public double? ReferenceNutrientValue { get; set; }
        public int? ReferenceRecipeId { get; set; }
        public int? SaveAsIngredientId { get; set; }
        public int? SwingPeriod { get; set; }
        public int? FormulaIngredientPricelistId { get; set; }
        /// <summary>
        /// Non-nullable flags stay false when a dimension event builds this object.
        /// </summary>
        public bool ApplyIngredientPriceWhenIncluded { get; set; }
        public double? Density { get; set; }
        public bool ApplyProductionParameters { get; set; }
        public double? Scrap { get; set; }
    }
}
