/*
 * Lists the fields that a lot constraint change in a production order audit can name. They are
 * static NorrorelEnum members, and each carries an English default display text and can also hold
 * a translate token.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.ProductionOrder.Enums
{
    public class AuditProductionOrderLotConstraintChangeField : NorrorelEnum, IHasTranslateToken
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

        [DefaultTranslation("Use")]
        public static AuditProductionOrderLotConstraintChangeField Use;
        [DefaultTranslation("Minimum quantity")]
        public static AuditProductionOrderLotConstraintChangeField MinimumQuantity;
        [DefaultTranslation("Maximum quantity")]
        public static AuditProductionOrderLotConstraintChangeField MaximumQuantity;

        #endregion
    }
}
