/*
 * Static helpers that work out which recipe and product nodes of a material tree take part in
 * processing, serialize formulas to JSON with on-the-fly data stripped for the call, find included
 * recipes not reached from other includes, and cut a per-formula cache from a global one. The
 * recipe pass runs first. Its node set feeds the product pass, which skips branches under recipes
 * not in that set, and GetParticipatingSubRecipes, which maps the set to sub recipe objects.
 * Negative ids mark clones, which EnsureOriginalFormulaId maps back to their CloneFromId. Both
 * serializers mutate the formula they are given and restore it after ToJson, so other readers of
 * that formula see the stripped state during the call.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Bestmix.Domain.Helpers;

/// <summary>
/// Helper for Recipe Shared Domain Post Processing.
/// </summary>
public static class RecipeSharedDomainPostProcessingHelper
{
    /// <summary>
    /// Returns the root node id 0, plus each recipe node whose original id passes processRecipe and
    /// whose entry in its parent's composition is not RejectedOnBase. A failing recipe node has its
    /// whole branch skipped, so recipes beneath it never take part even if they would pass.
    /// Non-recipe nodes are not added, but their children are still visited. When one original
    /// recipe id ends up on several nodes, only one node per id is kept.
    /// </summary>
    public static HashSet<int> DetermineParticipatingRecipeNodeIds(
        Recipe rootRecipe,
        MaterialTree tree,
        Func<Norrorel.Framework.Core.NorrorelTypedId, RecipeBase> getFormula,
        Func<int, bool> processRecipe)
    {
        var recipeRootNodeId = 0;
        HashSet<int> participatingRecipeNodeIds = [recipeRootNodeId];
        Dictionary<int, int> recipeIdByNodeId = new() { { recipeRootNodeId, rootRecipe.Id } };
        // Keyed by the negative clone id, with CloneFromId as the value, which is the lookup
        // direction EnsureOriginalFormulaId uses. ToDictionary throws if two included sub recipes
        // share a negative id.
        var cloneFormulaIdsByOriginalFormulaId = rootRecipe
            .IncludedSubRecipes
            .Where(x => x.Id < 0)
            .ToDictionary(
                x => x.Id,
                x => x.CloneFromId);

        // The parent is re-resolved only when ParentNodeId differs from the previous node's, so
        // siblings that follow one another reuse one getFormula call. Starting at Int32.MinValue
        // makes the first visited node resolve its parent unless a node reports that value as its
        // parent.
        RecipeBase currentNodeParent = null;
        var currentNodeParentId = Int32.MinValue;

        // The loop starts at index 1 and leaves out the first tree node, while root node id 0 is
        // seeded above. The body also moves the index forward to jump over skipped branches.
        for (var treeNodeIndex = 1; treeNodeIndex < tree.TreeNodes.Count; ++treeNodeIndex)
        {
            var treeNode = tree.TreeNodes[treeNodeIndex];
            var typedId = tree.GetTypedIdForNodeId(treeNode.NodeId, false);

            if (treeNode.ParentNodeId != currentNodeParentId)
            {
                currentNodeParent = treeNode.ParentNodeId == 0
                    ? rootRecipe
                    : getFormula(
                        tree.GetTypedIdForNodeId(treeNode.ParentNodeId, false));
                currentNodeParentId = treeNode.ParentNodeId;
            }

            if (typedId.IsRecipe())
            {
                // Clone ids are mapped to their original, so processRecipe and the duplicate check
                // see the original id. Example: a clone with Id -5 and CloneFromId 42 is handled
                // as 42.
                var originalFormulaId = EnsureOriginalFormulaId(typedId.Id, cloneFormulaIdsByOriginalFormulaId);
                // The node's own typed id, a clone typed id included, is searched in the parent's
                // composition. A missing entry falls back to a fresh CompositionValue, so the
                // rejection test below still has a value to read.
                var compositionValue = currentNodeParent.Composition.Find(typedId, false)
                    ?? new CompositionValue(typedId, false); // Make a dummy value.
                
                // processRecipe is evaluated first, so it is called for every visited recipe node,
                // including those whose composition entry is rejected.
                if (processRecipe(originalFormulaId)
                    && !compositionValue.RejectedOnBase)
                {
                    participatingRecipeNodeIds.Add(treeNode.NodeId);
                    // Records the original id per node for the duplicate check below.
                    recipeIdByNodeId[treeNode.NodeId] = originalFormulaId;
                }
                else
                {
                    // The index is set to what GetLastIndexForBranchStartingAt returns, and the
                    // loop's ++ then moves one past it. Example: from index 4 it returns 7, the
                    // next iteration reads index 8, and 5 to 7 are not visited.
                    treeNodeIndex = tree.GetLastIndexForBranchStartingAt(treeNodeIndex);
                    continue;
                }
            }
        }

        // A clone may appear multiple times in the tree, but is saved only once.
        // In this case the tree contains more nodes than actually saved.
        // Remove the excess node by node.
        if (recipeIdByNodeId.Values.Distinct().Count() < recipeIdByNodeId.Count)
        {
            // Entered only when some original id maps to more than one node, the root's entry
            // included. Example: nodes 3 and 9 both map to 42, so four entries hold three distinct
            // ids.
            HashSet<int> processedRecipeIds = [];
            HashSet<int> revisedParticipatingRecipeNodeIds = [];

            // Where runs lazily inside this foreach, and processedRecipeIds.Add returns false for
            // an id already seen. So for each original id, only the first participating node met
            // in TreeNodesReversed survives. With nodes 3 and 9 both mapping to 42, whichever
            // comes first in that order is kept.
            foreach (var node in
                tree.TreeNodesReversed.Where(node =>
                    participatingRecipeNodeIds.Contains(node.NodeId)
                    && recipeIdByNodeId.TryGetValue(
                        node.NodeId, 
                        out int recipeId)
                    && processedRecipeIds.Add(recipeId)))
            {
                revisedParticipatingRecipeNodeIds.Add(node.NodeId);
            }

            // The deduplicated set replaces the first one. Recipe nodes dropped here are missing
            // from it, so the product pass skips their branches.
            participatingRecipeNodeIds = revisedParticipatingRecipeNodeIds;
        }

        return participatingRecipeNodeIds;
    }

    /// <summary>
    /// Runs the same walk as the recipe pass but collects product nodes, with no root entry. A
    /// product node takes part when processProduct accepts its original id and its parent
    /// composition entry is not RejectedOnBase. Otherwise its branch is skipped. A recipe node
    /// missing from participatingRecipeNodeIds, whether rejected or dropped as a duplicate, also
    /// has its branch skipped, so its products never count. The set must come from
    /// DetermineParticipatingRecipeNodeIds for the same tree.
    /// </summary>
    public static HashSet<int> DetermineParticipatingProductNodeIds(
        Recipe rootRecipe,
        MaterialTree tree,
        HashSet<int> participatingRecipeNodeIds,
        Func<Norrorel.Framework.Core.NorrorelTypedId, RecipeBase> getFormula,
        Func<int, bool> processProduct)
    {
        HashSet<int> participatingProductNodeIds = [];
        Dictionary<int, int> productIdByNodeId = [];
        // Negative product ids map to their CloneFromId, as in the recipe pass.
        var cloneProductIdsByOriginalProductId = rootRecipe
            .IncludedSubProducts
            .Where(x => x.Id < 0)
            .ToDictionary(
                x => x.Id,
                x => x.CloneFromId);

        RecipeBase currentNodeParent = null;
        int currentNodeParentId = int.MinValue;

        for (int treeNodeIndex = 1; treeNodeIndex < tree.TreeNodes.Count; ++treeNodeIndex)
        {
            var treeNode = tree.TreeNodes[treeNodeIndex];
            var typedId = tree.GetTypedIdForNodeId(treeNode.NodeId, false);

            if (treeNode.ParentNodeId != currentNodeParentId)
            {
                currentNodeParent = treeNode.ParentNodeId == 0
                    ? rootRecipe
                    : getFormula(
                        tree.GetTypedIdForNodeId(treeNode.ParentNodeId, false));
                currentNodeParentId = treeNode.ParentNodeId;
            }

            if (typedId.IsProduct())
            {
                var originalProductId = EnsureOriginalFormulaId(typedId.Id, cloneProductIdsByOriginalProductId);
                var compositionValue = currentNodeParent.Composition.Find(typedId, false)
                    ?? new CompositionValue(typedId, false); // Make a dummy value.

                if (processProduct(originalProductId)
                    && !compositionValue.RejectedOnBase)
                {
                    participatingProductNodeIds.Add(treeNode.NodeId);
                    productIdByNodeId[treeNode.NodeId] = originalProductId;
                }
                else
                {
                    treeNodeIndex = tree.GetLastIndexForBranchStartingAt(treeNodeIndex);
                    continue;
                }
            }
            else if (typedId.IsRecipe()
                && !participatingRecipeNodeIds.Contains(treeNode.NodeId))
            {
                // Only recipe nodes are tested against the recipe set. Other node kinds fall
                // through, and their children are still visited.
                treeNodeIndex = tree.GetLastIndexForBranchStartingAt(treeNodeIndex);
                continue;
            }
        }

        // A clone may appear multiple times in the tree, but is saved only once.
        // In this case the tree contains more nodes than actually saved.
        // Remove the excess node by node.
        if (productIdByNodeId.Values.Distinct().Count() < productIdByNodeId.Count)
        {
            // Keeps one node per original product id, the first met in TreeNodesReversed, in the
            // same way as the recipe pass.
            HashSet<int> processedProductIds = [];
            HashSet<int> revisedParticipatingProductNodeIds = [];

            foreach (var node in
                tree.TreeNodesReversed.Where(node =>
                    participatingProductNodeIds.Contains(node.NodeId)
                    && productIdByNodeId.TryGetValue(
                        node.NodeId, 
                        out int productId)
                    && processedProductIds.Add(productId)))
            {
                revisedParticipatingProductNodeIds.Add(node.NodeId);
            }

            participatingProductNodeIds = revisedParticipatingProductNodeIds;
        }

        return participatingProductNodeIds;
    }

    /// <summary>
    /// Returns the original recipe id, not the clone id.
    /// Ids less than 0 are clone ids.
    /// </summary>
    public static int EnsureOriginalFormulaId(
        int formulaId, 
        Dictionary<int, int> formulaIdByCloneId)
    {
        // Example: with {-5: 42}, -5 returns 42 and 17 returns 17. Any id that is not a key passes
        // through unchanged. formulaIdByCloneId must not be null, because TryGetValue is called on
        // it directly.
        var ensuredFormulaId = formulaId;

        if (formulaIdByCloneId
            .TryGetValue(formulaId, out int originalFormulaId))
        {
            ensuredFormulaId = originalFormulaId;
        }

        return ensuredFormulaId;
    }

    /// <summary>
    /// Excludes utility on the fly data from the serialized recipe.<br />
    /// If present, any nested sub recipe/sub product will be serialized to empty
    /// but the collections holding them are left intact.
    /// </summary>
    public static string SerializeRecipe(RecipeBase formula)
    {
        var serialized = String.Empty;
        // The four on-the-fly values are captured before they are blanked, so they can be put back
        // after serialization.
        var formulaRelatedData = formula.FormulaRelatedData;
        var customerProductionProperties = formula.CustomerProductionProperties;
        var ingredientProductionPropertiesForFormulaSite = formula.IngredientProductionPropertiesForFormulaSite;
        var recipeProductionPropertiesForFormulaSite = formula.RecipeProductionPropertiesForFormulaSite;
        // Includes are captured by typed id because their collections are cleared before ToJson.
        // ToDictionary throws if two includes share a typed id.
        var hasIncludes = formula.IncludedSubFormulas.Any();
        Dictionary<Norrorel.Framework.Core.NorrorelTypedId, RecipeBase> includedSubFormulaByTypedId = null;

        if (hasIncludes)
        {
            includedSubFormulaByTypedId = formula.IncludedSubFormulas
                .ToDictionary(f => f.GetTypedId(), f => f);
        }

        // Only the formula itself is blanked: serialization sees null related data and empty
        // property lists.
        formula.FormulaRelatedData = null;
        formula.CustomerProductionProperties = [];
        formula.IngredientProductionPropertiesForFormulaSite = [];
        formula.RecipeProductionPropertiesForFormulaSite = [];

        // With both include lists emptied, the JSON holds no nested sub formulas.
        if (hasIncludes)
        {
            formula.IncludedSubProducts.Clear();
            formula.IncludedSubRecipes.Clear();
        }

        // If ToJson throws, the restore steps below do not run and the formula stays blanked.
        serialized = formula.ToJson();

        formula.FormulaRelatedData = formulaRelatedData;

        // The property now holds the new empty list assigned above, and the old elements are
        // copied into it. Code still holding the earlier list reference therefore no longer shares
        // it with the formula.
        if (customerProductionProperties.IsNotNullOrEmpty())
        {
            formula.CustomerProductionProperties
                .AddRange(customerProductionProperties);
        }

        if (ingredientProductionPropertiesForFormulaSite.IsNotNullOrEmpty())
        {
            formula.IngredientProductionPropertiesForFormulaSite
                .AddRange(ingredientProductionPropertiesForFormulaSite);
        }

        if (recipeProductionPropertiesForFormulaSite.IsNotNullOrEmpty())
        {
            formula.RecipeProductionPropertiesForFormulaSite
                .AddRange(recipeProductionPropertiesForFormulaSite);
        }

        if (hasIncludes)
        {
            // Includes come back from the captured dictionary split by typed id kind, in
            // dictionary order. An include whose typed id is neither a product nor a recipe is not
            // re-added.
            formula.IncludedSubProducts.AddRange(
                includedSubFormulaByTypedId
                    .Where(kv => kv.Key.IsProduct())
                    .Select(kv => (Product)kv.Value));
            formula.IncludedSubRecipes.AddRange(
                includedSubFormulaByTypedId
                    .Where(kv => kv.Key.IsRecipe())
                    .Select(kv => (Recipe)kv.Value));
        }

        return serialized;
    }

    /// <summary>
    /// Serializes the main recipe with its direct includes present, but each include stripped of
    /// its FormulaRelatedData and its own includes, then restores everything. The out map records,
    /// per include typed id, the typed ids that include included, so the nesting can be rebuilt.
    /// The map is empty when there are no includes.
    /// </summary>
    public static string SerializeMainRecipeWithIncludes(
        RecipeBase mainRecipe,
        out Dictionary<
            Norrorel.Framework.Core.NorrorelTypedId,
            List<Norrorel.Framework.Core.NorrorelTypedId>> includedTypedIdsByIncludeTypedId)
    {
        var serialized = String.Empty;
        var formulaRelatedData = mainRecipe.FormulaRelatedData;
        var customerProductionProperties = mainRecipe.CustomerProductionProperties;
        var ingredientProductionPropertiesForFormulaSite = mainRecipe.IngredientProductionPropertiesForFormulaSite;
        var recipeProductionPropertiesForFormulaSite = mainRecipe.RecipeProductionPropertiesForFormulaSite;
        var hasIncludes = mainRecipe.IncludedSubFormulas.Any();
        Dictionary<int, int> cloneRecipeIdByOriginalRecipeId = null;
        Dictionary<int, int> cloneProductIdByOriginalProductId = null;
        Dictionary<int, FormulaRelatedData> formulaRelatedDataByRecipeId = null;
        Dictionary<int, FormulaRelatedData> formulaRelatedDataByProductId = null;

        if (hasIncludes)
        {
            mainRecipe.IncludedSubFormulas.ToDictionary(
                x => x.GetTypedId());
            // The clone maps work as in the participation passes: each negative id maps to its
            // CloneFromId.
            cloneRecipeIdByOriginalRecipeId = mainRecipe
                .IncludedSubRecipes
                .Where(x => x.Id < 0)
                .ToDictionary(
                    x => x.Id,
                    x => x.CloneFromId);
            cloneProductIdByOriginalProductId = mainRecipe
                .IncludedSubProducts
                .Where(x => x.Id < 0)
                .ToDictionary(
                    x => x.Id,
                    x => x.CloneFromId);
            // Related data is kept only for originals (Id > 0). During restore a clone gets its
            // original's entry, so a clone's own related data is not carried back.
            formulaRelatedDataByRecipeId = mainRecipe
                .IncludedSubRecipes
                .Where(x => x.Id > 0)
                .ToDictionary(
                    x => x.Id,
                    x => x.FormulaRelatedData);
            formulaRelatedDataByProductId = mainRecipe
                .IncludedSubProducts
                .Where(x => x.Id > 0)
                .ToDictionary(
                    x => x.Id,
                    x => x.FormulaRelatedData);
            // Captured before the clearing below, because the include lists of each include are
            // emptied for serialization and rebuilt from this map.
            includedTypedIdsByIncludeTypedId = mainRecipe.IncludedSubFormulas
                .ToDictionary(
                    x => x.GetTypedId(),
                    x => x.IncludedSubFormulas
                        .Select(y => y.GetTypedId())
                        .ToList());
        }
        else
        {
            includedTypedIdsByIncludeTypedId = [];
        }

        mainRecipe.FormulaRelatedData = null;
        mainRecipe.CustomerProductionProperties = [];
        mainRecipe.IngredientProductionPropertiesForFormulaSite = [];
        mainRecipe.RecipeProductionPropertiesForFormulaSite = [];

        if (hasIncludes)
        {
            // Clear all possible utility on the fly data that otherwise would be serialized to
            // recursively empty sub recipes or products, because their
            // parent collections aren not cleared.

            foreach (var includedRecipe in mainRecipe.IncludedSubRecipes)
            {
                includedRecipe.FormulaRelatedData = null;
                includedRecipe.IncludedSubRecipes.Clear();
                includedRecipe.IncludedSubProducts.Clear();
            }

            foreach (var includedProduct in mainRecipe.IncludedSubProducts)
            {
                includedProduct.FormulaRelatedData = null;
                includedProduct.IncludedSubRecipes.Clear();
                includedProduct.IncludedSubProducts.Clear();
            }
        }
        
        // If ToJson throws, nothing below runs, and the main recipe and its includes stay
        // stripped.
        serialized = mainRecipe.ToJson();

        mainRecipe.FormulaRelatedData = formulaRelatedData;
        if (customerProductionProperties.IsNotNullOrEmpty())
        {
            mainRecipe.CustomerProductionProperties.AddRange(customerProductionProperties);
        }

        if (ingredientProductionPropertiesForFormulaSite.IsNotNullOrEmpty())
        {
            mainRecipe.IngredientProductionPropertiesForFormulaSite.AddRange(ingredientProductionPropertiesForFormulaSite);
        }

        if (recipeProductionPropertiesForFormulaSite.IsNotNullOrEmpty())
        {
            mainRecipe.RecipeProductionPropertiesForFormulaSite.AddRange(recipeProductionPropertiesForFormulaSite);
        }

        if (hasIncludes)
        {
            foreach (var includedRecipe in mainRecipe.IncludedSubRecipes)
            {
                // Example: a clone with Id -5 and CloneFromId 42 gets the FormulaRelatedData
                // stored for recipe 42, which exists only if recipe 42 is itself among the
                // includes with a positive id.
                var originalRecipeId = EnsureOriginalFormulaId(
                    includedRecipe.Id,
                    cloneRecipeIdByOriginalRecipeId);
                includedRecipe.FormulaRelatedData =
                    formulaRelatedDataByRecipeId.GetValueForKey(originalRecipeId);

                // Refills the include lists cleared before serialization from the captured typed
                // ids.
                HydrateIncludesForInclude(
                    mainRecipe,
                    includedRecipe,
                    includedTypedIdsByIncludeTypedId);
            }

            foreach (var includedProduct in mainRecipe.IncludedSubProducts)
            {
                var originalProductId = EnsureOriginalFormulaId(
                    includedProduct.Id,
                    cloneProductIdByOriginalProductId);
                includedProduct.FormulaRelatedData =
                    formulaRelatedDataByProductId.GetValueForKey(originalProductId);

                HydrateIncludesForInclude(
                    mainRecipe,
                    includedProduct,
                    includedTypedIdsByIncludeTypedId);
            }
        }

        return serialized;
    }

    // Extracted for reuse with included sub formulas.
    private static void HydrateIncludesForInclude(
        RecipeBase mainRecipe,
        RecipeBase include,
        Dictionary<
            Norrorel.Framework.Core.NorrorelTypedId,
            List<Norrorel.Framework.Core.NorrorelTypedId>> includedTypedIdsByIncludeTypedId)
    {
        // Resolves each captured typed id through the main recipe, so nested include lists point
        // at the formula objects the main recipe returns for those ids. A null or empty list adds
        // nothing. The casts throw if a resolved object is not of the matching type.
        var includedTypedIds = includedTypedIdsByIncludeTypedId
            .GetValueForKey(include.GetTypedId());

        if (includedTypedIds.IsNotNullOrEmpty())
        {
            foreach (var includedTypedId in includedTypedIds)
            {
                // Typed ids that are neither recipes nor products are skipped.
                if (includedTypedId.IsRecipe())
                {
                    include.IncludedSubRecipes.Add(
                        (Recipe)mainRecipe
                            .GetSelfOrSubFormula(includedTypedId));
                }
                else if (includedTypedId.IsProduct())
                {
                    include.IncludedSubProducts.Add(
                        (Product)mainRecipe
                            .GetSelfOrSubFormula(includedTypedId));
                }
            }
        }
    }

    /// <summary>
    /// Returns ids from the list that are not among the recipe includes of another id processed
    /// from the list. Ids run from highest to lowest. Each id not yet seen is counted, and recipe
    /// ids found under it in its first main recipe's tree are removed and marked seen. Example: [3,
    /// 8, 5] runs 8, 5, 3. 8 is counted and its include 5 is marked, 5 is skipped, and 3 is counted
    /// and removes its include 8, giving {3}.
    /// </summary>
    public static HashSet<int> DetermineOrphanedIncludedRecipeIds(
        List<int> includedRecipeIdsWithoutMain,
        IDictionary<int, HashSet<int>> mainRecipeIdsForIncludedRecipeId,
        IDictionary<Norrorel.Framework.Core.NorrorelTypedId, MaterialTree> materialTreeByMainFormulaTypedId)
    {
        HashSet<int> orphanedIncludedRecipeIds = [];
        HashSet<int> detectedIncludedRecipeIds = [];

        foreach (var includedRecipeId in includedRecipeIdsWithoutMain.OrderDescending())
        {
            if (detectedIncludedRecipeIds.Add(includedRecipeId))
            {
                orphanedIncludedRecipeIds.Add(includedRecipeId);

                // Only the first main recipe in the HashSet's enumeration order is consulted, and
                // First throws if the set is empty. Both lookup keys are built as Recipe typed
                // ids.
                var firstMainRecipeIdForIncludedRecipeId =
                    mainRecipeIdsForIncludedRecipeId.GetValueForKey(includedRecipeId).First();
                var subIncludedRecipeIds = materialTreeByMainFormulaTypedId
                    .GetValueForKey(Norrorel.Framework.Core.NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, firstMainRecipeIdForIncludedRecipeId))
                    .GetMaterialTypedIdsForInclude(Norrorel.Framework.Core.NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, includedRecipeId))
                    .Where(typedId => typedId.IsRecipe())
                    .Select(typedId => typedId.Id);

                foreach (var subIncludedRecipeId in subIncludedRecipeIds)
                {
                    // An id counted earlier here is a higher id that turns out to be an include of
                    // this one.
                    if (orphanedIncludedRecipeIds.Contains(subIncludedRecipeId))
                    {
                        orphanedIncludedRecipeIds.Remove(subIncludedRecipeId);
                    }

                    // Marking the id means it is not counted if it comes later in the descending
                    // order.
                    detectedIncludedRecipeIds.Add(subIncludedRecipeId);
                }
            }
        }

        return orphanedIncludedRecipeIds;
    }

    /// <summary>
    /// Collects sub recipes in the order of TreeNodesWithoutRootReversed. The lookup uses the
    /// node's typed id as stored in the tree, not mapped to its original, so clone typed ids must
    /// themselves be keys of subRecipeByTypedId. Passing the deduplicated set yields one entry per
    /// original recipe id.
    /// </summary>
    public static List<Recipe> GetParticipatingSubRecipes(
        MaterialTree materialTree,
        Dictionary<Norrorel.Framework.Core.NorrorelTypedId, Recipe> subRecipeByTypedId,
        HashSet<int> participatingRecipeNodeIds)
    {
        List<Recipe> subRecipes = [];

        foreach (var node in materialTree.TreeNodesWithoutRootReversed)
        {
            var typedId = materialTree.GetTypedIdForNodeId(node.NodeId, false);

            if (typedId.IsRecipe() && participatingRecipeNodeIds.Contains(node.NodeId))
            {
                var subFormula = subRecipeByTypedId.GetValueForKey(typedId);
                subRecipes.Add(subFormula);
            }
        }

        return subRecipes;
    }

    /// <summary>
    /// Builds the formula cache of one formula from the global cache: only the ingredients among
    /// the given material typed ids, in the formula's own composition and in the compositions of the
    /// products among the typed ids, each with its customer and site overlays. The site hierarchy
    /// and the overlay site per customer are shared with the global cache.
    /// </summary>
    public static FormulaCache CreateFormulaCacheFromGlobalFormulaCache(
        RecipeBase formula,
        ISet<Norrorel.Framework.Core.NorrorelTypedId> materialTypedIds,
        FormulaCache globalFormulaCache,
        ICanGetFormulaByTypedId formulaByTypedId)
    {
        // Ingredient ids come from three sources: ingredient typed ids given directly, the
        // compositions of product typed ids, and the formula's own composition, which is appended
        // last. Recipe typed ids add no ingredients here.
        var ingredientIds = materialTypedIds.Where(x => x.IsIngredient()).Select(x => x.Id).ToHashSet();
        // The query is lazy, so GetFormula runs for each product only as the foreach below
        // enumerates it.
        var compositions = materialTypedIds
            .Where(x => x.IsProduct())
            .Select(x => formulaByTypedId.GetFormula(x).Composition)
            .Append(formula.Composition);
        foreach (var composition in compositions)
        {
            ingredientIds.UnionWith(composition.Where(x => x.MaterialTypedId.IsIngredient()).Select(x => x.MaterialTypedId.Id));
        }

        // Every customer and site key of the global cache is kept, even when its filtered overlay
        // ends up empty. Only the inner entries are limited to the collected ingredient ids, and
        // both levels are built as new dictionaries.
        return new FormulaCache(
            globalFormulaCache.IngredientsById
                .Where(x => ingredientIds.Contains(x.Key))
                .ToDictionary(x => x.Key, x => x.Value),
            globalFormulaCache.CustomerOverlayByCustomerId.ToDictionary(
                outer => outer.Key,
                outer => outer.Value.Where(x => ingredientIds.Contains(x.Key)).ToDictionary(x => x.Key, x => x.Value)),
            globalFormulaCache.SiteOverlayBySiteId.ToDictionary(
                outer => outer.Key,
                outer => outer.Value.Where(x => ingredientIds.Contains(x.Key)).ToDictionary(x => x.Key, x => x.Value)),
            globalFormulaCache.SiteHierarchyHelper,
            globalFormulaCache.SiteIdForOverlayValuesByCustomerId);
    }
}
