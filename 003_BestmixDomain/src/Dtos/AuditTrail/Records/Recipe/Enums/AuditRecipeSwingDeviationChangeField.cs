using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.Recipe.Enums
{
    /// <summary>
    /// Lists the swing deviation fields that a recipe audit can name, as static NorrorelEnum
    /// members with English default texts and a settable translate token. The fields are lower
    /// deviation, upper deviation and Active.
    /// </summary>
    public class AuditRecipeSwingDeviationChangeField : NorrorelEnum, IHasTranslateToken
    {
        #region Translation

        public NorrorelTranslateToken TranslateToken
        {
            get; set;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Lower and Upper are shown as "Lower deviation" and "Upper deviation".
        /// </summary>
        [DefaultTranslation("Lower deviation")]
        public static AuditRecipeSwingDeviationChangeField Lower;
        [DefaultTranslation("Upper deviation")]
        public static AuditRecipeSwingDeviationChangeField Upper;
        [DefaultTranslation("Active")]
        public static AuditRecipeSwingDeviationChangeField Active;
        #endregion

    }
}
