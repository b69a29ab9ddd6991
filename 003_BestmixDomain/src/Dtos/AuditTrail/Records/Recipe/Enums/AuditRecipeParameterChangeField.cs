using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.Recipe.Enums
{
    /// <summary>
    /// Lists the fields that a recipe parameter change can name, as static NorrorelEnum members
    /// with English default texts and a settable translate token. The fields are value, target,
    /// minimum and maximum.
    /// </summary>
    public class AuditRecipeParameterChangeField : NorrorelEnum, IHasTranslateToken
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

        [DefaultTranslation("Value")]
        public static AuditRecipeParameterChangeField Value;
        [DefaultTranslation("Target")]
        public static AuditRecipeParameterChangeField Target;
        [DefaultTranslation("Minimum")]
        public static AuditRecipeParameterChangeField Minimum;
        [DefaultTranslation("Maximum")]
        public static AuditRecipeParameterChangeField Maximum;

        #endregion
    }
}
