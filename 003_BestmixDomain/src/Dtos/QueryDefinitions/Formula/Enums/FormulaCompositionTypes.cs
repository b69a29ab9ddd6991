/*
 * Defines the two composition kinds, plain and consolidated, as framework enum members with
 * default texts. The fields are typed as the base NorrorelEnum rather than this class.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Formula.Enums;

public class FormulaCompositionTypes : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Composition")]
    public static NorrorelEnum Composition;

    [DefaultTranslation("Consolidated composition")]
    public static NorrorelEnum ConsolidatedComposition;

    public NorrorelTranslateToken TranslateToken { get; set; }
}
