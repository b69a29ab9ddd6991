/*
 * Builds the rows for a composition tab that compares a recipe's material constraints with those
 * pushed from framework formulas. It walks the material tree of a clone of the shared state's
 * original recipe. For each node it resolves the parent formula and skips nodes whose parent is
 * blocked, unless the user has the permission to ignore blocks. It then scales the node's
 * constraint into visual values and adds one or two rows, depending on the min/max and limits
 * push/pull commands stored on that constraint. The shared state arrives as a pass-through object,
 * so the executor must run in the client context.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.Formulas.PushPull;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction("CompareRecipeFrameworkGetRowsForCompositionTab")]
    public class CompareRecipeFrameworkGetRowsForCompositionTab : BestmixSharedFunctionExecutor<Domain.DomainObjects.Formulas.Formula>
    {
        /// <summary>
        /// These helpers are created again at the start of each Execute call, so no state is
        /// carried from one call to the next.
        /// </summary>
        private FormulaHelper _formulaHelper;
        private UnitConverterComposition _unitConverterComposition;
        private FormulaCalculateCompositionAmountsHelper _formulaCalculateCompositionAmountsHelper;

        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // The shared state reaches this executor only as an in-memory pass-through object, so
            // any context other than the client context fails here.
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "CompareRecipeSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction CompareRecipeFrameworkGetRowsForCompositionTab requires CompareRecipeSharedState");

            var sharedState = (CompareRecipeSharedState)args.PassThroughObject;
            var compareRows = new CompareRecipeFrameworkCompositionRowCollection();

            // The loop writes visual values into constraints reached through this object, so it
            // works on the clone rather than on OriginalRecipe.
            var sourceRecipe = sharedState.OriginalRecipe.Clone();

            // This starts at 0 and parentFormula starts as the recipe itself, so top-level nodes
            // (parent 0) need no lookup.
            var previousParentNodeId = 0;
            _formulaHelper = new FormulaHelper(BusinessServices);
            _unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
            _formulaCalculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(BusinessServices, _formulaHelper);

            // Computed once for the whole recipe and passed to every per-node factor calculation
            // below.
            var sourceConvertReferenceValueFromBase = await _formulaCalculateCompositionAmountsHelper.ConvertReferenceValueFromBase(sourceRecipe);
            var pushPullCacheHelper = new FormulaPushPullFrameworkCacheHelper(BusinessServices);
            var useRecipeVersions = new ApplicationSettings(Context).UseRecipeVersions;

            var sourceTree = FormulaMaterialTreeHelper.BuildTreeFromComposition(sourceRecipe);
            // Split rows take node ids above this maximum, so they never clash with real tree
            // nodes. For example, with a maximum of 12 the first split row gets 13 and the next
            // gets 14. Max needs at least one non-root node and throws when there is none.
            var maxTreeNode = sourceTree.TreeNodesWithoutRoot.Max(x => x.NodeId);

            var parentFormula = (Formula)sourceRecipe;
            foreach (var treeNode in sourceTree.TreeNodesWithoutRoot)
            {
                var materialTypedId = sourceTree.GetTypedIdForNodeId(treeNode.NodeId, false);
                // The parent formula is looked up again only when the parent id changes from the
                // previous node's, so consecutive siblings reuse it.
                if (treeNode.ParentNodeId != previousParentNodeId)
                {
                    if (treeNode.ParentNodeId == 0)
                        parentFormula = sourceRecipe;
                    else
                    {
                        var formulaTypedId = sourceTree.GetTypedIdForNodeId(treeNode.ParentNodeId, false);
                        // Single requires exactly one included sub-formula with this typed id and
                        // throws otherwise.
                        parentFormula = sourceRecipe.IncludedSubFormulas.Single(x => x.GetTypedId() == formulaTypedId);
                    }

                    previousParentNodeId = treeNode.ParentNodeId;
                }

                // A node under a blocked parent produces no row at all, unless the user has the
                // ignore-blocked-recipe permission.
                if (!parentFormula.BlockedRecipe || Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe))
                {
                    var isFixedRecipe = false;
                    var isManualRecipe = false;
                    var activeProductFromMaster = false;
                    var isBlockedRecipe = false;
                    // The four flags keep their false defaults for a node that is neither a recipe
                    // nor a product.
                    if (materialTypedId.IsRecipe())
                    {
                        var recipe = sourceRecipe.IncludedSubFormulas.Single(x => x.GetTypedId() == materialTypedId) as Recipe;
                        isFixedRecipe = recipe.IsFixedInc;
                        isManualRecipe = recipe.IsManualInc;
                        isBlockedRecipe = recipe.BlockedRecipe;
                    }
                    else if (materialTypedId.IsProduct())
                    {
                        var product = sourceRecipe.IncludedSubFormulas.Single(x => x.GetTypedId() == materialTypedId);
                        activeProductFromMaster = product.ActiveVersion;
                        isBlockedRecipe = product.BlockedRecipe;
                    }

                    // A parent without a constraint for this material gets a fresh default one, so
                    // every visible node still yields a row.
                    var materialConstraint = parentFormula.MaterialConstraints.Find(materialTypedId, false) ?? new MaterialConstraint(materialTypedId, false);
                    var materialConstraintFactor = _formulaCalculateCompositionAmountsHelper.MaterialConstraintFactor(sourceRecipe, parentFormula, materialConstraint.ConstraintType, sourceConvertReferenceValueFromBase, _unitConverterComposition);
                    // When ApplyFactor100 returns null the factor becomes 1, and the visual values
                    // then equal the raw ones.
                    materialConstraintFactor = _formulaHelper.ApplyFactor100(sourceRecipe, sourceRecipe, materialConstraintFactor, materialConstraint.ConstraintType.IsAbsOrDmConstraint()) ?? 1;

                    SetVisualValues(materialConstraint, materialConstraintFactor);

                    var rowToAdd = new CompareRecipeFrameworkCompositionRow(materialConstraint.Material, treeNode, activeProductFromMaster, isFixedRecipe, isManualRecipe, isBlockedRecipe, sharedState.TranslatedEnumKey);
                    rowToAdd.SetSourceMaterialConstraint(materialConstraint);

                    // Both framework constraints are fetched for every node, but each is used only
                    // in the branches where its matching command exists.
                    var frameworkMinMaxMaterialConstraint = await pushPullCacheHelper.GetFrameworkMaterialConstraint(sourceRecipe, materialConstraint, FormulaPushPullRestoreMode.MinMax);
                    var frameworkLimitsMaterialConstraint = await pushPullCacheHelper.GetFrameworkMaterialConstraint(sourceRecipe, materialConstraint, FormulaPushPullRestoreMode.Amounts);

                    // A command is loaded only when the constraint holds its id; a missing id
                    // leaves the command null and selects one of the branches below.
                    var minMaxCommand = materialConstraint.MinMaxCommandId != null ? await pushPullCacheHelper.GetPushPullCommand(materialConstraint.MinMaxCommandId.Value) : null;
                    var limitCommand = materialConstraint.LimitsCommandId != null ? await pushPullCacheHelper.GetPushPullCommand(materialConstraint.LimitsCommandId.Value) : null;
                    // Both commands point to the same framework formula, so one row carries both
                    // the min/max and the amounts framework constraint under one display value.
                    if (minMaxCommand != null && limitCommand != null && minMaxCommand.FrameworkFormulaId == limitCommand.FrameworkFormulaId)
                    {
                        SetVisualValues(frameworkMinMaxMaterialConstraint, materialConstraintFactor);
                        SetVisualValues(frameworkLimitsMaterialConstraint, materialConstraintFactor);

                        var frameworkFormula = BusinessServices.ListObjectCache.Get<ListRecipe>(minMaxCommand.FrameworkFormulaId);
                        // With recipe versions enabled the full DisplayValue is shown; otherwise
                        // the version is left out.
                        var frameworkDisplayValueWithoutVersion = useRecipeVersions ? frameworkFormula.DisplayValue : frameworkFormula.DisplayValueWithoutVersion;

                        rowToAdd.SetFrameworkMaterialConstraint(frameworkMinMaxMaterialConstraint, FormulaPushPullRestoreMode.MinMax, frameworkDisplayValueWithoutVersion);
                        rowToAdd.SetFrameworkMaterialConstraint(frameworkLimitsMaterialConstraint, FormulaPushPullRestoreMode.Amounts, frameworkDisplayValueWithoutVersion);
                        compareRows.Add(rowToAdd);
                    }
                    else if (minMaxCommand != null && limitCommand != null && minMaxCommand.FrameworkFormulaId != limitCommand.FrameworkFormulaId)
                    {
                        // The commands point to different framework formulas, so the node is split
                        // into two rows: the first shows the min/max framework and the second
                        // shows the limits framework.
                        SetVisualValues(frameworkMinMaxMaterialConstraint, materialConstraintFactor);
                        SetVisualValues(frameworkLimitsMaterialConstraint, materialConstraintFactor);

                        var minMaxFrameworkFormula = BusinessServices.ListObjectCache.Get<ListRecipe>(minMaxCommand.FrameworkFormulaId);
                        var limitFrameworkFormula = BusinessServices.ListObjectCache.Get<ListRecipe>(limitCommand.FrameworkFormulaId);
                        var minMaxDisplayValueWithoutVersion = useRecipeVersions ? minMaxFrameworkFormula.DisplayValue : minMaxFrameworkFormula.DisplayValueWithoutVersion;
                        var limitDisplayValueWithoutVersion = useRecipeVersions ? limitFrameworkFormula.DisplayValue : limitFrameworkFormula.DisplayValueWithoutVersion;

                        rowToAdd.SetFrameworkMaterialConstraint(frameworkMinMaxMaterialConstraint, FormulaPushPullRestoreMode.MinMax, minMaxDisplayValueWithoutVersion);
                        compareRows.Add(rowToAdd);

                        // The split row keeps the original node's hierarchical id, parent and
                        // sibling position but gets a new unique node id from maxTreeNode.
                        var splitRowNode = new NorrorelTreeNode(++maxTreeNode, treeNode.HierarchicalId, treeNode.ParentNodeId, treeNode.SiblingPosition);
                        var rowToAdd2 = new CompareRecipeFrameworkCompositionRow(materialConstraint.Material, splitRowNode, activeProductFromMaster, isFixedRecipe, isManualRecipe, isBlockedRecipe, sharedState.TranslatedEnumKey);
                        // The second row repeats the source constraint so that both rows show the
                        // recipe's own values next to their framework values.
                        rowToAdd2.SetSourceMaterialConstraint(materialConstraint);
                        rowToAdd2.SetFrameworkMaterialConstraint(frameworkLimitsMaterialConstraint, FormulaPushPullRestoreMode.Amounts, limitDisplayValueWithoutVersion);
                        compareRows.Add(rowToAdd2);
                    }
                    else if (minMaxCommand != null && limitCommand == null)
                    {
                        // Only a min/max command exists, so the row gets only the min/max
                        // framework constraint.
                        SetVisualValues(frameworkMinMaxMaterialConstraint, materialConstraintFactor);
                        var minMaxFrameworkFormula = BusinessServices.ListObjectCache.Get<ListRecipe>(minMaxCommand.FrameworkFormulaId);
                        var minMaxDisplayValueWithoutVersion = useRecipeVersions ? minMaxFrameworkFormula.DisplayValue : minMaxFrameworkFormula.DisplayValueWithoutVersion;

                        rowToAdd.SetFrameworkMaterialConstraint(frameworkMinMaxMaterialConstraint, FormulaPushPullRestoreMode.MinMax, minMaxDisplayValueWithoutVersion);
                        compareRows.Add(rowToAdd);
                    }
                    else if (minMaxCommand == null && limitCommand != null)
                    {
                        // Only a limits command exists, so the row gets only the amounts framework
                        // constraint.
                        SetVisualValues(frameworkLimitsMaterialConstraint, materialConstraintFactor);
                        var limitFrameworkFormula = BusinessServices.ListObjectCache.Get<ListRecipe>(limitCommand.FrameworkFormulaId);
                        var limitDisplayValueWithoutVersion = useRecipeVersions ? limitFrameworkFormula.DisplayValue : limitFrameworkFormula.DisplayValueWithoutVersion;

                        rowToAdd.SetFrameworkMaterialConstraint(frameworkLimitsMaterialConstraint, FormulaPushPullRestoreMode.Amounts, limitDisplayValueWithoutVersion);
                        compareRows.Add(rowToAdd);
                    }
                    else
                    {
                        // With neither command, the row shows only the source constraint and has
                        // no framework side.
                        compareRows.Add(rowToAdd);
                    }
                }
            }

            // The response holds the rows in tree order, with each split row placed directly after
            // its first half.
            return FunctionResponse.Ok(compareRows);
        }

        /// <summary>
        /// Changes the constraint in place: the type name goes through ConvertAmountRecipe2Amount,
        /// and all six bounds are multiplied by the factor. For example, Minimum 2 with factor 50
        /// gives VisualMinimum 100. Each constraint is passed here once per node, so the scaling is
        /// applied once.
        /// </summary>
        private void SetVisualValues(MaterialConstraint materialConstraint, double factor)
        {
            materialConstraint.ConstraintTypeName = SharedFormulaHelper.ConvertAmountRecipe2Amount(materialConstraint.ConstraintTypeName);
            materialConstraint.VisualMinimum = materialConstraint.Minimum * factor;
            materialConstraint.VisualMaximum = materialConstraint.Maximum * factor;
            materialConstraint.VisualLowerLimit = materialConstraint.LowerLimit * factor;
            materialConstraint.VisualUpperLimit = materialConstraint.UpperLimit * factor;
            materialConstraint.VisualRootMinimum = materialConstraint.RootMinimum * factor;
            materialConstraint.VisualRootMaximum = materialConstraint.RootMaximum * factor;
        }
    }

    /// <summary>
    /// Groups two AnalysisDisplayValue entries with an optional numeric product value.
    /// </summary>
    internal class AnalysisDisplayValueCollection
    {
        public AnalysisDisplayValue DisplayValueOnType { get; set; }
        public AnalysisDisplayValue DisplaySupplyValueOnType { get; set; }
        public double? ProductDisplayValue { get; set; }
    }
}
