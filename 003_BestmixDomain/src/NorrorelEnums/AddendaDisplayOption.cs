/*
 * Defines three translatable display choices for addenda as static fields with default texts, in a
 * subclass of the base enum class that carries a translate token.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums;

public class AddendaDisplayOption : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Parentheses")]
    public static AddendaDisplayOption Parentheses;
    [DefaultTranslation("No parentheses")]
    public static AddendaDisplayOption NoParentheses;
    [DefaultTranslation("Footnote")]
    public static AddendaDisplayOption Footnote;

    public NorrorelTranslateToken TranslateToken { get; set; }
}
