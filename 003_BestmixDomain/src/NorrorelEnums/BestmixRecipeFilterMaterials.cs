/*
 * Defines the material filter for a recipe view: all materials, only those in the composition, or
 * the rejected ones. The class is exposed to COM, and its token property and typed lookups are
 * hidden from editor completion while staying public.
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
    /// ComVisible(true) lets COM clients see this type. Unlike the recipe sub-type, it has no
    /// ScriptTypeName mapping.
    /// </summary>
    [ComVisible(true)]
    public class BestmixRecipeFilterMaterials : NorrorelEnum, IHasTranslateToken
    {
        #region Variables

        [DefaultTranslation("All")]
        public static BestmixRecipeFilterMaterials All;

        [DefaultTranslation("In composition")]
        public static BestmixRecipeFilterMaterials InComposition;

        [DefaultTranslation("Rejected")]
        public static BestmixRecipeFilterMaterials Rejected;

        #endregion
        #region Properties

        /// <summary>
        /// Hidden from editor completion but still required by IHasTranslateToken. It holds the
        /// translated text of each filter.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public NorrorelTranslateToken TranslateToken { get; set; }

        #endregion
        #region NorrorelEnum Members

        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static BestmixRecipeFilterMaterials
            GetByName(string name)
        {
            return (BestmixRecipeFilterMaterials)GetByName<BestmixRecipeFilterMaterials>(name);
        }

        /// <summary>
        /// Declared with new, so it hides the base GetAll and returns a list typed to this class,
        /// in the base method's order.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static List<BestmixRecipeFilterMaterials> GetAll()
        {
            return GetAll<BestmixRecipeFilterMaterials>();
        }

        #endregion
    }
}
