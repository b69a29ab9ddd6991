/*
 * Extends the consolidated local constraints argument with material-specific values: a
 * product-only flag, the id of the material's parent formula and a separate fixed flag for the
 * main formula.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class
    RecipeMultiblendShowLocalMaterialConstraintsOptimizationParametricsWizardArg : RecipeMultiblendShowLocalConsolidatedConstraintsOptimizationParametricsWizardArg
{
    /// <summary>
    /// isFixed goes to the base as IsFixed while isMainFixed is stored here, so both flags exist
    /// side by side; site may be null and is passed on unchanged.
    /// </summary>
    public RecipeMultiblendShowLocalMaterialConstraintsOptimizationParametricsWizardArg(double? currentValue,
        NorrorelTypedId materialTypedId, string materialDisplayValue, NorrorelTranslateToken columnHeaderToken,
        NorrorelTranslateToken targetDisplayToken, string parametricsTarget, int? displayVersion, string? site,
        string customer, bool use, bool isFixed, bool isMainFixed, NorrorelTypedId mainFormulaTypedId, bool isEnzyme,
        bool isProductOnlyMaterial, NorrorelTypedId materialParentFormulaTypedId) : base(currentValue, materialTypedId,
        materialDisplayValue, columnHeaderToken, targetDisplayToken, parametricsTarget, displayVersion, site, customer,
        use, isFixed, mainFormulaTypedId, isEnzyme)
    {
        IsProductOnlyMaterial = isProductOnlyMaterial;
        MaterialParentFormulaTypedId = materialParentFormulaTypedId;
        IsMainFixed = isMainFixed;
    }

    public bool IsProductOnlyMaterial { get; }
    public NorrorelTypedId MaterialParentFormulaTypedId { get; }
    public bool IsMainFixed { get; }
}
