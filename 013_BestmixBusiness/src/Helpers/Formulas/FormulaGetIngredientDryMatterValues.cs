/*
 * Returns the dry matter value of selected ingredients, as computed within a main formula's
 * composition. The ingredient analysis is computed from the main formula's cache, then narrowed to
 * entries matching the given formula's customer and site and to the requested ingredient ids. Each
 * entry yields its dry matter value, both raw and converted to the unit system's weight base. It
 * also carries the formula's reference nutrient value when one is configured.
 */
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Dtos.Ingredients;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Helpers.Formulas;

public class FormulaGetIngredientDryMatterValues
{
    private readonly IBestmixSharedBusinessServices _businessServices;

    public FormulaGetIngredientDryMatterValues(IBestmixSharedBusinessServices businessServices)
    {
        _businessServices = businessServices;
    }

    public async Task<List<IngredientDryMatterValue>> GetIngredientDryMatterValues(
        Formula mainFormula, Formula formula,
        IEnumerable<int> ingredientIds)
    {
        // Customer and site come from the given formula, not the main one, so they decide which
        // analysis entries of the main formula's composition are kept.
        var siteId = formula.SiteId;
        var customerId = formula.CustomerId;

        var referenceNutrientId = formula.ReferenceNutrientId;

        var ingredientsWithDryMatterValue = new List<IngredientDryMatterValue>();

        var unitSystemNutrientCalculator = 
            await UnitConverterFactory.BuildUnitNutrientConverter(_businessServices);
        var applicationSettings = _businessServices.ApplicationSettings;
        var dryMatterSystemNutrientId = applicationSettings.SystemNutrientDryMatterId;

        var formulaHelper = new FormulaHelper(_businessServices);
        var formulaCalculateCompositionAmountsHelper =
            new FormulaCalculateCompositionAmountsHelper(_businessServices, formulaHelper);
        
        // The join keeps the analysis order and yields one result per matching id, so a duplicated
        // id in ingredientIds repeats that ingredient in the output.
        var result = (await formulaCalculateCompositionAmountsHelper.GetIngredientAnalysisFromComposition(mainFormula, 
                mainFormula.FormulaRelatedData.FormulaCache,
                true, false, false)).Where(x => x.Match(customerId, siteId)).Join(ingredientIds, 
                x => x.IngredientId, 
                x => x, 
                (x, y) => x)
            .ToList();
        
        foreach (var ingredientAnalysisValues in result)
        {
            // The dry matter nutrient id must be set in the application settings, since calling
            // Value on a null id throws. A missing nutrient leaves the raw value null.
            var dtsValue = ingredientAnalysisValues.Analysis.GetByNutrientId(dryMatterSystemNutrientId!.Value);
            var dtsIngredients = new IngredientDryMatterValue(ingredientAnalysisValues.IngredientId,
                dtsValue?.ValueOnProduct, unitSystemNutrientCalculator.ConvertValueFromBaseToUnitSystemWeightBase(
                    dtsValue?.ValueOnProduct,
                    dryMatterSystemNutrientId!.Value,
                    true));

            // Without a reference nutrient, ReferenceValue is left at its default.
            if (referenceNutrientId.HasValue)
            {
                dtsIngredients.ReferenceValue = ingredientAnalysisValues.Analysis.GetByNutrientId(referenceNutrientId.Value)?.ValueOnProduct;
            }

            ingredientsWithDryMatterValue.Add(dtsIngredients);
        }
        
        return ingredientsWithDryMatterValue;
    }
}
