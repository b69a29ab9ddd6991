/*
 * Defines four usage conditions for a composition: offered or not offered, and present or not
 * present in the solution. Each is a framework enum member with a default display text. The fields
 * are typed as the base NorrorelEnum, so reaching TranslateToken needs a cast.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Formula.Enums;

public class FormulaCompositionUsage : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Offered")]
    public static NorrorelEnum OfferedIn;

    [DefaultTranslation("Not offered")]
    public static NorrorelEnum NotOfferedIn;

    [DefaultTranslation("Is present in the solution")]
    public static NorrorelEnum IsPresentInTheSolution;

    [DefaultTranslation("Is not present in the solution")]
    public static NorrorelEnum IsNotPresentInTheSolution;

    public NorrorelTranslateToken TranslateToken { get; set; }
}
