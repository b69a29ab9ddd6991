/*
 * Single-member operator enumeration for filtering formulas equal to their framework recipe, with
 * default display text and a translate token property.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums
{
    public class EqualToFrameworkFormulaFilterOperator : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Is equal to framework recipe")]
        public static EqualToFrameworkFormulaFilterOperator IsEqualToFrameworkRecipe;

        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
