/*
 * Two-valued filter for lots, all or only available ones, exposed to COM through ComVisible. Its
 * TranslateToken and its typed GetByName and GetAll wrappers are marked EditorBrowsable Never,
 * which hides them from IntelliSense while leaving them callable.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using System.Collections.Generic;
using Norrorel.Framework.DomainObjectInterfaces;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Bestmix.Domain.NorrorelEnums
{
    [ComVisibleAttribute(true)]
    public class BestmixLotAvailableFilter : NorrorelEnum, IHasTranslateToken
    {

        #region properties

        [DefaultTranslation("All")]
        public static BestmixLotAvailableFilter All;

        [DefaultTranslation("Available")]
        public static BestmixLotAvailableFilter Available;

        #endregion properties

        /// <summary>
        /// Settable token that IHasTranslateToken requires; nothing here assigns it.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public NorrorelTranslateToken TranslateToken{ get; set; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixLotAvailableFilter GetByName(string name) => GetByName<BestmixLotAvailableFilter>(name);

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixLotAvailableFilter> GetAll() => GetAll<BestmixLotAvailableFilter>();
    }
}
