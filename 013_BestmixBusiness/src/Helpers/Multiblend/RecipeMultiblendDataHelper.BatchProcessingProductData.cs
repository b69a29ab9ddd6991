/*
 * Part of RecipeMultiblendDataHelper that validates main recipes and dimension flags, and loads
 * batch-processing product rows into the dimension data. The two public loaders call an API
 * function, either with product master ids or with product ids, and deserialize the JSON result
 * into product row models. Both loaders then hand those rows to the private overload. That
 * overload adds the products to _dimensionData in parallel and records the active product per
 * product master id. It then works out which sites, parent sites and ingredients are new compared
 * with the dimension and the formula cache, and passes them to the hydration methods.
 */
#nullable enable
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Models;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Business.Helpers.Multiblend
{
    public partial class RecipeMultiblendDataHelper
    {
        /// <summary>
        /// Returns false when at least one main recipe is blocked with no permissions.
        /// In that case <paramref name="formulaMessageRows"/> contains the validation messages
        /// that should be logged. Returns true when all main recipes are accessible.
        /// </summary>
        public static bool ValidateThereAreNoBlockedRecipes(
            IEnumerable<Bestmix.Domain.Dtos.Multiblend.FormulaData> mainRecipes,
            NorrorelTranslateToken errorMsg,
            out List<FormulaMessageRow> formulaMessageRows)
        {
            // Builds one message row per blocked recipe, each holding that recipe's typed id and
            // the same errorMsg token, so the caller gets exactly one message per inaccessible
            // recipe.
            formulaMessageRows = mainRecipes
                .Where(mainRecipe => mainRecipe.BlockedRecipeWithNoPermissions)
                .Select(mainRecipe =>
                    new FormulaMessageRow(
                        mainRecipe.Model.TypedId,
                        new TokenWithParameters(errorMsg)))
                .ToList();
            // An empty mainRecipes sequence yields an empty list and true.
            return formulaMessageRows.Count == 0;
        }

        /// <summary>
        /// Returns false when the supplied dimensions do not all share the same
        /// <see cref="ListDimension.UseDimensionCompositionConstraints"/>,
        /// <see cref="ListDimension.UseDimensionAnalysisConstraints"/> and
        /// <see cref="ListDimension.UseDimensionParameters"/> flags.
        /// </summary>
        public static bool ValidateAllDimensionsHaveSameUseFlags(
            IBestmixSharedBusinessServices businessServices,
            IEnumerable<int> dimensionIds)
        {
            // A null or empty id list has nothing to compare and counts as aligned.
            if (dimensionIds.IsNullOrEmpty())
            {
                return true;
            }
            List<ListDimension> dimensions = businessServices.ListObjectCache.Get<ListDimension>(dimensionIds);

            // Collect the distinct values of each flag across the supplied dimensions.
            HashSet<bool> distinctUseCompositionConstraints =
                [.. dimensions.Select(x => x.UseDimensionCompositionConstraints)];
            HashSet<bool> distinctUseAnalysisConstraints =
                [.. dimensions.Select(x => x.UseDimensionAnalysisConstraints)];
            HashSet<bool> distinctUseDimensionParameters =
                [.. dimensions.Select(x => x.UseDimensionParameters)];
            // Each set can hold only true, false or both, so a count of 1 means every dimension
            // agrees on that flag. For example, composition flags true, true, false give the set
            // {true, false}, a count of 2 and a result of false. If the cache returns no
            // dimensions, every set is empty and the result is also false.
            bool isAligned = distinctUseCompositionConstraints.Count == 1
                && distinctUseAnalysisConstraints.Count == 1
                && distinctUseDimensionParameters.Count == 1;

            if (!isAligned)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads the product rows for the given product master ids through the
        /// registered API function and adds them to the dimension data.
        /// </summary>
        public async Task GetBatchProcessingProductMasterDataForOptimize(List<int?> productMasterIds)
        {
            // The nullable master ids are passed unchanged in the IntList of a generic function
            // argument.
            var mainApiFunctionResponse = await _businessServices.ExecuteFunction(
                ApiFunction.RecipeMultiblendGetProductDataFromProductMasterIds,
                _entity,
                new FunctionArgument { IntList = productMasterIds });
            // On failure nothing is added to the dimension data, and the response's ReasonFailure
            // is raised as a NorrorelException.
            if (!mainApiFunctionResponse.Success)
            {
                throw new NorrorelException(
                    NorrorelExceptionCode.Enums,
                    mainApiFunctionResponse.ReasonFailure);
            }
            // The rows are deserialized from the result's JSON and follow the same private path as
            // the product-id loader.
            List<RecipeMultiblendProductDataRowModel> products =
                mainApiFunctionResponse.Result.Json.FromJson<List<RecipeMultiblendProductDataRowModel>>();
            await GetBatchProcessingProductDataForOptimize(products);
        }

        /// <summary>
        /// Loads the product rows for the given product ids through the
        /// registered API function and adds them to the dimension data.
        /// </summary>
        public async Task GetBatchProcessingProductDataForOptimize(List<int> productIds)
        {
            // Differs from the master-id loader only in the API function and its typed argument.
            var mainApiArg = new RecipeMultiblendGetProductDataForOptimizeByIdArg(productIds);
            var mainApiFunctionResponse = await _businessServices.ExecuteFunction(
                ApiFunction.RecipeMultiblendGetProductDataForOptimizeById,
                _entity,
                mainApiArg);
            if (!mainApiFunctionResponse.Success)
            {
                throw new NorrorelException(
                    NorrorelExceptionCode.Enums,
                    mainApiFunctionResponse.ReasonFailure);
            }
            List<RecipeMultiblendProductDataRowModel> products =
                mainApiFunctionResponse.Result.Json.FromJson<List<RecipeMultiblendProductDataRowModel>>();
            await GetBatchProcessingProductDataForOptimize(products);
        }

        /// <summary>
        /// Adds the supplied product rows to the dimension data and hydrates the
        /// sites, ingredients, materials and contracts they relate to.
        /// </summary>
        private async Task GetBatchProcessingProductDataForOptimize(List<RecipeMultiblendProductDataRowModel> products)
        {
            // These two sets are filled by ParallelAddProduct with the site and ingredient ids the
            // added products refer to.
            HashSet<int> newSiteIds = [];
            HashSet<int> newIngredientIds = [];
            var addedContractIds = new HashSet<int>();
            // Starts with the dimension's ingredient pricelist id, so that pricelist is always
            // among the contracts passed to hydration.
            var dirtyContractIds = new HashSet<int>(
                new[] { _dimensionData.IngredientPricelistId });
            int? dimensionMappedId = new RecipeMultiblendDimensionHelper(_entity).
                GetMappedDimensionId(_dimensionId);
            // Sites of the formulas already in the dimension. The next statement expands them with
            // their parents, lazily, for the comparison further down.
            var dimensionMappedIdList = new HashSet<int>(_dimensionData.Formulas.Values.Select(x => x.SiteId));
            var dimensionMappedIdAndParentIds = dimensionMappedIdList.SelectMany(x =>
                _dimensionData.SiteHierarchyHelper.GetParentsWithoutBase(x, true, true));
            // Snapshot of the cached ingredient ids taken before any product is added, used later
            // to tell which ingredients are new.
            var ingredientIdsInFormula = new HashSet<int>(_formulaCache.IngredientsById.Keys);
            // Ids of material constraints typed as recipes, gathered across all formulas and
            // matched by type name. Product constraints are gathered the same way below.
            var recipeConstraintIds = Enumerable.ToHashSet(_dimensionData.Formulas.Values.SelectMany(x =>
                x.MaterialConstraints
                    .Where(y => y.MaterialType.Name == BestmixDomainType.Recipe.Name)
                    .Select(z => z.Id)));
            var productConstraintIds = Enumerable.ToHashSet(_dimensionData.Formulas.Values.SelectMany(x =>
                x.MaterialConstraints
                    .Where(y => y.MaterialType.Name == BestmixDomainType.Product.Name)
                    .Select(z => z.Id)));
            // Looks up the cached ListProduct for each row, keyed by id. ToDictionary throws if
            // the same product id appears twice in the rows.
            Dictionary<int, ListProduct> listProductsById =
                products.Select(x => _businessServices.ListObjectCache.Get<ListProduct>(x.Id))
                .ToDictionary(y => y.Id);
            // Adds each row to the dimension data in parallel, passing the looked-up products, the
            // site and ingredient sets and the shared external constraints.
            Parallel.ForEach(products, new ParallelOptions(), x =>
                ParallelAddProduct(x, _dimensionData, listProductsById, newSiteIds,
                    newIngredientIds, _sharedState.ExternalConstraintsById, _entity));
            // Runs after the parallel loop. TryAdd keeps the first product seen for a master id,
            // and later rows with the same master id do not replace it.
            products.ForEach(x =>
            {
                _dimensionData.ActiveProductTypedIdByProductMasterId.TryAdd(
                    x.ProductMasterId,
                    NorrorelTypedId.Create(BestmixDomainType.Product, x.Id));
            });

            // For example, new sites {3, 5} and dimension sites {5, 7} give {3, 5, 7}.
            var newSiteIdsIncludingParentIds =
                Enumerable.ToHashSet(newSiteIds.Union(dimensionMappedIdList));

            var distinctParentSiteIds =
                Enumerable.ToHashSet(newSiteIdsIncludingParentIds.
                SelectMany(x => _dimensionData.SiteHierarchyHelper.GetParentsWithoutBase(x, true, true)));

            // Continuing the example, only site 3 is not yet in the dimension.
            var newSiteIdsNotInDimension =
                Enumerable.ToHashSet(newSiteIdsIncludingParentIds.
                Except(dimensionMappedIdList));

            // Parents of all those sites that were not already parents of the dimension's existing
            // sites.
            var newParentSiteIds =
                Enumerable.ToHashSet(distinctParentSiteIds.
                Except(dimensionMappedIdAndParentIds));

            // Ingredients the new products use that were not in the cache snapshot.
            var newIngredientIdsNotInCache =
                Enumerable.ToHashSet(newIngredientIds.
                Except(ingredientIdsInFormula));

            HydrateAddedContractIds(addedContractIds);
            // Passes every computed set, an empty collection and the ids of all loaded product
            // rows.
            await HydrateRelatedMaterialData(dimensionMappedId,
                newParentSiteIds, ingredientIdsInFormula, recipeConstraintIds, productConstraintIds, dirtyContractIds,
                newSiteIdsNotInDimension, newIngredientIdsNotInCache, distinctParentSiteIds, newSiteIdsIncludingParentIds,
                [],
                [.. products.Select(x => x.Id)],
                addedContractIds);
        }

    }
}
