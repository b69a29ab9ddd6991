using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Product.Composition.Enums
{
    /// <summary>
    /// Whether a composition filter targets one product version or any version. Members are typed
    /// as the base NorrorelEnum, not this class.
    /// </summary>
    public class ProductCompositionProductVersionSelectionType : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslationAttribute("Version")]
        public static NorrorelEnum Version = null;

        [DefaultTranslationAttribute("Any version")]
        public static NorrorelEnum AnyVersion = null;
        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
