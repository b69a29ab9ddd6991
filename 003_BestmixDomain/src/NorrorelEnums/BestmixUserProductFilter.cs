/*
 * Defines the two product filter choices, all products or only the user's own, as a framework enum
 * that carries its own translate token and typed lookups by name and for the whole set.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Bestmix.Domain.NorrorelEnums {
    /// <summary>
    /// ComVisible(true) exposes this class and its public members to COM callers.
    /// </summary>
    [ComVisible(true)]
    public class BestmixUserProductFilter : NorrorelEnum, IHasTranslateToken {

        [DefaultTranslation("All")]
        public static BestmixUserProductFilter AllProducts;

        [DefaultTranslation("My products")]
        public static BestmixUserProductFilter UserProducts;

        #region Automatically generated after conversion to C#

        /// <summary>
        /// EditorBrowsable Never hides these members from IDE completion lists, though they stay
        /// public and callable; TranslateToken is the settable property that IHasTranslateToken
        /// requires.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public NorrorelTranslateToken TranslateToken { get; set; }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixUserProductFilter GetByName(string name) {
            return GetByName<BestmixUserProductFilter>(name);
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixUserProductFilter> GetAll() {
            return GetAll<BestmixUserProductFilter>();
        }
        #endregion

    }

}
