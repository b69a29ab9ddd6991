/*
 * Single-member operator enumeration for filtering ingredients equal to their framework
 * ingredient, with default display text and a translate token property.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums
{
    public class EqualToFrameworkIngredientFilterOperator : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Is equal to framework ingredient")]
        public static EqualToFrameworkIngredientFilterOperator IsEqualToFrameworkIngredient;

        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
