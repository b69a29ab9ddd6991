using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.Recipe.Enums
{
    /// <summary>
    /// Lists the fields that a main material constraint change in a recipe audit can name, as
    /// static NorrorelEnum members with English default texts and a settable translate token. The
    /// fields are minimum, maximum, lower and upper limits, and root minimum and maximum.
    /// </summary>
    public class AuditRecipeMainMaterialConstraintChangeField : NorrorelEnum, IHasTranslateToken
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
        public static AuditRecipeMainMaterialConstraintChangeField Minimum;
        [DefaultTranslation("Maximum")]
        public static AuditRecipeMainMaterialConstraintChangeField Maximum;
        [DefaultTranslation("Lower limit")]
        public static AuditRecipeMainMaterialConstraintChangeField LowerLimit;
        [DefaultTranslation("Upper limit")]
        public static AuditRecipeMainMaterialConstraintChangeField UpperLimit;
        /// <summary>
        /// The short default texts "Root min" and "Root max" label RootMinimum and RootMaximum.
        /// </summary>
        [DefaultTranslation("Root min")]
        public static AuditRecipeMainMaterialConstraintChangeField RootMinimum;
        [DefaultTranslation("Root max")]
        public static AuditRecipeMainMaterialConstraintChangeField RootMaximum;

        #endregion
    }
}
