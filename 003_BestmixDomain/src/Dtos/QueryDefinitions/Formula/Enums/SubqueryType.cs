/*
 * Defines how a subquery is chained: via a formula-like query property or via a query definition.
 * Both list builders call GetFormulaTypedOption. It writes a label, built from the given
 * property's translated text, onto the shared static Formula member and returns that same
 * instance. Every holder of Formula therefore sees the label from the latest call.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Formula.Enums;

public class SubqueryType : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Via {0}")]
    public static SubqueryType Formula;

    [DefaultTranslation("Via query definition")]
    public static SubqueryType QueryDefinition;
    
    public NorrorelTranslateToken TranslateToken { get; set; }

    /// <summary>
    /// Returns the formula option first, then QueryDefinition.
    /// </summary>
    public static List<SubqueryType> GetAllForQueryProperty<TEnum>(TEnum queryProperty) where TEnum : NorrorelEnum, IHasTranslateToken =>
        [GetFormulaTypedOption(queryProperty), QueryDefinition];

    public static List<SubqueryType> GetSingleQueryProperty(QueryProperty queryProperty) =>
        [GetFormulaTypedOption(queryProperty)];

    private static SubqueryType GetFormulaTypedOption<TEnum>(TEnum queryProperty) where TEnum : NorrorelEnum, IHasTranslateToken
    {
        Formula.TranslateToken = BestmixToken.UiLabel_ViaFormula.WithParamsToLower(((IHasTranslateToken)queryProperty).TranslateToken.TokenTranslatedValue);
        return Formula;
    }
}
