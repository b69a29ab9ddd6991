/*
 * Carries the inputs for computing a node's visual main amounts: formula totals, main amounts,
 * reference nutrient ids and two evaporation factors. The dry matter and reference results start
 * as null and are filled through their setters by later steps. DisplayValue shows only those two
 * main results.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Multiblend.Nodes;

public struct CalculateVisualAmountsMainNodeData : IHasDisplayValue
{
    private readonly bool _initialized;


    public CalculateVisualAmountsMainNodeData(
        double? formulaAmountsPercentualTotal,
        double? formulaAmountsAbsoluteTotal,
        double? formulaVisualAmountPercentageMain,
        double? formulaVisualAmountAbsoluteMain,
        List<int> formulaReferenceNutrientIds,
        double evaporationFactorParent,
        double evaporationFactor)
    {
        // Results start unset, and only the formula inputs and factors come from the caller.
        DryMatterValueMain = null;
        ReferenceValueMain = null;
        ReferenceValue = null;

        FormulaAmountsPercentualTotal = formulaAmountsPercentualTotal;
        FormulaAmountsAbsoluteTotal = formulaAmountsAbsoluteTotal;
        FormulaVisualAmountPercentageMain = formulaVisualAmountPercentageMain;
        FormulaVisualAmountAbsoluteMain = formulaVisualAmountAbsoluteMain;
        // Stores the caller's list reference itself, so later changes to that list appear here.
        FormulaReferenceNutrientIds = formulaReferenceNutrientIds;
        EvaporationFactorParent = evaporationFactorParent;
        EvaporationFactor = evaporationFactor;

        _initialized = true;
    }

    /// <summary>
    /// This is a struct, so setting this on a copy, such as one read from a list, leaves the
    /// original unchanged.
    /// </summary>
    public double? DryMatterValueMain { get; set; }

    public double? ReferenceValueMain { get; set; }

    public double? ReferenceValue { get; set; }


    public double? FormulaAmountsPercentualTotal { get; }

    public double? FormulaAmountsAbsoluteTotal { get; }

    public double? FormulaVisualAmountPercentageMain { get; }

    public double? FormulaVisualAmountAbsoluteMain { get; }

    public List<int> FormulaReferenceNutrientIds { get; set; }

    public double EvaporationFactorParent { get; }

    public double EvaporationFactor { get; }

    public string DisplayValue
        => !_initialized
            ? "NONE"
            : $"{nameof(DryMatterValueMain)}: {FormatterHelper.Format(DryMatterValueMain, 4)}; {nameof(ReferenceValueMain)}: {FormatterHelper.Format(ReferenceValueMain, 4)}";
}
