/*
 * Translatable membership operator for foreign-key filters; note that IsIn is shown to users as
 * "Is" and IsNotIn as "Is not".
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;

public class ForeignKeyFilterOperator : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Is")]
    public static ForeignKeyFilterOperator IsIn;

    [DefaultTranslation("Is not")]
    public static ForeignKeyFilterOperator IsNotIn;

    public NorrorelTranslateToken TranslateToken { get; set; }
}
