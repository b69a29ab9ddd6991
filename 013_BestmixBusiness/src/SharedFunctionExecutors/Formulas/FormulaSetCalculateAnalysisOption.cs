/*
 * Toggles whether a recipe's analysis is calculated on the end product. It then rebuilds, through
 * one AnalysisCalculator, the analysis display values, the reference and previous-solution values
 * and the end-product sums, and refreshes the visual nutrient constraints and the nutrient
 * sensitivity.
 */
namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

using System.Threading.Tasks;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Formulas;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;

[ExecutesSharedFunction("FormulaSetCalculateAnalysisOption")]
public class FormulaSetCalculateAnalysisOption : BestmixSharedFunctionExecutor<RecipeBase>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // A missing flag fails this condition before anything on the entity changes.
        this.RequireCondition(args.Bool.HasValue, null);
        bool calculateAnalysisOnEndProductValue = args.Bool.Value;
        this.Entity.CalculateAnalysisOnEndProduct = calculateAnalysisOnEndProductValue;

        // The calculator is built after the flag is set, so it is built from the entity with the
        // new option, using its PerBaseForAnalysisUnit.
        AnalysisCalculator analysisCalculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(
             this.Entity,
             this.BusinessServices, this.Entity.PerBaseForAnalysisUnit);
        analysisCalculator.CalculateAnalysisDisplayValuesWithoutCalculatedNutrientsOnEndProduct();
        analysisCalculator.CalculateReferenceDisplayValues();
        analysisCalculator.CalculatePreviousSolutionDisplayValues();
        analysisCalculator.CalculateSumsOnEndProduct(true);
        FormulaCalculateVisualNutrientConstraintsHelper nutrientConstraintsHelper = new(this.BusinessServices);
        await nutrientConstraintsHelper.CalculateVisualNutrientConstraints(this.Entity);

        FormulaCalculateVisualSensitivityHelper sensitivityHelper = new(this.BusinessServices);
        // Sensitivity reuses the same calculator instance built above.
        sensitivityHelper.CalculateVisualNutrientSensitivity(this.Entity, analysisCalculator);
        return FunctionResponse.Ok();
    }
}
