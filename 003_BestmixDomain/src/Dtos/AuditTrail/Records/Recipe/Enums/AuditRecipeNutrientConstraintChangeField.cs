using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.Recipe.Enums
{
    /// <summary>
    /// Lists the fields that a recipe nutrient constraint change can name, as static NorrorelEnum
    /// members with English default texts and a settable translate token. Alongside the six bound
    /// fields it shares with the recipe material sets, it has target, use and limit type, but it
    /// has no threshold, capacity or rounding factor.
    /// </summary>
    public class AuditRecipeNutrientConstraintChangeField : NorrorelEnum, IHasTranslateToken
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

        [DefaultTranslation("Minimum")]
        public static AuditRecipeNutrientConstraintChangeField Minimum;
        [DefaultTranslation("Maximum")]
        public static AuditRecipeNutrientConstraintChangeField Maximum;
        [DefaultTranslation("Lower limit")]
        public static AuditRecipeNutrientConstraintChangeField LowerLimit;
        [DefaultTranslation("Upper limit")]
        public static AuditRecipeNutrientConstraintChangeField UpperLimit;
        [DefaultTranslation("Root min")]
        public static AuditRecipeNutrientConstraintChangeField RootMinimum;
        [DefaultTranslation("Root max")]
        public static AuditRecipeNutrientConstraintChangeField RootMaximum;
        [DefaultTranslation("Target")]
        public static AuditRecipeNutrientConstraintChangeField Target;
        [DefaultTranslation("Use")]
        public static AuditRecipeNutrientConstraintChangeField Use;
        [DefaultTranslation("Limit type")]
        public static AuditRecipeNutrientConstraintChangeField LimitType;

        #endregion
    }
}
