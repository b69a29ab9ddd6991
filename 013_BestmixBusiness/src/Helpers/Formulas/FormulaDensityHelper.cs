/*
 * Finds the density of a material used in a formula. Ingredients take the persisted value of the
 * given system density nutrient from their ingredient analysis, and recipes use their own Density.
 * Anything else yields null, as does an ingredient when no density nutrient id is given or the
 * ingredient has no analysis entry. The async overload first builds that analysis from the
 * formula's unmixed composition, while the synchronous overload takes an analysis list already
 * computed by the caller.
 */
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;

namespace Bestmix.Business.Helpers.Formulas;

public class FormulaDensityHelper
{
    #region GetMaterialDensityForFormula
    public static async Task<double?> GetMaterialDensityForFormula(ISharedBusinessServices services
        , Formula formula
        , IHasMeasures material
        , int? systemNutrientDensityId
        , FormulaCache? formulaCache = null)
    {
        var bestmixSharedBusinessServices = new BestmixSharedBusinessServices(services);
        var formulaHelper = new FormulaHelper(bestmixSharedBusinessServices);
        var compositionAnalysisCalculator = new CompositionAnalysisCalculator(bestmixSharedBusinessServices);

        // Only composition entries belonging to the formula's own site and customer go into the
        // analysis.
        var unmixComposition = formulaHelper.UnmixComposition(formula, formula)
            .Where(x => x.SiteId == formula.SiteId && x.CustomerId == formula.CustomerId).ToList();

        // A cache passed in by the caller is used in place of the formula's own.
        var analysis = await compositionAnalysisCalculator.GetIngredientAnalysis(unmixComposition
            , formulaCache ?? formula.FormulaRelatedData.FormulaCache
            , referenceNutrientId: formula.ReferenceNutrientId
            , referenceNutrientBase: formula.ReferenceNutrientBase
            , density: formula.Density
            , entityIngredientOverlaysCollection: formula.IngredientOverlays);

        return material switch
        {
            Ingredient ingredient => systemNutrientDensityId != null ? analysis.FirstOrDefault(x => x.IngredientId == ingredient.Id)?.Analysis.PersistedValue(systemNutrientDensityId.Value) : null,
            RecipeBase recipeBase => recipeBase.Density,
            _ => null
        };
    }

    /// <summary>
    /// Same mapping as the async overload, without rebuilding the analysis, so a caller checking
    /// many materials can compute the analysis once and reuse it.
    /// </summary>
    public static double? GetMaterialDensityForFormula(List<IngredientAnalysisValues> ingredientsAnalysis
        , IHasMeasures material
        , int? systemNutrientDensityId)
    {
        return material switch
        {
            Ingredient ingredient => systemNutrientDensityId != null ? ingredientsAnalysis.FirstOrDefault(x => x.IngredientId == ingredient.Id)?.Analysis.PersistedValue(systemNutrientDensityId.Value) : null,
            RecipeBase recipeBase => recipeBase.Density,
            _ => null
        };
    }

    #endregion GetMaterialDensityForFormula
}
