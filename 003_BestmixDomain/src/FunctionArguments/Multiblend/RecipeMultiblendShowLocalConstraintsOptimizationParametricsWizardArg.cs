/*
 * Adds Use and IsFixed flags to the wizard argument. Each of the three constructors stores them
 * the same way and picks a base constructor by how much display context the caller has.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class
    RecipeMultiblendShowLocalConstraintsOptimizationParametricsWizardArg : RecipeMultiblendShowOptimizationParametricsWizardArg
{
    /// <summary>
    /// Leaves Customer, Site, DisplayVersion and OtherMaterialTypedIds null, because the base
    /// constructor used here sets none of them.
    /// </summary>
    public RecipeMultiblendShowLocalConstraintsOptimizationParametricsWizardArg(double? currentValue,
        NorrorelTypedId materialTypedId, string displayValue, NorrorelTranslateToken columnHeaderToken,
        NorrorelTranslateToken targetDisplayToken, string parametricsTarget, bool use, bool isFixed) : base(currentValue,
        materialTypedId, displayValue, columnHeaderToken, targetDisplayToken, parametricsTarget)
    {
        Use = use;
        IsFixed = isFixed;
    }

    /// <summary>
    /// Sets Customer only; Site, DisplayVersion and OtherMaterialTypedIds remain null.
    /// </summary>
    public RecipeMultiblendShowLocalConstraintsOptimizationParametricsWizardArg(double? currentValue,
        NorrorelTypedId materialTypedId, string displayValue, NorrorelTranslateToken columnHeaderToken,
        NorrorelTranslateToken targetDisplayToken, string parametricsTarget, string customer, bool use, bool isFixed) :
        base(currentValue, materialTypedId, displayValue, columnHeaderToken, targetDisplayToken, parametricsTarget,
            customer)
    {
        Use = use;
        IsFixed = isFixed;
    }

    /// <summary>
    /// Reaches the widest base constructor with an explicit null for the other material ids, so
    /// Site and DisplayVersion are set while OtherMaterialTypedIds stays null.
    /// </summary>
    public RecipeMultiblendShowLocalConstraintsOptimizationParametricsWizardArg(double? currentValue,
        NorrorelTypedId materialTypedId, string displayValue, NorrorelTranslateToken columnHeaderToken,
        NorrorelTranslateToken targetDisplayToken, string parametricsTarget, int? displayVersion, string site,
        string customer, bool use, bool isFixed) : base(currentValue, materialTypedId, displayValue, columnHeaderToken,
        targetDisplayToken, parametricsTarget, displayVersion, site, customer, (IEnumerable<NorrorelTypedId>?)null)
    {
        Use = use;
        IsFixed = isFixed;
    }

    public bool Use { get; }
    public bool IsFixed { get; }
}
