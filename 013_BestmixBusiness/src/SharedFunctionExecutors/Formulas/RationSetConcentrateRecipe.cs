/*
 * Sets the ration's concentrate recipe foreign key from the integer argument, then brings the
 * cached formula data back in line with that choice. A recipe already included as a
 * non-concentrate sub formula is refused: the key is set to null and a failure is returned
 * instead. When a formula cache exists and the ration is formulated as a concentrate with a
 * concentrate material constraint, data is copied from the chosen recipe into the included
 * concentrate recipe and sub recipes are refreshed. An included recipe whose CustomerId is -1 is
 * then stripped of materials and pricelist from other customers. Prices, analysis, the
 * optimization flag and rounded weights are updated last.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction(nameof(RationSetConcentrateRecipe), false)]
    public class RationSetConcentrateRecipe : BestmixSharedFunctionExecutor<Ration>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            FunctionResponse result = FunctionResponse.Ok();

            int? recipeId = args.Int;

            // A recipe id used as a plain include is not left in place but replaced by null, so
            // the key below is cleared while the failure response is kept.
            if (Entity.IncludedSubFormulas.Any(x => !x.IsConcentrate && x.Id == recipeId))
            {
                recipeId = null;
                result = FunctionResponse.Fail(BestmixToken.ErrMsg_RecipeUsedAsInclude);
            }

            FunctionResponse setMasterRecipe = await SetForeignKey((Ration x) => x.ConcentrateRecipeId, recipeId);

            // A failure from the include check wins; otherwise the outcome of the foreign key
            // update becomes the result.
            if (result.Success)
            {
                result = setMasterRecipe;
            }

            FormulaHelper formulaHelper = new(BusinessServices);
            FormulaCalculatePricesHelper formulaCalculatePricesHelper = new(BusinessServices);

            // Site production properties are cleared on the ration and on its first concentrate
            // sub formula even when the key update failed.
            Entity.IngredientProductionPropertiesForFormulaSite = null;

            var x = Entity.IncludedSubFormulas.FirstOrDefault(x => x.IsConcentrate);
            if (x != null)
            {
                x.IngredientProductionPropertiesForFormulaSite = null;
            }

            // Without a loaded formula cache, nothing in this block runs and only the optimization
            // flag and rounded weights below are updated.
            if (Entity.FormulaRelatedData?.FormulaCache != null)
            {
                if (Entity.FormulateAsConcentrate)
                {
                    MaterialConstraint? concentrateMaterialConstraint = Entity.MaterialConstraints.FirstOrDefault(x => x.IsConcentrate);
                    if (concentrateMaterialConstraint != null)
                    {
                        // With no recipe id, or a lookup that finds none, the ration itself is the
                        // source; for example, setting null copies the concentrate data from the
                        // ration.
                        Formula concentrateRecipe = recipeId != null ?
                            (Formula)(await new FormulaGetFormulasHelper(BusinessServices).GetFormulas<Recipe>(new FormulaGetFormulasArg(BestmixDomainType.Recipe.Name, [recipeId.Value], false, true, null)))
                            .FirstOrDefault() ?? Entity : Entity;

                        // The sub formula for the concentrate constraint's material is the
                        // included recipe that receives the copied data.
                        Recipe includeConcentrateRecipe = (Recipe)Entity.GetSubFormula(concentrateMaterialConstraint.MaterialTypedId);

                        await formulaHelper.SetDataFromConcentrate(Entity, concentrateRecipe, includeConcentrateRecipe);

                        await new FormulaUpdateIncludedSubRecipesHelper(BusinessServices).UpdateIncludedSubRecipes(Entity);
                        await formulaHelper.RefreshFormulaRelatedData(Entity);
                        // Only an included recipe with CustomerId -1 is filtered, keeping just
                        // materials and a pricelist that also carry CustomerId -1.
                        if (includeConcentrateRecipe.CustomerId == -1)
                        {
                            await RemoveInvalidMaterials(Entity, includeConcentrateRecipe, formulaHelper);
                            await RemoveInvalidConcentrateIngredientPricelist(Entity);
                        }

                        // Visual amounts are recomputed only when the ration uses its rounding
                        // factor as a step value or its threshold as a production minimum.
                        if (formulaHelper.UseRoundingFactorAsStepValue(Entity, Entity) || formulaHelper.UseThresholdAsProductionMinimum(Entity, Entity))
                        {
                            var calculateComposition = new FormulaCalculateCompositionAmountsHelper(BusinessServices);
                            await calculateComposition.CalculateVisualAmountsFormulaAndSubRecipes(Entity);

                            FormulaCache formulaCache = Entity.FormulaRelatedData.FormulaCache;
                            await calculateComposition.CalculateVisualAmountsMain(Entity, formulaCache, true);
                            await calculateComposition.CalculateVisualAmountsExternalSumFormula(Entity);
                        }
                    }
                }

                // Prices and analysis are recalculated whenever the cache exists, even when the
                // ration is not formulated as a concentrate.
                await formulaCalculatePricesHelper.AfterPriceChange(Entity, false);
                await formulaHelper.CalculateAnalysis(Entity, Entity.FormulaRelatedData.FormulaCache, FormulaHelper.CalculateAnalysisMode.Needed, isNew: Entity.IsNew);
            }

            formulaHelper.SetOptimizationInvalid(Entity);

            // required to update sub recipe values in FormulaCalculateProductionPropertiesHelper.
            FormulaCalculateProductionPropertiesHelper formulaCalculateProductionPropertiesHelper = new(BusinessServices, Entity, Entity);
            await formulaCalculateProductionPropertiesHelper.CalculateRoundedWeights();

            return result;
        }

        /// <summary>
        /// Caches the list objects of the included recipe's materials, grouped by material type,
        /// before the filters read each entry's Material. It then drops every constraint and
        /// composition line whose material does not have CustomerId -1. If anything was dropped,
        /// unused materials are cleaned from the main formula and the ration's sub recipes and
        /// visual amounts are recalculated.
        /// </summary>
        private async Task RemoveInvalidMaterials(Ration mainFormula, Recipe includeConcentrateRecipe, FormulaHelper formulaHelper)
        {
            // Only entries with a positive Id are cached, but entries with other ids still go
            // through the filters below.
            var materialConstraints = includeConcentrateRecipe.MaterialConstraints.Where(x => x.Id > 0).Select(x => new { x.Id, x.MaterialTypeName });
            var compositionValues = includeConcentrateRecipe.Composition.Where(x => x.Id > 0).Select(x => new { x.Id, x.MaterialTypeName });

            var materialTypes = materialConstraints.Concat(compositionValues).GroupBy(x => x.MaterialTypeName);

            foreach (var materialType in materialTypes)
            {
                await BusinessServices.ListObjectCache.CacheListObjects(NorrorelDomainType.GetByName(materialType.Key).ListObjectType, materialType.Select(x => x.Id));
            }

            // The null-conditional yields null when Material is null or not IHasCustomer, and null
            // != -1 is true, so such entries are removed as well.
            var materialConstaintsToRemove = includeConcentrateRecipe.MaterialConstraints.Where(x => (x.Material as IHasCustomer)?.CustomerId != -1).ToList();
            includeConcentrateRecipe.MaterialConstraints.RemoveRange(materialConstaintsToRemove);

            var compositionValuesToRemove = includeConcentrateRecipe.Composition.Where(x => (x.Material as IHasCustomer)?.CustomerId != -1).ToList();
            includeConcentrateRecipe.Composition.RemoveRange(compositionValuesToRemove);

            if (materialConstaintsToRemove.Any() || compositionValuesToRemove.Any())
            {
                SharedFormulaHelper.CleanupUnusedMaterials(mainFormula, true);

                var calculateComposition = new FormulaCalculateCompositionAmountsHelper(BusinessServices, formulaHelper);
                await new FormulaUpdateIncludedSubRecipesHelper(BusinessServices).UpdateIncludedSubRecipes(Entity);
                await calculateComposition.CalculateVisualAmountsFormulaAndSubRecipes(Entity);
            }
        }

        /// <summary>
        /// A set pricelist is loaded through the list cache; if it is found and its CustomerId is
        /// not -1, RationSetConcentrateIngredientPricelist runs with a null id and a true flag. A
        /// pricelist not found in the cache is left as it is.
        /// </summary>
        private async Task RemoveInvalidConcentrateIngredientPricelist(Ration mainFormula)
        {
            if (mainFormula.ConcentrateIngredientPricelistId != null)
            {
                await BusinessServices.ListObjectCache.CacheListObjects<ListIngredientPricelist>([mainFormula.ConcentrateIngredientPricelistId.Value]);
                List<ListIngredientPricelist> ingredientPricelist = BusinessServices.ListObjectCache.Get<ListIngredientPricelist>([mainFormula.ConcentrateIngredientPricelistId.Value]);
                if (ingredientPricelist.Any() && ingredientPricelist.First().CustomerId != -1)
                {
                    await ExecuteSharedFunction(SharedFunction.RationSetConcentrateIngredientPricelist, new FunctionArgument().WithInt(null).WithBool(true));
                }
            }
        }
    }
}
