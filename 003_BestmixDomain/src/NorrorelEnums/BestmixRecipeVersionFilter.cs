/*
 * Defines which recipe versions a view includes: all versions, the default version, or the latest
 * one. The class is exposed to COM, its members carry translate tokens, and its lookups forward to
 * the base enum while being hidden from editor completion.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// ComVisible(true) lets COM clients see the type. It has no ScriptTypeName attribute.
    /// </summary>
    [ComVisible(true)]
    public class BestmixRecipeVersionFilter : NorrorelEnum, IHasTranslateToken
    {
        #region Variables

        [DefaultTranslation("All")]
        public static BestmixRecipeVersionFilter All;

        [DefaultTranslation("Default")]
        public static BestmixRecipeVersionFilter Default;

        [DefaultTranslation("Latest")]
        public static BestmixRecipeVersionFilter Latest;

        #endregion
        #region Properties

        /// <summary>
        /// Required by IHasTranslateToken. It is hidden from editor completion, but it is public
        /// and settable.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public NorrorelTranslateToken TranslateToken { get; set; }

        #endregion
        #region NorrorelEnum Members

        /// <summary>
        /// Hides the base GetByName, so the result is typed to this class. EditorBrowsable(Never)
        /// affects only editor completion, not access.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static BestmixRecipeVersionFilter
            GetByName(string name)
        {
            return (BestmixRecipeVersionFilter)GetByName<BestmixRecipeVersionFilter>(name);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static List<BestmixRecipeVersionFilter> GetAll()
        {
            return GetAll<BestmixRecipeVersionFilter>();
        }

        #endregion
    }
}
