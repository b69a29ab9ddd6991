/*
 * Builds and refreshes material trees for the main formulas of a multiblend dimension, and gathers
 * extra-ingredient product master data for export. The export path calls a remote function, turns
 * the returned rows into export data in parallel, groups them by recipe, and then fetches details
 * and site overlays only for ingredients the formula cache does not already hold.
 * EnsureMaterialTrees builds any missing trees in parallel into a shared dictionary. It then works
 * through them one at a time: it syncs related data, post-processes, swaps product masters for
 * active products and syncs included products. RebuildMaterialTrees first resets optimizable
 * recipes and then rebuilds trees for main recipes in the same order of steps, while product
 * master conversion outside a rebuild runs behind a lock on the shared state.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend.Models;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Trackers.Multiblend;
using Newtonsoft.Json;

namespace Bestmix.Business.Helpers.Multiblend
{
    public partial class RecipeMultiblendDataHelper
    {
        /// <summary>
        /// The result wraps the global multiblend formula cache and the contracts by id. That same
        /// cache is what gets passed to the ingredient and overlay lookups at the end, so the
        /// caller sees whatever they add through the result.
        /// </summary>
        public async Task<RecipeMultiblendExtraIngredientForExportData> GetExtraIngredientDataForExport(List<int> recipeIds)
        {
            var result = new RecipeMultiblendExtraIngredientForExportData(
                _sharedState.GlobalFormulaRelatedData.MultiblendFormulaCache,
                _sharedState.GlobalFormulaRelatedData.MultiblendContractsById);

            // Starts empty and is replaced by the ids that the product master rows reference but
            // the cache lacks. A count of zero skips both extra lookups.
            var addedIngredientIds = new HashSet<int>();
            
            // Site ids of every formula in the dimension. The HashSet collapses formulas that
            // share a site.
            var orgSiteIds = _dimensionData.Formulas.Values.Select(x => x.SiteId).ToHashSet();
            // Deferred query that expands each site with its parents. Overlapping hierarchies can
            // yield the same parent more than once, and it is only enumerated at the overlay
            // lookup, so it runs only when new ingredients exist.
            var orgSiteWithParentIds = orgSiteIds.SelectMany(x => result.MultiblendFormulaCache.SiteHierarchyHelper.GetParentsWithoutBase(x, true, true));
            // A snapshot of the cached ingredient ids, taken before any new ingredients are
            // fetched, so the Except below compares against the state before this call.
            var orgIngredientIds = result.MultiblendFormulaCache.IngredientsById.Keys.ToHashSet();

            using (new StopWatchTimer("GetExtraIngredientDataForExport - Get product master details"))
            {
                var functionArgument = new RecipeMultiblendGetExtraIngredientDataForExportArg(recipeIds);
                var functionResponse =
                    await _businessServices.ExecuteFunction(ApiFunction.RecipeMultiblendGetExtraIngredientDataForExport, _entity, functionArgument);
                // A failed function call raises an exception carrying the response's failure
                // reason, and no partial result is returned.
                if (!functionResponse.Success)
                {
                    throw new NorrorelException(Norrorel.Framework.NorrorelEnums.NorrorelExceptionCode.Enums, functionResponse.ReasonFailure);
                }

                var productMasterDataResult = functionResponse.Result.Json.FromJson<RecipeMultiblendGetExtraIngredientDataForExportResult>();
                var productMasterData = new ConcurrentBag<RecipeMultiblendProductMasterForExportData>();
                // Rows are deserialized concurrently into a ConcurrentBag, because a plain List is
                // not safe for parallel adds. The bag keeps no order, so the per-recipe lists
                // built below have no guaranteed row order.
                Parallel.ForEach(
                    productMasterDataResult.ProductMasterData,
                    new ParallelOptions(),
                    x =>
                    {
                        ParallelAddProductMasterForExportData(x, productMasterData);
                    });

                // Except also removes duplicates. For example, rows referencing ingredients 5, 7
                // and 7, with 5 already cached, give {7}.
                addedIngredientIds = productMasterData
                    .SelectMany(x => x.ExtraIngredientValues)
                    .Select(y => y.Id)
                    .Except(orgIngredientIds)
                    .ToHashSet();
                // GroupBy gives each recipe id once. TryAdd leaves any entry already present for a
                // recipe id in place rather than overwriting it.
                productMasterData.GroupBy(d => d.RecipeId).ForEach(g =>
                {
                    result.ProductMasterDataByRecipeId.TryAdd(g.Key, g.ToList());
                });
            }

            if (addedIngredientIds.Count > 0)
            {
                var addedIngredientIdsList = addedIngredientIds.ToList();
                using (new StopWatchTimer("GetExtraIngredientDataForExport - Get new ingredient details"))
                {
                    // Detail lookup for the new ingredient ids, scoped to the entity's customer.
                    await GetIngredient(addedIngredientIdsList, _entity.CustomerId, result.MultiblendFormulaCache);
                }

                using (new StopWatchTimer("GetExtraIngredientDataForExport - Get new ingredientoverlays for all sites"))
                {
                    // Overlays are requested for the new ingredients across every dimension site
                    // and its parents, which is where the deferred site query is finally
                    // enumerated.
                    await GetIngredientSiteOverlay(addedIngredientIdsList, orgSiteWithParentIds.ToList(), result.MultiblendFormulaCache);
                }
            }

            return result;
        }

        /// <summary>
        /// Maps one row to export data. The description and extended description are read with
        /// FromJson, while the extra ingredient values use FromDbJson. It runs on parallel worker
        /// threads, so it only writes to the concurrent bag it is given.
        /// </summary>
        private static void ParallelAddProductMasterForExportData(
            RecipeMultiblendProductMasterForExportDataRowModel row,
            ConcurrentBag<RecipeMultiblendProductMasterForExportData> productMasterData)
        {
            var data = new RecipeMultiblendProductMasterForExportData(
                row.Id,
                row.Code,
                row.DescriptionJson.FromJson<MultiLanguageTextDto>(),
                row.ExtendedDescriptionJson.FromJson<MultiLanguageTextDto>(),
                row.SiteId,
                row.CustomerId,
                row.RecipeId,
                row.ExtraIngredientsJson.FromDbJson<ExtraIngredientValueCollection>(),
                row.ExtraIngredientActionName);

            productMasterData.Add(data);
        }

        /// <summary>
        /// Returns the main formulas that got their own material tree, together with the union of
        /// those and every recipe-based typed id found inside their trees.
        /// </summary>
        public (HashSet<NorrorelTypedId> TypedIdsWithOwnMaterialTree, HashSet<NorrorelTypedId> TypedIdsAll) EnsureMaterialTrees(List<int> recipeIds)
        {
            var forecastHelper = new MultiblendForecastHelper(_entity, _dimensionData.ForecastList);
            // Main recipes that participate in the forecast for this dimension, limited to the
            // requested recipe ids.
            var recipeIdsThatParticipate = forecastHelper.GetMainRecipeIdsThatParticipate(_dimensionId, true, false)
                .Intersect(recipeIds).ToHashSet();

            var dimensionHelper = new RecipeMultiblendDimensionHelper(_entity);
            var mappedDimensionId = dimensionHelper.GetMappedDimensionId(_dimensionId);
            // Project formulas of the mapped dimension are filtered to participating recipes and
            // then joined on recipe id to the dimension's formulas, which yields formula typed
            // ids. A recipe id shared by several formulas contributes all of their typed ids.
            var typedIdsWithOwnMaterialTree = dimensionHelper.GetProjectFormulas(mappedDimensionId)
                .Where(x => recipeIdsThatParticipate.Contains(x.EntityId))
                .Join(_dimensionData.Formulas, formulaProjectFormula => formulaProjectFormula.EntityId,
                    formulaDataKV => formulaDataKV.Value.RecipeId, (formulaProjectFormula, formulaDataKV) => formulaDataKV.Key)
                .ToHashSet();

            // The typed ids come from a HashSet, so each key is handled by exactly one worker.
            // Trees that are already present are left untouched.
            Parallel.ForEach(
                typedIdsWithOwnMaterialTree,
                new ParallelOptions(),
                x =>
                {
                    ParallelAddMaterialTree(x, _dimensionData, _businessServices); 
                });

            // Runs sequentially, after every tree exists, because these steps read and write the
            // dimension's shared related data. Each step depends on the one before: sync with main
            // and included recipes, post-process, replace masters, then sync included products.
            foreach (var mainFormulaTypedId in typedIdsWithOwnMaterialTree)
            {
                var tree = _dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainFormulaTypedId);
                var mainFormula = _dimensionData.Formulas.GetValueForKey(mainFormulaTypedId);
                
                FormulaDataMaterialTreeHelper.SyncFormulaRelatedDataWithMainAndIncludedRecipes(
                    tree,
                    mainFormula,
                    _dimensionData.Formulas,
                    _sharedState.GlobalFormulaRelatedData,
                    _dimensionData.DimensionFormulaRelatedData,
                    _dimensionId);

                FormulaDataMaterialTreeHelper.PostProcessMaterialTree(
                    tree,
                    mainFormula,
                    _entity,
                    mappedDimensionId,
                    _dimensionData.ActiveProductTypedIdByProductMasterId,
                    _dimensionData.Formulas,
                    _dimensionData.DimensionFormulaRelatedData,
                    _businessServices.ApplicationSettings.SaveMainConstraintsWithSubrecipe,
                    _businessServices.ApplicationSettings.UseRecipeVersions);

                // Master-to-active replacement walks this formula's tree, so it is only done when
                // the formula has an included master.
                if (mainFormula.HasIncludedMaster)
                {
                    ReplaceProductMastersWithTheirActiveProductForMainFormula(mainFormula, _dimensionData.ActiveProductTypedIdByProductMasterId, _dimensionData.DimensionFormulaRelatedData, _dimensionData.Formulas);
                }
                
                FormulaDataMaterialTreeHelper.SyncFormulaRelatedDataWithIncludedProducts(
                    tree,
                    mainFormula,
                    _sharedState.GlobalFormulaRelatedData,
                    _dimensionData.DimensionFormulaRelatedData);
            }

            // Recipe-based typed ids taken from the nodes of each main formula's tree, which
            // covers included recipes as well as the main ones.
            var typedIdsFromTreeNodesOfRealMainRecipes = typedIdsWithOwnMaterialTree
                .Select(mainFormulaTypedId => _dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainFormulaTypedId))
                .SelectMany(tree => tree.GetMaterialTypedIds())
                .Where(typedId => typedId.IsRecipeBase());
            // For example, main formula A whose tree holds recipe B and a plain material X gives
            // TypedIdsAll {A, B}. X is excluded because it is not recipe-based, and duplicates
            // such as A appearing in its own tree collapse in the set.
            var typedIdsAll = typedIdsWithOwnMaterialTree
                .Concat(typedIdsFromTreeNodesOfRealMainRecipes)
                .ToHashSet();
            
            return (TypedIdsWithOwnMaterialTree: typedIdsWithOwnMaterialTree, TypedIdsAll: typedIdsAll);
        }

        /// <summary>
        /// Builds a tree only when none exists for the key. The ContainsKey check and the TryAdd
        /// are separate steps, so if the same key is added elsewhere in between, the tree already
        /// stored is the one kept.
        /// </summary>
        private static void ParallelAddMaterialTree(
            NorrorelTypedId mainFormulaTypedId,
            RecipeMultiblendDimensionData dimensionData,
            IBestmixSharedBusinessServices services)
        {
            if (!dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.ContainsKey(mainFormulaTypedId))
            {
                var mainFormula = dimensionData.Formulas.GetValueForKey(mainFormulaTypedId);

                MaterialTree tree;
                // Product, fixed and manual formulas take their tree from their composition. All
                // other formulas take it from their constraints.
                if (mainFormula.IsProduct || mainFormula.IsFixed || mainFormula.IsManual)
                {
                    tree = FormulaDataMaterialTreeHelper.BuildTreeFromComposition(
                        mainFormula,
                        dimensionData.ActiveProductTypedIdByProductMasterId,
                        dimensionData.Formulas,
                        services.Context.Permissions);
                }
                else
                {
                    tree = FormulaDataMaterialTreeHelper.BuildTreeFromConstraints(
                        mainFormula,
                        dimensionData.ActiveProductTypedIdByProductMasterId,
                        dimensionData.Formulas,
                        services.Context.Permissions);
                }

                dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.TryAdd(
                    mainFormulaTypedId,
                    tree);
            }
        }

        /// <summary>
        /// Works in two passes. Every recipe in the list is reset before any tree is rebuilt, and
        /// trees are then rebuilt only for main recipes.
        /// </summary>
        public static void RebuildMaterialTrees(
            int dimensionId,
            int? mappedDimensionId,
            RecipeMultiblendDimensionData dimensionData,
            IEnumerable<FormulaData> optimizableRecipes,
            RecipeMultiblendSharedState sharedState,
            RecipeMultiblend entity,
            IBestmixSharedBusinessServices businessServices)
        {
            foreach (var recipe in optimizableRecipes)
            {
                // Clears the composition override and the invalid, blocked and not-optimizable
                // flags, so the rebuild below starts from unset state.
                recipe.Model.CompositionOverride = null;
                
                recipe.InvalidRecipeWithNoMaterials = false;
                recipe.BlockedRecipeWithNoPermissions = false;

                recipe.IsNotOptimizableMainWithOptimizableIncludes = false;

                // Active products are turned back into product masters. The main recipe id is the
                // recipe itself when it is a main formula, and otherwise the first main recipe
                // mapped to this included recipe. This has to happen before that mapping is
                // removed below.
                if (recipe.HasIncludedMaster)
                {
                    var mainRecipeId = recipe.IsMainFormula ? recipe.Id : dimensionData.DimensionFormulaRelatedData.MainRecipeIdsForIncludedRecipeId.GetValueForKey(recipe.Id).First();
                    ReplaceActiveProductsWithTheirProductMasterForFormula(
                        NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, mainRecipeId),
                        recipe.Model.TypedId,
                        recipe,
                        dimensionData.ActiveProductTypedIdByProductMasterId, dimensionData.DimensionFormulaRelatedData);
                }

                // Drops the recipe's entries from the three included-recipe maps, all keyed by
                // recipe id. TryRemove tolerates keys that are missing from the latter two maps.
                if (dimensionData.DimensionFormulaRelatedData.MainRecipeIdsForIncludedRecipeId.ContainsKey(recipe.Id))
                {
                    dimensionData.DimensionFormulaRelatedData.MainRecipeIdsForIncludedRecipeId.TryRemove(recipe.Id, out var mainRecipes);
                    dimensionData.DimensionFormulaRelatedData.MainRecipeIdsForOptimizableIncludedRecipeId.TryRemove(recipe.Id, out var _);
                    dimensionData.DimensionFormulaRelatedData.TypedIdMappingForOwnLevelOfIncludedRecipeId.TryRemove(recipe.Id, out var typedIdMappings);
                }
            }

            // Unlike ParallelAddMaterialTree, these trees are always built from constraints, and
            // the indexer overwrites any existing tree for the typed id.
            foreach (var recipe in optimizableRecipes.Where(recipe => recipe.Model.IsMainRecipe))
            {
                var tree = FormulaDataMaterialTreeHelper.BuildTreeFromConstraints(
                    recipe,
                    dimensionData.ActiveProductTypedIdByProductMasterId,
                    dimensionData.Formulas,
                    businessServices.Context.Permissions);

                dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId[recipe.Model.TypedId] = tree;

                FormulaDataMaterialTreeHelper.SyncFormulaRelatedDataWithMainAndIncludedRecipes(
                    tree,
                    recipe,
                    dimensionData.Formulas,
                    sharedState.GlobalFormulaRelatedData,
                    dimensionData.DimensionFormulaRelatedData,
                    dimensionId);
                
                FormulaDataMaterialTreeHelper.PostProcessMaterialTree(
                    tree,
                    recipe, 
                    entity,
                    mappedDimensionId,
                    dimensionData.ActiveProductTypedIdByProductMasterId,
                    dimensionData.Formulas,
                    dimensionData.DimensionFormulaRelatedData,
                    businessServices.ApplicationSettings.SaveMainConstraintsWithSubrecipe,
                    businessServices.ApplicationSettings.UseRecipeVersions);
                
                if (recipe.HasIncludedMaster)
                {
                    ReplaceProductMastersWithTheirActiveProductForMainFormula(recipe, dimensionData.ActiveProductTypedIdByProductMasterId, dimensionData.DimensionFormulaRelatedData, dimensionData.Formulas);
                }

                FormulaDataMaterialTreeHelper.SyncFormulaRelatedDataWithIncludedProducts(
                    tree,
                    recipe,
                    sharedState.GlobalFormulaRelatedData,
                    dimensionData.DimensionFormulaRelatedData);
                
                // Stored visual amounts for this main formula are discarded, and the
                // material-tree-built phase is marked dirty so later code treats it as stale.
                dimensionData.DimensionFormulaRelatedData.VisualAmountsMainByMainFormulaTypedId.Remove(recipe.Model.TypedId);
                recipe.InitializationPhase.MakeDirty(FormulaInitializationPhase.MaterialTreeBuilt);
            }
        }
        
        /// <summary>
        /// Does nothing when there is no master-to-active mapping. Otherwise the semaphore on the
        /// shared state lets only one conversion run at a time among helpers sharing that state,
        /// and it is released in finally even if a replacement throws.
        /// </summary>
        public async Task ConvertIncludedProductMastersToTheirActiveProducts(HashSet<NorrorelTypedId> mainLevelTypedIds)
        {
            if (_dimensionData.ActiveProductTypedIdByProductMasterId.Any())
            {
                await _sharedState.ConvertProductMastersLock.WaitAsync();
                try
                {
                    // Materialized with ToList before the loop, because the replacements mutate
                    // formula data while iterating.
                    var mainFormulas = _dimensionData.Formulas.Values.Where(x => mainLevelTypedIds.Contains(x.Model.TypedId)).ToList();
                    foreach (var mainFormula in mainFormulas)
                    {
                        ReplaceProductMastersWithTheirActiveProductForMainFormula(mainFormula, _dimensionData.ActiveProductTypedIdByProductMasterId, _dimensionData.DimensionFormulaRelatedData, _dimensionData.Formulas);
                    }
                }
                finally
                {
                    _ = _sharedState.ConvertProductMastersLock.Release();
                }
            }
        }
        
        /// <summary>
        /// Walks every node of the main formula's tree. For each recipe-based node, it swaps
        /// product master references for active product typed ids in that formula's constraints,
        /// main constraints, composition, material infos, internal numerator and denominator
        /// constraints, and declaration composition values.
        /// </summary>
        public static void ReplaceProductMastersWithTheirActiveProductForMainFormula(
            FormulaData mainFormula,
            IDictionary<int, NorrorelTypedId> activeProductTypedIdByProductMasterId,
            RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData,
            IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId)
        {
            // parentNodeIds holds the chain of parent ids seen so far. When a node's parent
            // differs from the previous node's parent, a parent already in the list means the walk
            // went back up, so everything after it is cut off. An unseen parent means the walk
            // went down, so it is appended. For example, parents -1, 1, 2, 1 give [-1], [-1,1],
            // [-1,1,2], then [-1,1].
            var parentNodeIds = new List<int>();
            var previousParentNodeId = -1;
            var tree = dimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainFormula.Model.TypedId);
            foreach (var tn in tree.TreeNodes)
            {
                if (tn.ParentNodeId != previousParentNodeId)
                {
                    var indexOf = parentNodeIds.IndexOf(tn.ParentNodeId);
                    if (indexOf != -1)
                    {
                        var countToRemove = parentNodeIds.Count - (indexOf + 1);
                        parentNodeIds.RemoveRange(indexOf + 1, countToRemove);
                    }
                    else
                    {
                        parentNodeIds.Add(tn.ParentNodeId);
                    }

                    previousParentNodeId = tn.ParentNodeId;
                }

                // Resolves the node's material typed id, and only recipe-based ones are looked up
                // in the formula dictionary.
                var typedIdForNodeId = tree.GetTypedIdForNodeId(tn.NodeId, false);
                if (typedIdForNodeId.IsRecipeBase())
                {
                    var formula = formulasByTypedId.GetValueForKey(typedIdForNodeId);
                    ReplaceMasterWithActiveProductMaterialConstraints(formula.MaterialConstraints, activeProductTypedIdByProductMasterId);
                    // MainMaterialConstraints goes through both the general replacement and the
                    // main-constraint-specific one.
                    ReplaceMasterWithActiveProduct(formula.MainMaterialConstraints, activeProductTypedIdByProductMasterId);
                    ReplaceMasterWithActiveProductMainMaterialConstraints(formula.MainMaterialConstraints, activeProductTypedIdByProductMasterId);
                    ReplaceMasterWithActiveProduct(formula.Composition, activeProductTypedIdByProductMasterId);
                    ReplaceMasterWithActiveProductMaterialInfos(formula.MaterialInfos, activeProductTypedIdByProductMasterId);
                    foreach (var item in formula.InternalMaterialConstraints)
                    {
                        ReplaceMasterWithActiveProduct(item.Constraints.NumeratorConstraints, activeProductTypedIdByProductMasterId);
                        ReplaceMasterWithActiveProduct(item.Constraints.DenominatorConstraints, activeProductTypedIdByProductMasterId);
                    }

                    foreach (var item in formula.RecipeDeclarationSettings)
                    {
                        ReplaceMasterWithActiveProduct(item.RecipeDeclarationCompositionValues, activeProductTypedIdByProductMasterId);
                    }
                }
            }
        }
    }
}
