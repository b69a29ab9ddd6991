/*
 * Builds a consolidated ingredient composition for a multiblend formula from its material tree, in
 * two passes over the tree nodes. The first pass walks the nodes deepest-first and sums each
 * ingredient node's visual amounts into a dictionary for its parent node. It also folds each
 * recipe base's totals into its parent, unless that recipe base is blocked and the user lacks the
 * permission to ignore blocks, and computes percentages per recipe base and for the root, node 0.
 * The second pass walks the nodes top-down, skips blocked subtrees and turns each distinct
 * ingredient into a row: it reuses the formula's matching consolidated constraint or makes an
 * AmountMain one, then removes the constraints no row claimed. A generic variant sums only
 * absolute solution amounts and returns the root totals, and a separate method flags rows named by
 * internal constraints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Nodes;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.Helpers.Multiblend;

public sealed class FormulaDataConsolidatedCompositionHelper
{
    /// <summary>
    /// Supplies the permission check, used in both passes, and the ingredient list cache that rows
    /// are built from.
    /// </summary>
    private readonly Bestmix.Business.SharedFunctionExecutors.IBestmixSharedBusinessServices
        _businessServices;

    public FormulaDataConsolidatedCompositionHelper(
        Bestmix.Business.SharedFunctionExecutors.IBestmixSharedBusinessServices businessServices
    )
    {
        _businessServices = businessServices;
    }

    /// <summary>
    /// Consolidates the material composition of the main formula and its recipe base formulas into a flat list.
    /// The visual amounts of every ingredient node are merged per formula node (amounts summed) and the
    /// compositions of recipe base formulas are propagated to their parent, unless the recipe base is blocked.
    /// Percentages are calculated for every consolidated formula composition.
    ///
    /// Returns the flat row list of the main formula; the consolidated amounts per node are returned
    /// through <paramref name="visualConsolidatedAmountsByIngredientIdByNodeId"/>.
    /// </summary>
    public List<RecipeMultiblendConsolidatedMaterialCompositionRow> ConsolidateComposition(
        RecipeMultiblend entity,
        FormulaData mainFormula,
        FormulaCache multiblendFormulaCache,
        RecipeMultiblendDimensionFormulaRelatedData formulaRelatedData,
        IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId,
        out Dictionary<int, Dictionary<int, VisualConsolidatedAmounts>>
            visualConsolidatedAmountsByIngredientIdByNodeId
    )
    {
        // Visual amounts per tree node of this main formula, cast to the interface that the merge
        // delegates accept.
        Dictionary<int, IVisualAmountsMainForNode> visualAmountsMainByNodeId =
            formulaRelatedData
                .VisualAmountsMainByMainFormulaTypedId.GetValueForKey(
                    mainFormula.Model.TypedId
                )
                .ToDictionary(
                    x => x.Key,
                    x => (IVisualAmountsMainForNode)x.Value
                );

        // First loop: walk up the tree and build the visual composition data
        visualConsolidatedAmountsByIngredientIdByNodeId =
            GetVisualConsolidatedAmountsByIngredientIdByNodeId(
                mainFormula,
                visualAmountsMainByNodeId,
                formulaRelatedData,
                formulasByTypedId
            );

        // The same tree is read again here so the second pass can walk it top-down over the
        // amounts the first pass produced.
        MaterialTree mainFormulaTree =
            formulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(
                mainFormula.Model.TypedId
            );

        // Second loop: walk the tree again and build the consolidated composition rows
        List<RecipeMultiblendConsolidatedMaterialCompositionRow> consolidatedComposition =
            BuildConsolidatedCompositionRowsForFormulaWithNodeId(
                entity,
                mainFormula,
                0,
                mainFormulaTree,
                multiblendFormulaCache,
                formulaRelatedData,
                formulasByTypedId,
                visualConsolidatedAmountsByIngredientIdByNodeId
            );

        return consolidatedComposition;
    }

    public List<RecipeMultiblendConsolidatedMaterialCompositionRow> BuildConsolidatedCompositionRowsForFormulaWithNodeId(
        RecipeMultiblend entity,
        FormulaData formula,
        int formulaNodeId,
        MaterialTree mainFormulaTree,
        FormulaCache multiblendFormulaCache,
        RecipeMultiblendDimensionFormulaRelatedData formulaRelatedData,
        IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId,
        Dictionary<int, Dictionary<int, VisualConsolidatedAmounts>>
            visualConsolidatedAmountsByIngredientIdByNodeId
    )
    {
        // Selects the composition that the first pass stored for this node; for node 0 these are
        // the root totals.
        Dictionary<int, VisualConsolidatedAmounts> visualConsolidatedAmountsByIngredientId =
            visualConsolidatedAmountsByIngredientIdByNodeId.GetValueForKey(formulaNodeId);

        // With no customer (id 0 or below) the overlay map stays null, and rows are then built
        // without an overlay description.
        Dictionary<int, IngredientCustomerOverlay> customerOverlayByIngredientId =
            entity.CustomerId > 0
                ? multiblendFormulaCache.CustomerOverlayByCustomerId.GetValueForKey(
                    entity.CustomerId
                )
                : null;

        // Node 0 takes every node except the root; any other id limits the rows to the nodes of
        // that included formula.
        var treeNodes =
            formulaNodeId == 0
                ? mainFormulaTree.TreeNodesWithoutRoot
                : mainFormulaTree.GetTreeNodesForInclude(formulaNodeId);


        var consolidatedCompositionRows = BuildConsolidatedCompositionRows(
             formula,
             formulaNodeId,
             mainFormulaTree,
             treeNodes,
             visualConsolidatedAmountsByIngredientId,
             formulaRelatedData,
             formulasByTypedId,
             customerOverlayByIngredientId);

        return consolidatedCompositionRows;
    }


    #region CVA.Amounts

    private Dictionary<int, Dictionary<int, VisualConsolidatedAmounts>>
        GetVisualConsolidatedAmountsByIngredientIdByNodeId(
            FormulaData mainFormula,
            Dictionary<int, IVisualAmountsMainForNode> visualAmountsMainByNodeId,
            RecipeMultiblendDimensionFormulaRelatedData formulaRelatedData,
            IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId
        )
    {
        // Passes the full three-amount Merge overload; the solution path in
        // GetVisualConsolidatedAmountsByIngredientId passes MergeSolution instead.
        return GetVisualConsolidatedAmountsByIngredientIdByNodeId(
            mainFormula,
            formulaRelatedData,
            visualAmountsMainByNodeId,
            formulasByTypedId,
            Merge
        );
    }

    private Dictionary<int, Dictionary<int, VisualConsolidatedAmounts>>
        GetVisualConsolidatedAmountsByIngredientIdByNodeId(
            FormulaData mainFormula,
            RecipeMultiblendDimensionFormulaRelatedData formulaRelatedData,
            Dictionary<int, IVisualAmountsMainForNode> visualAmountsMainByNodeId,
            IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId,
            Action<int, IVisualAmountsMainForNode, Dictionary<int, VisualConsolidatedAmounts>>
                mergeIngredientAmounts
        )
    {
        // With this permission, blocked recipe bases are merged into their parent like any other
        // recipe base instead of being cleared.
        bool ignoreNoMultiblend = _businessServices.Context.Permissions.HasFunctionPermission(
            Bestmix.Domain.DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe
        );

        var visualConsolidatedAmountsByIngredientIdByNodeId =
            new Dictionary<int, Dictionary<int, VisualConsolidatedAmounts>>();

        MaterialTree mainFormulaTree =
            formulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(
                mainFormula.Model.TypedId
            );

        // Starts at a value no real parent id takes, so the first node always selects a dictionary
        // before anything is merged into it.
        int previousParentNodeId = int.MinValue;
        Dictionary<int, VisualConsolidatedAmounts> currentFormulaComposition = null;

        foreach (
            NorrorelTreeNode treeNode in mainFormulaTree.TreeNodesWithoutRootReversed /*We reverse order to ensure the data of the children is handled before their 'RecipeBase' formula*/
        )
        {
            // The typed id decides the branch below: ingredients are summed, recipe bases are
            // folded into the parent, and any other domain type throws.
            NorrorelTypedId typedId = mainFormulaTree.GetTypedIdForNodeId(treeNode.NodeId);

            //Only add a new dictionary when the parent changes.  we also assume this is BFS
            if (treeNode.ParentNodeId != previousParentNodeId)
            {
                previousParentNodeId = treeNode.ParentNodeId;
                // Holds the running totals for the parent of the nodes now being visited; sibling
                // ingredients of the same id add into one entry.
                currentFormulaComposition =
                    visualConsolidatedAmountsByIngredientIdByNodeId.GetOrAddValueForKey(
                        treeNode.ParentNodeId,
                        () => new Dictionary<int, VisualConsolidatedAmounts>()
                    );
            }

            if (typedId.IsIngredient())
            {
                visualAmountsMainByNodeId.TryGetValue(
                    treeNode.NodeId,
                    out IVisualAmountsMainForNode amountsMain
                );
                // Example: two nodes of ingredient 5 under one parent with absolute 10 and 15
                // leave that parent's entry for 5 at 25.
                mergeIngredientAmounts(typedId.Id, amountsMain, currentFormulaComposition);
            }
            else if (typedId.IsRecipeBase())
            {
                // The recipe base's formula is looked up only to read its BlockedRecipe flag.
                FormulaData recipeBaseFormula = FormulaDataMaterialTreeHelper.GetFormulaForNodeId(
                    treeNode.NodeId,
                    mainFormulaTree,
                    formulasByTypedId
                );

                //merge the composition of the recipe base into the current dictionary, unless the recipe base is blocked, then it is not propagated to the parent node.
                Dictionary<int, VisualConsolidatedAmounts> recipeBaseFormulaComposition =
                    visualConsolidatedAmountsByIngredientIdByNodeId.GetOrAddValueForKey(
                        treeNode.NodeId,
                        () => new Dictionary<int, VisualConsolidatedAmounts>()
                    );
                if (recipeBaseFormula.BlockedRecipe && !ignoreNoMultiblend)
                {
                    // Clearing drops the totals its children added, so the recipe base passes
                    // nothing upward and keeps an empty composition of its own.
                    recipeBaseFormulaComposition.Clear();
                }
                else
                {
                    // Because the order is reversed, the children were all visited before this
                    // node, so its totals are complete when they are added to the parent. Example:
                    // root ingredient A at 40 and recipe base R holding A at 20 and B at 40 give R
                    // {A:20, B:40} and root {A:60, B:40}.
                    Merge(recipeBaseFormulaComposition, currentFormulaComposition);
                    // Percentages of a recipe base are relative to its own totals; with the
                    // example above and a display factor of 100, R gets A 33.3 and B 66.7.
                    CalculatePercentages(mainFormula, recipeBaseFormulaComposition);
                }
            }
            else
            {
                throw new NotImplementedException($"BestmixDomainType {typedId.DomainTypeName}");
            }
        }

        //add an empty formulaConsolidatedData for the root formula
        if (visualConsolidatedAmountsByIngredientIdByNodeId.Count == 0)
        {
            //this is assigned in the loop above when there has been an iteration, but should also be assigned if the loop had no iterations
            visualConsolidatedAmountsByIngredientIdByNodeId.Add(0, []);
        }

        // The null fallback only guards the lookup; percentages computed on that fresh dictionary
        // would not be stored anywhere.
        Dictionary<int, VisualConsolidatedAmounts> mainFormulaComposition =
            visualConsolidatedAmountsByIngredientIdByNodeId.GetValueForKey(0) ?? [];
        // Root percentages come from the root's own sums, so in the example with a factor of 100
        // they are A 60 and B 40.
        CalculatePercentages(mainFormula, mainFormulaComposition);

        return visualConsolidatedAmountsByIngredientIdByNodeId;
    }

    private static void Merge(
        int ingredientId,
        IVisualAmountsMainForNode visualAmountsMain,
        Dictionary<int, VisualConsolidatedAmounts> parentConsolidatedData
        /*aggregation we build up parent-level totals.*/
    )
    {
        VisualConsolidatedAmounts currentVisualConsolidatedAmounts =
            parentConsolidatedData.GetOrAddValueForKey(
                ingredientId,
                () => new VisualConsolidatedAmounts(0, 0, 0)
            );

        // Reads the concrete node data type, since this overload sums all three amounts: absolute,
        // dry matter and reference.
        var visualAmountsMainNodeData = (VisualAmountsMainNodeData)visualAmountsMain;

        // A null amount adds nothing, so a node with only an absolute value leaves the DM and Ref
        // totals unchanged.
        if (visualAmountsMainNodeData.VisualAmountAbsoluteMain.HasValue)
        {
            currentVisualConsolidatedAmounts.VisualAmountAbsolute +=
                visualAmountsMainNodeData.VisualAmountAbsoluteMain.Value;
        }
        if (visualAmountsMainNodeData.VisualAmountAbsoluteDMMain.HasValue)
        {
            currentVisualConsolidatedAmounts.VisualAmountAbsoluteDM +=
                visualAmountsMainNodeData.VisualAmountAbsoluteDMMain.Value;
        }

        if (visualAmountsMainNodeData.VisualAmountAbsoluteRefMain.HasValue)
        {
            currentVisualConsolidatedAmounts.VisualAmountAbsoluteRef +=
                visualAmountsMainNodeData.VisualAmountAbsoluteRefMain.Value;
        }

        // Writing the local back makes the sums land in the dictionary even if
        // VisualConsolidatedAmounts is a value type, where the local would be a copy.
        parentConsolidatedData[ingredientId] = currentVisualConsolidatedAmounts;
    }

    private static void Merge(
        Dictionary<int, VisualConsolidatedAmounts> formulaConsolidatedData,
        Dictionary<int, VisualConsolidatedAmounts> parentConsolidatedData
    /*aggregation we build up parent-level totals.  It is Merge since it has a specific direction.  */
    )
    {
        //build up an aggregation of the current level.
        foreach (var pair in formulaConsolidatedData)
        {
            int ingredientId = pair.Key;
            var compositionData = pair.Value;

            // Summing into an existing entry keeps one entry per ingredient when the parent and a
            // recipe base both hold it.
            if (parentConsolidatedData.TryGetValue(ingredientId, out var accumulated))
            {
                accumulated.VisualAmountAbsolute += compositionData.VisualAmountAbsolute;
                accumulated.VisualAmountAbsoluteDM += compositionData.VisualAmountAbsoluteDM;
                accumulated.VisualAmountAbsoluteRef += compositionData.VisualAmountAbsoluteRef;

                parentConsolidatedData[ingredientId] = accumulated;
            }
            else
            {
                // An ingredient new to the parent takes the recipe base's amounts as they are,
                // percentages included, until CalculatePercentages overwrites them.
                parentConsolidatedData[ingredientId] = compositionData;
            }
        }
    }

    private static void CalculatePercentages(
        FormulaData mainFormula,
        Dictionary<int, VisualConsolidatedAmounts> formulaConsolidatedData
    )
    {
        // Each share is multiplied by this display factor, so a factor of 100 turns a 0.3 share
        // into 30.
        double multiplyingFactor =
            FormulaDataVisualValuesHelper.ApplyCompositionDisplayFactor(mainFormula);

        List<VisualConsolidatedAmounts> values =
            formulaConsolidatedData.Values.ToList();

        // The three sums are taken independently, so each kind of percentage is relative to its
        // own total only.
        double sumOfAbsolute = values.Sum(x => x.VisualAmountAbsolute);
        double sumOfAbsoluteDM = values.Sum(x => x.VisualAmountAbsoluteDM);
        double sumOfAbsoluteRef = values.Sum(x => x.VisualAmountAbsoluteRef);

        // Iterates a copy of the keys, so the writes in the loop do not change the collection
        // being enumerated.
        foreach (var group in formulaConsolidatedData.Keys.ToList())
        {
            var consolidatedAmounts = formulaConsolidatedData[group];

            // A zero total leaves that percentage as it was, which avoids dividing by zero; on the
            // solution path the DM and Ref totals are always zero.
            if (sumOfAbsolute != 0)
            {
                consolidatedAmounts.VisualAmountPercentage =
                    ((consolidatedAmounts.VisualAmountAbsolute / sumOfAbsolute) * multiplyingFactor);
            }

            if (sumOfAbsoluteDM != 0)
            {
                consolidatedAmounts.VisualAmountPercentageDM =
                    ((consolidatedAmounts.VisualAmountAbsoluteDM / sumOfAbsoluteDM) * multiplyingFactor);
            }

            if (sumOfAbsoluteRef != 0)
            {
                consolidatedAmounts.VisualAmountPercentageRef =
                    ((consolidatedAmounts.VisualAmountAbsoluteRef / sumOfAbsoluteRef) * multiplyingFactor);
            }


            formulaConsolidatedData[group] = consolidatedAmounts;
        }
    }
    #endregion

    #region Consolidated
    private List<RecipeMultiblendConsolidatedMaterialCompositionRow>
        BuildConsolidatedCompositionRows(
            FormulaData formula,
            int formulaNodeId,
            MaterialTree mainFormulaTree,
            IEnumerable<NorrorelTreeNode> treeNodes,
            Dictionary<int, VisualConsolidatedAmounts> visualConsolidatedAmountsByIngredientId,
            RecipeMultiblendDimensionFormulaRelatedData formulaRelatedData,
            IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId,
            Dictionary<int, IngredientCustomerOverlay> customerOverlayByIngredientId
        )
    {
        // Rows come out in the order in which each ingredient is first met in the top-down walk.
        var consolidatedComposition = new List<RecipeMultiblendConsolidatedMaterialCompositionRow>();

        // Keyed by domain key so each row can claim its constraint; ToDictionary throws if two
        // constraints share a domain key.
        var consolidatedMaterialConstraintsByDomainKey = formula.ConsolidatedMaterialConstraints.ToDictionary(
                x => x.DomainKey,
                x => x);

        // An ingredient that appears under several nodes gets a single row, because Add returns
        // false for repeat ids.
        var consolidatedIngredientIds = new HashSet<int>();
        int previousParentNodeId = formulaNodeId;

        // Blocked recipe bases do not pass their ingredients upward in the first pass, so their
        // subtrees are skipped here as well.
        bool ignoreNoMultiblend = _businessServices.Context.Permissions.HasFunctionPermission(
            Bestmix.Domain.DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe
        );
        // A node's parent is always visited before the node itself, so adding each blocked node
        // here makes every deeper node of that subtree skip as well.
        var blockedNodeIds = new HashSet<int>();

        foreach (
            NorrorelTreeNode treeNode in treeNodes
        )
        {
            NorrorelTypedId typedId = mainFormulaTree.GetTypedIdForNodeId(treeNode.NodeId);

            //Keep track of the parent when we go down one level.  we also assume this is BFS
            if (treeNode.ParentNodeId != previousParentNodeId)
            {
                previousParentNodeId = treeNode.ParentNodeId;
            }


            // This mirrors the clearing in the first pass: ingredients found only under a blocked
            // recipe base are absent from the totals, so skipping them avoids the
            // KeyNotFoundException below.
            if (blockedNodeIds.Contains(treeNode.ParentNodeId)
                || (typedId.IsRecipeBase() && !ignoreNoMultiblend
                    && FormulaDataMaterialTreeHelper.GetFormulaForNodeId(treeNode.NodeId, mainFormulaTree, formulasByTypedId).BlockedRecipe))
            {
                blockedNodeIds.Add(treeNode.NodeId);
                continue;
            }

            if (typedId.IsIngredient() && consolidatedIngredientIds.Add(typedId.Id))
            {
                // A missing cache entry stops the whole consolidation with an exception rather
                // than leaving out a row.
                var ingredient =
                    _businessServices.ListObjectCache.Get<ListIngredient>(typedId.Id) ??
                        throw new InvalidOperationException("No matching ingredient to consolidate");

                if (!visualConsolidatedAmountsByIngredientId.TryGetValue(typedId.Id, out var visualConsolidatedAmounts))
                {
                    // Every ingredient reached outside a blocked subtree must have totals from the
                    // first pass; a gap means the two passes walked different nodes.
                    throw new KeyNotFoundException($"{nameof(VisualConsolidatedAmounts)} for ingredient with id {typedId.Id}");
                }

                var consolidatedCompositionRow = CreateConsolidatedCompositionRow(
                    ingredient,
                    visualConsolidatedAmounts,
                    consolidatedMaterialConstraintsByDomainKey,
                    customerOverlayByIngredientId,
                    isConsolidatedConcentrate: false,
                    formula.IsProduct);

                consolidatedComposition.Add(consolidatedCompositionRow);
            }
        }


        // CreateConsolidatedCompositionRow removes every constraint a row uses, so what is left
        // belongs to ingredients with no row and is removed from the formula here.
        formula.ConsolidatedMaterialConstraints.RemoveRange(consolidatedMaterialConstraintsByDomainKey.Values);

        return consolidatedComposition;
    }

    private static RecipeMultiblendConsolidatedMaterialCompositionRow
        CreateConsolidatedCompositionRow(
        ListIngredient ingredient,
        VisualConsolidatedAmounts visualConsolidatedAmounts,
        Dictionary<string/* domainKey*/, ConsolidatedMaterialConstraint> consolidatedMaterialConstraintsByDomainKey,
        Dictionary<int, IngredientCustomerOverlay> customerOverlayByIngredientId,
        bool isConsolidatedConcentrate,
        bool isMainFormulaProductionType)
    {
        // The lookup key is always built with the Ingredient type name and as a non-concentrate,
        // whatever the row's own concentrate flag is.
        var domainKey = new ConsolidatedMaterialConstraint(
            BestmixDomainType.Ingredient.Name,
            ingredient.Id,
            isConcentrate: false).DomainKey;

        ConsolidatedMaterialConstraint consolidatedMaterialConstraint;
        if (consolidatedMaterialConstraintsByDomainKey.TryGetValue(domainKey, out consolidatedMaterialConstraint))
        {
            // Removing the entry marks the constraint as claimed, so it is kept on the formula
            // when the leftover constraints are removed.
            consolidatedMaterialConstraintsByDomainKey.Remove(domainKey);
        }
        else
        {
            // A newly made constraint uses the ingredient's material type name and the AmountMain
            // constraint type.
            consolidatedMaterialConstraint = new ConsolidatedMaterialConstraint(
                    ingredient.MaterialTypeName,
                    ingredient.Id,
                    isConsolidatedConcentrate)
            {
                ConstraintTypeName = BestmixFormulaConsolidatedMaterialConstraintType.AmountMain.Name,
            };
        }
        // Stays null when there is no customer or no overlay for this ingredient; otherwise the
        // overlay description goes onto the row.
        string? optionalFormulaDescription =
            customerOverlayByIngredientId
                ?.GetValueForKey(ingredient.Id)
                ?.OverlayDescription;

        return new RecipeMultiblendConsolidatedMaterialCompositionRow(ingredient, isMainFormulaProductionType)
                .SetVisualValuesWithConstraint(consolidatedMaterialConstraint,visualConsolidatedAmounts, optionalFormulaDescription);
    }
    #endregion

    /// <summary>
    /// Runs the first pass over solution data instead of the stored visual amounts and returns only
    /// the root totals, so recipe base totals are not exposed.
    /// </summary>
    internal Dictionary<int, VisualConsolidatedAmounts> GetVisualConsolidatedAmountsByIngredientId<T>(
            FormulaData mainFormula,
            RecipeMultiblendDimensionFormulaRelatedData formulaRelatedData,
            Dictionary<int, T> compositionDataByNodeId,
            IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId)
            where T : IVisualAmountsMainForNode
        {
            // Copies into a dictionary of the interface type, because the shared first pass takes
            // exactly that type.
            var compositionDataIVisualAmountsMainForNode = compositionDataByNodeId.ToDictionary(
                x => x.Key,
                x => (IVisualAmountsMainForNode)x.Value);

            var visualConsolidatedAmountsByIngredientIdByNodeId =
                GetVisualConsolidatedAmountsByIngredientIdByNodeId(
                    mainFormula,
                    formulaRelatedData,
                    compositionDataIVisualAmountsMainForNode,
                    formulasByTypedId,
                    MergeSolution);

            return visualConsolidatedAmountsByIngredientIdByNodeId.GetValueForKey(0);
        }

    private static void MergeSolution(
        int ingredientId,
        IVisualAmountsMainForNode visualAmountsMain,
        Dictionary<int, VisualConsolidatedAmounts> parentConsolidatedData
        /*aggregation we build up parent-level totals.*/)
    {
        // Accepts a node without data: the entry is still created, at zero, so the ingredient has
        // totals for the second pass.
        VisualConsolidatedAmounts currentVisualConsolidatedAmounts = parentConsolidatedData.GetOrAddValueForKey(
            ingredientId,
            () => new VisualConsolidatedAmounts(0, 0, 0));

        if (visualAmountsMain != null)
        {
            // Only the absolute amount is summed here, so DM and Ref stay at zero and their
            // percentages are not set.
            if (visualAmountsMain.VisualAmountAbsoluteMain.HasValue)
            {
                currentVisualConsolidatedAmounts.VisualAmountAbsolute +=
                    visualAmountsMain.VisualAmountAbsoluteMain.Value;
            }
        }

        parentConsolidatedData[ingredientId] = currentVisualConsolidatedAmounts;
    }

    #region HasInternalConstraints
    /// <summary>
    /// Marks rows whose ingredient is a numerator of an internal material constraint that has a
    /// constraint defined.
    /// </summary>
    public void ConsolidateCompositionWithHasInternalConstraints(
        FormulaData formula,
        List<RecipeMultiblendConsolidatedMaterialCompositionRow> consolidatedComposition)
    {
        // Only numerator domain keys are collected, so an ingredient used only in a denominator is
        // not flagged.
        var domainKeys = new HashSet<string>(formula.InternalMaterialConstraints
                .Where(x => x.HasConstraintDefined)
                .SelectMany(x => x.Constraints.NumeratorConstraints, (x, y) => y.DomainKey));

        // The compound OR keeps a flag that is already true, so this call can only set flags,
        // never clear them.
        consolidatedComposition.ForEach(x => x.HasExtraConstraint |= domainKeys.Contains(x.DomainKey));
    }
    #endregion
}
