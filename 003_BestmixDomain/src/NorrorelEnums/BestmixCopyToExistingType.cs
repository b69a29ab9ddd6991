/*
 * Lists the ways to copy onto an existing recipe: the recipe alone, or the recipe while also
 * updating or replacing its sub recipes. GetAllWithPermission starts from GetAll and removes each
 * sub-recipe option whose permission flag is false, which leaves the list of choices the caller is
 * allowed.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixCopyToExistingType : NorrorelEnum, IHasTranslateToken
    {
        #region instances

        [DefaultTranslation("Recipe")]
        public static BestmixCopyToExistingType Recipe;

        [DefaultTranslation("Recipe and update sub recipes")]
        public static BestmixCopyToExistingType RecipeAndUpdateSubRecipes;

        [DefaultTranslation("Recipe and replace sub recipes")]
        public static BestmixCopyToExistingType RecipeAndReplaceSubRecipes;

        #endregion

        #region properties

        public NorrorelTranslateToken TranslateToken { get; set; }

        #endregion

        #region functions
        /// <summary>
        /// Gets the instance with the given name.
        /// </summary>
        public static new BestmixCopyToExistingType GetByName(string name)
        {
            return GetByName<BestmixCopyToExistingType>(name);
        } // GetByName

        /// <summary>
        /// Gets all instances of this NorrorelEnum as a list.
        /// </summary>
        public static new List<BestmixCopyToExistingType> GetAll()
        {
            return GetAll<BestmixCopyToExistingType>();
        } // GetAll

        /// <summary>
        /// Gets all instances of this NorrorelEnum with permission as a list.
        /// </summary>
        public static List<BestmixCopyToExistingType> GetAllWithPermission
            (bool hasPermissionRecipeAndSelectedSubRecipes, bool hasPermissionRecipeAndSubRecipes)
        {
            // Remove works on the list that GetAll handed back; if an option is already absent,
            // List.Remove just returns false and the list stays unchanged.
            List<BestmixCopyToExistingType> resultList = BestmixCopyToExistingType.GetAll();

            // The first flag governs RecipeAndUpdateSubRecipes and the second governs
            // RecipeAndReplaceSubRecipes; each is checked on its own, so true and false removes
            // only RecipeAndReplaceSubRecipes.
            if (!hasPermissionRecipeAndSelectedSubRecipes)
            {
                resultList.Remove(BestmixCopyToExistingType.RecipeAndUpdateSubRecipes);
            }
            if (!hasPermissionRecipeAndSubRecipes)
            {
                resultList.Remove(BestmixCopyToExistingType.RecipeAndReplaceSubRecipes);
            }

            // With both flags false, only options other than these two remain, such as Recipe.
            return resultList;
        } // GetAllWithPermission

        #endregion
    } // BestmixCopyToExistingType
}
