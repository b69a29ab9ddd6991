/*
 * Defines the contract filter choices of a multiblend view, All, Agreement and Option, each with a
 * default display text. The class is exposed to COM. EditorBrowsable hides its token property and
 * lookups from editor completion lists, but they can still be called as normal.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    [ComVisible(true)]
    public class BestmixMultiblendViewContracts : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("All")]
        public static BestmixMultiblendViewContracts All;
        [DefaultTranslation("Agreement")]
        public static BestmixMultiblendViewContracts Agreement;
        [DefaultTranslation("Option")]
        public static BestmixMultiblendViewContracts Option;

        [EditorBrowsable(EditorBrowsableState.Never)]
        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Hides the base lookup with one typed to this class, so callers get a
        /// BestmixMultiblendViewContracts without casting.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new BestmixMultiblendViewContracts GetByName(string name)
        {
            return GetByName<BestmixMultiblendViewContracts>(name);
        }
        /// <summary>
        /// Typed wrapper over the generic base GetAll.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new List<BestmixMultiblendViewContracts> GetAll()
        {
            return GetAll<BestmixMultiblendViewContracts>();
        }
    }
}
