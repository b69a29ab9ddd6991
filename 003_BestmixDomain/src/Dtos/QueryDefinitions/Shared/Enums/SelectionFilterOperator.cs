/*
 * Translatable membership operators, Is in and Is not in, for filters that test a value against a
 * selected set of items.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;

public class SelectionFilterOperator : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Is in")]
    public static SelectionFilterOperator IsIn;

    [DefaultTranslation("Is not in")]
    public static SelectionFilterOperator IsNotIn;

    public NorrorelTranslateToken TranslateToken { get; set; }
}
