/*
 * Calculates a main formula's analysis from the ingredients it holds once the recipes it includes
 * are opened up. CalculateAnalysis looks up the material tree of the main formula and has
 * UnmixComposition expand each included recipe into its own lines. The expansion recurses,
 * carrying a factor, an evaporation factor, an overlay price, a concentrate flag and the
 * first-level recipe line down each branch. Recipe lines that are not expanded stay in the result,
 * and their analyses are gathered and passed to the composition calculator with the ingredient
 * analyses. GetMainWithIncludes lists the main formula and the recipe formulas found in its tree.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Nodes;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Helpers.Multiblend;

public sealed partial class FormulaDataHelper
{
    /// <summary>
    /// The main formula followed by each distinct recipe-based formula of its material tree.
    /// </summary>
    private static List<FormulaData> GetMainWithIncludes(FormulaData mainFormula, MaterialTree materialTree, IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId)
    {
        // The main formula is always first. Included formulas follow in tree order, each typed id
        // once; ids missing from the dictionary and a repeat of the main formula are dropped.
        var formulas = new List<FormulaData> { mainFormula };
        formulas.AddRange(materialTree.TreeNodesWithoutRoot
            .Select(treeNode => materialTree.GetTypedIdForNodeId(treeNode.NodeId))
            .Where(materialTypedId => materialTypedId.IsRecipeBase())
            .Distinct()
            .Select(formulaTypedId => formulasByTypedId.GetValueForKey(formulaTypedId))
            .Where(formula => formula != null && formula != mainFormula));
        return formulas;
    }

    /// <summary>
    /// Unmixes the main formula down its material tree: an included recipe is replaced by its own
    /// composition, scaled by the amount it takes in its parent, as FormulaHelper.UnmixComposition
    /// does for formulas. The factor, evaporation factor and overlay price used for each recipe node
    /// come back by node id (0 is the main formula).
    /// </summary>
    private List<CompositionValueWithCustomerSite> UnmixComposition(FormulaData mainFormula, MaterialTree tree, IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId,
        bool alsoRejected, IEnumerable<CompositionValue> composition, out Dictionary<int, UnmixNodeData> unmixNodeDataByNodeId)
    {
        // This overload expands every sub-formula that passes the other checks, because its
        // predicate always returns true.
        return UnmixComposition(mainFormula, tree, formulasByTypedId, alsoRejected, composition, _ => true, out unmixNodeDataByNodeId);
    }

    private List<CompositionValueWithCustomerSite> UnmixComposition(FormulaData mainFormula, MaterialTree tree, IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId,
        bool alsoRejected, IEnumerable<CompositionValue> composition, Func<FormulaData, bool> unmixSubFormula, out Dictionary<int, UnmixNodeData> unmixNodeDataByNodeId)
    {
        // A new dictionary is made on each call; node 0 holds the main formula's data.
        unmixNodeDataByNodeId = new Dictionary<int, UnmixNodeData>();
        var unmixedComposition = new List<CompositionValueWithCustomerSite>();
        // The walk starts at node 0 with factor 1, evaporation 1, not concentrate, and no main id,
        // material type name or overlay price. A null composition falls back to the main formula's
        // own composition.
        UnmixCompositionRecursive(tree, formulasByTypedId, alsoRejected, unmixSubFormula, 0, mainFormula, composition ?? mainFormula.Composition,
            unmixedComposition, unmixNodeDataByNodeId, 1d, null, null, null, false, 1d, new FormulaHelper(_businessServices));
        return unmixedComposition;
    }

    private static void UnmixCompositionRecursive(MaterialTree tree, IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId, bool alsoRejected,
        Func<FormulaData, bool> unmixSubFormula, int formulaNodeId, FormulaData formula, IEnumerable<CompositionValue> composition,
        List<CompositionValueWithCustomerSite> unmixedComposition, Dictionary<int, UnmixNodeData> unmixNodeDataByNodeId, double? factor, int? mainId,
        string mainMaterialTypeName, double? overlayPrice, bool isConcentrate, double evaporationFactor, FormulaHelper formulaHelper)
    {
        // Evaporation compounds down the tree, and the nearest overlay price wins.
        evaporationFactor *= formula.EvaporationFactor;
        overlayPrice ??= formula.OverlayPrice;
        // The node's data is recorded before its lines are visited, so it holds the factor as it
        // arrived, with this node's evaporation and overlay price already folded in.
        unmixNodeDataByNodeId[formulaNodeId] = new UnmixNodeData(factor, evaporationFactor, overlayPrice);
        var enzymeModels = formula.MaterialConstraints.Where(x => x.EnzymeModel != null).ToDictionary(x => x.DomainKey, x => x.EnzymeModel);

        foreach (var compositionValue in composition)
        {
            if (compositionValue.IsRecipeBase)
            {
                // A recipe line with no amount or a zero amount is skipped unless alsoRejected is
                // set. If it is kept and expanded, its children get a factor of 0, or null when
                // the amount is null.
                if (!alsoRejected && compositionValue.AmountAbsolute is null or 0)
                {
                    continue;
                }

                var subFormula = formulasByTypedId.GetValueForKey(compositionValue.MaterialTypedId);
                // With no tree, nodeIds is null and the line is kept as it stands. Otherwise the
                // first child node of the current node with the same typed id is used.
                var nodeIds = tree?.GetChildNodeIdsForParent(formulaNodeId).Where(nodeId => tree.GetTypedIdForNodeId(nodeId) == compositionValue.MaterialTypedId).ToList();
                // A line is expanded only if the sub-formula is known, it has a node, it has no
                // manual analysis and the predicate allows it; otherwise it falls through and is
                // added unexpanded.
                if (subFormula != null && nodeIds is { Count: > 0 } && !subFormula.AllowManualAnalysis && unmixSubFormula(subFormula))
                {
                    var divider = 1d;
                    if (subFormula.IsConcentrate || subFormula.HasAbsoluteComposition)
                    {
                        // Absolute amounts are rescaled by the sub-recipe's total, corrected for its
                        // evaporation; a total of 0 falls back to 1.
                        divider = subFormula.Composition.Sum(x => x.AmountAbsolute ?? 0) / subFormula.EvaporationFactor;
                        // Example: sub-recipe amounts 40 and 60 with evaporation 0.8 give a
                        // divider of 100 / 0.8 = 125. A line of 10 under factor 1 then passes a
                        // factor of 10 / 125 = 0.08 to its children.
                        if (divider == 0d)
                        {
                            divider = 1;
                        }
                    }

                    // The main id and material type name are those of the first-level recipe line.
                    // Once any ancestor is a concentrate the flag stays set, and the resolved
                    // overlay price is passed down so the nearest one wins.
                    UnmixCompositionRecursive(tree, formulasByTypedId, alsoRejected, unmixSubFormula, nodeIds[0], subFormula, subFormula.Composition, unmixedComposition,
                        unmixNodeDataByNodeId, factor * compositionValue.AmountAbsolute / divider, mainId ?? compositionValue.Id,
                        mainMaterialTypeName ?? compositionValue.MaterialTypeName, overlayPrice, isConcentrate || subFormula.IsConcentrate, evaporationFactor, formulaHelper);
                    // The expanded recipe line itself is not added; only its lines are.
                    continue;
                }
            }

            // Each leaf, or recipe line left unexpanded, is mapped with the accumulated factor and
            // the typed id, customer and site of the formula it sits in.
            unmixedComposition.Add(formulaHelper.MapToCompositionValueWithCustomerSite(compositionValue, formula.Model.TypedId, factor, isConcentrate, mainId,
                mainMaterialTypeName, evaporationFactor, formula.CustomerId, formula.SiteId, enzymeModels.GetValueForKey(compositionValue.DomainKey), overlayPrice));
        }
    }

    /// <summary>
    /// Calculates the analysis of one main formula from its unmixed composition. Included formulas
    /// that keep their own analysis (manual analysis, or products when useHistoricalAnalysis is set)
    /// are not unmixed: their analysis is taken as it stands.
    /// </summary>
    private async Task CalculateAnalysis(RecipeMultiblend recipeMultiblend, FormulaData mainFormula, bool useHistoricalAnalysis,
        IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId, RecipeMultiblendFormulaRelatedData globalFormulaRelatedData,
        RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData, Dictionary<int, INutrient> nutrientsById,
        CompositionAnalysisCalculator compositionCalculator)
    {
        // A manual analysis is kept as entered.
        if (mainFormula.AllowManualAnalysis)
        {
            return;
        }

        // When no tree is stored for the main formula, no recipe line is expanded.
        var tree = dimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainFormula.Model.TypedId);
        // Products that have a non-empty historical analysis are left unexpanded when
        // useHistoricalAnalysis is set.
        var composition = UnmixComposition(mainFormula, tree, formulasByTypedId, false, null,
            subFormula => !(useHistoricalAnalysis && subFormula.IsProduct && subFormula.Model.HistoricalAnalysis.IsNotNullOrEmpty()), out _);

        // Recipe lines left in the result supply their formula's analysis. DistinctBy is needed
        // because one formula can be reached along several branches.
        var formulaAnalysis = composition
            .Where(x => x.MaterialTypedId.IsRecipeBase())
            .Select(x => formulasByTypedId.GetValueForKey(x.MaterialTypedId))
            .Where(x => x != null)
            .DistinctBy(x => x.Model.TypedId)
            .ToDictionary(x => x.Model.TypedId, x => useHistoricalAnalysis && x.IsProduct ? x.Model.HistoricalAnalysis : x.Analysis);

        var ingredientAnalysisValues = await GetIngredientAnalysisFromComposition(recipeMultiblend, mainFormula, globalFormulaRelatedData, dimensionFormulaRelatedData, formulasByTypedId, nutrientsById);

        // The collection is created only when missing, so an existing one is kept.
        mainFormula.CalculatedAnalysis ??= new AnalysisValueCollection();
        await compositionCalculator.CalculateAnalysis(mainFormula, composition, globalFormulaRelatedData.MultiblendFormulaCache, mainFormula.IngredientOverlays,
            ingredientAnalysisValues, formulaAnalysis);
    }
}
