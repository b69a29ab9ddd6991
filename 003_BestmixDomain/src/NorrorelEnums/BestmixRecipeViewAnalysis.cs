/*
 * Defines which analysis rows a recipe view shows: all of them, only those with constraints, or
 * only those with values. The class is exposed to COM, its members carry translate tokens, and its
 * typed lookups forward to the base enum while hidden from editor completion.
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
    /// ComVisible(true) lets COM clients see this type.
    /// </summary>
    [ComVisible(true)]
    public class BestmixRecipeViewAnalysis : NorrorelEnum, IHasTranslateToken
    {
        #region Variables

        [DefaultTranslation("All")]
        public static BestmixRecipeViewAnalysis All;

        [DefaultTranslation("With constraints")]
        public static BestmixRecipeViewAnalysis WithConstraints;

        [DefaultTranslation("With values")]
        public static BestmixRecipeViewAnalysis WithValues;

        #endregion
        #region Properties
        
        /// <summary>
        /// Required by IHasTranslateToken. It holds the translated text of each option.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public NorrorelTranslateToken TranslateToken { get; set; }

        #endregion
        #region NorrorelEnum Members

        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static BestmixRecipeViewAnalysis
            GetByName(string name)
        {
            return (BestmixRecipeViewAnalysis)GetByName<BestmixRecipeViewAnalysis>(name);
        }

        /// <summary>
        /// Returns the members in the base method's order, typed to this class. Being hidden from
        /// editor completion does not limit who may call it.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static List<BestmixRecipeViewAnalysis> GetAll()
        {
            return GetAll<BestmixRecipeViewAnalysis>();
        }

        #endregion
    }
}
