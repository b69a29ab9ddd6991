/*
 * Compares a source formula with one or more target formulas as material trees and passes the
 * differences, row by row, to callers. CreateDiffMaterialTree walks the source's composition tree.
 * Under the root and under each source sub-formula that can be paired with a target sub-formula,
 * it appends the target-only entries, pairing by typed id or through the product-master or
 * optional code mapping from CalculateSourceToTargetMapping. TrackParentFormulas and
 * TrackParentFormulasDeviation then walk that merged tree, keep parallel stacks of source and
 * target parent formulas, and hand each node's composition values and constraints to an addRow
 * callback. Swing constraints are computed from references and deviations through the shared
 * business services and cached per dimension. The unit converter field is built lazily by the two
 * Track methods, and ExtractDataFromParents depends on it having been built first.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Swing;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.Blobs.Swing.Deviations;
using Bestmix.Domain.Blobs.Swing.References;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Domain.Dtos.Formulas.Deviation;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Business.Helpers.Formulas;

public class CompareRecipeHelper
{
    private readonly IBestmixSharedBusinessServices _businessServices;

    /// <summary>
    /// Working data set read for the swing settings: whether swing is enabled, its type, what it is
    /// based on and the default swing period.
    /// </summary>
    private readonly WorkingDataSet _wds;

    private readonly FormulaCalculateCompositionAmountsHelper _formulaCalculateCompositionAmountsHelper;
    private readonly FormulaHelper _formulaHelper;

    /// <summary>
    /// Built on first use by TrackParentFormulas or TrackParentFormulasDeviation and reused
    /// afterwards; ExtractDataFromParents passes it into the factor calculation, so it stays null
    /// until one of those two methods has run.
    /// </summary>
    private UnitConverterComposition? _unitConverterComposition;

    /// <summary>
    /// Both helpers share the same business services, and the amounts helper is given this
    /// instance's FormulaHelper rather than creating its own.
    /// </summary>
    public CompareRecipeHelper(IBestmixSharedBusinessServices businessServices)
    {
        _businessServices = businessServices;
        _wds = _businessServices.WorkingDataSet;

        _formulaHelper = new FormulaHelper(_businessServices);
        _formulaCalculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(_businessServices, _formulaHelper);
    }

    /// <summary>
    /// Returns a tree built from the source main formula. Under the root, and under each source
    /// sub-formula that pairs with a target sub-formula, the target's unpaired composition entries
    /// are added as extra nodes. The out mapping lists, per source sub-formula typed id, the target
    /// typed ids it may pair with, and matchOnCode widens it with code matches. The tree is ordered
    /// once at the end.
    /// </summary>
    public MaterialTree CreateDiffMaterialTree(Formula sourceMainFormula, Formula targetMainFormula, out Dictionary<NorrorelTypedId, HashSet<NorrorelTypedId>> targetTypedIdsBySourceTypedId, bool matchOnCode = false)
    {
        // The later steps sort and rewrite these clones, not the formulas passed in.
        var sourceMainFormulaBase = sourceMainFormula.CloneWithoutRelatedData();
        var targetMainFormulaBase = targetMainFormula.CloneWithoutRelatedData();

        var relatedFormulasHelper = new RelatedFormulasHelper(_businessServices);
        relatedFormulasHelper.ChangeAllClonesToBase(sourceMainFormulaBase, sourceMainFormulaBase, true);
        relatedFormulasHelper.ChangeAllClonesToBase(targetMainFormulaBase, targetMainFormulaBase, true);

        // Sorting by ingoing weight fixes the node order of the trees built below and makes the
        // master match in TryGetFormulaWithSameMaster pick the heaviest untaken candidate first.
        RecursivelySortCompositionOnIngoingWeight(sourceMainFormulaBase);
        RecursivelySortCompositionOnIngoingWeight(targetMainFormulaBase);

        targetTypedIdsBySourceTypedId = CalculateSourceToTargetMapping(sourceMainFormulaBase, targetMainFormulaBase, matchOnCode);

        // Only sub-formulas with a positive Id are indexed; ToDictionary throws if two of them
        // share a typed id.
        var sourceIncludedFormulaById = sourceMainFormulaBase.IncludedSubFormulas
            .Where(x => x.Id > 0)
            .ToDictionary(x => x.GetTypedId());

        // The walk runs over diffTree while nodes are appended to belongsToMainTree, a second tree
        // built from the same formula, so the appends do not touch the tree being enumerated. Node
        // ids from diffTree are passed to belongsToMainTree, which relies on both trees giving the
        // same ids to the same nodes.
        var diffTree = FormulaMaterialTreeHelper.BuildTreeFromComposition(sourceMainFormulaBase);
        var targetIncludedFormulaById = targetMainFormulaBase.IncludedSubFormulas
            .Where(x => x.Id > 0)
            .ToDictionary(x => x.GetTypedId());

        // Source of the branches copied into the result when a target sub-formula has no source
        // counterpart.
        var targetTree = FormulaMaterialTreeHelper.BuildTreeFromComposition(targetMainFormulaBase);

        var belongsToMainTree = FormulaMaterialTreeHelper.BuildTreeFromComposition(sourceMainFormulaBase);
        // Walk state: parents is a stack of source parent node ids from the root down, formulas is
        // the matching stack of target formula typed ids, and formulaParentTrack is the target
        // formula paired with the current source parent, or null when some level has no pairing.
        // The formulas stack is shorter than parents whenever a level could not be paired.
        var formulaParentTrack = targetMainFormulaBase;
        var formulas = new List<NorrorelTypedId> { targetMainFormulaBase.GetTypedId() };
        var parents = new List<int> { 0 };

        var parentId = 0;
        var typedIdWithinParent = NorrorelTypedId.None;
        // Per source parent node, the target sub-formulas already paired with one of its children,
        // so two source siblings do not pair with the same target by master.
        var takenTargetTypedIdsByParentId = new Dictionary<int, List<NorrorelTypedId>>();
        // Ordering is suspended during the many appends and done once after the walk.
        belongsToMainTree.DisableOrderingOnUpdates();
        foreach (var sourceTreeNode in diffTree.TreeNodesWithoutRoot)
        {
            var sourceTypedId = diffTree.GetTypedIdForNodeId(sourceTreeNode.NodeId);
            var beginNewBranch = false;
            // Entered only when the current node has a different parent than the previous node.
            if (sourceTreeNode.ParentNodeId != parentId)
            {
                // Returning to a parent already on the stack pops every deeper level. Example:
                // parents [0, 4, 9] and new parent 4 give index 1 and numToRemove 1, leaving [0,
                // 4], and formulas is cut to at most two entries.
                var parentIndex = parents.IndexOf(sourceTreeNode.ParentNodeId);
                if (parentIndex != -1)
                {
                    var numToRemove = parents.Count - (parentIndex + 1);
                    parents.RemoveRange(parentIndex + 1, numToRemove);

                    // Math.Min keeps the removal within the formulas stack when it is shorter than
                    // parents because a level was not paired.
                    if (formulas.Count > parentIndex)
                    {
                        var maxRemoveCount = formulas.Count - parentIndex - 1;
                        formulas.RemoveRange(parentIndex + 1, Math.Min(numToRemove, maxRemoveCount));
                    }
                }
                else
                {
                    // An unseen parent is treated as the node visited just before, so the code
                    // expects each node's children to come directly after it in the walk.
                    parents.Add(sourceTreeNode.ParentNodeId);
                    beginNewBranch = true;
                }

                // Children of the root always pair with the target main formula.
                if (sourceTreeNode.ParentNodeId == 0)
                {
                    formulaParentTrack = targetMainFormulaBase;
                }
                else if (beginNewBranch && formulaParentTrack != null && typedIdWithinParent != NorrorelTypedId.None)
                {
                    var matchingTypedId = formulaParentTrack.Composition.Find(typedIdWithinParent)?.MaterialTypedId;
                    // The fallback runs only when the current child is itself a formula. If a
                    // child of the old parent was already paired, the last such pairing is reused,
                    // which is the previous node's own when it was paired in the step below;
                    // otherwise a master match is tried.
                    if (matchingTypedId == null && sourceTypedId.IsRecipeBase())
                    {
                        var takenTypedIds = takenTargetTypedIdsByParentId.GetOrAddValueForKey(parentId, () => new List<NorrorelTypedId>());
                        matchingTypedId = takenTypedIds.Any()
                            ? takenTypedIds.Last()
                            : TryGetFormulaWithSameMaster(
                                typedIdWithinParent,
                                targetTypedIdsBySourceTypedId,
                                formulaParentTrack.Composition.Where(x => x.IsRecipeBase),
                                takenTypedIds);
                    }

                    // A pairing moves tracking into that target sub-formula and pushes it. Without
                    // one, the tracked parent becomes null, so nothing target-only is added in
                    // this subtree until the walk climbs back to a paired level.
                    if (matchingTypedId != null)
                    {
                        formulaParentTrack = targetIncludedFormulaById.GetValueForKey(matchingTypedId);
                        formulas.Add(matchingTypedId);
                    }
                    else
                    {
                        formulaParentTrack = null;
                    }
                }
                else if (!beginNewBranch)
                {
                    // After a pop, SetPreviousParent restores the target formula on top of the
                    // formulas stack, or null when the two stacks differ in depth.
                    formulaParentTrack = SetPreviousParent(formulas, targetIncludedFormulaById, parents);
                }

                parentId = sourceTreeNode.ParentNodeId;
            }

            // Only formula nodes can receive target-only materials beneath them.
            if (sourceTypedId.IsRecipeBase())
            {
                Formula? beloningsToFormula = null;
                if (formulaParentTrack != null)
                {
                    // The same typed id anywhere among the target's sub-formulas counts as a
                    // pairing; only when there is none is a master match sought among the formula
                    // entries of the tracked target parent.
                    beloningsToFormula = targetIncludedFormulaById.GetValueForKey(sourceTypedId);
                    if (beloningsToFormula == null)
                    {
                        // Taken pairings are kept per source parent, and the one found here is
                        // recorded so later siblings and the descent step above can use it.
                        var takenTypedIds = takenTargetTypedIdsByParentId.GetOrAddValueForKey(sourceTreeNode.ParentNodeId, () => new List<NorrorelTypedId>());
                        var matchingTypedId = TryGetFormulaWithSameMaster(sourceTypedId, targetTypedIdsBySourceTypedId, formulaParentTrack.Composition.Where(x => x.IsRecipeBase), takenTypedIds);
                        if (matchingTypedId != null)
                        {
                            beloningsToFormula = targetIncludedFormulaById.GetValueForKey(matchingTypedId);
                            takenTypedIds.Add(matchingTypedId);
                        }
                    }
                }

                if (beloningsToFormula != null)
                {
                    var beloningsToSourceFormula = sourceIncludedFormulaById.GetValueForKey(sourceTypedId);
                    // Compares this source sub-formula's composition with its target counterpart
                    // and appends the target-only entries under this node.
                    AddTargetOnlyMaterialsToTreeNode(sourceTreeNode.NodeId, belongsToMainTree, beloningsToSourceFormula!, beloningsToFormula, targetTree, targetTypedIdsBySourceTypedId);
                }
            }

            // Remembered so that, if the next node is its child, the descent step knows which
            // formula is being entered.
            typedIdWithinParent = sourceTypedId;
        }

        // The main formulas are compared last, adding target-only entries directly under the root.
        AddTargetOnlyMaterialsToTreeNode(0, belongsToMainTree, sourceMainFormulaBase, targetMainFormulaBase, targetTree, targetTypedIdsBySourceTypedId);

        belongsToMainTree.EnableOrderingOnUpdates();
        belongsToMainTree.OrderTree();

        return belongsToMainTree;
    }

    /// <summary>
    /// Multi-target form: the source is compared with one target main formula per dimension id, and
    /// the target-only entries of every dimension are appended to one shared result tree. The out
    /// value holds a source-to-target mapping per dimension, keyed like the input.
    /// </summary>
    public MaterialTree CreateDiffMaterialTree(Formula sourceMainFormula, Dictionary<int, Formula> targetMainFormulaByDimensionId, out Dictionary<int, Dictionary<NorrorelTypedId, HashSet<NorrorelTypedId>>> targetTypedIdsBySourceTypedIdByDimensionId, bool matchOnCode = false)
    {
        var sourceMainFormulaBase = sourceMainFormula.CloneWithoutRelatedData();
        // Each target is cloned before being rewritten and sorted below.
        var targetFormulaByNumber = new Dictionary<int, Formula>();
        foreach (var targetFormulaByDimension in targetMainFormulaByDimensionId)
        {
            targetFormulaByNumber.Add(targetFormulaByDimension.Key, targetFormulaByDimension.Value.CloneWithoutRelatedData());
        }

        var relatedFormulasHelper = new RelatedFormulasHelper(_businessServices);
        relatedFormulasHelper.ChangeAllClonesToBase(sourceMainFormulaBase, sourceMainFormulaBase, true);

        RecursivelySortCompositionOnIngoingWeight(sourceMainFormulaBase);

        var sourceIncludedFormulaById = sourceMainFormulaBase.IncludedSubFormulas
            .Where(x => x.Id > 0)
            .ToDictionary(x => x.GetTypedId());

        var diffTree = FormulaMaterialTreeHelper.BuildTreeFromComposition(sourceMainFormulaBase);
        var belongsToMainTree = FormulaMaterialTreeHelper.BuildTreeFromComposition(sourceMainFormulaBase);

        // Per-dimension lookups, all keyed by the input's dimension ids and filled before any walk
        // starts.
        targetTypedIdsBySourceTypedIdByDimensionId = new Dictionary<int, Dictionary<NorrorelTypedId, HashSet<NorrorelTypedId>>>();
        var targetIncludedMainFormulaBaseByDimension = new Dictionary<int, Dictionary<NorrorelTypedId, RecipeBase>>();
        var targetTreeByDimension = new Dictionary<int, MaterialTree>();
        // Refers to the same dictionary as targetFormulaByNumber; it is only read here, to start
        // each dimension's walk at its target main formula.
        var formulaParentTrackByDimension = targetFormulaByNumber;
        var formulasByDimension = new Dictionary<int, List<NorrorelTypedId>>();
        foreach (var targetFormulaByDimension in targetFormulaByNumber)
        {
            // Each target gets the same preparation as the source, base conversion and then
            // sorting by ingoing weight, before its mapping is computed.
            relatedFormulasHelper.ChangeAllClonesToBase(targetFormulaByDimension.Value, targetFormulaByDimension.Value, true);

            RecursivelySortCompositionOnIngoingWeight(targetFormulaByDimension.Value);

            var targetTypedIdsBySourceTypedId = CalculateSourceToTargetMapping(sourceMainFormulaBase, targetFormulaByDimension.Value, matchOnCode);
            targetTypedIdsBySourceTypedIdByDimensionId.Add(targetFormulaByDimension.Key, targetTypedIdsBySourceTypedId);

            // ToDictionary throws if two positive-Id sub-formulas of this target share a typed id.
            var targetIncludedMainFormulaById = targetFormulaByDimension.Value.IncludedSubFormulas
                .Where(x => x.Id > 0)
                .ToDictionary(x => x.GetTypedId());

            targetIncludedMainFormulaBaseByDimension.Add(targetFormulaByDimension.Key, targetIncludedMainFormulaById);

            var targetTree = FormulaMaterialTreeHelper.BuildTreeFromComposition(targetFormulaByDimension.Value);
            targetTreeByDimension.Add(targetFormulaByDimension.Key, targetTree);
            // Each dimension's target formula stack starts with its main formula and is trimmed
            // and grown in place during that dimension's walk.
            formulasByDimension.Add(targetFormulaByDimension.Key, new List<NorrorelTypedId> { targetFormulaByDimension.Value.GetTypedId() });
        }

        belongsToMainTree.DisableOrderingOnUpdates();
        // The source tree is walked once per dimension with fresh stacks and taken lists, so
        // pairings made for one dimension do not carry into another. The steps of each walk mirror
        // the single-target overload.
        foreach (var dimensionTargetMainFormulaByDimensionPair in formulasByDimension)
        {
            var parents = new List<int> { 0 };
            var parentId = 0;

            var typedIdWithinParent = NorrorelTypedId.None;
            var formulaParentTrack = formulaParentTrackByDimension[dimensionTargetMainFormulaByDimensionPair.Key];
            var takenTargetTypedIdsByParentId = new Dictionary<int, List<NorrorelTypedId>>();
            foreach (var sourceTreeNode in diffTree.TreeNodesWithoutRoot)
            {
                var sourceTypedId = diffTree.GetTypedIdForNodeId(sourceTreeNode.NodeId);
                var beginNewBranch = false;
                if (sourceTreeNode.ParentNodeId != parentId)
                {
                    var parentIndex = parents.IndexOf(sourceTreeNode.ParentNodeId);
                    if (parentIndex != -1)
                    {
                        var numToRemove = parents.Count - (parentIndex + 1);
                        parents.RemoveRange(parentIndex + 1, numToRemove);

                        if (dimensionTargetMainFormulaByDimensionPair.Value.Count > parentIndex)
                        {
                            var maxRemoveCount = dimensionTargetMainFormulaByDimensionPair.Value.Count - parentIndex - 1;
                            // Trims the list stored in formulasByDimension itself, since the
                            // pair's value is that same list object.
                            dimensionTargetMainFormulaByDimensionPair.Value.RemoveRange(parentIndex + 1, Math.Min(numToRemove, maxRemoveCount));
                        }
                    }
                    else
                    {
                        parents.Add(sourceTreeNode.ParentNodeId);
                        beginNewBranch = true;
                    }

                    if (sourceTreeNode.ParentNodeId == 0)
                    {
                        formulaParentTrack = targetFormulaByNumber[dimensionTargetMainFormulaByDimensionPair.Key];
                    }
                    else if (beginNewBranch && formulaParentTrack != null && typedIdWithinParent != NorrorelTypedId.None)
                    {
                        var matchingTypedId = formulaParentTrack.Composition.Find(typedIdWithinParent)?.MaterialTypedId;
                        if (matchingTypedId == null && sourceTypedId.IsRecipeBase())
                        {
                            var takenTypedIds = takenTargetTypedIdsByParentId.GetOrAddValueForKey(parentId, () => new List<NorrorelTypedId>());
                            matchingTypedId = takenTypedIds.Any()
                                ? takenTypedIds.Last()
                                : TryGetFormulaWithSameMaster(
                                    typedIdWithinParent,
                                    targetTypedIdsBySourceTypedIdByDimensionId[dimensionTargetMainFormulaByDimensionPair.Key],
                                    formulaParentTrack.Composition.Where(x => x.IsRecipeBase),
                                    takenTypedIds);
                        }

                        if (matchingTypedId != null)
                        {
                            formulaParentTrack = targetIncludedMainFormulaBaseByDimension[dimensionTargetMainFormulaByDimensionPair.Key].GetValueForKey(matchingTypedId);
                            dimensionTargetMainFormulaByDimensionPair.Value.Add(matchingTypedId);
                        }
                        else
                        {
                            formulaParentTrack = null;
                        }
                    }
                    else if (!beginNewBranch)
                    {
                        formulaParentTrack = SetPreviousParent(dimensionTargetMainFormulaByDimensionPair.Value, targetIncludedMainFormulaBaseByDimension[dimensionTargetMainFormulaByDimensionPair.Key], parents);
                    }

                    parentId = sourceTreeNode.ParentNodeId;
                }

                if (sourceTypedId.IsRecipeBase())
                {
                    Formula? beloningsToFormula = null;
                    if (formulaParentTrack != null)
                    {
                        // Same pairing as in the single-target overload, but with this dimension's
                        // included formulas and mapping.
                        beloningsToFormula = targetIncludedMainFormulaBaseByDimension[dimensionTargetMainFormulaByDimensionPair.Key].GetValueForKey(sourceTypedId);
                        if (beloningsToFormula == null)
                        {
                            var takenTypedIds = takenTargetTypedIdsByParentId.GetOrAddValueForKey(sourceTreeNode.ParentNodeId, () => new List<NorrorelTypedId>());
                            var matchingTypedId = TryGetFormulaWithSameMaster(
                                sourceTypedId,
                                targetTypedIdsBySourceTypedIdByDimensionId[dimensionTargetMainFormulaByDimensionPair.Key],
                                formulaParentTrack.Composition.Where(x => x.IsRecipeBase),
                                takenTypedIds);

                            if (matchingTypedId != null)
                            {
                                beloningsToFormula = targetIncludedMainFormulaBaseByDimension[dimensionTargetMainFormulaByDimensionPair.Key].GetValueForKey(matchingTypedId);
                                takenTypedIds.Add(matchingTypedId);
                            }
                        }
                    }

                    if (beloningsToFormula != null)
                    {
                        var beloningsToSourceFormula = sourceIncludedFormulaById.GetValueForKey(sourceTypedId);
                        AddTargetOnlyMaterialsToTreeNode(sourceTreeNode.NodeId, belongsToMainTree, beloningsToSourceFormula!, beloningsToFormula, targetTreeByDimension[dimensionTargetMainFormulaByDimensionPair.Key], targetTypedIdsBySourceTypedIdByDimensionId[dimensionTargetMainFormulaByDimensionPair.Key]);
                    }
                }

                typedIdWithinParent = sourceTypedId;
            }

            // Root-level comparison for this dimension, appending into the tree shared by all
            // dimensions.
            AddTargetOnlyMaterialsToTreeNode(0, belongsToMainTree, sourceMainFormulaBase, targetFormulaByNumber[dimensionTargetMainFormulaByDimensionPair.Key], targetTreeByDimension[dimensionTargetMainFormulaByDimensionPair.Key], targetTypedIdsBySourceTypedIdByDimensionId[dimensionTargetMainFormulaByDimensionPair.Key]);
        }

        belongsToMainTree.EnableOrderingOnUpdates();
        belongsToMainTree.OrderTree();

        return belongsToMainTree;
    }

    /// <summary>
    /// Walks the merged tree from CreateDiffMaterialTree. For each node it resolves the composition
    /// value, material constraint, main material constraint and swing constraint in both the source
    /// formula from sharedState and targetFormula. It hands these to addRow together with the
    /// dimension id, typed id, parent node id, node and, for formula nodes, the paired target
    /// version. The mapping used is the one for the target's dimension.
    /// </summary>
    public async Task TrackParentFormulas(MaterialTree diffTree, CompareRecipeSharedState sharedState, Formula targetFormula, Dictionary<int, List<SwingMaterialConstraint>> swingMaterialConstrainsByDimensionId, Dictionary<int, Dictionary<NorrorelTypedId, HashSet<NorrorelTypedId>>> targetTypedIdsBySourceTypedIdByDimensionId,
        Action<int, NorrorelTypedId, int, NorrorelTreeNode, int?, CompositionValue, MaterialConstraint, MainMaterialConstraint, SwingMaterialConstraint, // Source Row Data
            CompositionValue, MaterialConstraint, MainMaterialConstraint, SwingMaterialConstraint> addRow) // Target Row Data
    {
        // Built once per helper instance; ExtractDataFromParents needs it.
        _unitConverterComposition ??= await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);
        var sourceParentFormula = sharedState.SourceFormula;
        var sourceParentFormulas = new List<NorrorelTypedId> { sharedState.SourceFormula.GetTypedId() };
        var sourceFormulasByTypedId = sharedState.SourceFormula.IncludedSubFormulas.ToDictionary(x => x.GetTypedId());
        // Converter for reference values out of base units, derived from the source main formula
        // and reused for every node.
        var sourceConvertReferenceValueFromBase = await _formulaCalculateCompositionAmountsHelper.ConvertReferenceValueFromBase(sourceParentFormula);

        var previousMaterialTypedId = NorrorelTypedId.None;
        var previousParentNodeId = 0;
        var parentNodeIds = new List<int> { 0 };

        var targetParentFormula = targetFormula;
        var targetParentFormulas = new List<NorrorelTypedId> { targetFormula.GetTypedId() };
        var targetFormulasByTypedId = targetFormula.IncludedSubFormulas.ToDictionary(x => x.GetTypedId());
        var targetConvertReferenceValueFromBase = await _formulaCalculateCompositionAmountsHelper.ConvertReferenceValueFromBase(targetParentFormula);

        // A target without a dimension uses 0, and that key must exist in the mapping dictionary
        // or the lookups below throw.
        var dimensionId = targetFormula.FormulaDimension != null ? targetFormula.FormulaDimension.DimensionId : 0;
        // Local and dropped after the call, unlike the caller's dictionary, which can carry target
        // constraints from one call to the next.
        var sourceSwingMaterialConstrainsByDimensionId = new Dictionary<int, List<SwingMaterialConstraint>>();
        var takenSourceTypedIdsByParentId = new Dictionary<int, List<NorrorelTypedId>>();
        var takenTargetTypedIdsByParentId = new Dictionary<int, List<NorrorelTypedId>>();
        // Source and target parent formulas are tracked in lockstep over one parent-node stack,
        // with the same push, pop and root rules as CreateDiffMaterialTree.
        foreach (var treeNode in diffTree.TreeNodesWithoutRoot)
        {
            var materialTypedId = diffTree.GetTypedIdForNodeId(treeNode.NodeId);
            var beginNewBranch = false;
            if (treeNode.ParentNodeId != previousParentNodeId)
            {
                var parentIndex = parentNodeIds.IndexOf(treeNode.ParentNodeId);

                if (parentIndex != -1)
                {
                    var numToRemove = parentNodeIds.Count - (parentIndex + 1);
                    parentNodeIds.RemoveRange(parentIndex + 1, numToRemove);

                    // Both formula stacks are cut at the same parent index; either may be shorter
                    // than the node stack where that side had no pairing.
                    if (sourceParentFormulas.Count > parentIndex)
                    {
                        var maxRemoveCount = sourceParentFormulas.Count - parentIndex - 1;
                        sourceParentFormulas.RemoveRange(parentIndex + 1, Math.Min(numToRemove, maxRemoveCount));
                    }

                    if (targetParentFormulas.Count > parentIndex)
                    {
                        var maxRemoveCount = targetParentFormulas.Count - parentIndex - 1;
                        targetParentFormulas.RemoveRange(parentIndex + 1, Math.Min(numToRemove, maxRemoveCount));
                    }
                }
                else
                {
                    parentNodeIds.Add(treeNode.ParentNodeId);
                    beginNewBranch = true;
                }

                if (treeNode.ParentNodeId == 0)
                {
                    sourceParentFormula = sharedState.SourceFormula;
                    targetParentFormula = targetFormula;
                }
                else if (beginNewBranch && previousMaterialTypedId != NorrorelTypedId.None)
                {
                    // Descending into the previous node: the taken lists of the level being left
                    // hold the pairing recorded for that node when it was processed, if it had
                    // one, and MoveIntoNewParent reuses the last entry.
                    var takenSourceTypedIds = takenSourceTypedIdsByParentId.GetOrAddValueForKey(previousParentNodeId, () => new List<NorrorelTypedId>());
                    var takenTargetTypedIds = takenTargetTypedIdsByParentId.GetOrAddValueForKey(previousParentNodeId, () => new List<NorrorelTypedId>());
                    // The source side also goes through MapMaterialTypedId with the same mapping;
                    // a node that came from the source finds itself there by typed id first.
                    sourceParentFormula = MoveIntoNewParent(sourceParentFormulas, sourceFormulasByTypedId, sourceParentFormula, previousMaterialTypedId, targetTypedIdsBySourceTypedIdByDimensionId[dimensionId], takenSourceTypedIds);
                    targetParentFormula = MoveIntoNewParent(targetParentFormulas, targetFormulasByTypedId, targetParentFormula, previousMaterialTypedId, targetTypedIdsBySourceTypedIdByDimensionId[dimensionId], takenTargetTypedIds);
                }
                else
                {
                    // After a pop, each side gets back the formula on top of its own stack, or
                    // null if that side's stack is shallower.
                    sourceParentFormula = SetPreviousParent(sourceParentFormulas, sourceFormulasByTypedId, parentNodeIds);
                    targetParentFormula = SetPreviousParent(targetParentFormulas, targetFormulasByTypedId, parentNodeIds);
                }

                previousParentNodeId = treeNode.ParentNodeId;
            }

            // Ingredients are looked up by their own typed id in each side's current parent; a
            // missing parent or entry leaves the values null.
            if (materialTypedId.IsIngredient())
            {
                var _ = _businessServices.ListObjectCache.Get<ListIngredient>(materialTypedId.Id);
                var sourceExtractDataFromParents = ExtractDataFromParents(materialTypedId, sourceParentFormula, sharedState.SourceFormula, treeNode, sourceConvertReferenceValueFromBase);
                var sourceCompositionValue = sourceExtractDataFromParents.CompositionValue;
                var sourceMaterialConstraint = sourceExtractDataFromParents.MaterialConstraint;
                var sourceMainMaterialConstraint = sourceExtractDataFromParents.MainMaterialConstraint;

                var targetExtractDataFromParents = ExtractDataFromParents(materialTypedId, targetParentFormula, targetFormula, treeNode, targetConvertReferenceValueFromBase);
                var targetCompositionValue = targetExtractDataFromParents.CompositionValue;
                var targetMaterialConstraint = targetExtractDataFromParents.MaterialConstraint;
                var targetMainMaterialConstraint = targetExtractDataFromParents.MainMaterialConstraint;

                // The dimension is found from each formula. The source swing limits are kept in
                // their own cache, apart from the target swing limits.
                var sourceSwingMaterialConstraint = await GetSwingMaterialConstraint(sharedState.SourceFormula, materialTypedId, sourceSwingMaterialConstrainsByDimensionId);
                var targetSwingMaterialConstraint = await GetSwingMaterialConstraint(targetFormula, materialTypedId, swingMaterialConstrainsByDimensionId);
                // Ingredient rows carry no recipe version.
                addRow(dimensionId, materialTypedId, treeNode.ParentNodeId, treeNode, null, sourceCompositionValue, sourceMaterialConstraint, sourceMainMaterialConstraint, sourceSwingMaterialConstraint, targetCompositionValue, targetMaterialConstraint, targetMainMaterialConstraint, targetSwingMaterialConstraint);
            }
            else if (materialTypedId.IsRecipeBase())
            {
                // Formula nodes are first paired to an entry within each side's current parent,
                // because the node's typed id can differ between source and target.
                var takenSourceTypedIds = takenSourceTypedIdsByParentId.GetOrAddValueForKey(treeNode.ParentNodeId, () => new List<NorrorelTypedId>());
                var takenTargetTypedIds = takenTargetTypedIdsByParentId.GetOrAddValueForKey(treeNode.ParentNodeId, () => new List<NorrorelTypedId>());

                var sourceMappedTypedId = MapMaterialTypedId(materialTypedId, sourceParentFormula, sourceFormulasByTypedId, targetTypedIdsBySourceTypedIdByDimensionId[dimensionId], takenSourceTypedIds);
                var sourceExtractDataFromParents = ExtractDataFromParents(sourceMappedTypedId, sourceParentFormula, sharedState.SourceFormula, treeNode, sourceConvertReferenceValueFromBase);
                // Values read through the source side feed addRow's source-row arguments and
                // values read through the target side its target-row arguments, as the call's
                // argument order shows.
                var targetCompositionValue = sourceExtractDataFromParents.CompositionValue;
                var targetMaterialConstraint = sourceExtractDataFromParents.MaterialConstraint;
                var targetMainMaterialConstraint = sourceExtractDataFromParents.MainMaterialConstraint;

                var targetMappedTypedId = MapMaterialTypedId(materialTypedId, targetParentFormula, targetFormulasByTypedId, targetTypedIdsBySourceTypedIdByDimensionId[dimensionId], takenTargetTypedIds);
                var targetExtractDataFromParents = ExtractDataFromParents(targetMappedTypedId, targetParentFormula, targetFormula, treeNode, targetConvertReferenceValueFromBase);
                var sourceCompositionValue = targetExtractDataFromParents.CompositionValue;
                var sourceMaterialConstraint = targetExtractDataFromParents.MaterialConstraint;
                var sourceMainMaterialConstraint = targetExtractDataFromParents.MainMaterialConstraint;

                // Recorded after the lookups so later siblings under the same parent cannot pair
                // with the same formula again.
                if (sourceMappedTypedId != null)
                {
                    takenSourceTypedIds.Add(sourceMappedTypedId);
                }
                if (targetMappedTypedId != null)
                {
                    takenTargetTypedIds.Add(targetMappedTypedId);
                }

                var sourceSwingMaterialConstraint = await GetSwingMaterialConstraint(sharedState.SourceFormula, materialTypedId, sourceSwingMaterialConstrainsByDimensionId);
                var targetSwingMaterialConstraint = await GetSwingMaterialConstraint(targetFormula, materialTypedId, swingMaterialConstrainsByDimensionId);
                // The version shown is that of the paired target sub-formula; unpaired rows get
                // null.
                int? targetRecipeVersion = null;
                if (targetMappedTypedId != null)
                {
                    var targetFormulaBase = targetFormulasByTypedId.GetValueForKey(targetMappedTypedId);
                    targetRecipeVersion = targetFormulaBase!.DisplayVersion;
                }

                addRow(dimensionId, materialTypedId, treeNode.ParentNodeId, treeNode, targetRecipeVersion, targetCompositionValue, targetMaterialConstraint, targetMainMaterialConstraint, sourceSwingMaterialConstraint, sourceCompositionValue, sourceMaterialConstraint, sourceMainMaterialConstraint, targetSwingMaterialConstraint);
            }
            else
            {
                // A node that is neither an ingredient nor a formula stops the walk with an
                // exception.
                throw new NotImplementedException($"BestmixDomainType {materialTypedId.DomainTypeName}");
            }

            // Used by the descent step when the next node is a child of this one.
            previousMaterialTypedId = materialTypedId;
        }
    }

    /// <summary>
    /// Deviation counterpart of TrackParentFormulas, with the same lockstep walk over source and
    /// target parents. Here addRow is asynchronous and returns a row, which is collected into
    /// deviationRecipeCompositionRows unless it is null, in tree walk order.
    /// </summary>
    public async Task TrackParentFormulasDeviation(DeviationRecipeCompositionRowCollection deviationRecipeCompositionRows, MaterialTree diffTree, Formula sourceFormula, Formula targetFormula, Dictionary<int, Dictionary<NorrorelTypedId, HashSet<NorrorelTypedId>>> targetTypedIdsBySourceTypedIdByDimensionId,
        Func<NorrorelTreeNode, CompositionValue, MaterialConstraint, MaterialConstraint, MainMaterialConstraint, SwingMaterialConstraint, Task<DeviationRecipeCompositionRow>> addRow)
    {
        _unitConverterComposition ??= await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);
        // Swing constraints are cached per call and only looked up for the target.
        var swingMaterialConstrainsByDimensionId = new Dictionary<int, List<SwingMaterialConstraint>>();
        var sourceParentFormula = sourceFormula;
        var sourceParentFormulas = new List<NorrorelTypedId> { sourceFormula.GetTypedId() };
        var sourceFormulasByTypedId = sourceFormula.IncludedSubFormulas.ToDictionary(x => x.GetTypedId());
        var sourceConvertReferenceValueFromBase = await _formulaCalculateCompositionAmountsHelper.ConvertReferenceValueFromBase(sourceParentFormula);

        var previousMaterialTypedId = NorrorelTypedId.None;
        var previousParentNodeId = 0;
        var parentNodeIds = new List<int> { 0 };

        var targetParentFormula = targetFormula;
        var targetParentFormulas = new List<NorrorelTypedId> { targetFormula.GetTypedId() };
        var targetFormulasByTypedId = targetFormula.IncludedSubFormulas.ToDictionary(x => x.GetTypedId());
        var targetConvertReferenceValueFromBase = await _formulaCalculateCompositionAmountsHelper.ConvertReferenceValueFromBase(targetParentFormula);

        // Same dimension rule as TrackParentFormulas: the mapping must contain this key.
        var dimensionId = targetFormula.FormulaDimension != null ? targetFormula.FormulaDimension.DimensionId : 0;
        var takenSourceTypedIdsByParentId = new Dictionary<int, List<NorrorelTypedId>>();
        var takenTargetTypedIdsByParentId = new Dictionary<int, List<NorrorelTypedId>>();
        foreach (var treeNode in diffTree.TreeNodesWithoutRoot)
        {
            var materialTypedId = diffTree.GetTypedIdForNodeId(treeNode.NodeId);
            // Assigned in both handled branches; the remaining branch throws.
            DeviationRecipeCompositionRow? addedRecipeCompositionRow;

            var beginNewBranch = false;
            if (treeNode.ParentNodeId != previousParentNodeId)
            {
                var parentIndex = parentNodeIds.IndexOf(treeNode.ParentNodeId);

                if (parentIndex != -1)
                {
                    var numToRemove = parentNodeIds.Count - (parentIndex + 1);
                    parentNodeIds.RemoveRange(parentIndex + 1, numToRemove);

                    if (sourceParentFormulas.Count > parentIndex)
                    {
                        var maxRemoveCount = sourceParentFormulas.Count - parentIndex - 1;
                        sourceParentFormulas.RemoveRange(parentIndex + 1, Math.Min(numToRemove, maxRemoveCount));
                    }

                    if (targetParentFormulas.Count > parentIndex)
                    {
                        var maxRemoveCount = targetParentFormulas.Count - parentIndex - 1;
                        targetParentFormulas.RemoveRange(parentIndex + 1, Math.Min(numToRemove, maxRemoveCount));
                    }
                }
                else
                {
                    parentNodeIds.Add(treeNode.ParentNodeId);
                    beginNewBranch = true;
                }

                if (treeNode.ParentNodeId == 0)
                {
                    sourceParentFormula = sourceFormula;
                    targetParentFormula = targetFormula;
                }
                else if (beginNewBranch && previousMaterialTypedId != NorrorelTypedId.None)
                {
                    var takenSourceTypedIds = takenSourceTypedIdsByParentId.GetOrAddValueForKey(previousParentNodeId, () => new List<NorrorelTypedId>());
                    var takenTargetTypedIds = takenTargetTypedIdsByParentId.GetOrAddValueForKey(previousParentNodeId, () => new List<NorrorelTypedId>());
                    sourceParentFormula = MoveIntoNewParent(sourceParentFormulas, sourceFormulasByTypedId, sourceParentFormula, previousMaterialTypedId, targetTypedIdsBySourceTypedIdByDimensionId[dimensionId], takenSourceTypedIds);
                    targetParentFormula = MoveIntoNewParent(targetParentFormulas, targetFormulasByTypedId, targetParentFormula, previousMaterialTypedId, targetTypedIdsBySourceTypedIdByDimensionId[dimensionId], takenTargetTypedIds);
                }
                else
                {
                    sourceParentFormula = SetPreviousParent(sourceParentFormulas, sourceFormulasByTypedId, parentNodeIds);
                    targetParentFormula = SetPreviousParent(targetParentFormulas, targetFormulasByTypedId, parentNodeIds);
                }

                previousParentNodeId = treeNode.ParentNodeId;
            }

            if (materialTypedId.IsIngredient())
            {
                var _ = _businessServices.ListObjectCache.Get<ListIngredient>(materialTypedId.Id);
                var sourceExtractDataFromParents = ExtractDataFromParents(materialTypedId, sourceParentFormula, sourceFormula, treeNode, sourceConvertReferenceValueFromBase);
                var sourceCompositionValue = sourceExtractDataFromParents.CompositionValue;
                var sourceMaterialConstraint = sourceExtractDataFromParents.MaterialConstraint;

                var targetExtractDataFromParents = ExtractDataFromParents(materialTypedId, targetParentFormula, targetFormula, treeNode, targetConvertReferenceValueFromBase);
                var targetMaterialConstraint = targetExtractDataFromParents.MaterialConstraint;
                var targetMainMaterialConstraint = targetExtractDataFromParents.MainMaterialConstraint;
                // Only a Recipe target yields a swing constraint here; a Product target gets null.
                var targetSwingMaterialConstraint = targetFormula is Recipe r ? await GetSwingMaterialConstraint(r, materialTypedId, swingMaterialConstrainsByDimensionId) : (SwingMaterialConstraint?)null;

                // Argument order: source composition value, source constraint, target constraint,
                // target main constraint, target swing constraint.
                addedRecipeCompositionRow = await addRow(treeNode, sourceCompositionValue, sourceMaterialConstraint, targetMaterialConstraint, targetMainMaterialConstraint, targetSwingMaterialConstraint);
            }
            else if (materialTypedId.IsRecipeBase())
            {
                var takenSourceTypedIds = takenSourceTypedIdsByParentId.GetOrAddValueForKey(treeNode.ParentNodeId, () => new List<NorrorelTypedId>());
                var takenTargetTypedIds = takenTargetTypedIdsByParentId.GetOrAddValueForKey(treeNode.ParentNodeId, () => new List<NorrorelTypedId>());

                var sourceMappedTypedId = MapMaterialTypedId(materialTypedId, sourceParentFormula, sourceFormulasByTypedId, targetTypedIdsBySourceTypedIdByDimensionId[dimensionId], takenSourceTypedIds);
                var sourceExtractDataFromParents = ExtractDataFromParents(sourceMappedTypedId, sourceParentFormula, sourceFormula, treeNode, sourceConvertReferenceValueFromBase);
                var sourceCompositionValue = sourceExtractDataFromParents.CompositionValue;
                // The constraint read through the source side fills addRow's second argument and
                // the one read through the target side its third, matching the ingredient branch.
                var targetMaterialConstraint = sourceExtractDataFromParents.MaterialConstraint;

                var targetMappedTypedId = MapMaterialTypedId(materialTypedId, targetParentFormula, targetFormulasByTypedId, targetTypedIdsBySourceTypedIdByDimensionId[dimensionId], takenTargetTypedIds);
                var targetExtractDataFromParents = ExtractDataFromParents(targetMappedTypedId, targetParentFormula, targetFormula, treeNode, targetConvertReferenceValueFromBase);
                var sourceMaterialConstraint = targetExtractDataFromParents.MaterialConstraint;
                var targetMainMaterialConstraint = targetExtractDataFromParents.MainMaterialConstraint;

                if (sourceMappedTypedId != null)
                {
                    takenSourceTypedIds.Add(sourceMappedTypedId);
                }
                if (targetMappedTypedId != null)
                {
                    takenTargetTypedIds.Add(targetMappedTypedId);
                }

                var targetSwingMaterialConstraint = targetFormula is Recipe r ? await GetSwingMaterialConstraint(r, materialTypedId, swingMaterialConstrainsByDimensionId) : (SwingMaterialConstraint?)null;

                addedRecipeCompositionRow = await addRow(treeNode, sourceCompositionValue, targetMaterialConstraint, sourceMaterialConstraint, targetMainMaterialConstraint, targetSwingMaterialConstraint);
            }
            else
            {
                throw new NotImplementedException($"BestmixDomainType {materialTypedId.DomainTypeName}");
            }

            previousMaterialTypedId = materialTypedId;

            // A null row from the callback is skipped.
            if (addedRecipeCompositionRow != null)
            {
                deviationRecipeCompositionRows.Add(addedRecipeCompositionRow);
            }
        }
    }

    /// <summary>
    /// Looks up a material in a parent formula: its composition value and material constraint,
    /// plus, for nodes below the root, the main formula's main material constraint keyed by
    /// material and parent formula. Returns three nulls when the parent or the id is null, as
    /// happens for unpaired levels.
    /// </summary>
    private (CompositionValue? CompositionValue, MaterialConstraint? MaterialConstraint, MainMaterialConstraint? MainMaterialConstraint) ExtractDataFromParents(NorrorelTypedId materialTypedId, Formula? parentFormula, Formula mainFormula, NorrorelTreeNode treeNode, Func<double?, double?> convertReferenceValueFromBase)
    {
        CompositionValue? compositionValue = null;
        MaterialConstraint? materialConstraint = null;
        MainMaterialConstraint? mainMaterialConstraint = null;
        if (parentFormula != null && materialTypedId != null)
        {
            compositionValue = parentFormula.Composition.Find(materialTypedId);
            materialConstraint = parentFormula.MaterialConstraints.Find(materialTypedId);

            // Main material constraints are only looked up for nodes inside a sub-formula, not for
            // direct children of the root.
            if (treeNode.ParentNodeId != 0)
            {
                // The key is obtained by constructing a temporary constraint from the material's
                // type and id and the parent formula's type and id, then reading its DomainKey.
                var mainCompositionKey = new MainMaterialConstraint(materialTypedId.DomainTypeName, materialTypedId.Id, false, parentFormula.MaterialTypeName, parentFormula.Id).DomainKey;
                mainMaterialConstraint = mainFormula.MainMaterialConstraints.GetByDomainKey(mainCompositionKey);

                // The visual fields of the found constraint, an object held by the main formula,
                // are overwritten each time it is found.
                if (mainMaterialConstraint != null)
                {
                    var factor = _formulaCalculateCompositionAmountsHelper.MaterialConstraintFactor(mainFormula, parentFormula, mainMaterialConstraint.ConstraintType, convertReferenceValueFromBase, _unitConverterComposition);
                    // A null from ApplyFactor100 falls back to 1. Example: Minimum 4 with factor
                    // 0.25 gives VisualMinimum 1; with factor 1 the visual values equal the stored
                    // ones.
                    factor = _formulaHelper.ApplyFactor100(mainFormula, mainFormula, factor, mainMaterialConstraint.ConstraintType.IsAbsOrDmConstraint()) ?? 1;

                    mainMaterialConstraint.VisualMinimum = mainMaterialConstraint.Minimum * factor;
                    mainMaterialConstraint.VisualMaximum = mainMaterialConstraint.Maximum * factor;
                    mainMaterialConstraint.VisualLowerLimit = mainMaterialConstraint.LowerLimit * factor;
                    mainMaterialConstraint.VisualUpperLimit = mainMaterialConstraint.UpperLimit * factor;
                    mainMaterialConstraint.VisualRootMinimum = mainMaterialConstraint.RootMinimum * factor;
                    mainMaterialConstraint.VisualRootMaximum = mainMaterialConstraint.RootMaximum * factor;
                }
            }
        }

        return (compositionValue, materialConstraint, mainMaterialConstraint);
    }

    /// <summary>
    /// Returns the formula entered when the walk descends into the previous node and pushes its
    /// typed id on the parent stack. A null previous parent stays null without a push, so that
    /// stack stays shallower than the node stack and SetPreviousParent yields null until the walk
    /// climbs back.
    /// </summary>
    private Formula? MoveIntoNewParent(List<NorrorelTypedId> parentFormulas, Dictionary<NorrorelTypedId, RecipeBase> formulasByTypedId, Formula? previousParentFormula, NorrorelTypedId? previousMaterialTypedId, Dictionary<NorrorelTypedId, HashSet<NorrorelTypedId>> targetTypedIdsBySourceTypedId, List<NorrorelTypedId> takenTypedIds)
    {
        if (previousParentFormula == null)
        {
            return null;
        }

        // If the level being left already recorded a pairing, its last one is reused instead of
        // mapping again; that is the previous node's own pairing when it had one.
        var materialTypedId = takenTypedIds.Any() ? takenTypedIds.Last() : MapMaterialTypedId(previousMaterialTypedId, previousParentFormula, formulasByTypedId, targetTypedIdsBySourceTypedId, takenTypedIds);
        Formula? result;
        if (materialTypedId != null)
        {
            result = formulasByTypedId.GetValueForKey(materialTypedId);
            // Pushed only on a pairing; a failed pairing returns null and leaves the stack
            // unchanged.
            parentFormulas.Add(materialTypedId);
        }
        else
        {
            result = null;
        }
        return result;
    }

    /// <summary>
    /// For a Recipe, returns this material's entry from the recipe's computed swing constraints,
    /// computed once per dimension id and cached in the given dictionary. For a Product, returns
    /// the stored swing constraint scaled by the product's composition display factor. Any other
    /// formula, or no matching entry, gives null.
    /// </summary>
    private async Task<SwingMaterialConstraint?> GetSwingMaterialConstraint(Formula formula, NorrorelTypedId materialTypedId, Dictionary<int, List<SwingMaterialConstraint>> swingMaterialConstrainsByDimension)
    {
        if (formula is Recipe r)
        {
            var dimensionId = r.FormulaDimension == null ? 0 : r.FormulaDimension.DimensionId;

            // The cache key is only the dimension id, so two recipes with the same dimension share
            // one cached list, filled by the first recipe seen.
            if (!swingMaterialConstrainsByDimension.ContainsKey(dimensionId))
            {
                var ext = await ExtractSwingConstraints(r);
                swingMaterialConstrainsByDimension.Add(dimensionId, ext);
            }

            return swingMaterialConstrainsByDimension[dimensionId].FirstOrDefault(x => x.MaterialTypedId == materialTypedId);
        }
        else if (formula is Product p)
        {
            if (p.SwingConstraints?.MaterialConstraints != null)
            {
                var swingMaterialConstraint = p.SwingConstraints.MaterialConstraints.FirstOrDefault(x => x.MaterialTypedId == materialTypedId);
                if (swingMaterialConstraint != null)
                {
                    var factor = FormulaCompositionDisplayHelper.ApplyCompositionDisplayFactor(p, p);

                    // A new object is returned, so the stored product constraint is not rescaled;
                    // only id, type name, Active, Minimum and Maximum are carried over.
                    var modifiedSwingMaterialConstraint = new SwingMaterialConstraint
                    {
                        MaterialId = swingMaterialConstraint.MaterialId,
                        MaterialTypeName = swingMaterialConstraint.MaterialTypeName,
                        Active = swingMaterialConstraint.Active,
                        Minimum = factor * swingMaterialConstraint.Minimum,
                        Maximum = factor * swingMaterialConstraint.Maximum,
                    };

                    return modifiedSwingMaterialConstraint;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Computes a recipe's swing material constraints from the swing references and the applicable
    /// deviations and scales them by the recipe's composition display factor. Returns an empty list
    /// when swing is disabled or no deviations are found.
    /// </summary>
    private async Task<List<SwingMaterialConstraint>> ExtractSwingConstraints(Recipe mainFormula)
    {
        var swingMaterialConstraints = new List<SwingMaterialConstraint>();
        if (_wds.SwingEnabled())
        {
            // The false flag is passed as FetchActiveProductProductMasterIdFromDb, together with
            // the recipe's own active product master id and swing period.
            var swingReferences = await CalculateReferencesAsync(mainFormula.Id, false, mainFormula.ActiveProductProductMasterId, mainFormula.SwingPeriod);

            var productIds = mainFormula.MaterialConstraints.Select(x => x.Material).OfType<ListProduct>();
            // ToDictionary throws if two products listed in the material constraints share a
            // product master id.
            var productIdByProductMasterId = productIds.ToDictionary(x => x.ProductMasterId, x => x.Id);
            var swingMaterialDeviation = await GetSwingDeviations(mainFormula);

            if (swingMaterialDeviation != null)
            {
                // The last-but-one argument is true when the swing type is the animal type.
                swingMaterialConstraints = SwingConstraintsCalculations.CalculateMaterialConstraints(swingMaterialDeviation, swingReferences, productIdByProductMasterId, _wds.SwingBasedOnTypeName, _wds.SwingTypeName == BestmixSwingType.AnimalType.Name, mainFormula.MaterialConstraints);

                foreach (var swingMaterialConstraint in swingMaterialConstraints)
                {
                    // The factor does not depend on the loop item, so every constraint is
                    // multiplied by the same value.
                    var factor = FormulaCompositionDisplayHelper.ApplyCompositionDisplayFactor(mainFormula, mainFormula);
                    swingMaterialConstraint.Minimum = factor * swingMaterialConstraint.Minimum;
                    swingMaterialConstraint.Maximum = factor * swingMaterialConstraint.Maximum;
                }
            }
        }

        return swingMaterialConstraints;
    }

    /// <summary>
    /// External material counterpart of ExtractSwingConstraints. A Recipe gets computed constraints
    /// and a Product gets scaled copies of its stored ones, both multiplied by the composition
    /// display factor. Empty when swing is disabled or nothing applies.
    /// </summary>
    public async Task<List<SwingExternalMaterialConstraint>> ExtractSwingExternalConstraints(Formula mainFormula)
    {
        var swingMaterialConstraints = new List<SwingExternalMaterialConstraint>();
        if (_wds.SwingEnabled())
        {
            if (mainFormula is Recipe recipe)
            {
                var swingReferences = await CalculateReferencesAsync(recipe.Id, false, recipe.ActiveProductProductMasterId, recipe.SwingPeriod);

                var swingExternalMaterialDeviation = await GetSwingDeviations(recipe);

                if (swingExternalMaterialDeviation != null)
                {
                    swingMaterialConstraints = SwingConstraintsCalculations.CalculateExternalMaterialConstraints(swingExternalMaterialDeviation, swingReferences, _wds.SwingBasedOnTypeName);

                    foreach (var swingMaterialConstraint in swingMaterialConstraints)
                    {
                        var factor = FormulaCompositionDisplayHelper.ApplyCompositionDisplayFactor(recipe, recipe);
                        swingMaterialConstraint.Minimum = factor * swingMaterialConstraint.Minimum;
                        swingMaterialConstraint.Maximum = factor * swingMaterialConstraint.Maximum;
                    }
                }
            }
            else if (mainFormula is Product p)
            {
                if (p.SwingConstraints?.ExternalMaterialConstraints != null)
                {
                    foreach (var swingExternalMaterialConstraint in p.SwingConstraints.ExternalMaterialConstraints)
                    {
                        var factor = FormulaCompositionDisplayHelper.ApplyCompositionDisplayFactor(p, p);
                        var modifiedSwingExternalMaterialConstraint = new SwingExternalMaterialConstraint
                        {
                            ExternalConstraintId = swingExternalMaterialConstraint.ExternalConstraintId,
                            Active = swingExternalMaterialConstraint.Active,
                            Minimum = factor * swingExternalMaterialConstraint.Minimum,
                            Maximum = factor * swingExternalMaterialConstraint.Maximum,
                        };

                        swingMaterialConstraints.Add(modifiedSwingExternalMaterialConstraint);
                    }
                }
            }
        }

        return swingMaterialConstraints;
    }

    /// <summary>
    /// Nutrient counterpart: limits are converted from base units with the given converter instead
    /// of being scaled by the display factor. This method does not check whether swing is enabled.
    /// For a Product, entries with neither Minimum nor Maximum are dropped.
    /// </summary>
    public async Task<List<SwingNutrientConstraint>> ExtractSwingNutrientConstraints(Formula mainFormula, UnitConverterNutrient unitConverter)
    {
        var swingNutrientConstraints = new List<SwingNutrientConstraint>();
        if (mainFormula is Recipe recipe)
        {
            var swingReferences = await CalculateReferencesAsync(recipe.Id, false, recipe.ActiveProductProductMasterId, recipe.SwingPeriod);

            var swingNutrientDeviation = await GetSwingDeviations(recipe);

            if (swingNutrientDeviation != null)
            {
                swingNutrientConstraints = SwingConstraintsCalculations.CalculateNutrientConstraints(swingNutrientDeviation, swingReferences, _wds.SwingBasedOnTypeName);

                foreach (var swingMaterialConstraint in swingNutrientConstraints)
                {
                    swingMaterialConstraint.Minimum = unitConverter.ConvertValueFromBaseToUnitSystemWeightBase(swingMaterialConstraint.Minimum, swingMaterialConstraint.NutrientId);
                    swingMaterialConstraint.Maximum = unitConverter.ConvertValueFromBaseToUnitSystemWeightBase(swingMaterialConstraint.Maximum, swingMaterialConstraint.NutrientId);
                }
            }
        }
        else if (mainFormula is Product p)
        {
            if (p.SwingConstraints?.NutrientConstraints != null)
            {
                foreach (var swingNutrientConstraint in p.SwingConstraints.NutrientConstraints.Where(x => x.Minimum != null || x.Maximum != null))
                {
                    swingNutrientConstraints.Add(new SwingNutrientConstraint
                    {
                        NutrientId = swingNutrientConstraint.NutrientId,
                        Active = swingNutrientConstraint.Active,
                        Minimum = unitConverter.ConvertValueFromBaseToUnitSystemWeightBase(swingNutrientConstraint.Minimum, swingNutrientConstraint.NutrientId),
                        Maximum = unitConverter.ConvertValueFromBaseToUnitSystemWeightBase(swingNutrientConstraint.Maximum, swingNutrientConstraint.NutrientId),
                    });
                }
            }
        }

        return swingNutrientConstraints;
    }

    /// <summary>
    /// Builds the argument for the swing references API function and runs it. For swing based on
    /// average product, weighted average product or toughest constraint, a period ending on the
    /// current UTC date is added.
    /// </summary>
    private Task<SwingReferences> CalculateReferencesAsync(int _recipeId, bool fetchActiveProductProductMasterIdFromDb, int? activeProductProductMasterId, int? swingPeriod)
    {
        var calculateReferencesArg = new SwingCalculateReferencesArg
        {
            RecipeId = _recipeId,
            FetchActiveProductProductMasterIdFromDb = fetchActiveProductProductMasterIdFromDb,
            ActiveProductProductMasterId = activeProductProductMasterId,
            SwingBasedOnTypeName = _wds.SwingBasedOnTypeName
        };

        if (_wds.SwingBasedOnTypeName == BestmixSwingBasedOnType.AverageProduct.Name || _wds.SwingBasedOnTypeName == BestmixSwingBasedOnType.WeightedAverageProduct.Name || _wds.SwingBasedOnTypeName == BestmixSwingBasedOnType.ToughestConstraint.Name)
        {
            Ensure.NotNull(_wds.SwingPeriod, "SwingPeriod is required for current SwingBasedOnType");

            // The recipe's own period is used when set; otherwise the working data set's period
            // applies, which the Ensure guard above requires.
            var localSwingPeriod = swingPeriod ?? _wds.SwingPeriod.Value;
            var localDate = DateTime.Now.ToUniversalTime().Date;
            var periodEnd = localDate;
            // The period includes both ends. Example: a period of 7 with end day D gives start D
            // minus 6 days, seven days in all; a period of 1 gives a start equal to the end.
            var periodStart = periodEnd.AddDays(-(localSwingPeriod - 1));

            calculateReferencesArg.PeriodStart = periodStart;
            calculateReferencesArg.PeriodEnd = periodEnd;
        }

        return _businessServices.ExecuteFunction<SwingReferences>(ApiFunction.SwingCalculateReferences, calculateReferencesArg);
    }

    /// <summary>
    /// Returns the deviations that apply to a recipe. With animal-type swing they come from the
    /// recipe's animal type, and when needed the recipe's deactivated entries are applied to a
    /// clone. Otherwise the recipe's own three deviation lists are wrapped, after missing type
    /// names are given the default.
    /// </summary>
    private async Task<SwingDeviations?> GetSwingDeviations(Recipe recipe)
    {
        SwingDeviations? swingDeviation;
        if (_wds.SwingTypeName == BestmixSwingType.AnimalType.Name)
        {
            var animalType = await _businessServices.DomainObjectCache.Cache<AnimalType>(recipe.AnimalTypeId, true);
            swingDeviation = animalType.SwingDeviations;
            if (swingDeviation != null)
            {
                // && binds tighter than ||, so a clone is made when, for any one of the three
                // kinds, the animal type has entries and the recipe has at least one inactive
                // entry of that kind.
                if (swingDeviation.MaterialDeviations.IsNotNullOrEmpty()
                    && recipe.SwingMaterialDeviations.IsNotNullOrEmpty()
                    && recipe.SwingMaterialDeviations.Any(x => x.SwingDeviation?.Active == false) ||
                    swingDeviation.NutrientDeviations.IsNotNullOrEmpty()
                    && recipe.SwingNutrientDeviations.IsNotNullOrEmpty()
                    && recipe.SwingNutrientDeviations.Any(x => x.SwingDeviation?.Active == false) ||
                    swingDeviation.ExternalMaterialDeviations.IsNotNullOrEmpty()
                    && recipe.SwingExternalMaterialDeviations.IsNotNullOrEmpty()
                    && recipe.SwingExternalMaterialDeviations.Any(x => x.SwingDeviation?.Active == false))
                {
                    // The flags are applied to the object returned by Clone rather than directly
                    // to the animal type's deviations.
                    swingDeviation = swingDeviation.Clone();
                    SetActiveAnimalTypeSwingDeviations(swingDeviation.MaterialDeviations, recipe.SwingMaterialDeviations);
                    SetActiveAnimalTypeSwingDeviations(swingDeviation.NutrientDeviations, recipe.SwingNutrientDeviations);
                    SetActiveAnimalTypeSwingDeviations(swingDeviation.ExternalMaterialDeviations, recipe.SwingExternalMaterialDeviations);
                }
            }
        }
        else
        {
            // These calls change the recipe's own deviation entries in place, filling missing type
            // names with the default.
            FixSwingDeviationType(recipe.SwingMaterialDeviations);
            FixSwingDeviationType(recipe.SwingNutrientDeviations);
            FixSwingDeviationType(recipe.SwingExternalMaterialDeviations);

            swingDeviation = new SwingDeviations
            {
                MaterialDeviations = recipe.SwingMaterialDeviations,
                NutrientDeviations = recipe.SwingNutrientDeviations,
                ExternalMaterialDeviations = recipe.SwingExternalMaterialDeviations,
            };
        }

        return swingDeviation;
    }

    /// <summary>
    /// For each inactive recipe deviation, marks the animal-type entry with the same DomainKey as
    /// inactive. When there is no such entry, it adds a clone of the recipe entry with Lower and
    /// Upper cleared and a default type name if it had none.
    /// </summary>
    private static void SetActiveAnimalTypeSwingDeviations<T>(BlobValueCollection<T> animalTypeSwingDeviations, BlobValueCollection<T> recipeSwingDeviations) where T : BlobValue, IHasSwingDeviation, new()
    {
        if (animalTypeSwingDeviations.IsNotNullOrEmpty() && recipeSwingDeviations.IsNotNullOrEmpty())
        {
            // A left outer join: each inactive recipe entry is paired with every animal-type entry
            // of equal DomainKey, or with null when there is none. ToList materialises the pairs
            // before the loop adds to animalTypeSwingDeviations.
            var qq = recipeSwingDeviations
                .Where(x => x.SwingDeviation?.Active == false)
                .GroupJoin(
                    animalTypeSwingDeviations,
                    recipeSwingDeviation => recipeSwingDeviation.DomainKey,
                    animalTypeSwingDeviation => animalTypeSwingDeviation.DomainKey,
                    (recipeSwingDeviation, leftJoined) => new { recipeSwingDeviation, leftJoined })
                .SelectMany(
                    a => a.leftJoined.DefaultIfEmpty(),
                    (a, animalTypeSwingDeviation) => (recieSwingDeviation: a.recipeSwingDeviation, animalTypeSwingDeviation))
                .ToList();

            foreach (var d in qq)
            {
                var newAnimalTypeSwingDeviation = d.animalTypeSwingDeviation;
                if (newAnimalTypeSwingDeviation == null)
                {
                    newAnimalTypeSwingDeviation = d.recieSwingDeviation.Clone();
                    var swingDeviation = newAnimalTypeSwingDeviation.SwingDeviation;
                    if (swingDeviation.SwingDeviationTypeName == null)
                    {
                        swingDeviation.SwingDeviationTypeName = SwingDeviation.SwingDeviationTypeNameDefault;
                    }

                    // The added entry keeps the recipe's inactive flag but carries no bounds.
                    newAnimalTypeSwingDeviation.SwingDeviation.Lower = null;
                    newAnimalTypeSwingDeviation.SwingDeviation.Upper = null;
                    animalTypeSwingDeviations.Add(newAnimalTypeSwingDeviation);
                }
                else
                {
                    // Active is false here, since only inactive recipe entries were joined.
                    newAnimalTypeSwingDeviation.SwingDeviation.Active = d.recieSwingDeviation.SwingDeviation.Active;
                }
            }
        }
    }

    /// <summary>
    /// Fills a null SwingDeviationTypeName with the default in place; null or empty input is left
    /// as is.
    /// </summary>
    private static void FixSwingDeviationType(IEnumerable<IHasSwingDeviation>? recipeSwingDeviations)
    {
        if (recipeSwingDeviations.IsNotNullOrEmpty())
        {
            recipeSwingDeviations.Where(x => x.SwingDeviation.SwingDeviationTypeName == null).ForEach(x => x.SwingDeviation.SwingDeviationTypeName = SwingDeviation.SwingDeviationTypeNameDefault);
        }
    }

    /// <summary>
    /// Sorts the composition of the main formula and of each included sub-formula in place by
    /// ingoing weight, heaviest first.
    /// </summary>
    private static void RecursivelySortCompositionOnIngoingWeight(Formula mainFormula)
    {
        var formulas = mainFormula.IncludedSubFormulas.Append(mainFormula);
        foreach (var formula in formulas)
        {
            // ToList materialises the sorted order before ReplaceAll changes the collection the
            // lazy sort reads from.
            var sortedComposition = SortCompositionOnIngoingWeight(formula.Composition).ToList();
            formula.Composition.ReplaceAll(sortedComposition);
        }
    }

    private static IEnumerable<CompositionValue> SortCompositionOnIngoingWeight(CompositionValueCollection composition)
    {
        // A null amount sorts as -1, after every non-negative amount, and ties keep their existing
        // order because OrderByDescending is stable. Example: amounts 10, null, 30 become 30, 10,
        // null.
        return composition.OrderByDescending(x => x.VisualAmountAbsoluteMainFE ?? -1);
    }

    /// <summary>
    /// Maps each source sub-formula typed id to the set of target sub-formula typed ids it may pair
    /// with. A source recipe pairs with target products whose master is its active product's
    /// master, and a source product pairs with target products of the same master. With
    /// matchOnCode, still-unmapped source sub-formulas pair with target sub-formulas of the same
    /// code, ignoring case.
    /// </summary>
    private static Dictionary<NorrorelTypedId, HashSet<NorrorelTypedId>> CalculateSourceToTargetMapping(Formula sourceMainFormulaBase, Formula targetMainFormulaBase, bool matchOnCode = false)
    {
        var targetTypedIdsBySourceTypedId = new Dictionary<NorrorelTypedId, HashSet<NorrorelTypedId>>();

        // Only target products are indexed, so master matching yields only products.
        var targetIncludedFormulaByProductMasterId = new Dictionary<int, HashSet<NorrorelTypedId>>();
        foreach (var product in targetMainFormulaBase.IncludedSubProducts)
        {
            targetIncludedFormulaByProductMasterId.GetOrAddValueForKey(product.ProductMasterId, () => new HashSet<NorrorelTypedId>()).Add(product.GetTypedId());
        }

        foreach (var sourceIncludedFormula in sourceMainFormulaBase.IncludedSubRecipes.Where(x => x.Id > 0))
        {
            if (sourceIncludedFormula.ActiveProductProductMasterId != null && targetIncludedFormulaByProductMasterId.TryGetValue(sourceIncludedFormula.ActiveProductProductMasterId.Value, out var productMasterIdMatch))
            {
                // The set is assigned, not copied, so every source mapped to the same master
                // shares one HashSet instance.
                targetTypedIdsBySourceTypedId[sourceIncludedFormula.GetTypedId()] = productMasterIdMatch;
            }
        }

        // Only sources with a positive Id are matched by master.
        foreach (var sourceIncludedProduct in sourceMainFormulaBase.IncludedSubProducts.Where(x => x.Id > 0))
        {
            if (targetIncludedFormulaByProductMasterId.TryGetValue(sourceIncludedProduct.ProductMasterId, out var productMasterIdMatch))
            {
                targetTypedIdsBySourceTypedId[sourceIncludedProduct.GetTypedId()] = productMasterIdMatch;
            }
        }

        if (matchOnCode)
        {
            // The code pass covers all source sub-formulas, including those whose Id is not
            // positive.
            foreach (var sourceIncludedFormula in sourceMainFormulaBase.IncludedSubFormulas)
            {
                if (!targetTypedIdsBySourceTypedId.ContainsKey(sourceIncludedFormula.GetTypedId()))
                {
                    var sameCodeFormulas = targetMainFormulaBase.IncludedSubFormulas
                       .Where(x => string.Equals(x.Code, sourceIncludedFormula.Code, StringComparison.OrdinalIgnoreCase))
                       .Select(x => x.GetTypedId())
                       .ToHashSet();

                    if (sameCodeFormulas.Any())
                    {
                        // If the source itself is among the same-code targets, it maps only to
                        // itself. Example: source R7 coded a, with target R7 and R9 both coded a,
                        // maps to {R7}; if the target has only R9, it maps to {R9}.
                        if (sameCodeFormulas.Contains(sourceIncludedFormula.GetTypedId()))
                        {
                            targetTypedIdsBySourceTypedId[sourceIncludedFormula.GetTypedId()] = new HashSet<NorrorelTypedId> { sourceIncludedFormula.GetTypedId() };
                        }
                        else
                        {
                            targetTypedIdsBySourceTypedId[sourceIncludedFormula.GetTypedId()] = sameCodeFormulas;
                        }
                    }
                }
            }
        }

        return targetTypedIdsBySourceTypedId;
    }

    /// <summary>
    /// Returns the formula whose typed id is on top of the formula stack, but only when that stack
    /// and the node stack have the same depth. A shallower formula stack means some level on the
    /// path was not paired. Example: nodes [0, 3, 7] with formulas [main, A] give null; with [main,
    /// A, B] the result is B.
    /// </summary>
    public static Formula? SetPreviousParent(List<NorrorelTypedId> parentFormulas, Dictionary<NorrorelTypedId, RecipeBase> formulasByTypedId, List<int> parentNodeIds)
    {
        return parentFormulas.Count == parentNodeIds.Count ? formulasByTypedId.GetValueForKey(parentFormulas[^1]) : null;
    }

    /// <summary>
    /// Appends to diffTree, under formulaNodeId, every entry of targetFormula's composition that no
    /// source entry paired with. Entries pair by equal domain key; formulas without one fall back
    /// to a master match among target formula entries not already taken by master. Unpaired target
    /// formulas are copied in as whole branches from targetTree.
    /// </summary>
    private static void AddTargetOnlyMaterialsToTreeNode(int formulaNodeId, MaterialTree diffTree, Formula sourceFormula, Formula targetFormula, MaterialTree targetTree, Dictionary<NorrorelTypedId, HashSet<NorrorelTypedId>> targetTypedIdsBySourceTypedId)
    {
        var matchedTargetTypedIds = new HashSet<NorrorelTypedId>();

        var formulasInCompositionOrder = targetFormula.Composition.Where(x => x.IsRecipeBase).ToList();
        var takenTypedIds = new List<NorrorelTypedId>();
        foreach (var sourceMaterial in sourceFormula.Composition)
        {
            // An ingredient present in both compositions marks itself as matched.
            if (sourceMaterial.IsIngredient && targetFormula.Composition.GetByDomainKey(sourceMaterial.DomainKey) != null)
            {
                matchedTargetTypedIds.Add(sourceMaterial.MaterialTypedId);
            }
            else
            {
                // Formulas, and ingredients absent from the target, try the domain key first and
                // then the master mapping; the master result is recorded as taken even when it is
                // null.
                var matchingType = targetFormula.Composition.GetByDomainKey(sourceMaterial.DomainKey)?.MaterialTypedId;
                if (matchingType == null)
                {
                    matchingType = TryGetFormulaWithSameMaster(sourceMaterial.MaterialTypedId, targetTypedIdsBySourceTypedId, formulasInCompositionOrder, takenTypedIds);
                    takenTypedIds.Add(matchingType);
                }

                if (matchingType != null)
                {
                    matchedTargetTypedIds.Add(matchingType);
                }
            }
        }

        // Example: with source {I1, R5}, target {I1, I2, R9} and R5 mapped to {R9}, I1 and R9 are
        // matched, so only I2 is appended.
        foreach (var val in targetFormula.Composition.Select(x => x.MaterialTypedId).Where(x => !matchedTargetTypedIds.Contains(x)))
        {
            if (val.IsIngredient())
            {
                diffTree.AppendIngredientToParent(formulaNodeId, val);
            }
            else
            {
                // The first node holding this typed id in targetTree supplies the branch; First
                // throws if targetTree has none.
                var nodeIdInBaseTree = targetTree.GetNodeIdsForTypedId(val).First();
                var branch = targetTree.CreateBranchForNodeId(nodeIdInBaseTree);
                diffTree.AppendBranchToParent(formulaNodeId, branch);
            }
        }
    }

    /// <summary>
    /// Finds the entry in parentFormula's composition that a tree node stands for. An ingredient
    /// must appear by its own typed id. A formula is tried by its own typed id if not yet taken,
    /// then by database id among the other formula entries, then by master through the mapping,
    /// skipping taken ids at each step. Returns null when the parent is null or nothing matches.
    /// </summary>
    public NorrorelTypedId? MapMaterialTypedId(NorrorelTypedId? materialTypedId, Formula? parentFormula, Dictionary<NorrorelTypedId, RecipeBase> formulasByTypedId, Dictionary<NorrorelTypedId, HashSet<NorrorelTypedId>> targetTypedIdsBySourceTypedId, List<NorrorelTypedId> takenTypedIds)
    {
        if (parentFormula == null)
        {
            return null;
        }

        NorrorelTypedId? matchingType;
        if (materialTypedId.IsIngredient())
        {
            matchingType = parentFormula.Composition.Find(materialTypedId!)?.MaterialTypedId;
        }
        else if (materialTypedId.IsRecipeBase())
        {
            // Check first by Recipe/Product typedId
            matchingType = !takenTypedIds.Contains(materialTypedId!) && parentFormula.Composition.Any(x => x.MaterialTypedId == materialTypedId)
                           ? materialTypedId : null;

            // Then by DatabaseId
            if (matchingType == null)
            {
                // Candidates are the parent's formula entries other than the id itself, heaviest
                // first.
                var formulasInCompositionOrder = SortCompositionOnIngoingWeight(parentFormula.Composition).Where(x => x.IsRecipeBase && x.MaterialTypedId != materialTypedId).ToList();
                var formulasInCompositionByDatabaseId = formulasInCompositionOrder.Select(x => formulasByTypedId.GetValueForKey(x.MaterialTypedId));

                // Looks for an included formula whose typed database id equals the node's typed
                // id; SingleOrDefault throws if more than one candidate has it.
                var formulaMaterial = formulasInCompositionByDatabaseId.SingleOrDefault(x => x.GetTypedDatabaseId() == materialTypedId);
                if (formulaMaterial != null)
                {
                    // A taken database-id match is dropped from the candidates, so the master step
                    // below cannot return it either.
                    if (takenTypedIds.Contains(formulaMaterial.GetTypedId()))
                    {
                        var compositionValue = formulasInCompositionOrder.Single(x => x.MaterialTypedId == formulaMaterial.GetTypedId());
                        formulasInCompositionOrder.Remove(compositionValue);
                    }
                    else
                    {
                        matchingType = formulaMaterial.GetTypedId();
                    }
                }

                // Then by master
                matchingType ??= TryGetFormulaWithSameMaster(materialTypedId, targetTypedIdsBySourceTypedId, formulasInCompositionOrder, takenTypedIds);
            }
        }
        else
        {
            throw new NotImplementedException($"BestmixDomainType {materialTypedId!.DomainTypeName}");
        }

        return matchingType;
    }

    /// <summary>
    /// Returns the first entry of formulasInParentComposition, in the given order, whose typed id
    /// is among the mapped targets of materialTypedId and not yet taken. Returns null when the id
    /// has no mapping or every candidate is taken. Example: mapping R5 to {P1, P2}, entries ordered
    /// [P2, P1] and P2 taken give P1.
    /// </summary>
    private static NorrorelTypedId? TryGetFormulaWithSameMaster(NorrorelTypedId materialTypedId, Dictionary<NorrorelTypedId, HashSet<NorrorelTypedId>> targetTypedIdsBySourceTypedId, IEnumerable<CompositionValue> formulasInParentComposition, List<NorrorelTypedId> takenTypedIds)
    {
        NorrorelTypedId? matchingType = null;
        if (targetTypedIdsBySourceTypedId.TryGetValue(materialTypedId, out var targetTypedIds))
        {
            var matchingCompositionValue = formulasInParentComposition.FirstOrDefault(x => targetTypedIds.Contains(x.MaterialTypedId) && !takenTypedIds.Contains(x.MaterialTypedId));
            if (matchingCompositionValue != null)
            {
                matchingType = matchingCompositionValue.MaterialTypedId;
            }
        }
        return matchingType;
    }

    /// <summary>
    /// Removes nutrient and value-type pairs from selectedNutrientsWithConstraintTypes in place,
    /// according to the view settings in sharedState. Dry matter, identified by
    /// systemNutrientDryMatterId, survives the view and value-type filters but not the percentual
    /// filter at the end.
    /// </summary>
    public static void ApplyNutrientFilters(List<(int nutrientId, string nutrientValueTypeName)> selectedNutrientsWithConstraintTypes, HashSet<(int NutrientId, string NutrientValueTypeName)> requiredNutrientWithConstraints, CompareRecipeSharedState sharedState, int? systemNutrientDryMatterId)
    {
        // Views other than WithValues and WithConstraints skip this first filter.
        if (sharedState.NutrientViewName == BestmixRecipeViewAnalysis.WithValues.Name)
        {
            selectedNutrientsWithConstraintTypes.RemoveAll(x =>
            {
                // WithValues (full analysis). Only values in view level are used
                return !sharedState.NutrientIdsWithValueType.Any(n => n.Item1 == x.nutrientId && n.Item2 == x.nutrientValueTypeName)
                       && !requiredNutrientWithConstraints.Any(n => n.NutrientId == x.nutrientId && n.NutrientValueTypeName == x.nutrientValueTypeName)
                       && x.nutrientId != systemNutrientDryMatterId;
            });
        }
        else if (sharedState.NutrientViewName == BestmixRecipeViewAnalysis.WithConstraints.Name)
        {
            // WithConstraints (top constraints). Only constraints and required values are used
            selectedNutrientsWithConstraintTypes.RemoveAll(x =>
            {
                return !requiredNutrientWithConstraints.Any(n => n.NutrientId == x.nutrientId && n.NutrientValueTypeName == x.nutrientValueTypeName) && x.nutrientId != systemNutrientDryMatterId;
            });
        }

        // Example: with selected value types {A}, a pair (5, B) is removed while (dry matter, B)
        // stays.
        selectedNutrientsWithConstraintTypes.RemoveAll(x =>
        {
            return !sharedState.SelectedNutrientValueTypeNames.Contains(x.nutrientValueTypeName) // target level nutrient Value types should match
                   && x.nutrientId != systemNutrientDryMatterId; // Dry matter should always be included if it exists
        });

        // This filter has no dry matter exception, so an absolute dry matter pair is removed too.
        if (sharedState.SourceFormula.IsPercentual) // Always removed for target if percentual formula
        {
            selectedNutrientsWithConstraintTypes.RemoveAll(x => x.nutrientValueTypeName == BestmixFormulaNutrientValueType.Absolute.Name);
        }
    }
}
