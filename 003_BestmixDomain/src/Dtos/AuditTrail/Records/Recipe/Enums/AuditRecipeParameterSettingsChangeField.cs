using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.Recipe.Enums
{
    /// <summary>
    /// Lists the recipe parameter settings whose changes the audit trail records. They are static
    /// NorrorelEnum members, and each carries an English default display text and can hold a
    /// translate token. The settings span batch weight and blocking, composition and evaporation,
    /// feeding and inclusion rates with and without DM, price lists, reference nutrient or recipe,
    /// swing options, density, production parameters and scrap.
    /// </summary>
    public class AuditRecipeParameterSettingsChangeField : NorrorelEnum, IHasTranslateToken
    {
        #region Translation

        /// <summary>
        /// The token is set per instance, while each field's default text is fixed by its
        /// attribute.
        /// </summary>
        public NorrorelTranslateToken TranslateToken
        {
            get; set;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Nothing in this class assigns these fields, so any instance they hold is assigned
        /// outside it.
        /// </summary>
        [DefaultTranslation("Autocorrect highest amount")]
        public static AuditRecipeParameterSettingsChangeField AutocorrectHighestAmount;
        [DefaultTranslation("Batch weight")]
        public static AuditRecipeParameterSettingsChangeField BatchWeight;
        [DefaultTranslation("Blocked recipe")]
        public static AuditRecipeParameterSettingsChangeField BlockedRecipe;
        /// <summary>
        /// Several member names differ from their display text. CompositionStateIncName is shown as
        /// "When used as sub recipe", and CompositionStateName as "Recipe composition".
        /// </summary>
        [DefaultTranslation("When used as sub recipe")]
        public static AuditRecipeParameterSettingsChangeField CompositionStateIncName;
        [DefaultTranslation("Recipe composition")]
        public static AuditRecipeParameterSettingsChangeField CompositionStateName;
        [DefaultTranslation("Evaporation method")]
        public static AuditRecipeParameterSettingsChangeField EvaporationMethodName;
        [DefaultTranslation("Evaporation")]
        public static AuditRecipeParameterSettingsChangeField Evaporation;
        [DefaultTranslation("Evaporation till")]
        public static AuditRecipeParameterSettingsChangeField EvaporationTill;
        [DefaultTranslation("Feeding rate on DM")]
        public static AuditRecipeParameterSettingsChangeField FeedingRateOnDM;
        [DefaultTranslation("Feeding rate")]
        public static AuditRecipeParameterSettingsChangeField FeedingRate;
        /// <summary>
        /// FormulaSwingUseConstraints is shown as "Apply swing constraints".
        /// </summary>
        [DefaultTranslation("Apply swing constraints")]
        public static AuditRecipeParameterSettingsChangeField FormulaSwingUseConstraints;
        [DefaultTranslation("Inclusion rate")]
        public static AuditRecipeParameterSettingsChangeField InclusionRate;
        [DefaultTranslation("Inclusion rate on DM")]
        public static AuditRecipeParameterSettingsChangeField InclusionRateDM;
        [DefaultTranslation("Optimize to min price/ref nutrient")]
        public static AuditRecipeParameterSettingsChangeField OptimizeMinPricePerRefNutr;
        [DefaultTranslation("Use price list from")]
        public static AuditRecipeParameterSettingsChangeField PricelistSourceName;
        /// <summary>
        /// Members whose names end in Id, such as ReferenceNutrientId and ReferenceRecipeId, still
        /// show a plain label, for example "Reference nutrient".
        /// </summary>
        [DefaultTranslation("Reference nutrient")]
        public static AuditRecipeParameterSettingsChangeField ReferenceNutrientId;
        [DefaultTranslation("Reference nutrient value")]
        public static AuditRecipeParameterSettingsChangeField ReferenceNutrientValue;
        [DefaultTranslation("Reference recipe")]
        public static AuditRecipeParameterSettingsChangeField ReferenceRecipeId;
        [DefaultTranslation("Save recipe as ingredient")]
        public static AuditRecipeParameterSettingsChangeField SaveAsIngredientId;
        [DefaultTranslation("Swing period")]
        public static AuditRecipeParameterSettingsChangeField SwingPeriod;
        /// <summary>
        /// FormulaIngredientPricelistId is shown simply as "Price list", while PricelistSourceName
        /// is shown as "Use price list from".
        /// </summary>
        [DefaultTranslation("Price list")]
        public static AuditRecipeParameterSettingsChangeField FormulaIngredientPricelistId;
        [DefaultTranslation("Apply ingredient price when used as sub recipe")]
        public static AuditRecipeParameterSettingsChangeField ApplyIngredientPriceWhenIncluded;
        [DefaultTranslation("Density")]
        public static AuditRecipeParameterSettingsChangeField Density;
        [DefaultTranslation("Apply production parameters")]
        public static AuditRecipeParameterSettingsChangeField ApplyProductionParameters;
        [DefaultTranslation("Scrap")]
        public static AuditRecipeParameterSettingsChangeField Scrap;

        #endregion
    }
}
