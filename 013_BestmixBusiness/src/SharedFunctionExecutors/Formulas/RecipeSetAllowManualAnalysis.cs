/*
 * Turns the recipe's manual-analysis flag on or off and brings its analysis values into line with
 * the new state. The feeding-rate state is recorded before the flag changes, and the analysis is
 * recalculated only if that state flips. Enabling seeds each empty supply value from its
 * calculated value. Disabling clears all five supply values. In both cases the display values are
 * then rebuilt from the updated analysis.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction(nameof(Bestmix.Domain.SharedFunctions.SharedFunction.RecipeSetAllowManualAnalysis))]
public class RecipeSetAllowManualAnalysis : BestmixSharedFunctionExecutor<Recipe>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The Bool argument is required, so it is checked before args.Bool.Value is read on the
        // next line.
        RequireCondition(args.Bool.HasValue, "Bool argument must be provided");
        var newValue = args.Bool.Value;

        // Read before the assignment so the check below can tell whether changing
        // AllowManualAnalysis also changed HasFeedingRate.
        var hadFeedingRate = Entity.HasFeedingRate;
        Entity.AllowManualAnalysis = newValue;

        // The full analysis is recalculated only when the feeding-rate state flips, for example
        // from false to true. The call uses a one-item list holding this recipe and the recipe's
        // formula cache.
        if (Entity.HasFeedingRate != hadFeedingRate)
        {
            var formulaHelper = new FormulaHelper(BusinessServices);
            await formulaHelper.CalculateAnalysis(new() { Entity }, Entity.FormulaRelatedData.FormulaCache,
                FormulaHelper.CalculateAnalysisMode.Needed, true, false, false);
        }

        // Enabling fills only empty supply values, so manual entries are kept. For example, a null
        // SupplyValueOnProduct with ValueOnProduct 12.5 becomes 12.5, while an existing 10 stays
        // 10. Each parallel iteration touches only its own analysis entry.
        if (newValue)
            System.Threading.Tasks.Parallel.ForEach(Entity.Analysis, analysisValue =>
            {
                if (!analysisValue.SupplyValueOnProduct.HasValue)
                    analysisValue.SupplyValueOnProduct = analysisValue.ValueOnProduct;
                if (!analysisValue.SupplyValueAbsolute.HasValue)
                    analysisValue.SupplyValueAbsolute = analysisValue.ValueAbsolute;
                if (!analysisValue.SupplyValueOnDryMatter.HasValue)
                    analysisValue.SupplyValueOnDryMatter = analysisValue.ValueOnDryMatter;
                if (!analysisValue.SupplyValueOnReferenceNutrient.HasValue)
                    analysisValue.SupplyValueOnReferenceNutrient = analysisValue.ValueOnReferenceNutrient;
                if (!analysisValue.SupplyValueOnVolume.HasValue)
                    analysisValue.SupplyValueOnVolume = analysisValue.ValueOnVolume;
            });
        else
            System.Threading.Tasks.Parallel.ForEach(Entity.Analysis, analysisValue =>
            {
                // Disabling drops all five supply values on every analysis entry, whether or not
                // they were set by hand.
                analysisValue.SupplyValueAbsolute = null;
                analysisValue.SupplyValueOnProduct = null;
                analysisValue.SupplyValueOnDryMatter = null;
                analysisValue.SupplyValueOnReferenceNutrient = null;
                analysisValue.SupplyValueOnVolume = null;
            });
        (await AnalysisCalculatorFactory.BuildAnalysisCalculator(Entity, BusinessServices,
                Entity.PerBaseForAnalysisUnit))
            .CalculateAnalysisDisplayValuesWithoutCalculatedNutrientsOnEndProduct();

        // Success is returned after the calculator above has rebuilt the display values, which
        // happens in both branches.
        return FunctionResponse.Ok();
    }
}
