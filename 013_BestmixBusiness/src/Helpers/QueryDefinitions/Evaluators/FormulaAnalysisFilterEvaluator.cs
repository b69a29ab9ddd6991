/*
 * Decides whether a formula passes a nutrient analysis filter by testing each nutrient condition
 * and combining the results with And logic, or with Or logic for any other operator name.
 * Conditions with requirement Value or ValueOnEndProduct are checked against the formula's
 * analysis entry for that nutrient, preferring the supply value and in some cases scaling it by a
 * premix inclusion rate. All other requirements are checked against one field of the matching
 * nutrient constraint. The failing conditions are written back into the filter, so each call
 * mutates the filter and the list reflects only the latest formula.
 */
using Bestmix.Business.Helpers.QueryDefinitions.Helpers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Analysis;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.Helpers.QueryDefinitions.Evaluators;

public static class FormulaAnalysisFilterEvaluator
{
    public static bool Evaluate(Formula formula, FormulaAnalysisFilter filter, bool queryAsEmpty)
    {
        // The failing list lives on the filter and is reused across calls, so it is cleared first;
        // otherwise failures from a previously evaluated formula would make this formula fail too.
        filter.Value.FailingNutrientConditions.Clear();

        var isAnd = filter.Value.FilterLogicalOperatorName == "And";
        foreach (var nutrientCondition in filter.Value.NutrientConditions)
        {
            if (!EvaluateConditionOnFormula(formula, nutrientCondition, queryAsEmpty))
            {
                filter.Value.FailingNutrientConditions.Add(nutrientCondition);
                continue;
            }

            // With And, evaluation goes on so that every failing condition is recorded. With any
            // other operator, the first passing condition clears earlier failures and stops, so
            // conditions [fail, pass, fail] end with an empty list and a true result.
            if (isAnd) continue;
            filter.Value.FailingNutrientConditions.Clear();
            break;
        }

        // Passes only when no condition is left failing, so an empty list of nutrient conditions
        // passes.
        return filter.Value.FailingNutrientConditions.IsNullOrEmpty();
    }

    private static bool EvaluateConditionOnFormula(Formula formula, NutrientCondition nutrientCondition, bool queryAsEmpty)
    {
        if (nutrientCondition.RequirementName == "Value" || nutrientCondition.RequirementName == "ValueOnEndProduct")
        {
            // use the analysis of the recipe
            var analysisValue = formula.Analysis.FirstOrDefault(x => x.NutrientId == nutrientCondition.NutrientId);

            // The supply value takes precedence over the plain value. A missing analysis entry
            // yields null for both. An unknown value type throws even when the entry is missing.
            var value = nutrientCondition.NutrientValueTypeName switch
            {
                "OnProduct" => analysisValue?.SupplyValueOnProduct ?? analysisValue?.ValueOnProduct,
                "OnDM" => analysisValue?.SupplyValueOnDryMatter ?? analysisValue?.ValueOnDryMatter,
                "Absolute" => analysisValue?.SupplyValueAbsolute ?? analysisValue?.ValueAbsolute,
                _ => throw new ArgumentOutOfRangeException(nutrientCondition.NutrientValueTypeName, $"Unsupported nutrient type {nutrientCondition.NutrientValueTypeName}")
            };

            // A missing value is settled by the min/max not-found rule, whose outcome depends on
            // queryAsEmpty.
            if (value == null)
                return NumericComparisonHelper.HandleNotFoundMinMaxClause(nutrientCondition.Minimum, nutrientCondition.Maximum, queryAsEmpty: queryAsEmpty);

            // Only premix recipes use their inclusion rate, which defaults to 1 when unset. Every
            // other formula uses 1, so the scaling below leaves the value unchanged.
            var inclusionRate = formula is RecipeBase recipe && recipe.Premix ? recipe.InclusionRate ?? 1 : 1;

            // adjust the value if needed
            if ((nutrientCondition.NutrientValueTypeName == "OnDM" && analysisValue.Nutrient.RecalculateDryMatter)
             || (analysisValue.Nutrient.RecalculateInEndProduct && nutrientCondition.IsForEndProduct && (nutrientCondition.NutrientValueTypeName == "OnProduct" || nutrientCondition.NutrientValueTypeName == "Absolute"))
             || (analysisValue.Nutrient.IsSystemNutrient)
               )
            {
                // Example: a premix with inclusion rate 0.05 and an analysis value of 200 is
                // compared as 10.
                value *= inclusionRate;
            }

            return NumericComparisonHelper.CheckMinMax(value.Value, nutrientCondition.Minimum, nutrientCondition.Maximum);
        }

        // use the nutrient constraints of the formula
        var nutrientConstraint = formula.NutrientConstraints.FirstOrDefault(x => x.NutrientId == nutrientCondition.NutrientId);
        // A nutrient without a constraint on the formula fails the condition whatever queryAsEmpty
        // says.
        if (nutrientConstraint == null)
        {
            return false;
        }

        var constraintValue = GetNutrientConstraintValueByRequirementName(nutrientCondition, nutrientConstraint);
        if (constraintValue == null)
        {
            return false;
        }

        return NumericComparisonHelper.CheckMinMax(constraintValue.Value, nutrientCondition.Minimum, nutrientCondition.Maximum);

    }

    /// <summary>
    /// Maps the requirement name onto one constraint field. Any name outside these five throws
    /// NotImplementedException.
    /// </summary>
    private static double? GetNutrientConstraintValueByRequirementName(NutrientCondition nutrientCondition, NutrientConstraint nutrientConstraint)
    {
        return nutrientCondition.RequirementName switch
        {
            "Minimum" => nutrientConstraint.Minimum,
            "Maximum" => nutrientConstraint.Maximum,
            "LowerLimit" => nutrientConstraint.LowerLimit,
            "UpperLimit" => nutrientConstraint.UpperLimit,
            "Target" => nutrientConstraint.Target,
            _ => throw new NotImplementedException("Not yet Implemented " + nutrientCondition.RequirementName)
        };
    }
}
