/*
 * Translatable NorrorelEnum with two filter members, AllVersions and WithMinimumForecastVersions.
 * ComVisible(true) exposes the class to COM clients. EditorBrowsable(Never) hides the token
 * property and both typed lookup wrappers from IntelliSense, but they stay fully callable.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    [ComVisible(true)]
    public class BestmixForecastFilter : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("All")]
        public static BestmixForecastFilter AllVersions;

        [DefaultTranslation("With minimum forecast")]
        public static BestmixForecastFilter WithMinimumForecastVersions;

        #region Public Properties
        /// <summary>
        /// Auto-property backing IHasTranslateToken; it holds null until something assigns it.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public NorrorelTranslateToken TranslateToken
        {
            get;
            set;
        }
        #endregion

        #region Public methods
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static BestmixForecastFilter GetByName(string name)
        {
            return GetByName<BestmixForecastFilter>(name);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static System.Collections.Generic.List<BestmixForecastFilter> GetAll()
        {
            return GetAll<BestmixForecastFilter>();
        }
        #endregion
    }
}
