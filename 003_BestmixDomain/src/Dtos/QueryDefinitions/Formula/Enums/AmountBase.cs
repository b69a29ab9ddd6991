/*
 * Defines the two amount bases, On Product and On DM, as framework enum members, each with a
 * default display text and its own translate token.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Formula.Enums;

public class AmountBase : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("On Product")]
    public static AmountBase OnProduct;

    [DefaultTranslation("On DM")]
    public static AmountBase OnDm;

    public NorrorelTranslateToken TranslateToken { get; set; }
}
