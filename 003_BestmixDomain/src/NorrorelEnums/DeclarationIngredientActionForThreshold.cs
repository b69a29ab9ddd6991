/*
 * Declares a framework-enum type whose only value, Remove, carries an English default translation;
 * instances also hold a settable translate token for localisation.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class DeclarationIngredientActionForThreshold : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Remove")]
        public static DeclarationIngredientActionForThreshold Remove;

        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
