using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Label filter choice of all, active or latest, visible to COM, with translation defaults and
    /// with name and list lookups delegated to the NorrorelEnum generic helpers. No display
    /// sequence is declared, so ordering comes from the base.
    /// </summary>
    [ComVisible(true)]
    public class BestmixLabelFilter : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("All")]
        public static BestmixLabelFilter All;

        [DefaultTranslation("Active")]
        public static BestmixLabelFilter Active;

        [DefaultTranslation("Latest")]
        public static BestmixLabelFilter Latest;

        /// <inheritdoc />
        [EditorBrowsable(EditorBrowsableState.Never)]
        public NorrorelTranslateToken TranslateToken { get; set; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixLabelFilter GetByName(string name)
        {
            return GetByName<BestmixLabelFilter>(name);
        }

        /// <summary>
        /// Returns whatever list the generic base helper builds for this type, so callers should
        /// not assume any particular order.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixLabelFilter> GetAll()
        {
            return GetAll<BestmixLabelFilter>();
        }
    }
}
