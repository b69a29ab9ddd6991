/*
 * Filters product versions to all, active or latest, using three translated static fields of a
 * ComVisible NorrorelEnum. No DisplaySequence is given. TranslateToken, GetByName and GetAll are
 * marked EditorBrowsable(Never), so they stay usable but are hidden from IntelliSense. Both static
 * helpers pass this type to the base class's generic versions.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// All active latest
    /// </summary>
    [ComVisible(true)]
    public class BestmixProductVersionFilter : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("All")]
        public static BestmixProductVersionFilter All;

        [DefaultTranslation("Active")]
        public static BestmixProductVersionFilter Active;

        [DefaultTranslation("Latest")]
        public static BestmixProductVersionFilter Latest;

        [EditorBrowsable(EditorBrowsableState.Never)]
        public NorrorelTranslateToken TranslateToken { get; set; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixProductVersionFilter GetByName(string name)
        {
            return GetByName<BestmixProductVersionFilter>(name);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixProductVersionFilter> GetAll()
        {
            return GetAll<BestmixProductVersionFilter>();
        }
    }
}
