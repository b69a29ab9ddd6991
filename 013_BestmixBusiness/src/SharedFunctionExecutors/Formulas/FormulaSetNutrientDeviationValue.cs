/*
 * Applies a batch of edits to one field of a recipe's nutrient deviations and then refreshes their
 * display values. Each entry finds or creates the deviation keyed by nutrient and constraint type.
 * The field name chooses between changing the deviation type and setting the minimum or maximum.
 * Stored bounds are derived from display values by ConvertDisplayValueToValue, which treats
 * percentual deviations differently from the calculator's unit conversion.
 */
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums;
using System.Threading.Tasks;
using Bestmix.Business.Calculation;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Business.Helpers.Formulas;
using Norrorel.Framework.Core;
using Bestmix.Domain.FunctionArguments.Formulas;
using Norrorel.Framework.Extensions;
using Recipe = Bestmix.Domain.DomainObjects.Formulas.Recipe;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("FormulaSetNutrientDeviationValue", false)]
public class FormulaSetNutrientDeviationValue : BestmixSharedFunctionExecutor<Recipe>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var paramIn = args.Json.FromJson<FormulaSetNutrientDeviationArg>();
        var fieldName = paramIn.FieldName;
        var nutrientValues = paramIn.NutrientDeviationValues;

        var calculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(Entity, BusinessServices);

        foreach (var nutrientValue in nutrientValues)
        {
            var key = new NutrientDeviation(nutrientValue.NutrientId, nutrientValue.ConstraintTypeName).DomainKey;
            var nutrientDeviation = Entity.NutrientDeviationValues.GetByDomainKey(key);
            // A missing deviation is added before the switch, so an entry whose field name matches
            // no case still leaves a new deviation behind.
            if (nutrientDeviation == null)
            {
                nutrientDeviation = new NutrientDeviation(nutrientValue.NutrientId, nutrientValue.ConstraintTypeName);
                Entity.NutrientDeviationValues.Add(nutrientDeviation);
            }

            switch (fieldName)
            {
                // Changing the type keeps the visual bounds and recomputes the stored ones under
                // the new type. For example, a visual minimum of 5 becomes 0.05 once the type is
                // percentual. A DeviationValue that is not a string sets the type name to null.
                case "DeviationType":
                    nutrientDeviation.DeviationTypeName = nutrientValue.DeviationValue as string;
                    nutrientDeviation.DeviationMinimum = ConvertDisplayValueToValue(calculator,
                        nutrientDeviation.VisualDeviationMinimum, nutrientValue.NutrientId,
                        nutrientDeviation.DeviationTypeName, nutrientValue.ConstraintTypeName);
                    nutrientDeviation.DeviationMaximum = ConvertDisplayValueToValue(calculator,
                        nutrientDeviation.VisualDeviationMaximum, nutrientValue.NutrientId,
                        nutrientDeviation.DeviationTypeName, nutrientValue.ConstraintTypeName);
                    break;
                case "DeviationMinimum":
                    // A DeviationValue that is not a boxed double, including a boxed int, becomes
                    // null and clears the stored bound.
                    nutrientDeviation.DeviationMinimum = ConvertDisplayValueToValue(calculator,
                        nutrientValue.DeviationValue as double?, nutrientValue.NutrientId,
                        nutrientDeviation.DeviationTypeName, nutrientValue.ConstraintTypeName);
                    break;
                case "DeviationMaximum":
                    nutrientDeviation.DeviationMaximum = ConvertDisplayValueToValue(calculator,
                        nutrientValue.DeviationValue as double?, nutrientValue.NutrientId,
                        nutrientDeviation.DeviationTypeName, nutrientValue.ConstraintTypeName);
                    break;
            }
        }

        FormulaCalculateVisualNutrientDeviationsHelper.CalculateVisualNutrientDeviations(Entity.NutrientDeviationValues,
            calculator);

        return FunctionResponse.Ok();
    }

    /// <summary>
    /// Percentual deviations are stored as fractions of the display percentage, so 5 becomes 0.05
    /// and null stays null. Every other type uses the calculator's display-to-base conversion for
    /// the nutrient and constraint type.
    /// </summary>
    private double? ConvertDisplayValueToValue(AnalysisCalculator calculator, double? deviationValue, int nutrientId,
        string deviationTypeName, string constraintTypeName)
    {
        if (deviationTypeName == BestmixNutrientDeviationType.Percentual.Name)
            return deviationValue / 100;
        return calculator.ConvertDisplayValueToValue(deviationValue, nutrientId, constraintTypeName);
    }
}
