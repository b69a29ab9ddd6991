/*
 * Translatable kind of GHS filter (statements, signal words, pictograms); it derives from
 * NorrorelEnumWithPluralName, so each value also has a plural display text.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;

public class GhsFilterType : NorrorelEnumWithPluralName, IHasTranslateToken
{
    [DefaultTranslation("H-, P-, EUH-statement")]
    [DefaultTranslationPlural("Statements")]
    public static GhsFilterType HPEuhStatement;

    [DefaultTranslation("Signal word")]
    [DefaultTranslationPlural("Signal words")]
    public static GhsFilterType SignalWord;

    [DefaultTranslation("Pictogram")]
    [DefaultTranslationPlural("Pictograms")]
    public static GhsFilterType Pictogram;

    public NorrorelTranslateToken TranslateToken { get; set; }
}
