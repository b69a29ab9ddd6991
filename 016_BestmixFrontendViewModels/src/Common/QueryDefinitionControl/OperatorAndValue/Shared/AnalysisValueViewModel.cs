/*
 * Holds a chosen operator name and a list of nutrient conditions, and builds a translated summary
 * of how many conditions are set. The summary is built once, in the constructor, and ToString
 * returns it.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Analysis;
using Bestmix.Domain.TranslateTokens;
using System.Collections.Generic;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Shared;

public class AnalysisValueViewModel
{
    public AnalysisValueViewModel(string selectedOperatorName, List<NutrientCondition> nutrientConditions)
    {
        SelectedOperatorName = selectedOperatorName;
        NutrientConditions = nutrientConditions;
        // DisplayText is fixed here, so items added to or removed from the list later do not
        // change it.
        DisplayText = GetDisplayText();
    }

    public string SelectedOperatorName { get; }
    public List<NutrientCondition> NutrientConditions { get; }
    public string DisplayText { get; }

    public override string ToString()
    {
        return DisplayText;
    }

    private string GetDisplayText()
    {
        if (NutrientConditions.IsNullOrEmpty())
        {
            return BestmixToken.UILabel_SetNutrientConditions.TokenTranslatedValue;
        }

        // For example, one condition gives the singular label, while three give the plural label
        // with 3 as its parameter.
        return NutrientConditions.Count == 1
            ? BestmixToken.UILabel_1ConditionSet.TokenTranslatedValue
            : BestmixToken.UILabel_xConditionsSet.WithParams(NutrientConditions.Count).TokenTranslatedValue;
    }
}
