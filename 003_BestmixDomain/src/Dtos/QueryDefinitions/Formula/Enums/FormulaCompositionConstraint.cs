/*
 * Defines four composition constraint kinds: minimum, maximum, lower limit and upper limit. The
 * static members are typed as the base NorrorelEnum, so callers get the base type and need a cast
 * to this class to reach TranslateToken.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Formula.Enums;

public class FormulaCompositionConstraint : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Minimum")]
    public static NorrorelEnum Minimum;

    [DefaultTranslation("Maximum")]
    public static NorrorelEnum Maximum;

    [DefaultTranslation("Lower limit")]
    public static NorrorelEnum LowerLimit;

    [DefaultTranslation("Upper limit")]
    public static NorrorelEnum UpperLimit;

    public NorrorelTranslateToken TranslateToken { get; set; }
}
