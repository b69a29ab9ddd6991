/*
 * Defines two named values for categorising a declaration as framework-enum subclasses, each
 * tagged with an English default translation, with a settable translate token on every instance.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class DeclarationCategoryType : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Regular")]
        public static DeclarationCategoryType Regular;
        [DefaultTranslation("Additive function")]
        public static DeclarationCategoryType AdditiveFunction;

        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
