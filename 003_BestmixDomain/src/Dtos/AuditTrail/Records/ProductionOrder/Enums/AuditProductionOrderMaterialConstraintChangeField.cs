using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.ProductionOrder.Enums
{
    /// <summary>
    /// Lists the fields that a material constraint change in a production order audit can name, as
    /// static NorrorelEnum members with English default texts and a settable translate token.
    /// Besides Use, which it shares with the lot set, it has minimum, maximum, lower limit and
    /// upper limit.
    /// </summary>
    public class AuditProductionOrderMaterialConstraintChangeField : NorrorelEnum, IHasTranslateToken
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
        public static AuditProductionOrderMaterialConstraintChangeField Minimum;
        [DefaultTranslation("Maximum")]
        public static AuditProductionOrderMaterialConstraintChangeField Maximum;
        [DefaultTranslation("Lower limit")]
        public static AuditProductionOrderMaterialConstraintChangeField LowerLimit;
        [DefaultTranslation("Upper limit")]
        public static AuditProductionOrderMaterialConstraintChangeField UpperLimit;
        [DefaultTranslation("Use")]
        public static AuditProductionOrderMaterialConstraintChangeField Use;

        #endregion
    }
}
