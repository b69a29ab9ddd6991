using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Kind of a declaration ingredient, translatable through its token.
    /// </summary>
    public class DeclarationIngredientType : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Regular")]
        public static DeclarationIngredientType Regular;
        [DefaultTranslation("Composite")]
        public static DeclarationIngredientType Composite;
        [DefaultTranslation("Additive")]
        public static DeclarationIngredientType Additive;

        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Looks a value up by its name, delegating to the generic NorrorelEnum lookup with this
        /// type.
        /// </summary>
        public static DeclarationIngredientType GetByName(string name)
        {
            return GetByName<DeclarationIngredientType>(name);
        }
    }
}
