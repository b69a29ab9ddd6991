using System.Collections.Generic;
using System.Threading.Tasks;
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Business.Helpers.BatchProcessing.IngredientAnalysis;

/// <summary>
/// Performs analysis calculations for a batch of ingredients in memory:
/// the calculator data is loaded once and each ingredient is then recalculated locally.
/// </summary>
public class IngredientCalculator
{
    private readonly IBestmixSharedBusinessServices _sharedBusinessServices;

    /// <summary>
    /// Set by InitializeIngredients; SetBatchNutrientValueForIngredient and CalculateIngredient
    /// need it to be called first.
    /// </summary>
    private ThreadSafeNutrientExpressionsCalculator _nutrientExpressionsCalculator;
    private AnalysisCalculatorData _calculatorData;

    public IngredientCalculator(IBestmixSharedBusinessServices sharedBusinessServices)
    {
        _sharedBusinessServices = sharedBusinessServices;
    }

    /// <summary>
    /// Initializes calculator data once and stores a fixed-expression-only nutrient calculator
    /// for parallel execution during the in-memory calculation phase.
    /// </summary>
    public async Task InitializeIngredients(List<Ingredient> ingredients)
    {
        // Loaded once and shared read-only by every ingredient's calculator, including in the
        // parallel loop.
        _calculatorData = await AnalysisCalculatorFactory.BuildAnalysisCalculatorData(_sharedBusinessServices);

        _nutrientExpressionsCalculator = new ThreadSafeNutrientExpressionsCalculator(_calculatorData.NutrientsById);

        // Below 25 ingredients the loop runs sequentially; at 25 or more each ingredient is
        // calculated on the thread pool.
        if (ingredients.Count < 25)
        {
            foreach (var ingredient in ingredients)
            {
                CalculateIngredient(ingredient);
            }
        }
        else
        {
            // Each call builds its own AnalysisCalculator; only the calculator data and the
            // thread-safe expressions calculator are shared.
            System.Threading.Tasks.Parallel.ForEach(ingredients, CalculateIngredient);
        }
    }

    /// <summary>
    /// Applies analysis value edits to the ingredient and re-runs display conversion locally.
    /// </summary>
    public void SetBatchNutrientValueForIngredient(
        Ingredient ingredient,
        List<SetIngredientAnalysisValuesBatchProcessingArg.ValueArg> valueArgs,
        BestmixAnalysisBase analysisBase)
    {
        var calculator = new AnalysisCalculator(ingredient, _calculatorData, ingredient.PerBaseForAnalysisUnit);

        foreach (var valueArg in valueArgs)
        {
            // All edits are applied before the single display conversion, so each value is
            // converted once against the final state.
            calculator.SetAnalysisValue(analysisBase, valueArg.NutrientId, valueArg.EditValue, true);
        }

        calculator.CalculateAnalysisDisplayValues();
    }

    /// <summary>
    /// Computes fixed nutrient expressions and runs display conversion for a single ingredient.
    /// </summary>
    private void CalculateIngredient(Ingredient ingredient)
    {
        var calculator = new AnalysisCalculator(ingredient, _calculatorData, ingredient.PerBaseForAnalysisUnit);
        // Only fixed expressions are recalculated here, before display values are derived from
        // them.
        _nutrientExpressionsCalculator.CalculateFixedExpressions(calculator, true);
        calculator.CalculateAnalysisDisplayValues();
    }
}
