/*
 * Picks, from a list of main formulas, those whose products should be active, and loads the
 * matching products with values taken from their recipes. Candidates are recipes with an own or
 * reference active product master id, and rations formulated as concentrates that have a
 * concentrate recipe. Unless discarded products are requested, candidates whose template lacks
 * UseProduct are dropped. Concentrate rations are then resolved to their recipes through
 * GetConcentrateRecipes, and rations whose recipe has no product master id are removed. Products
 * are fetched per pricelist group, filtered for read permission and given batch weight, pricelist
 * and reference nutrient from their recipe.
 */
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Norrorel.Framework;
using Bestmix.Business.SharedFunctionExecutors;
using System.Collections.Concurrent;
using Bestmix.Reporting;
using Bestmix.Business.Helpers;

namespace Bestmix.Business.Helpers
{
    public sealed partial class FormulaHelper
    {
        public async Task<(List<Formula>? ActiveProductFormulas, List<Product>? Products)> DetermineActiveProducts(List<Formula> mainFormulas, bool initialize, bool getDiscardedProducts = false)
        {
            // Both results stay null when the UseProducts feature is missing, and the product list
            // also stays null when no formula survives the filtering.
            List<Formula>? activeProductFormulas = null;
            List<Product>? activeProducts = null;
            if (_businessServices.Context.Permissions.HasFeature(BestmixFeature.UseProducts))
            {
                List<Recipe> activeProductRecipes = mainFormulas.OfType<Recipe>().Where(x => x.ActiveProductProductMasterId.HasValue || x.ReferenceActiveProductProductMasterId.HasValue).ToList();
                activeProductFormulas = activeProductRecipes.OfType<Formula>().ToList();
                
                List<Ration> concentrateRations = mainFormulas.OfType<Ration>().Where(x => x.FormulateAsConcentrate && x.ConcentrateRecipeId.HasValue).ToList();
                activeProductFormulas.AddRange(concentrateRations);
                // Iterates over a copy so that removing formulas from activeProductFormulas inside
                // the loop is allowed. Grouping by material type decides whether templates come
                // from the recipe or the ration template cache.
                foreach (var cg in activeProductFormulas.ToList().GroupBy(x => x.MaterialTypeName))
                {
                    var templateIdsToGet = cg.Select(x => x.TemplateId).Distinct().ToList();
                    IEnumerable<IFormulaTemplate> templates;
                    if (DomainTypeHelper.IsRecipe(cg.Key))
                        templates = (await _businessServices.DomainObjectCache.Cache<RecipeTemplate>(templateIdsToGet)).OfType<IFormulaTemplate>();
                    else
                        templates = (await _businessServices.DomainObjectCache.Cache<RationTemplate>(templateIdsToGet)).OfType<IFormulaTemplate>();

                    var useProductTemplateIds = templates.Where(x => x.UseProduct).Select(x => x.Id).ToHashSet();
                    // With getDiscardedProducts set, every candidate is kept whatever its template
                    // says.
                    if (!getDiscardedProducts)
                    {
                        var removeFormulas = cg.Where(x => !useProductTemplateIds.Contains(x.TemplateId)).ToList();
                        removeFormulas.ForEach(x =>
                        {
                            // The formula is also removed from its typed list, because those lists
                            // feed the concentrate recipe lookup and the product fetch below.
                            activeProductFormulas.Remove(x);
                            if (x is Ration r)
                                concentrateRations.Remove(r);
                            else if (x is Recipe rec)
                                activeProductRecipes.Remove(rec);
                        });
                    }
                }

                var concentrateRecipes = await GetConcentrateRecipes(concentrateRations);
                var concentrateRecipeIdsToRemove = concentrateRecipes.Values.Where(x => !x.ActiveProductProductMasterId.HasValue && !x.ReferenceActiveProductProductMasterId.HasValue).Select(x => x.Id).ToHashSet();
                // Any formula whose concentrate recipe has neither product master id is dropped,
                // and that recipe is then removed from the dictionary so it is not used to fetch
                // products.
                activeProductFormulas.RemoveAll(x => x.ConcentrateRecipeId.HasValue && concentrateRecipeIdsToRemove.Contains(x.ConcentrateRecipeId.Value));
                concentrateRecipeIdsToRemove.ForEach(x => concentrateRecipes.Remove(x));
                if (activeProductFormulas.Any())
                {
                    // Concentrate recipes join the recipe list, so products are fetched and
                    // updated for them as for directly selected recipes.
                    activeProductRecipes.AddRange(concentrateRecipes.Values);
                    if (activeProductRecipes.Any())
                    {
                        activeProducts = [];
                        // When initializing, recipes are grouped by ingredient pricelist so each
                        // group's products are fetched with that pricelist; otherwise the key is
                        // always null and a single group results.
                        foreach (var recipeGroup in activeProductRecipes.GroupBy(x => initialize ? x.IngredientPricelistId : null))
                        {
                            // The own master id wins over the reference one: a recipe with active
                            // id 5 and reference id 9 yields 5.
                            var productMasterIds = recipeGroup.Select(x => x.ActiveProductProductMasterId ?? x.ReferenceActiveProductProductMasterId).Where(x => x.HasValue).Select(x => x!.Value).Distinct().ToList();
                            if (productMasterIds.Any())
                            {
                                var formulaHelper = new FormulaGetFormulasHelper(_businessServices);
                                var products = await formulaHelper.GetFormulas<Product>(new FormulaGetFormulasArg(BestmixDomainType.ProductMaster.Name, productMasterIds, false, initialize, recipeGroup.Key));
                                products = await _businessServices.SecurityManager.FilterAllowedDomainObjects(products, EntityPermission.Read);
                                activeProducts.AddRange(products);
                            }
                        }

                        // When several rations share a concentrate recipe, only the first one
                        // found is used for the pricelist below.
                        var recipeId2Ration = concentrateRations.Where(x => x.ConcentrateRecipeId.HasValue).GroupBy(x => x.ConcentrateRecipeId!.Value).ToDictionary(x => x.Key, x => x.First());
                        // The join uses the same master id preference as the fetch. A product
                        // matched by several recipes is updated once per recipe, so the last
                        // recipe in list order decides its values.
                        activeProductRecipes.Join(activeProducts, x => x.ActiveProductProductMasterId ?? x.ReferenceActiveProductProductMasterId, x => x.ProductMasterId, (recipe, product) => new { recipe, product })
                                            .ForEach(x =>
                                            {
                                                x.product.BatchWeight = x.recipe.BatchWeight;
                                                var ingredientPricelistId = x.recipe.IngredientPricelistId;
                                                var ration = recipeId2Ration.GetValueForKey(x.recipe.Id);
                                                if (ration is not null)
                                                    ingredientPricelistId = ration.ConcentrateIngredientPricelistId ?? ration.IngredientPricelistId;
                                                x.product.IngredientPricelistIdOverride = x.product.FormulaIngredientPricelistId = ingredientPricelistId;
                                                x.product.ReferenceNutrientId = x.recipe.ReferenceNutrientId;
                                                x.product.ReferenceNutrientValue = x.recipe.ReferenceNutrientValue;
                                            }
                                        );
                        if (initialize)
                        {
                            var batchWeightHelper = new BatchWeightHelper(_businessServices);
                            await batchWeightHelper.VisualizeBatchWeight(activeProducts.Cast<IHasBatchWeight>().ToList());
                        }                        
                    }
                }
                
            }
            return (activeProductFormulas, activeProducts);
        }

        private async Task<Dictionary<int, Recipe>> GetConcentrateRecipes(List<Ration> concentrateRations)
        {
            if (concentrateRations.Any())
            {
                // The non-null assertion relies on callers passing only rations with a concentrate
                // recipe id, as the selection in DetermineActiveProducts does.
                var concentrateRecipeIds = concentrateRations.Select(x => x.ConcentrateRecipeId!.Value).ToList();
                var concentrateRecipes = (await _businessServices.DomainObjectCache.Cache<Recipe>(concentrateRecipeIds)).ToDictionary(x => x.Id);
                return concentrateRecipes;
            }
            // An empty list yields an empty dictionary without calling the cache.
            return [];
        }
    }
}
