/*
 * Fills contracts with analysis data derived from their ingredient. Display values come from
 * AnalysisCalculator. An ingredient-based entry is added to OverlayAnalysisValues, and a computed
 * overlay entry can then replace that list. Each public entry point builds AnalysisCalculatorData
 * and a NutrientExpressionsCalculator, loads the ingredient from the domain object cache, and then
 * runs the private steps in a fixed order. The single-contract methods return early when
 * IngredientId is 0. The batch method loads every ingredient in one cache call and skips contracts
 * whose ingredient is absent.
 */
using Norrorel.Framework.Core;
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Helpers.Contracts;

public static class ContractAnalysisHelper
{
    /// <summary>
    /// Builds calculator data for the given unit system and only adds the ingredient entry, without
    /// the overlay step. It does not clear OverlayAnalysisValues first, unlike the single-contract
    /// overload.
    /// </summary>
    public static async ValueTask InitializeContractAnalysis(IBestmixSharedBusinessServices sharedBusinessServices, IEnumerable<Contract> contracts, int unitSystemId)
    {
        var analysisCalculatorData = await AnalysisCalculatorFactory.BuildAnalysisCalculatorData(sharedBusinessServices, unitSystemId);
        var nutrientExpressionsCalculator = new NutrientExpressionsCalculator(analysisCalculatorData.NutrientsById);
        var ingredientIdMapping = (await sharedBusinessServices.DomainObjectCache.Cache<Ingredient>(contracts.Select(x => x.IngredientId), true)).ToDictionary(x => x.Id);

        foreach (var contract in contracts)
        {
            //calculate the display values
            var calculator = new AnalysisCalculator(contract, analysisCalculatorData, contract.PerBaseForAnalysisUnit);
            calculator.CalculateAnalysisDisplayValues();

            // A contract whose ingredient was not found gets null and is skipped, as
            // SetContractIngredientAnalysis does not guard against it.
            var ingredient = ingredientIdMapping.GetValueOrDefault(contract.IngredientId);
            if (ingredient == null)
            {
                continue;
            }
            SetContractIngredientAnalysis(analysisCalculatorData, nutrientExpressionsCalculator, contract, ingredient);
        }
    }

    /// <summary>
    /// Clears the overlay list before the IngredientId check, so a contract without an ingredient
    /// returns with an empty list. Calculator data uses the overload without a unit system.
    /// </summary>
    public static async ValueTask InitializeContractAnalysis(IBestmixSharedBusinessServices sharedBusinessServices, Contract contract)
    {
        contract.OverlayAnalysisValues.Clear();

        if (contract.IngredientId == 0)
        {
            return;
        }

        var analysisCalculatorData = await AnalysisCalculatorFactory.BuildAnalysisCalculatorData(sharedBusinessServices);

        //calculate the display values of the provided contract
        var calculator = new AnalysisCalculator(contract, analysisCalculatorData, contract.PerBaseForAnalysisUnit);
        calculator.CalculateAnalysisDisplayValues();

        var nutrientExpressionsCalculator = new NutrientExpressionsCalculator(analysisCalculatorData.NutrientsById);
        var ingredient = await sharedBusinessServices.DomainObjectCache.Cache<Ingredient>(contract.IngredientId, true);

        SetContractIngredientAnalysis(analysisCalculatorData, nutrientExpressionsCalculator, contract, ingredient);
        // Runs after SetContractIngredientAnalysis; this step overwrites OverlayAnalysisValues
        // from contract.IngredientOverlay and the newly computed entry.
        CalculateContractOverlayAnalysis(sharedBusinessServices.ApplicationSettings, analysisCalculatorData, nutrientExpressionsCalculator, contract, ingredient);
    }

    /// <summary>
    /// Computes only the overlay entry; display values and the ingredient entry are left as they
    /// are.
    /// </summary>
    public static async ValueTask CalculateContractOverlayAnalysis(IBestmixSharedBusinessServices sharedBusinessServices, Contract contract)
    {
        if (contract.IngredientId == 0)
        {
            return;
        }
        var analysisCalculatorData = await AnalysisCalculatorFactory.BuildAnalysisCalculatorData(sharedBusinessServices);

        var nutrientExpressionsCalculator = new NutrientExpressionsCalculator(analysisCalculatorData.NutrientsById);
        var ingredient = await sharedBusinessServices.DomainObjectCache.Cache<Ingredient>(contract.IngredientId, true);

        CalculateContractOverlayAnalysis(sharedBusinessServices.ApplicationSettings, analysisCalculatorData, nutrientExpressionsCalculator, contract, ingredient);
    }

    /// <summary>
    /// Like the full initializer but without clearing the list or adding the ingredient entry.
    /// </summary>
    public static async ValueTask CalculateAnalysisDisplayValuesAndOverlayAnalysis(IBestmixSharedBusinessServices sharedBusinessServices, Contract contract)
    {
        if (contract.IngredientId == 0)
        {
            return;
        }
        var analysisCalculatorData = await AnalysisCalculatorFactory.BuildAnalysisCalculatorData(sharedBusinessServices);

        //calculate the display values of the provided contract
        var calculator = new AnalysisCalculator(contract, analysisCalculatorData, contract.PerBaseForAnalysisUnit);
        calculator.CalculateAnalysisDisplayValues();

        var nutrientExpressionsCalculator = new NutrientExpressionsCalculator(analysisCalculatorData.NutrientsById);
        var ingredient = await sharedBusinessServices.DomainObjectCache.Cache<Ingredient>(contract.IngredientId, true);

        CalculateContractOverlayAnalysis(sharedBusinessServices.ApplicationSettings, analysisCalculatorData, nutrientExpressionsCalculator, contract, ingredient);
    }

    /// <summary>
    /// Runs fixed expressions, display values and dry matter on the ingredient's analysis, then
    /// wraps it in a placeholder contract with Id -1; for contract code "C100" its Code is
    /// "C100_-1".
    /// </summary>
    private static void SetContractIngredientAnalysis(AnalysisCalculatorData analysisCalculatorData, NutrientExpressionsCalculator nutrientExpressionsCalculator, Contract contract, Ingredient ingredient)
    {
        //contract should have analysis same as ingredient -> copy of ingredient analysis and then calculating fixexpressions
        var ingredientCalculator = new AnalysisCalculator(ingredient, analysisCalculatorData, ingredient.PerBaseForAnalysisUnit);
        nutrientExpressionsCalculator.CalculateFixedExpressions(ingredientCalculator, true);
        ingredientCalculator.CalculateAnalysisDisplayValues();
        ingredientCalculator.UpdateDryMatter();

        var ingredientOverlay = new Contract
        {
            Id = -1,
            Code = $"{contract.Code}_{-1}",
            Analysis = ingredient.Analysis
        };

        contract.OverlayAnalysisValues.Add(ingredientOverlay);
    }

    private static void CalculateContractOverlayAnalysis(ApplicationSettings applicationSettings, AnalysisCalculatorData analysisCalculatorData, NutrientExpressionsCalculator nutrientExpressionsCalculator, Contract contract, Ingredient ingredient)
    {
        // A missing setting falls back to 0 as the nutrient id.
        var systemNutrientDryMatterId = applicationSettings.SystemNutrientDryMatterId ?? default;
        var systemNutrientMoistureId = applicationSettings.SystemNutrientMoistureId ?? default;

        // Carries the contract's id, code, ingredient and Analysis with a base value of 1.0. The
        // overlay helper fills it, getting two empty id sets.
        var emptyContract = new Contract { Id = contract.Id, Code = contract.Code, AnalysisBaseValue = 1.0, Analysis = contract.Analysis, IngredientId = contract.IngredientId };
        CalculateIngredientAnalysisOverlayValuesHelper.CalculateContractOverlayValues(
            ingredient,
            systemNutrientDryMatterId,
            systemNutrientMoistureId,
            analysisCalculatorData,
            nutrientExpressionsCalculator,
            contract.IngredientOverlay.Analysis,
            new HashSet<int>(),
            new HashSet<int>(),
            emptyContract
            );

        // The order is the ingredient overlay first, then the computed entry.
        var ingredientOverlayAnalysis = new OverwritableCollection<Contract>
        {
            contract.IngredientOverlay,
            emptyContract
        };

        contract.OverlayAnalysisValues.OverwriteFrom(ingredientOverlayAnalysis);
    }
}
