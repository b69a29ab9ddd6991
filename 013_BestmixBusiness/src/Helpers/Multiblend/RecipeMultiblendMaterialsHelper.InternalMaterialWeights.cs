/*
 * Builds, for each internal material of a formula project, a map from dimension id to amount by
 * pairing the internal-material compositions of recipes with those of the products that use them.
 * When a dimension id is given, the recipe and product keys passed in are replaced by keys derived
 * from that dimension's recipes and the internal-material definitions. Two async lookups feed the
 * main loop. A static local function indexes the project's products by the recipe or material they
 * draw on, so each recipe amount can be scaled by the matching product amount.
 */
using System.Runtime.CompilerServices;

namespace Bestmix.Business.Helpers.Multiblend;
#pragma warning disable CS1998

public class RecipeMultiblendMaterialsHelper
{
    #region private
    /// <summary>
    /// Returns one entry per internal material. An entry's dimension map is empty when nothing
    /// matches. When mappedDimensionId is null, the passed-in keys are used unchanged and no
    /// dimension filter applies.
    /// </summary>
    private async Task<Dictionary<NorrorelTypedId, Dictionary<int, double?>>> GetInternalMaterialWeightsPositionedByDimension(
        FormulaProject project,
        FormulaKeysToIdsMapper recipeFormulaKeys,
        FormulaKeysToIdsMapper productFormulaKeys,
        int? mappedDimensionId,
        Func<Task<RecipeMultiblendDimensionData>>? getDimensionData = null)
    {
        // Without a set internal-materials blob, the NoInternalMaterialsConstraint fallback is
        // read instead of the project's blob.
        var internalMaterialsConstraints = project.InternalMaterials.IsSet() ? project.InternalMaterials.BlobData! : NoInternalMaterialsConstraint;
        // Materials also listed as stock are dropped, so they get no entry in the result.
        List<NorrorelTypedId> internalMaterialTypedIds = internalMaterialsConstraints.Material.Except(project.StockMaterials.Material).ToList();

        if (mappedDimensionId.HasValue)
        {
            // DistinctBy keeps the first definition per typed id, so only the first site counts
            // when a typed id appears with several sites.
            var siteIdByFormulaTypedId = internalMaterialsConstraints.Definition
                .DistinctBy(x => x.TypedId)
                .ToDictionary(x => x.TypedId, x => x.SiteId);

            // A supplied getDimensionData replaces the call to CalculateRecipesForDimension.
            var recipesForDimension = (getDimensionData is not null)
                ? await getDimensionData().ConfigureAwait(false)
                : await CalculateRecipesForDimension(mappedDimensionId.Value).ConfigureAwait(false);

            // The dictionary indexer throws KeyNotFoundException if a dimension recipe has no
            // definition among the internal-material constraints.
            recipeFormulaKeys = recipesForDimension.RecipeIds.Select(recipeId => new RecipeIdWithSiteId(recipeId, siteIdByFormulaTypedId[BestmixDomainType.Recipe.CreateTypedId(recipeId)]));

            // Product keys cover both the dimension's composition values and every definition,
            // deduplicated by typed id.
            var includeTypedIds = recipesForDimension.CompositionValues.Concat(internalMaterialsConstraints.Definition).Select(x => x.TypedId).Distinct().ToList();
            productFormulaKeys = includeTypedIds.Select(includeTypedId => new FormulaTypedIdWithSiteId(includeTypedId, siteIdByFormulaTypedId[includeTypedId]));
        }

        // Both lookups go through the local function below, which reads internalMaterialTypedIds
        // and the project.
        var internalMaterialsByRecipeMaterials = await GetInternalMaterialWeights(recipeFormulaKeys).ConfigureAwait(false);
        var internalMaterialsByProductMaterials = await GetInternalMaterialWeights(productFormulaKeys).ConfigureAwait(false);

        var productsWithRecipesByMaterialTypedId = GetProductsWithRecipesByMaterialTypedId(project);

        Dictionary<NorrorelTypedId, Dictionary<int, double?>> composition = [];

        foreach (var internalMaterialTypedId in internalMaterialTypedIds)
        {
            // Entries outside the mapped dimension and those flagged FromFutureDimension are
            // dropped. A missing key gives an empty list.
            var recipeMaterials = internalMaterialsByRecipeMaterials
                .GetValueOrDefault(internalMaterialTypedId)
                ?.Where(m => !mappedDimensionId.HasValue || m.DimensionId.Value == mappedDimensionId.Value)
                ?.Where(m => !m.FromFutureDimension)
                ?.ToList()
                ?? [];

            var productMaterials = internalMaterialsByProductMaterials
                .GetValueOrDefault(internalMaterialTypedId)
                ?.Where(m => !mappedDimensionId.HasValue || m.DimensionId.Value == mappedDimensionId.Value)
                ?.Where(m => !m.FromFutureDimension)
                ?.ToList()
                ?? [];

            Dictionary<int, double?> dimensionAmounts = [];
            // The map is stored before it is filled, so an internal material with no matches still
            // appears with no dimensions.
            composition[internalMaterialTypedId] = dimensionAmounts;

            foreach (var recipeMaterial in recipeMaterials)
            {
                // A recipe material that is missing from the product index still records its
                // dimension, with amount 0.0.
                if (productsWithRecipesByMaterialTypedId.TryGetValue(recipeMaterial.MaterialTypedId, out var productsWithRecipe))
                {
                    foreach (var tuple in productsWithRecipe)
                    {
                        // Only the first product material whose id is the tuple's main recipe and
                        // whose original id is the tuple's product is used. Tuples without one add
                        // nothing.
                        var productMaterial = productMaterials.FirstOrDefault(pm => pm.MaterialTypedId == tuple.MainRecipeTypedId && pm.OriginalMaterialTypedId == tuple.ProductTypedId);
                        if (productMaterial is null)
                        {
                            continue;
                        }

                        // The period key is the recipe material's period id and the amount is a
                        // percentage of the product amount. For example, 40 / 100 * 250 = 100 at
                        // period 1.
                        AddCompositionValue(dimensionAmounts, recipeMaterial.DimensionId.Value, recipeMaterial.InternalAmount / 100 * productMaterial.InternalAmount);
                    }
                }
                else
                {
                    // there is no `God material` product
                    AddCompositionValue(dimensionAmounts, recipeMaterial.DimensionId.Value, 0.0);
                }
            }
        }

        return composition;


        static Dictionary<NorrorelTypedId, List<(NorrorelTypedId MainRecipeTypedId, NorrorelTypedId ProductTypedId)>> GetProductsWithRecipesByMaterialTypedId(
            FormulaProject project)
        {
            Dictionary<NorrorelTypedId, List<(NorrorelTypedId MainRecipeTypedId, NorrorelTypedId ProductTypedId)>> productsWithRecipesByMaterialTypedId = [];

            foreach (var code in project.Codes.BlobData!)
            {
                // Only the first product with the code is used. Codes without a product are
                // skipped, as are codes whose original material is neither a product nor an
                // intermediate product.
                var product = project.Products.BlobData!.FirstOrDefault(p => p.Code == code);

                if (product is null || (!product.OriginalMaterialTypedId.IsProduct() && !product.OriginalMaterialTypedId.IsIntermediateProduct()))
                {
                    continue;
                }

                List<NorrorelTypedId> materialTypedIds = [];

                // A recipe material is taken directly; otherwise the materials under it that are
                // recipes or intermediate products are collected.
                if (product.MaterialTypedId.IsRecipe())
                {
                    materialTypedIds.Add(product.MaterialTypedId);
                }
                else
                {
                    var materials = project.Materials.BlobData!.Where(m => m.ProductTypedId == product.MaterialTypedId).ToList();
                    materialTypedIds.AddRange(materials.Where(m => m.MaterialTypedId.IsRecipe() || m.MaterialTypedId.IsIntermediateProduct()).Select(m => m.MaterialTypedId));
                }

                foreach (var materialTypedId in materialTypedIds)
                {
                    if (materialTypedId.IsRecipe())
                    {
                        // Each pass appends, so repeated codes can leave duplicate tuples in a
                        // list.
                        productsWithRecipesByMaterialTypedId.GetOrAddValueForKey(materialTypedId, () => []).Add((materialTypedId, product.OriginalMaterialTypedId));

                        continue;
                    }

                    var recipeMaterials = project.Materials.BlobData!.Where(m => m.ProductTypedId == materialTypedId).ToList();
                    foreach (var recipeMaterial in recipeMaterials)
                    {
                        productsWithRecipesByMaterialTypedId.GetOrAddValueForKey(recipeMaterial.MaterialTypedId, () => []).Add(
                            (product.MaterialTypedId.IsProduct() ? product.MaterialTypedId : recipeMaterial.ProductTypedId, product.OriginalMaterialTypedId));
                    }
                }
            }

            return productsWithRecipesByMaterialTypedId;
        }


        // Not static because it reads project and internalMaterialTypedIds. Only formulas with a
        // non-empty NonZeroMaterialTypedIdsCache are kept, and a later item with the same
        // FormulaTypedId overwrites an earlier one.
        async Task<Dictionary<NorrorelTypedId, HashSet<NorrorelTypedId>>> GetInternalMaterialWeights(FormulaKeysToIdsMapper keys)
        {
            Dictionary<NorrorelTypedId, HashSet<NorrorelTypedId>> internalMaterialsConstraints = [];
            // The selector ignores its argument and returns the project's RepresentMassPercents
            // result for every item.
            await foreach (var data in GetInternalMaterialConstraintCompositions(keys, internalMaterialTypedIds, x => project.RepresentMassPercents()))
            {
                if (!data.NonZeroMaterialTypedIdsCache!.IsEmpty())
                {
                    internalMaterialsConstraints[data.FormulaTypedId] = data.NonZeroMaterialTypedIdsCache!;
                }
            }

            return internalMaterialsConstraints;
        }
    }
    #endregion
}
#pragma warning restore CS1998
