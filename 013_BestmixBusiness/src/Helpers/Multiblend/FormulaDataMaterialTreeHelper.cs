/*
 * Builds and maintains the material tree of a multiblend formula. Two public builders take the
 * top-level materials from either the composition or the material constraints and pass them, with
 * a matching include reader, to one iterative depth-first walk. That walk adds a node for each
 * material occurrence, expands every non-ingredient through formulasByTypedId, and raises flags on
 * the main FormulaData instead of failing for empty or blocked recipes. PostProcessMaterialTree
 * then runs on a built tree to swap product masters for their active products, refresh version and
 * validity state, and optionally rebuild main constraints from sub-recipes. The remaining methods
 * keep the per-dimension and global formula-related lookup maps in step with the trees, with
 * Remove methods undoing what the Sync methods register.
 */
using System.Collections.Concurrent;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Security;

using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Business.Helpers.Multiblend;

/// <summary>
/// Has no fields; every method works only on the objects passed in, changing FormulaData flags,
/// trees and related-data maps in place.
/// </summary>
public static class FormulaDataMaterialTreeHelper {

    /// <summary>
    /// Builds the tree from the main formula's Composition and reads each included formula's
    /// Composition too. The MaterialTree is created with false as its second argument. Apart from
    /// the include reader, that is the only difference from the constraint-based builder.
    /// </summary>
    public static MaterialTree BuildTreeFromComposition(
        FormulaData mainFormula,
        IDictionary<int, NorrorelTypedId> activeProductTypedIdByProductMasterId,
        IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId,
        PermissionSet permissions
        ) {

        // The permission is read once here, so every blocked-recipe check during the walk uses the
        // same answer.
        bool hasFunctionIgnoreBlockedRecipe = permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe);

        var mainLevelMaterialTypedIds = mainFormula.Composition.Select(x => x.MaterialTypedId).ToList();
        DepthFirstBuildTree(mainFormula, mainLevelMaterialTypedIds, activeProductTypedIdByProductMasterId, formulasByTypedId, hasFunctionIgnoreBlockedRecipe,
            GetIncludedMaterialsFromComposition,
            out var tree, out var materialTypedIdByNodeId, out var nodeIdsByMaterialTypedId
            );

        return new MaterialTree(tree, false, materialTypedIdByNodeId, nodeIdsByMaterialTypedId);
    }

    /// <summary>
    /// Same walk as the composition builder, but top-level and included materials come from
    /// MaterialConstraints. Included products also set HasFixedIncludes, and the tree is created
    /// with true as its second argument.
    /// </summary>
    public static MaterialTree BuildTreeFromConstraints(
        FormulaData mainFormula,
        IDictionary<int, NorrorelTypedId> activeProductTypedIdByProductMasterId,
        IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId,
        PermissionSet permissions
        ) {

        bool hasFunctionIgnoreBlockedRecipe = permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe);

        var mainLevelMaterialTypedIds = mainFormula.MaterialConstraints.Select(x => x.MaterialTypedId).ToList();
        DepthFirstBuildTree(mainFormula, mainLevelMaterialTypedIds, activeProductTypedIdByProductMasterId, formulasByTypedId, hasFunctionIgnoreBlockedRecipe,
            GetIncludedMaterialsFromConstraints,
            out var tree, out var materialTypedIdByNodeId, out var nodeIdsByMaterialTypedId
        );

        return new MaterialTree(tree, true, materialTypedIdByNodeId, nodeIdsByMaterialTypedId);
    }

    /// <summary>
    /// Iterative pre-order walk in which an explicit stack of (material, parent node id) pairs
    /// replaces recursion. parentHierarchicalIdPath lists the HierarchicalId of each ancestor of
    /// the node being added. childIndexCountersStack holds one next-child index per path entry plus
    /// the initial one, with the current parent's counter on top. Both are updated only when the
    /// popped pair's parent differs from the previous one. Invalid recipes only set flags; a
    /// missing parent node or a material loop throws InvalidOperationException.
    /// </summary>
    private static void DepthFirstBuildTree(
        FormulaData mainFormula,
        List<NorrorelTypedId> mainLevelMaterialTypedIds,
        IDictionary<int, NorrorelTypedId> activeProductTypedIdByProductMasterId,
        IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId,
        bool hasFunctionIgnoreBlockedRecipe,
        Func<NorrorelTypedId, FormulaData, IDictionary<int, NorrorelTypedId>, IDictionary<NorrorelTypedId, FormulaData>, bool, List<NorrorelTypedId>> getIncludedMaterials,
        out NorrorelTree tree,
        out Dictionary<int, NorrorelTypedId> materialTypedIdByNodeId,
        out Dictionary<NorrorelTypedId,List<int>> nodeIdsByMaterialTypedId
        ) {

        var mainFormulaTypedId = mainFormula.Model.TypedId;

        tree = new NorrorelTree();                                                                 //Norrorel tree for multiblend
        // Both maps are filled for every node added below, so the root and every material
        // occurrence can be looked up in either direction.
        materialTypedIdByNodeId = new Dictionary<int, NorrorelTypedId> {                           //Node ids are 1-1 mapping with contents of the linked list of each material node, also 0 is a special case for the top node
            { 0, mainFormulaTypedId }
        };
        nodeIdsByMaterialTypedId = new Dictionary<NorrorelTypedId, List<int>> {                    //Moderately rarely is a single node enough, at least a small list is needed and so storing them alwys in a list is simplest
            { mainFormulaTypedId, [0] }
        };



        // The value -1 differs from the root id 0 used by every first-level pair, so the first pop
        // always takes the ancestor-path branch and registers the root on the path.
        int parentNodeId = -1;
        var parentHierarchicalIdPath = new List<int>();
        var childIndexCountersStack = new Stack<int>();


        // This extra counter sits below the one pushed when the root's HierarchicalId joins the
        // path. The stack therefore stays one entry longer than the path, and truncating the path
        // never empties it.
        childIndexCountersStack.Push(0);                                                //Always create first top node
        // Only sets mainFormula.InvalidRecipeWithNoMaterials when the main formula is a recipe
        // with no top-level materials; the walk goes on either way, with nothing to pop in that
        // case.
        ValidateRecipeHasMaterials(mainFormula, mainFormula, mainLevelMaterialTypedIds.Count);                  //Validate top node being recipe and having no materials
        ValidateRecipeIsNotBlocked(mainFormula, mainFormula, hasFunctionIgnoreBlockedRecipe);                   //tfs-item 182999...

        var stack = new Stack<(NorrorelTypedId typedId, int parentNodeId)>();

        // Pushing in reverse makes the first listed material pop first, so siblings keep their
        // listed order and get child indexes 0, 1, 2 and so on.
        for (int i = mainLevelMaterialTypedIds.Count - 1; i >= 0; i--) {          //Always create first level nodes before starting depthfirst logic
            stack.Push((mainLevelMaterialTypedIds[i], 0));
        }

        while (stack.Count > 0) {
        
            (var typedId, var currentParentNodeId) = stack.Pop();

            // Example: main composition [A recipe, B ingredient], with A's composition [C].
            // Popping A (parent 0) appends the root's HierarchicalId and a fresh counter. Popping
            // C (parent A) appends A's id and another counter. Popping B (parent 0) finds the
            // root's id at index 0, removes the one entry after it and pops one counter, so B
            // resumes the root's counter and gets child index 1.
            if (currentParentNodeId != parentNodeId) {                                 //Update ancestor path
                var parentNode = tree.TreeNodeByNodeId.GetValueForKey(currentParentNodeId) 
                    ?? throw new InvalidOperationException($"The parent {nameof(NorrorelTreeNode)} with id {currentParentNodeId} could not be found.");
                var parentHierarchicalId = parentNode.HierarchicalId;

                // A parent already on the path means the walk has climbed back to an ancestor.
                // Otherwise the parent must be the node added just before, because its includes
                // were pushed last, so the path grows by one level.
                var existingNodeIndex = parentHierarchicalIdPath.IndexOf(parentHierarchicalId);
                if (existingNodeIndex != -1) {
                    var removeCount = parentHierarchicalIdPath.Count - (existingNodeIndex + 1);
                    parentHierarchicalIdPath.RemoveRange(existingNodeIndex + 1, removeCount);
                    for (var childrenCountIndex = 0; childrenCountIndex < removeCount; childrenCountIndex++) {
                        childIndexCountersStack.Pop();
                    }
                } else {
                    parentHierarchicalIdPath.Add(parentHierarchicalId);
                    childIndexCountersStack.Push(0);
                }
                parentNodeId = currentParentNodeId;
            }

            // Taking the counter off and pushing it back incremented gives each sibling under the
            // current parent the next child index.
            var childCounter = childIndexCountersStack.Pop();       //Counter of children nodes that generated by current node

            // Every occurrence of a material gets its own node. The list collects them in creation
            // order, so First() below is the earliest occurrence.
            var nodeIds = nodeIdsByMaterialTypedId.GetOrAddValueForKey(typedId, () => new List<int>());

            NorrorelTreeNode materialNode;
            if (nodeIds.Any()) {
                var linkedNode = tree.TreeNodeByNodeId.GetValueForKey(nodeIds.First());     //Put node into same list structure as first node where it occurs before
                materialNode = tree.AddSingleNode(currentParentNodeId, childCounter++, linkedNode);
            } else {
                materialNode = tree.AddSingleNode(currentParentNodeId, childCounter++);     //Put node into its own list structure since no instance of the same material yet
            }

            childIndexCountersStack.Push(childCounter);
            materialTypedIdByNodeId.Add(materialNode.NodeId, typedId);
            nodeIds.Add(materialNode.NodeId);


            // Ingredients are leaves. Every other domain type, product masters and products
            // included, is expanded through the include reader and looked up in formulasByTypedId.
            if (HasIncludedMaterials(typedId)) {
                // A material whose new node carries a HierarchicalId already on the ancestor path
                // counts as including itself. Throwing here stops the walk before that include is
                // expanded again.
                if(parentHierarchicalIdPath.Contains(materialNode.HierarchicalId)) { //Not allowed to include itself in any way
                    throw new InvalidOperationException("Formula loop detected.");
                }

                // The reader receives the material's own typed id, so a product master stays
                // stored in the tree as the master; only the formula lookup inside the reader uses
                // its active product.
                var includedMaterials = getIncludedMaterials(typedId, mainFormula, activeProductTypedIdByProductMasterId, formulasByTypedId, hasFunctionIgnoreBlockedRecipe);

                // The new node is the parent of each pushed include, so the next pop is this
                // node's first include and extends the ancestor path by one level.
                for (int i = includedMaterials.Count - 1; i >= 0; i--) {         //Always create multi-level nodes before starting depthfirst logic
                    stack.Push((includedMaterials[i], parentNodeId: materialNode.NodeId));
                }
            }
        }
    }

    /// <summary>
    /// Ingredient is the only domain type treated as a leaf; any other name, unrecognised ones
    /// included, is expanded.
    /// </summary>
    private static bool HasIncludedMaterials(NorrorelTypedId typedId)
        => typedId.DomainTypeName != BestmixDomainType.Ingredient.Name;


    /// <summary>
    /// Include reader for composition trees. It resolves product masters, records recipe and
    /// linked-product flags on the main formula, then returns the included formula's Composition
    /// material ids in listed order. Empty or blocked recipes only set flags; a product master with
    /// no active product throws KeyNotFoundException.
    /// </summary>
    private static List<NorrorelTypedId> GetIncludedMaterialsFromComposition(
        NorrorelTypedId formulaTypedId,
        FormulaData mainFormula,
        IDictionary<int, NorrorelTypedId> activeProductTypedIdByProductMasterId,
        IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId,
        bool hasFunctionIgnoreBlockedRecipe
        ) {

        // The mapped id drives the flags and the formula lookup below, while the caller's tree
        // node keeps the original master id.
        formulaTypedId = ValidateAndMapProductMaster(formulaTypedId, mainFormula, activeProductTypedIdByProductMasterId);
        ValidateIncludedRecipe(formulaTypedId, mainFormula);
        ValidateLinkedProduct(formulaTypedId, mainFormula);

        var formula = formulasByTypedId.GetValueForKey(formulaTypedId);
        var materialTypedIds = formula.Composition.Select(x => x.MaterialTypedId).ToList();

        ValidateRecipeHasMaterials(mainFormula, formula, materialTypedIds.Count);                   //Validate included recipe has materials if included is a recipe
        ValidateRecipeIsNotBlocked(mainFormula, formula, hasFunctionIgnoreBlockedRecipe);           //tfs-item 182999...

        return materialTypedIds;
    }

    /// <summary>
    /// Include reader for constraint trees. It runs the same steps as the composition reader plus
    /// ValidateIncludedProduct, so any included product sets HasFixedIncludes, not only one under a
    /// product main formula.
    /// </summary>
    private static List<NorrorelTypedId> GetIncludedMaterialsFromConstraints(
        NorrorelTypedId formulaTypedId,
        FormulaData mainFormula,
        IDictionary<int, NorrorelTypedId> activeProductTypedIdByProductMasterId,
        IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId,
        bool hasFunctionIgnoreBlockedRecipe
        ) {

        formulaTypedId = ValidateAndMapProductMaster(formulaTypedId, mainFormula, activeProductTypedIdByProductMasterId);
        ValidateIncludedRecipe(formulaTypedId, mainFormula);
        // ValidateIncludedProduct runs first, so for an included product HasFixedIncludes is
        // already true and the linked-product check then has nothing left to set.
        ValidateIncludedProduct(formulaTypedId, mainFormula);
        ValidateLinkedProduct(formulaTypedId, mainFormula);

        var formula = formulasByTypedId.GetValueForKey(formulaTypedId);
        var includedMaterialTypedIds = formula.MaterialConstraints.Select(x => x.MaterialTypedId).ToList();


        ValidateRecipeHasMaterials(mainFormula, formula, includedMaterialTypedIds.Count);                   //Validate included recipe has materials if included is a recipe
        ValidateRecipeIsNotBlocked(mainFormula, formula, hasFunctionIgnoreBlockedRecipe);           //tfs-item 182999...

        return includedMaterialTypedIds;
    }


    /// <summary>
    /// A product master id is swapped for the active product's typed id, looked up by the master's
    /// Id. A hit also marks the main formula as having fixed includes and an included master, while
    /// a miss throws KeyNotFoundException. Any other id passes through unchanged.
    /// </summary>
    private static NorrorelTypedId ValidateAndMapProductMaster(NorrorelTypedId formulaTypedId, FormulaData mainFormula, IDictionary<int, NorrorelTypedId> activeProductTypedIdByProductMasterId) {

        if (formulaTypedId.DomainTypeName == BestmixDomainType.ProductMaster.Name) {                                             //Handle product master by swapping to active product if found
            formulaTypedId = activeProductTypedIdByProductMasterId.GetValueForKey(formulaTypedId.Id) ?? throw new KeyNotFoundException("No Active Product found for ProductMaster");
            mainFormula.HasFixedIncludes = mainFormula.HasIncludedMaster = true;      //Set flags for product master
        }

        return formulaTypedId;
    }

    /// <summary>
    /// Only raises mainFormula.HasIncludedRecipes, never clears it or throws; once any included
    /// recipe is read the flag stays true for the rest of the walk.
    /// </summary>
    private static void ValidateIncludedRecipe(NorrorelTypedId formulaTypedId, FormulaData mainFormula) {
        if (!mainFormula.HasIncludedRecipes && formulaTypedId.IsRecipe()) {                                                     //Set flag if the main formula has included recipes
            mainFormula.HasIncludedRecipes = true;
        }
    }

    private static void ValidateIncludedProduct(NorrorelTypedId formulaTypedId, FormulaData mainFormula) {
        if (!mainFormula.HasFixedIncludes && formulaTypedId.IsProduct()) {                                                      //Set flag if the main formula has included products
            mainFormula.HasFixedIncludes = true;
        }
    }

    private static void ValidateLinkedProduct(NorrorelTypedId formulaTypedId, FormulaData mainFormula) {
        // Applies only when the main formula is itself a product and the include's domain type is
        // exactly Product. Like the other flag setters, it never throws or clears a flag.
        if (mainFormula.IsProduct && !mainFormula.HasFixedIncludes && formulaTypedId.DomainTypeName == BestmixDomainType.Product.Name) {        //Set linked products - this also sets HasFixedIncludes for products
            mainFormula.HasFixedIncludes = true;
        }
    }


    /// <summary>
    /// An empty recipe is recorded on the main formula rather than rejected, so the tree is still
    /// built and callers decide from InvalidRecipeWithNoMaterials. A non-recipe formula with no
    /// materials is ignored.
    /// </summary>
    private static void ValidateRecipeHasMaterials(FormulaData mainFormula, FormulaData formula, int numberOfMaterials) {
        if(formula.IsRecipe && numberOfMaterials == 0) {
            mainFormula.InvalidRecipeWithNoMaterials = true;                                                                    //tfs-item 172295 ...
        }
    }

    /// <summary>
    /// A blocked recipe sets BlockedRecipeWithNoPermissions on the main formula only when the user
    /// lacks the ignore-blocked-recipe permission. With that permission, blocked recipes are walked
    /// like any other.
    /// </summary>
    private static void ValidateRecipeIsNotBlocked(FormulaData mainFormula, FormulaData formula, bool hasFunctionIgnoreBlockedRecipe) {

        if (!hasFunctionIgnoreBlockedRecipe && formula.IsRecipe && formula.BlockedRecipe) {
            mainFormula.BlockedRecipeWithNoPermissions = true;                                                                  //tfs-item 182999...
        }
    }


    //---------------------------------------------
    //PostProcess
    //---------------------------------------------

    public static void PostProcessMaterialTree(
        MaterialTree tree,
        FormulaData mainFormula,
        RecipeMultiblend recipeMultiblend,
        int? mappedDimensionId,
        IDictionary<int, NorrorelTypedId> activeProductTypedIdByProductMasterId,
        IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId,
        RecipeMultiblendDimensionFormulaRelatedData formulaRelatedData,
        bool resurrectMainConstraintsFromSubrecipes, 
        bool useRecipeVersions
        ) {

        // Runs four steps in order: the version check, product master replacement, the
        // main-formula validity copy, and the optional constraint rebuild. All but the master step
        // apply only when the main formula is a main recipe.
        if(useRecipeVersions && mainFormula.Model.IsMainRecipe) {
            // Every recipe id in the tree is resolved to its list formula, and each must be a
            // ListRecipe for the Cast below to succeed.
            var recipes = tree.GetMaterialTypedIds().Where(typedId => typedId.IsRecipe()).Select(typedId => formulasByTypedId.GetValueForKey(typedId).Model.ListFormula);
            mainFormula.HasMultipleVersionsOfSameIncludedRecipe = RecipeVersionHelper.HasMultipleVersionsOfSameRecipe(recipes.Cast<ListRecipe>());
        }

        // Runs only when the build met a product master. The walk rebuilds each node's ancestor
        // chain from ParentNodeId alone, so it relies on TreeNodesWithoutRoot listing every parent
        // before its children.
        if (mainFormula.HasIncludedMaster) {
            // Unlike the build, this path holds node ids, starting with the root 0, so it can be
            // handed straight to SetHasIncludedMasterFlagOnAllParents.
            var fullNodePathStack = new List<int>();
            int nodeId = -1;
            // isTopNode means the current node's parent is the root, so the node is a first-level
            // material of the main formula.
            bool isTopNode = true;
            NorrorelTypedId parentTypedId = null;
            foreach (var node in tree.TreeNodesWithoutRoot) {

                if (node.ParentNodeId != nodeId) {                                 //Update ancestor path
                    
                    // Same truncate-or-append update as in the build: a parent already on the path
                    // means a climb back to it; otherwise the path grows by that parent.
                    var existingNodeIndex = fullNodePathStack.IndexOf(node.ParentNodeId);
                    if (existingNodeIndex != -1) {
                        var removeCount = fullNodePathStack.Count - (existingNodeIndex + 1);
                        fullNodePathStack.RemoveRange(existingNodeIndex + 1, removeCount);
                    } else {
                        fullNodePathStack.Add(node.ParentNodeId);
                    }

                    nodeId = node.ParentNodeId;
                    isTopNode = node.ParentNodeId == 0;

                    parentTypedId = tree.GetTypedIdForNodeId(node.ParentNodeId);
                }

                var typedId = tree.GetTypedIdForNodeId(node.NodeId);

                if(typedId.DomainTypeName == BestmixDomainType.ProductMaster.Name) {                                             //Handle product master by swapping to active product if found
                    var activeProductTypedId = activeProductTypedIdByProductMasterId.GetValueForKey(typedId.Id) ?? throw new KeyNotFoundException("No Active Product found for ProductMaster");
                    tree.ReplaceTypedIdForNodeId(node.NodeId, typedId, activeProductTypedId, true);
                    if (!isTopNode) { //Populate materials (also nodes) between product master and recipes where the product master is referenced
                        Ensure.That(parentTypedId.IsRecipe(), "A product master can only occur in an include, if that include is a recipe.");
                        // The mapping is keyed by the parent recipe's Id and maps active product
                        // to master. TryAdd keeps the first master recorded for a given active
                        // product under that recipe. The map lives in formulaRelatedData, so later
                        // walks of this or other main recipes reuse it.
                        formulaRelatedData.TypedIdMappingForOwnLevelOfIncludedRecipeId
                            .GetOrAdd(parentTypedId.Id, _ => new ConcurrentDictionary<NorrorelTypedId, NorrorelTypedId>())
                            .TryAdd(activeProductTypedId, typedId);
                    } 
                    // The path includes the root, so the main formula and every formula above this
                    // node get HasFixedIncludes and HasIncludedMaster. Each ancestor's typed id
                    // must be in formulasByTypedId, or GetFormulaForNodeId throws.
                    SetHasIncludedMasterFlagOnAllParents(fullNodePathStack, tree, formulasByTypedId);

                } else if (
                    !isTopNode
                    && typedId.DomainTypeName == BestmixDomainType.Product.Name
                    && parentTypedId.DomainTypeName == BestmixDomainType.Recipe.Name
                    && formulaRelatedData.TypedIdMappingForOwnLevelOfIncludedRecipeId.TryGetValue(parentTypedId.Id, out var typedIdMapping)
                    && typedIdMapping.TryGetValue(typedId, out var productMastertypedId)
                    ) {
                    // A plain product directly under a recipe whose mapping already lists it is
                    // handled as that recipe's master reference. ReplaceTypedIdForNodeId gets the
                    // recorded master and the product in the same positions as in the master
                    // branch, but with false as the last argument. Its ancestors are then flagged
                    // just as for a master.
                    tree.ReplaceTypedIdForNodeId(node.NodeId, productMastertypedId, typedId, false);
                    SetHasIncludedMasterFlagOnAllParents(fullNodePathStack, tree, formulasByTypedId);
                }
            }
        }

        // Makes sure the multiblend holds a formula entry for this main recipe in the mapped
        // dimension, then copies the current validity onto it.
        if (mainFormula.Model.IsMainRecipe) {
            var formula = recipeMultiblend.Formulas.Find(mainFormula.Model.TypedId, mappedDimensionId);
            if (formula == null) {
                formula = new FormulaProjectFormula {               //No persistent data for this formula to initiate object with
                    FormulaTypeName = BestmixDomainType.Recipe.Name,
                    Id = mainFormula.Id,
                    DimensionId = mappedDimensionId,
                    OptimizationStatus = BestmixFormulaOptimizationStatus.Loaded,
                    Use = true
                };
                recipeMultiblend.Formulas.Add(formula);             //Add runtime only formula object to recipeMultiblend.Formulas, future modified attributes need to be set from mainFormula anyway before saving
            }

            formula.IsValidMainFormula = mainFormula.IsValidMainFormula;
        }


        // Rebuilds the main formula's MainMaterialConstraints from the UsedMainMaterialConstraints
        // of each distinct included recipe. A constraint is kept only if its reference type can be
        // evaluated and the sub-recipe still has a matching material constraint.
        if (resurrectMainConstraintsFromSubrecipes && mainFormula.Model.IsMainRecipe) {
            var includedFormulas = tree.GetMaterialTypedIds().Where(typedId => typedId.IsRecipe()).Distinct().Select(typedId => formulasByTypedId.GetValueForKey(typedId)).Where(x => x.UsedMainMaterialConstraints.IsNotNullOrEmpty()).ToList();

            var newMainMaterialConstraints = new List<MainMaterialConstraint>();
            foreach (var formula in includedFormulas) {
                foreach (var constraint in formula.UsedMainMaterialConstraints) {

                    // AbsoluteRef and AmountRef constraints need a valid reference nutrient and
                    // value on the main formula; every other type passes this test.
                    if ((constraint.ConstraintTypeName != BestmixFormulaMaterialConstraintType.AbsoluteRef.Name && constraint.ConstraintTypeName != BestmixFormulaMaterialConstraintType.AmountRef.Name)
                        || mainFormula.HasValidReferenceNutrientAndValue) {

                        // AmountRefRecipe constraints instead need a valid reference nutrient and
                        // value on the included formula itself.
                        if (constraint.ConstraintTypeName != BestmixFormulaMaterialConstraintType.AmountRefRecipe.Name
                            || formula.HasValidReferenceNutrientAndValue) {

                            //new For pipeline mode May 2025:  Remove constraints with no output

                            if (formula.MaterialConstraints.Find(constraint.MaterialTypedId, constraint.IsConcentrate) != null) {
                                // Reached only when the included formula's MaterialConstraints has
                                // an entry for the same material and concentrate flag. The copy is
                                // tagged with the included formula's typed id, which the
                                // replacement below groups by.
                                var newConstraint = new MainMaterialConstraint(
                                    constraint.MaterialTypeName,
                                    constraint.Id,
                                    constraint.IsConcentrate,
                                    formula.Model.TypedId.DomainTypeName,
                                    formula.Model.TypedId.Id
                                ) {
                                    ConstraintTypeName = constraint.ConstraintTypeName,
                                    Minimum = constraint.Minimum,
                                    Maximum = constraint.Maximum,
                                    LowerLimit = constraint.LowerLimit,
                                    UpperLimit = constraint.UpperLimit,
                                    RootMinimum = constraint.RootMinimum,
                                    RootMaximum = constraint.RootMaximum
                                };

                                newMainMaterialConstraints.Add(newConstraint);
                            }
                        }
                    }
                }
            }


            // Example: recipes R1 and R2 are included, and R1 yields two kept constraints while R2
            // yields none. Only R1's existing main constraints are removed and replaced by the two
            // new ones. R2's existing entries stay untouched, even when all of its constraints
            // were filtered out.
            var includedFormulasWithMainConstraintsToResurrect = newMainMaterialConstraints.Select(x => x.FormulaTypedId).ToHashSet();
            mainFormula.MainMaterialConstraints.RemoveAll(x => includedFormulasWithMainConstraintsToResurrect.Contains(x.FormulaTypedId));
            mainFormula.MainMaterialConstraints.AddRange(newMainMaterialConstraints);
        }
    }

    /// <summary>
    /// Marks the formula behind each node id in the path, root included, with HasFixedIncludes and
    /// HasIncludedMaster. A typed id with no formula throws KeyNotFoundException.
    /// </summary>
    private static void SetHasIncludedMasterFlagOnAllParents(List<int> parentNodeIds, MaterialTree tree, IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId)
        => parentNodeIds.Select(parentId => GetFormulaForNodeId(parentId, tree, formulasByTypedId))
            .ForEach(recipe => recipe.HasFixedIncludes = recipe.HasIncludedMaster = true);


    //---------------------------------------------
    //Helper methods
    //---------------------------------------------

    public static FormulaData GetFormulaForNodeId(
        int nodeId,
        MaterialTree tree,
        IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId
        ) {

        // Resolves the node id to a typed id through the tree, then to its formula; a missing
        // formula throws KeyNotFoundException naming the typed id instead of returning null.
        var typedId = tree.GetTypedIdForNodeId(nodeId);

        if (!formulasByTypedId.TryGetValue(typedId, out var formula)) {
            throw new KeyNotFoundException($"{nameof(NorrorelTypedId)} {typedId}");
        }

        return formula;
    }

    /// <summary>
    /// Takes the typed id and the main-recipe flag from the formula's model.
    /// </summary>
    public static MaterialTree GetMaterialTreeForRecipe(
        FormulaData formulaData,
        RecipeMultiblendDimensionFormulaRelatedData formulaRelatedData
        ) => GetMaterialTreeForRecipe(formulaData.Model.TypedId, formulaData.Model.IsMainRecipe, formulaRelatedData);

    /// <summary>
    /// Returns the stored tree for a main recipe. For an included recipe, it takes the first main
    /// recipe registered for it in this dimension, finds the recipe's first node in that main tree,
    /// and returns the branch under that node. The result therefore depends on which main recipe
    /// the set yields first. Non-recipes throw InvalidOperationException; a recipe with no stored
    /// tree or no registered main recipe throws KeyNotFoundException.
    /// </summary>
    public static MaterialTree GetMaterialTreeForRecipe(
        NorrorelTypedId recipeTypedId,
        bool isMainRecipe,
        RecipeMultiblendDimensionFormulaRelatedData formulaRelatedData
        ) {
        MaterialTree materialTree = null;

        if (recipeTypedId.IsRecipe()) {
            if (isMainRecipe) {
                materialTree = formulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(recipeTypedId);
            } else {
                // An empty set counts as not found, so an included recipe with no remaining main
                // recipe falls through to the KeyNotFoundException below.
                var found = formulaRelatedData.MainRecipeIdsForIncludedRecipeId.TryGetValue(recipeTypedId.Id, out var mainRecipeIds);
                if (found && mainRecipeIds.Any()) {
                    //take from one of the main recipes
                    var firstMainRecipeId = mainRecipeIds.First();
                    var mainMaterialTree = formulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, firstMainRecipeId));
                    // Any occurrence can serve as the branch source; the first node id listed for
                    // the recipe is used.
                    var nodeId = mainMaterialTree.GetNodeIdsForTypedId(recipeTypedId).First();
                    materialTree = mainMaterialTree.CreateBranchForNodeId(nodeId);
                }
            }
            if (materialTree == null) {
                throw new KeyNotFoundException($"{nameof(NorrorelTypedId)} {recipeTypedId}");
            }
        } else {
            throw new InvalidOperationException("GetMaterialTreeForRecipe can only be used for recipes.");
        }

        return materialTree;
    }


    /// <summary>
    /// Undoes the main-recipe registration for one dimension. The dimension is removed from each
    /// listed recipe's optimizable dimension set, and the recipe's entry is dropped once no
    /// dimension remains. Ids with no entry, or whose set lacked the dimension, are skipped.
    /// </summary>
    public static void RemoveFormulaRelatedDataForMainRecipes(
        IEnumerable<int> mainRecipeIdsToRemove,
        RecipeMultiblendFormulaRelatedData globalFormulaRelatedData,
        int dimensionId
        ) {
        
        foreach (var mainRecipeId in mainRecipeIdsToRemove) {
            var foundDimensions = globalFormulaRelatedData.DimensionIdsForOptimizableRecipeId.TryGetValue(mainRecipeId, out var dimensionIds);
            // The entry is removed only when this call's Remove emptied the set, so a set that was
            // already empty is left in place.
            if (foundDimensions && dimensionIds.Remove(dimensionId) && dimensionIds.Count == 0) {
                globalFormulaRelatedData.DimensionIdsForOptimizableRecipeId.TryRemove(mainRecipeId, out dimensionIds);
            }
        }
    }

    /// <summary>
    /// Detaches the listed main recipes from one included recipe in this dimension. Returns true
    /// when no main recipe includes it any more, in which case its product master mapping is
    /// dropped too. The optimizable index is trimmed the same way, and once it is empty the
    /// dimension leaves the recipe's global optimizable set. The indexer below requires the
    /// included recipe to be registered for this dimension.
    /// </summary>
    public static bool RemoveFormulaRelatedDataForIncludedRecipe(
        int includedRecipeId,
        IEnumerable<int> mainRecipeIdsToRemove,
        RecipeMultiblendFormulaRelatedData globalFormulaRelatedData,
        RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData,
        int dimensionId
        ) {
        
        var removedIncludedRecipe = false;

        var mainRecipeIdsForIncludedRecipe = dimensionFormulaRelatedData.MainRecipeIdsForIncludedRecipeId[includedRecipeId];
        mainRecipeIdsForIncludedRecipe.ExceptWith(mainRecipeIdsToRemove);

        if (mainRecipeIdsForIncludedRecipe.Count == 0) {
            removedIncludedRecipe = true;
            dimensionFormulaRelatedData.MainRecipeIdsForIncludedRecipeId.TryRemove(includedRecipeId, out mainRecipeIdsForIncludedRecipe);
            dimensionFormulaRelatedData.TypedIdMappingForOwnLevelOfIncludedRecipeId.TryRemove(includedRecipeId, out var _);
        }

        var foundMainRecipesForOptimizableIncludedRecipe = dimensionFormulaRelatedData.MainRecipeIdsForOptimizableIncludedRecipeId.TryGetValue(includedRecipeId, out var mainRecipeIdsForOptimizableIncludedRecipe);
        if (foundMainRecipesForOptimizableIncludedRecipe) {
            mainRecipeIdsForOptimizableIncludedRecipe.ExceptWith(mainRecipeIdsToRemove);
            if (mainRecipeIdsForOptimizableIncludedRecipe.Count == 0) {
                dimensionFormulaRelatedData.MainRecipeIdsForOptimizableIncludedRecipeId.TryRemove(includedRecipeId, out mainRecipeIdsForOptimizableIncludedRecipe);

                var foundDimensions = globalFormulaRelatedData.DimensionIdsForOptimizableRecipeId.TryGetValue(includedRecipeId, out var dimensionIds);
                if (foundDimensions && dimensionIds.Remove(dimensionId) && dimensionIds.Count == 0) {
                    globalFormulaRelatedData.DimensionIdsForOptimizableRecipeId.TryRemove(includedRecipeId, out dimensionIds);
                }
            }
        }

        return removedIncludedRecipe;
    }

    /// <summary>
    /// Registers a built tree in the lookup maps for one dimension. An optimizable main recipe gets
    /// the dimension in the global map. Every distinct recipe id in the tree is linked to the main
    /// recipe in the per-dimension include map. The optimizable ones also enter the optimizable
    /// include map and get the dimension in the global map.
    /// </summary>
    public static void SyncFormulaRelatedDataWithMainAndIncludedRecipes(
        MaterialTree tree,
        FormulaData mainFormula,
        IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId,
        RecipeMultiblendFormulaRelatedData globalFormulaRelatedData,
        RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData,
        int dimensionId
        ) {
        
        // Optimizable means a recipe that is neither manual nor fixed; included recipes are tested
        // the same way below.
        if(mainFormula.IsRecipe && !mainFormula.IsManual && !mainFormula.IsFixed) {
            globalFormulaRelatedData.DimensionIdsForOptimizableRecipeId
                .GetOrAdd(mainFormula.Id, _ => [])
                .Add(dimensionId);
        }

        if (mainFormula.HasIncludedRecipes) {
            // Distinct keeps a recipe that occurs several times in the tree from being looked up
            // and registered more than once.
            var includedRecipeTypedIds = tree.GetMaterialTypedIds().Where(typedId => typedId.IsRecipe()).Distinct().ToList();
            foreach (var includedRecipeTypedId in includedRecipeTypedIds) {
                var includedRecipe = formulasByTypedId.GetValueForKey(includedRecipeTypedId);
                dimensionFormulaRelatedData.MainRecipeIdsForIncludedRecipeId
                    .GetOrAdd(includedRecipeTypedId.Id, _ => [])
                    .Add(mainFormula.Id);

                if (!includedRecipe.IsManual && !includedRecipe.IsFixed) {
                    dimensionFormulaRelatedData.MainRecipeIdsForOptimizableIncludedRecipeId
                        .GetOrAdd(includedRecipeTypedId.Id, _ => [])
                        .Add(mainFormula.Id);

                    globalFormulaRelatedData.DimensionIdsForOptimizableRecipeId
                        .GetOrAdd(includedRecipe.Id, _ => [])
                        .Add(dimensionId);
                }
            }
        }
    }

    /// <summary>
    /// Registers only the main recipe's optimizable dimension, the same first step as
    /// SyncFormulaRelatedDataWithMainAndIncludedRecipes.
    /// </summary>
    public static void SyncFormulaRelatedDataWithMain(
        FormulaData mainFormula,
        RecipeMultiblendFormulaRelatedData globalFormulaRelatedData,
        int dimensionId
        ) {

        if (mainFormula.IsRecipe && !mainFormula.IsManual && !mainFormula.IsFixed) {
            globalFormulaRelatedData.DimensionIdsForOptimizableRecipeId
                .GetOrAdd(mainFormula.Id, _ => [])
                .Add(dimensionId);
        }
    }

    /// <summary>
    /// Acts only when the materials cache keeps data for included formulas. Each listed id becomes
    /// a recipe typed id and is removed from every product's set of main formula typed ids; a
    /// product left with no main formula is dropped.
    /// </summary>
    public static void RemoveFormulaRelatedDataForIncludedProducts(
        IEnumerable<int> mainRecipeIdsToRemove,
        RecipeMultiblendFormulaRelatedData globalFormulaRelatedData,
        RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData
        ) {

        if (globalFormulaRelatedData.MultiblendMaterialsCache.CacheMaterialDataForIncludedFormulas) {
            // The projection is lazy and is re-enumerated by each ExceptWith call below.
            var mainFormulaTypedIdsToRemove = mainRecipeIdsToRemove.Select(id => NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, id));

            // Keys are copied to a list first, so entries can be removed while looping.
            foreach (var key in dimensionFormulaRelatedData.MainFormulaTypedIdsForIncludedProductId.Keys.ToList()) {
                var mainFormulaTypedIdSet = dimensionFormulaRelatedData.MainFormulaTypedIdsForIncludedProductId[key];
                mainFormulaTypedIdSet.ExceptWith(mainFormulaTypedIdsToRemove);
                if(mainFormulaTypedIdSet.Count == 0) {
                    dimensionFormulaRelatedData.MainFormulaTypedIdsForIncludedProductId.TryRemove(key, out mainFormulaTypedIdSet);
                }
            }
        }
    }

    /// <summary>
    /// When the cache is on and the main formula has fixed includes, adds the main formula's typed
    /// id to the set of every distinct product in the tree, keyed by product Id; the product
    /// removal method undoes these entries.
    /// </summary>
    public static void SyncFormulaRelatedDataWithIncludedProducts(
        MaterialTree tree,
        FormulaData mainFormula,
        RecipeMultiblendFormulaRelatedData globalFormulaRelatedData,
        RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData
        ) {

        if (globalFormulaRelatedData.MultiblendMaterialsCache.CacheMaterialDataForIncludedFormulas
            && mainFormula.HasFixedIncludes
        ) {
            var ingredientTypedIds = tree.GetMaterialTypedIds().Where(typedId => typedId.IsProduct()).Distinct();
            foreach (var ingredientTypedId in ingredientTypedIds) {
                dimensionFormulaRelatedData.MainFormulaTypedIdsForIncludedProductId
                    .GetOrAdd(ingredientTypedId.Id, _ => new HashSet<NorrorelTypedId>())
                    .Add(mainFormula.Model.TypedId);
            }
        }
    }

}
