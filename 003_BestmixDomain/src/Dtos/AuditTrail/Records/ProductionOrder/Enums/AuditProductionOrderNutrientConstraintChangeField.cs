using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.ProductionOrder.Enums
{
    /// <summary>
    /// Lists the fields that a nutrient constraint change in a production order audit can name, as
    /// static NorrorelEnum members with English default texts and a settable translate token. It
    /// has the same four bound fields as the material set, with Target in place of Use.
    /// </summary>
    public class AuditProductionOrderNutrientConstraintChangeField : NorrorelEnum, IHasTranslateToken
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
        public static AuditProductionOrderNutrientConstraintChangeField Minimum;
        [DefaultTranslation("Maximum")]
        public static AuditProductionOrderNutrientConstraintChangeField Maximum;
        [DefaultTranslation("Lower limit")]
        public static AuditProductionOrderNutrientConstraintChangeField LowerLimit;
        [DefaultTranslation("Upper limit")]
        public static AuditProductionOrderNutrientConstraintChangeField UpperLimit;
        [DefaultTranslation("Target")]
        public static AuditProductionOrderNutrientConstraintChangeField Target;

        #endregion
    }
}
