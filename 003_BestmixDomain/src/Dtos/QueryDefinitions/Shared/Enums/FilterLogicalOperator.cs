/*
 * Translatable And/Or choice for combining filter conditions; both values are static fields of a
 * NorrorelEnum subtype that carries a translate token.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;

public class FilterLogicalOperator : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("And")]
    public static FilterLogicalOperator And;

    [DefaultTranslation("Or")]
    public static FilterLogicalOperator Or;

    public NorrorelTranslateToken TranslateToken { get; set; }
}
