/*
 * Returns the analysis and density of a recipe or an ingredient used as a dilutor. Execute checks
 * the typed id and dispatches on its domain type. A recipe is loaded from the domain object cache
 * and run through an analysis calculator. An ingredient has its analysis computed from the
 * formula's cached related data and the supplied value, then goes through the same calculator. In
 * the ingredient path the formula entity's FormulaCache is shared state, and it is refreshed first
 * if it is absent or lacks the ingredient.
 */
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;


namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [Norrorel.Framework.Attributes.ExecutesSharedFunctionAttribute("FormulaGetDilutorData", false)]
    public class FormulaGetDilutorData : BestmixSharedFunctionExecutor<RecipeBase>
    {
        public override async Task<Norrorel.Framework.Core.FunctionResponse> Execute(Norrorel.Framework.Core.FunctionArgument args)
        {

            var typedId = args.TypedId;
            // Only the ingredient branch uses this value, as the Value of its single composition
            // entry; the recipe branch ignores it.
            var percentDeviation = args.Double;
            RequireCondition(typedId != null, "No formula/ingredient found for the given typed id");
            // Only Recipe and Ingredient type names pass this check, and each has its own branch
            // below.
            RequireCondition(typedId.DomainTypeName == BestmixDomainType.Recipe.Name || typedId.DomainTypeName == BestmixDomainType.Ingredient.Name, "Wrong Domain Type for the dilutor");
            if (typedId.DomainTypeName == BestmixDomainType.Recipe.Name)
            {
                object data = await GetRecipeDilutorData(typedId.Id);
                return Norrorel.Framework.Core.FunctionResponse.Ok(data);
            }
            if (typedId.DomainTypeName == BestmixDomainType.Ingredient.Name)
            {
                object data = await GetIngredientDilutorData(typedId.Id, percentDeviation);
                return Norrorel.Framework.Core.FunctionResponse.Ok(data);
            }
            // Reached only when neither branch matched; it returns an Ok response with no data.
            return Norrorel.Framework.Core.FunctionResponse.Ok();
        }

        private async Task<DilutorData> GetRecipeDilutorData(int recipeId)
        {
            Recipe recipe = await BusinessServices.DomainObjectCache.Cache<Recipe>(recipeId, true);
            AnalysisCalculator analysisCalculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(recipe, BusinessServices);
            // Product values are calculated before display values. The result is then read back
            // from the recipe's own Analysis and Density, not from the calculator.
            analysisCalculator.CalculateAnalysisOnProductValues();
            analysisCalculator.CalculateDisplayValues();
            return new DilutorData { Analysis = recipe.Analysis, DensityValue = recipe.Density };
        }
        private async Task<DilutorData> GetIngredientDilutorData(int ingredientId, double? value)
        {
            Ingredient ingredient = await BusinessServices.DomainObjectCache.Cache<Ingredient>(ingredientId, false);
            // The ingredient analysis below dereferences FormulaCache with the null-forgiving
            // operator. So the formula related data is refreshed whenever the cache is null or has
            // no entry for this ingredient id.
            if (Entity.FormulaRelatedData.FormulaCache == null || !Entity.FormulaRelatedData.FormulaCache!.IngredientsById.ContainsKey(ingredientId))
            {
                FormulaHelper formulaHelper = new FormulaHelper(BusinessServices);
                await formulaHelper.RefreshFormulaRelatedData(Entity, true, true, false, false);
            }
            // This is a single composition entry, tagged with the formula's customer and site, so
            // the analysis is computed for that context.
            CompositionValueWithCustomerSite compositionValue = new CompositionValueWithCustomerSite()
            {
                Id = ingredientId,
                MaterialTypeName = BestmixDomainType.Ingredient.Name,
                Value = value,
                CustomerId = Entity.CustomerId,
                SiteId = Entity.SiteId
            };

            var ingredientAnalysisCalculator = new IngredientAnalysisCalculator(BusinessServices);
            var ret = ingredientAnalysisCalculator.CalculateAnalysis(new List<CompositionValueWithCustomerSite>() { compositionValue }, this.Entity.FormulaRelatedData.FormulaCache!, this.Entity.IngredientOverlays);
            // The calculator returns results keyed by ingredient id. The entry for this id
            // supplies the analysis stored on the cached ingredient before the calculator passes
            // below.
            ingredient.Analysis = ret.FirstOrDefault(x => x.IngredientId == ingredientId).Analysis;
            AnalysisCalculator analysisCalculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(ingredient, BusinessServices);
            analysisCalculator.CalculateAnalysisOnProductValues();
            analysisCalculator.CalculateAnalysisDisplayValues();
            var systemNutrientId = new ApplicationSettings(BusinessServices.Context).SystemNutrientDensityId;
            // Density is the ingredient's on-product value for the configured system density
            // nutrient, or null when that setting is empty. The recipe path reads Density directly
            // instead.
            return new DilutorData { Analysis = ingredient.Analysis, DensityValue = systemNutrientId == null ? null : ingredient.Analysis.ValueOnProduct(systemNutrientId.Value) };

        }

    }

}
