/*
 * Immutable argument naming a nutrient id and a step id for a per-step enzyme nutritional raise
 * edit. It also carries the IsStoredValue flag and a nullable edit value, all set once in the
 * constructor.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.HasEnzymeInclusionRates;

public class SetEnzymePerStepInclusionRateNutritionalRaiseArg : CustomFunctionArgument
{
    public SetEnzymePerStepInclusionRateNutritionalRaiseArg(int nutrientId, int stepId, bool isStoredValue, double? editValue)
    {
        NutrientId = nutrientId;
        StepId = stepId;
        IsStoredValue = isStoredValue;
        EditValue = editValue;
    }

    public int NutrientId { get; private set; }

    public int StepId { get; private set; }

    public bool IsStoredValue { get; private set; }

    public double? EditValue { get; private set; }
}
