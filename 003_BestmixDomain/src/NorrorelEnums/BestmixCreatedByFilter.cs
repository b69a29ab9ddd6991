/*
 * Holds the two created-by filter choices, Me and Anyone, as a COM-visible NorrorelEnum with
 * default texts. Its token property and lookups carry EditorBrowsable Never, which hides them from
 * IntelliSense while keeping them public and callable.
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
    /// ComVisible(true) makes the public members of this type visible to COM clients.
    /// </summary>
    [ComVisible(true)]
    public class BestmixCreatedByFilter : NorrorelEnum, IHasTranslateToken
    {
        #region instances

        [DefaultTranslation("Me")]
        public static BestmixCreatedByFilter Me;

        [DefaultTranslation("Anyone")]
        public static BestmixCreatedByFilter Anyone;

        #endregion

        #region properties

        /// <summary>
        /// Hidden from IntelliSense but still required by IHasTranslateToken; nothing here assigns
        /// it.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public NorrorelTranslateToken TranslateToken { get; set; }

        #endregion

        #region functions
        /// <summary>
        /// Gets the instance with the given name.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new BestmixCreatedByFilter GetByName(string name)
        {
            // Typed wrapper over the base generic lookup, hidden from IntelliSense like the other
            // members.
            return GetByName<BestmixCreatedByFilter>(name);
        } // GetByName

        /// <summary>
        /// Gets all instances of this NorrorelEnum as a list.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new List<BestmixCreatedByFilter> GetAll()
        {
            // Returns the instances as a list typed as this class, via the base generic GetAll.
            return GetAll<BestmixCreatedByFilter>();
        } // GetAll

        #endregion
    } // BestmixCreatedByFilter
}
