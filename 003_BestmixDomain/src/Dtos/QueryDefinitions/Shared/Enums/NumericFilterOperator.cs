/*
 * Translatable comparison operators for numeric filters: equality, inequality and the four
 * ordering checks, each exposed as a static member with its own display text.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;

public class NumericFilterOperator : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Equals")]
    public static NumericFilterOperator Equal;

    [DefaultTranslation("Does not equal")]
    public static NumericFilterOperator DoesNotEqual;

    [DefaultTranslation("Is greater than")]
    public static NumericFilterOperator IsGreaterThan;

    [DefaultTranslation("Is greater than or equal to")]
    public static NumericFilterOperator IsGreaterThanOrEqualTo;

    [DefaultTranslation("Is less than")]
    public static NumericFilterOperator IsLessThan;

    [DefaultTranslation("Is less than or equal to")]
    public static NumericFilterOperator IsLessThanOrEqualTo;

    public NorrorelTranslateToken TranslateToken { get; set; }
}
