/*
 * Loads recipes and prepares them for a batch composition change. PrepareAndFetchData groups the
 * selected materials by owning customer. It then fetches the recipes through the formula-cache API
 * function in one or two id batches and attaches each batch's formula cache to its recipes.
 * InitializeRecipes then runs whole-list preparation once, followed by per-recipe conversion and
 * amount calculation, which reads the formula cache attached earlier. The caller gets the
 * initialized recipes and the customer-keyed material lookup.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.BatchProcessing.FormulaChangeComposition;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Frontend.ViewModels.Helpers.BatchProcessingPerf.ChangeComposition.RecipeComposition
{
    public static class RecipeChangeCompositionDataHelper
    {
        public static async Task<(List<Recipe> Recipes, ILookup<int, NorrorelTypedId> SelectedMaterialsByCustomerLookup)>
            PrepareAndFetchData(List<NorrorelTypedId> selectedMaterials, List<ListRecipe> listRecipes,
                BestmixSharedBusinessServices bestmixSharedBusinessServices, FormulaHelper formulaHelper,
                FormulaUpdateIncludedSubRecipesHelper updateIncludedSubRecipesHelper,
                FormulaCalculateCompositionAmountsHelper calculateCompositionAmountsHelper)
        {
            // 1. Materials
            var materialTypedIdsWithCustomerIds = new List<(NorrorelTypedId TypedId, int CustomerId)>();
            // Selected ids are split by domain type name into ingredients, recipes and products,
            // each read from the list-object cache; an id with any other type name matches none of
            // the three queries and is left out of the lookup.
            var listIngredients = bestmixSharedBusinessServices.ListObjectCache
                    .Get<Domain.ListObjects.ListIngredient>(selectedMaterials
                    .Where(s => s.DomainTypeName == BestmixDomainType.Ingredient.Name)
                    .Select(i => i.Id));
            var recipeIngredients = bestmixSharedBusinessServices.ListObjectCache
                    .Get<ListRecipe>(selectedMaterials
                    .Where(s => s.DomainTypeName == BestmixDomainType.Recipe.Name)
                    .Select(i => i.Id));
            var productIngredients = bestmixSharedBusinessServices.ListObjectCache
                    .Get<ListProduct>(selectedMaterials
                    .Where(s => s.DomainTypeName == BestmixDomainType.Product.Name)
                    .Select(i => i.Id));
                listIngredients.ForEach(i => materialTypedIdsWithCustomerIds.Add((i.GetTypedId(), i.CustomerId)));
                recipeIngredients.ForEach(r => materialTypedIdsWithCustomerIds.Add((r.GetTypedId(), r.CustomerId)));
                productIngredients.ForEach(p => materialTypedIdsWithCustomerIds.Add((p.GetTypedId(), p.CustomerId)));
            // Keys are customer ids and values the typed ids of that customer's materials; asking
            // an ILookup for a customer with no materials yields an empty sequence, not an error.
            var selectedMaterialsByCustomerLookup = materialTypedIdsWithCustomerIds.ToLookup(x => x.CustomerId, x => x.TypedId);
            var recipeIds = listRecipes.Select(r => r.Id).ToList();
            // Above 100 recipes the ids are split into two groups, first half rounded down: 250
            // gives 125 and 125, 101 gives 50 and 51. With 100 or fewer, one group holds every id;
            // an empty list still makes one call, with an empty group.
            var maxParallel = recipeIds.Count > 100 ? recipeIds.Count / 2 : recipeIds.Count;
            var idGroups = new List<List<int>> { recipeIds.Take(maxParallel).ToList() };
            if (maxParallel != recipeIds.Count)
                idGroups.Add(recipeIds.Skip(maxParallel).ToList());
            // Holds one pending function call per id group; a ConcurrentBag does not keep
            // insertion order, so the combined recipe list need not follow the order of
            // listRecipes.
            var functionArguments = new ConcurrentBag<Task<FunctionResponse>>();
            foreach (var idGroup in idGroups.AsParallel())
            {
                functionArguments.Add(bestmixSharedBusinessServices.ExecuteFunction(
                    ApiFunction.GetRecipeByFormulaCache,
                    new Recipe(), new FunctionArgument().WithIntList(idGroup)));
            }
            var responses = await Task.WhenAll(functionArguments);
            var recipes = new List<Recipe>();
            responses.ToList().ForEach(r =>
            {
                // Each response carries the recipes of one group together with a single formula
                // cache, which every recipe from that group then shares.
                var result = r.Result.Json.FromJson<(List<Recipe>, FormulaCache)>();
                result.Item1.ForEach(recipe =>
                {
                    // FormulaRelatedData is created when absent so the cache can be assigned;
                    // CalculateVisualAmountsMain later reads it from each recipe.
                    recipe.FormulaRelatedData ??= new FormulaRelatedData();
                    recipe.FormulaRelatedData.FormulaCache = result.Item2;
                });
                recipes.AddRange(result.Item1);
            });
            await InitializeRecipes(recipes, bestmixSharedBusinessServices, formulaHelper,
                updateIncludedSubRecipesHelper, calculateCompositionAmountsHelper);
            return (recipes, selectedMaterialsByCustomerLookup);
        }
        private static async Task InitializeRecipes(List<Recipe> recipes, BestmixSharedBusinessServices bestmixSharedBusinessServices,
            FormulaHelper formulaHelper, FormulaUpdateIncludedSubRecipesHelper updateIncludedSubRecipesHelper,
            FormulaCalculateCompositionAmountsHelper calculateCompositionAmountsHelper)
        {
            // Templates are loaded once for the distinct template ids, so recipes sharing a
            // template cause a single cache request.
            var templates = await bestmixSharedBusinessServices.DomainObjectCache.Cache<RecipeTemplate>(recipes.Select(r => r.TemplateId).Distinct(), false);
            new RecipeCalculateMaterialsQuantityHelper().SetCalculateMaterialsQuantity(recipes, templates);
            await new FormulaDimensionHelper(bestmixSharedBusinessServices).ApplyFormulaDimensionFromWds(recipes);
            SharedFormulaHelper.PreInitializeFormulas(recipes, null, null, null, bestmixSharedBusinessServices.WorkingDataSet);
            await new BatchWeightHelper(bestmixSharedBusinessServices).VisualizeBatchWeight(recipes);
            // The product-master map is built once before per-recipe work and shared by every
            // ProcessRecipe call, which is why it is a ConcurrentDictionary.
            var productMasterToActiveProductMap = await FormulaChangeCompostionIncludesHelper.GetProductMasterToActiveProductMap(recipes, bestmixSharedBusinessServices);
            await formulaHelper.ConvertConcentrate2SubRecipe(recipes.Cast<Formula>().ToList());
            // Steps run in order: product masters are swapped for active products before the
            // composition is updated, and absolute amounts are calculated before the visual
            // amounts that build on them.
            async Task ProcessRecipe(Recipe recipe)
            {
                ConvertProductMasterToActiveProduct(recipe, productMasterToActiveProductMap);
                SharedFormulaHelper.ConvertAmountRecipe2Amount(recipe.MaterialConstraints);
                formulaHelper.UpdateMaterialsInCompositionOnMainLevel(recipe);
                await updateIncludedSubRecipesHelper.UpdateIncludedSubRecipes(recipe);
                await calculateCompositionAmountsHelper.CalculateAmountsAbsolute(recipe);
                await calculateCompositionAmountsHelper.CalculateVisualAmountsFormulaAndSubRecipes(recipe);
                calculateCompositionAmountsHelper.CalculateVisualAmountsFormulaAbsolutePercentage(recipe, recipe);
                await calculateCompositionAmountsHelper.CalculateVisualAmountsMain(recipe,
                recipe.FormulaRelatedData.FormulaCache, isMainFormula: true);
            }
            // With 25 or more recipes, processing runs with at most 10 recipes at once, sharing
            // the same helper instances; with fewer, recipes are processed one after another.
            if (recipes.Count >= 25)
            {
                await Parallel.ForEachAsync(recipes, new ParallelOptions { MaxDegreeOfParallelism = 10 },
                        async (recipe, _) => await ProcessRecipe(recipe));
            }
            else
            {
                foreach (var recipe in recipes)
                {
                    await ProcessRecipe(recipe);
                }
            }
        }
        /// <summary>
        /// Replaces product-master entries with their active products in both the material
        /// constraints and the composition, calling the replacement only for a list that contains
        /// at least one product master.
        /// </summary>
        private static void ConvertProductMasterToActiveProduct(Recipe recipe, ConcurrentDictionary<int, int> productMasterToActiveProductMap)
        {
            if (recipe.MaterialConstraints.Any(x => x.IsProductMaster))
                FormulaChangeCompostionIncludesHelper.ReplaceProductMasterWithActiveProduct(recipe.MaterialConstraints, productMasterToActiveProductMap);
            if (recipe.Composition.Any(x => x.IsProductMaster))
                FormulaChangeCompostionIncludesHelper.ReplaceProductMasterWithActiveProduct(recipe.Composition, productMasterToActiveProductMap);
        }
    }
}
