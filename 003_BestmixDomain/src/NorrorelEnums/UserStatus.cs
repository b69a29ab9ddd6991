/*
 * Declares the user statuses Default and Deleted as translatable NorrorelEnum values, with a typed
 * name lookup.
 */
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class UserStatus : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Default")]
        public static UserStatus Default;

        [DefaultTranslation("Deleted")]
        public static UserStatus Deleted;

        #region IHasTranslateToken

        public NorrorelTranslateToken TranslateToken { get; set; }
        #endregion IHasTranslateToken

        /// <summary>
        /// EditorBrowsableState.Never hides this from editor completion; the new modifier shadows
        /// the base GetByName and forwards to GetByName&lt;UserStatus&gt;, so the result needs no
        /// cast.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static UserStatus GetByName(string name)
        {
            return GetByName<UserStatus>(name);
        }
    }
}
