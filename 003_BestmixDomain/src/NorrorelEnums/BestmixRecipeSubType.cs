/*
 * Defines the two recipe sub-types, percentual and absolute. Each has a singular and a plural
 * default text. The type is exposed to COM and linked by ScriptTypeName to "RecipeType" and the
 * RecipeType enum. Its typed lookups are public but hidden from editor completion.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Bestmix.Domain.Scripting.Common.Enums;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// The script name RecipeType, not the class name, is how scripting code refers to this type.
    /// </summary>
    [ComVisible(true)]
    [ScriptTypeName("RecipeType", typeof(RecipeType))]
    public class BestmixRecipeSubType : NorrorelDomainSubType
    {
        #region Variables
        /// <summary>
        /// Percentual comes first here, while the ration sub-type lists absolute first. There is no
        /// DisplaySequence on either, so nothing in this class sets their order.
        /// </summary>
        [DefaultTranslation("Percentual recipe")]
        [DefaultTranslationPlural("Percentual recipes")]
        public static BestmixRecipeSubType PercentualRecipe;

        [DefaultTranslation("Absolute recipe")]
        [DefaultTranslationPlural("Absolute recipes")]
        public static BestmixRecipeSubType AbsoluteRecipe;

        #endregion

        #region NorrorelEnum Members

        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static BestmixRecipeSubType GetByName(string name)
        {
            return (BestmixRecipeSubType)GetByName<BestmixRecipeSubType>(name);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static List<BestmixRecipeSubType> GetAll()
        {
            return GetAll<BestmixRecipeSubType>();
        }

        #endregion
    }
}
