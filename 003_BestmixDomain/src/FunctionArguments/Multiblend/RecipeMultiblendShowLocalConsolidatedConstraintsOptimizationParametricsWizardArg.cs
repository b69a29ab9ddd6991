/*
 * Adds the main formula id and an enzyme flag to the local constraints wizard argument. Both
 * constructors store the same two extra values and differ only in which base constructor they
 * reach.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class
    RecipeMultiblendShowLocalConsolidatedConstraintsOptimizationParametricsWizardArg : RecipeMultiblendShowLocalConstraintsOptimizationParametricsWizardArg
{
    /// <summary>
    /// Chains through the base to the constructor that takes a customer, so DisplayVersion, Site
    /// and OtherMaterialTypedIds stay null.
    /// </summary>
    public RecipeMultiblendShowLocalConsolidatedConstraintsOptimizationParametricsWizardArg(double? currentValue,
        NorrorelTypedId materialTypedId, string displayValue, NorrorelTranslateToken columnHeaderToken,
        NorrorelTranslateToken targetDisplayToken, string parametricsTarget, string customer, bool use, bool isFixed,
        NorrorelTypedId mainFormulaTypedId, bool isEnzyme) : base(currentValue, materialTypedId, displayValue,
        columnHeaderToken, targetDisplayToken, parametricsTarget, customer, use, isFixed)
    {
        MainFormulaTypedId = mainFormulaTypedId;
        IsEnzyme = isEnzyme;
    }

    /// <summary>
    /// Chains to the base overload that also sets DisplayVersion and Site; OtherMaterialTypedIds
    /// still ends up null because that base passes null for it.
    /// </summary>
    public RecipeMultiblendShowLocalConsolidatedConstraintsOptimizationParametricsWizardArg(double? currentValue,
        NorrorelTypedId materialTypedId, string displayValue, NorrorelTranslateToken columnHeaderToken,
        NorrorelTranslateToken targetDisplayToken, string parametricsTarget, int? displayVersion, string site,
        string customer, bool use, bool isFixed, NorrorelTypedId mainFormulaTypedId, bool isEnzyme) : base(currentValue,
        materialTypedId, displayValue, columnHeaderToken, targetDisplayToken, parametricsTarget, displayVersion, site,
        customer, use, isFixed)
    {
        MainFormulaTypedId = mainFormulaTypedId;
        IsEnzyme = isEnzyme;
    }

    public NorrorelTypedId MainFormulaTypedId { get; }
    public bool IsEnzyme { get; }
}
