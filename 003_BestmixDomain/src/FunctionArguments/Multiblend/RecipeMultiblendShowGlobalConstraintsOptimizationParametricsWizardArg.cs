/*
 * Extends the wizard argument with two flags about the material, reusing the base constructor that
 * sets site, customer, display version and the other material ids.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class
    RecipeMultiblendShowGlobalConstraintsOptimizationParametricsWizardArg : RecipeMultiblendShowOptimizationParametricsWizardArg
{
    /// <summary>
    /// otherMaterialTypedIds defaults to null, so callers can omit it; every other value is handed
    /// to the base unchanged.
    /// </summary>
    public RecipeMultiblendShowGlobalConstraintsOptimizationParametricsWizardArg(double? currentValue,
        NorrorelTypedId materialTypedId, string displayValue, NorrorelTranslateToken columnHeaderToken,
        NorrorelTranslateToken targetDisplayToken, string parametricsTarget, int? displayVersion, string? site,
        string customer, bool isProductOnlyMaterial, bool isEnzyme,
        IEnumerable<NorrorelTypedId>? otherMaterialTypedIds = null) : base(currentValue, materialTypedId, displayValue,
        columnHeaderToken, targetDisplayToken, parametricsTarget, displayVersion, site, customer, otherMaterialTypedIds)
    {
        IsProductOnlyMaterial = isProductOnlyMaterial;
        IsEnzyme = isEnzyme;
    }

    public bool IsProductOnlyMaterial { get; }
    public bool IsEnzyme { get; }
}
