using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// A yes/no choice for whether the framework link is copied. The options are named values, not
    /// a bool.
    /// </summary>
    public class BestmixCopyFrameworkLink : NorrorelEnum, IHasTranslateToken
    {
        #region instances

        [DefaultTranslation("Yes")]
        public static BestmixCopyFrameworkLink Yes;

        [DefaultTranslation("No")]
        public static BestmixCopyFrameworkLink No;

        #endregion

        #region properties

        /// <summary>
        /// Holds the translated display text for this option, as declared by IHasTranslateToken.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }

        #endregion

        #region functions

        /// <summary>
        /// Gets the instance with the given name.
        /// </summary>
        public static new BestmixCopyFrameworkLink GetByName(string name)
        {
            return GetByName<BestmixCopyFrameworkLink>(name);
        } // GetByName

        /// <summary>
        /// Gets all instances of this NorrorelEnum as a list.
        /// </summary>
        public static new List<BestmixCopyFrameworkLink> GetAll()
        {
            return GetAll<BestmixCopyFrameworkLink>();
        } // GetAll

        #endregion
    } // BestmixCopyFrameworkLink
}
