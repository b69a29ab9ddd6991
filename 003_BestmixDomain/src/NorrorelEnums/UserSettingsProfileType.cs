/*
 * Declares the two user-settings profile kinds, default and custom, as static NorrorelEnum values,
 * each with a default translation and a settable TranslateToken.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class UserSettingsProfileType : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Default user settings profile")]
        public static UserSettingsProfileType DefaultUserSettings;

        [DefaultTranslation("Custom user settings profile")]
        public static UserSettingsProfileType CustomUserSettings;

        #region IHasTranslateToken

        public NorrorelTranslateToken TranslateToken { get; set;  }
        #endregion IHasTranslateToken
    }
}
