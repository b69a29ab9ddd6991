/*
 * Lists the two ways a recipe declaration can be viewed, by composition or consolidated. Members
 * carry translate tokens, and the static GetByName and GetAll forward to the generic base-enum
 * lookups with typed results.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixRecipeDeclarationViewMode : NorrorelEnum, IHasTranslateToken
    {
        #region Variables

        [DefaultTranslation("Composition")]
        public static BestmixRecipeDeclarationViewMode Composition;

        [DefaultTranslation("Consolidated")]
        public static BestmixRecipeDeclarationViewMode Consolidated;

        #endregion

        #region Properties

        /// <summary>
        /// Required by IHasTranslateToken. It is public and settable, so each member's token can be
        /// assigned from outside the class.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }

        #endregion

        #region NorrorelEnum Members

        public new static BestmixRecipeDeclarationViewMode GetByName(string name)
        {
            return (BestmixRecipeDeclarationViewMode)GetByName<BestmixRecipeDeclarationViewMode>(name);
        }

        public static System.Collections.Generic.List<BestmixRecipeDeclarationViewMode> GetAll()
        {
            return GetAll<BestmixRecipeDeclarationViewMode>();
        }

        #endregion
    }
}
