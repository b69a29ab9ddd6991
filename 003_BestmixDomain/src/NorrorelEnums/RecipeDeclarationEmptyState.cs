/*
 * Holds the single empty-state message for a recipe declaration, which tells the user to create a
 * selection in the settings subtab first.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class RecipeDeclarationEmptyState : NorrorelEnum, IHasTranslateToken
    {
        #region TranslateToken
        public NorrorelTranslateToken TranslateToken { get; set; }
        #endregion

        /// <summary>
        /// Besides its caption, this value carries an ImageName attribute.
        /// </summary>
        [DefaultTranslation("You need to create a selection in the settings subtab before setting up the recipe declaration."), ImageName("Empty")]
        public static RecipeDeclarationEmptyState NeedToCreateSelectionInSettings;
    }

}
