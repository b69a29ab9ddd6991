/*
 * Builds the composition-tab rows that compare a source formula with one or more target dimension
 * formulas. Execute reads the client-side shared state from the pass-through object and first
 * recalculates the target formulas. It then builds a diff material tree and walks each target
 * formula through the helper's TrackParentFormulas, which calls AddRow for each material. AddRow
 * merges its calls into the shared _result. Each row is keyed by material and parent node, holds
 * one source value, and holds one target value per dimension id.
 */
using System.Collections.Concurrent;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("CompareRecipeDimensionGetRowsForCompositionTab")]
public class CompareRecipeDimensionGetRowsForCompositionTab : BestmixSharedFunctionExecutor<Formula>
{
    private CompareRecipeHelper _compareRecipeHelper;
    private CompareRecipeSharedState _sharedState;
    /// <summary>
    /// Shared by every AddRow callback across all dimensions. AddRow searches it for an existing
    /// row before creating one, which is how the target values of several dimensions end up on the
    /// same row.
    /// </summary>
    CompareRecipeDimensionCompositionRowCollection _result = new(); 

    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The shared state reaches this executor only as PassThroughObject, which the message says
        // is not serialized, so execution outside a client context is refused.
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "CompareRecipeSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction CompareRecipeDimensionGetRowsForCompositionTab requires CompareRecipeSharedState");

        _sharedState = (CompareRecipeSharedState)args.PassThroughObject;
        // Selects whether the diff tree matches source and target materials by code; a missing
        // flag counts as false.
        var matchOnCode = args.Bool ?? false;

        _compareRecipeHelper = new(BusinessServices);
       
        // Awaited before the diff tree is built, so the tree and the rows see the refreshed,
        // converted and recalculated target formulas.
        await PrepareTargetFormulas();

        // Targets are keyed by dimension id, so ToDictionary throws if two targets share one. The
        // out map gives, per dimension, the target typed ids that correspond to each source typed
        // id.
        var diffTree = _compareRecipeHelper.CreateDiffMaterialTree(
            _sharedState.SourceFormula,
            _sharedState.TargetDimensionFormulas.ToDictionary(x => x.FormulaDimension.DimensionId),
            out var targetTypedIdsBySourceTypedIdByDimensionId,
            matchOnCode);

        await CreateRows(_sharedState, diffTree, targetTypedIdsBySourceTypedIdByDimensionId);
        return FunctionResponse.Ok(_result);
    }

    private async Task PrepareTargetFormulas()
    {
        var formulaHelper = new FormulaHelper(BusinessServices);
        await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
        var formulaCalculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(BusinessServices, formulaHelper);

        foreach (var targetFormula in _sharedState.TargetDimensionFormulas)
        {
            // Each target is refreshed, its recipe amounts are converted to amounts on the
            // material constraints, and its composition materials are updated with the formula
            // passed as both arguments.
            await formulaHelper.RefreshFormulaRelatedData(targetFormula);

            SharedFormulaHelper.ConvertAmountRecipe2Amount(targetFormula.MaterialConstraints);
            // removing Material versions that have been added due to the details of materialConstraint calculation, which is required for forecasting
            formulaHelper.UpdateMaterialsInComposition(targetFormula, targetFormula);
        }

        // Absolute amounts are computed in one call for all targets, after every target has gone
        // through the loop above.
        await formulaCalculateCompositionAmountsHelper.CalculateAmountsAbsolute(_sharedState.TargetDimensionFormulas);

        var formulaVisualizeDataHelper = new FormulaVisualizeDataHelper(BusinessServices);
        // Visualizes the targets with analysis display values switched off; both optional
        // arguments are passed as null.
        await formulaVisualizeDataHelper.VisualizeAllData(_sharedState.TargetDimensionFormulas, null, null, calculateAnalysisDisplayValues: false);
    }

    private async Task CreateRows(CompareRecipeSharedState sharedState, MaterialTree diffTree,
        Dictionary<int, Dictionary<NorrorelTypedId, HashSet<NorrorelTypedId>>> targetTypedIdsBySourceTypedIdByDimensionId)
    {
        // One dictionary for the whole loop, passed to every TrackParentFormulas call, so entries
        // made for one dimension stay visible to the following ones.
        var swingMaterialConstrainsByDimension = new Dictionary<int, List<Bestmix.Domain.Blobs.Swing.Constraints.SwingMaterialConstraint>>();
        foreach (var targetFormula in sharedState.TargetDimensionFormulas)
        {
            // Formulas are processed one after another; AddRow is handed over as the callback that
            // receives each source/target pair.
            await _compareRecipeHelper.TrackParentFormulas(diffTree, sharedState, targetFormula,
                swingMaterialConstrainsByDimension,
                targetTypedIdsBySourceTypedIdByDimensionId,
                AddRow);
        }
    }

    private void AddRow(int dimensionId, NorrorelTypedId materialTypedId, int parentId, Norrorel.Framework.Core.NorrorelTreeNode treeNode,
        int? targetProductVersion,
        Bestmix.Domain.Blobs.CompositionValue? sourceCompositionValue, Bestmix.Domain.Blobs.MaterialConstraint? sourceMaterialConstraint, Bestmix.Domain.Blobs.MainMaterialConstraint? sourceMainMaterialConstraint, Bestmix.Domain.Blobs.Swing.Constraints.SwingMaterialConstraint? sourceSwingMaterialConstraint,
        Bestmix.Domain.Blobs.CompositionValue? targetCompositionValue, Bestmix.Domain.Blobs.MaterialConstraint? targetMaterialConstraint, Bestmix.Domain.Blobs.MainMaterialConstraint? targetMainMaterialConstraint, Bestmix.Domain.Blobs.Swing.Constraints.SwingMaterialConstraint? targetSwingMaterialConstraint)
    {
        // Row identity is the material plus the tree node's parent node id, so the same material
        // under two different parents gives two rows.
        var row = _result.FirstOrDefault(x => x.MaterialTypedId == materialTypedId && x.ParentId == treeNode.ParentNodeId);
        if (row == null)
        {
            var isFixedInc = false;
            var isManualInc = false;
            // Taken from the first call for this material and parent only. It is true when there
            // is no source composition value but the target has a material constraint.
            var isSource = sourceCompositionValue == null && targetMaterialConstraint != null;
            var isVersioned = false;
            IMaterial? materialObject = null;
            // Only products set isVersioned, from ActiveVersion, and only recipes set the fixed
            // and manual inc flags. Ingredients supply just the material object, and any other
            // type leaves materialObject null.
            if (materialTypedId.IsProduct())
            {
                var product = BusinessServices.ListObjectCache.Get<Domain.ListObjects.Formulas.ListProduct>(materialTypedId.Id);
                isVersioned = product.ActiveVersion;
                materialObject = product;
            }
            else if (materialTypedId.IsRecipe())
            {
                var recipe = BusinessServices.ListObjectCache.Get<Domain.ListObjects.Formulas.ListRecipe>(materialTypedId.Id);
                isFixedInc = recipe.IsFixedInc;
                isManualInc = recipe.IsManualInc;
                materialObject = recipe;
            }
            else if (materialTypedId.IsIngredient())
            {
                materialObject = BusinessServices.ListObjectCache.Get<Domain.ListObjects.ListIngredient>(materialTypedId.Id);
            }

            row = new(materialObject, isSource, treeNode, isVersioned, isFixedInc, isManualInc, _sharedState.TranslatedEnumKey)
            {
                TargetProductVersion = targetProductVersion
            };
            // Set only when the row is created, so the first callback for a material and parent
            // decides the source value.
            row.SourceCompositionValue.SetCompositionValueWithConstraint(sourceCompositionValue, sourceMaterialConstraint, sourceMainMaterialConstraint, sourceSwingMaterialConstraint);

            _result.Add(row);
        }

        // A dimension gets one target value per row; later callbacks for the same dimension and
        // row are ignored. The row's source value is passed in along with the target data.
        if (!row.TargetCompositionValues.ContainsKey(dimensionId))
        {
            row.TargetCompositionValues.Add(dimensionId, new CompareRecipeDimensionCompositionValue(_sharedState.TranslatedEnumKey)
                .SetCompositionValueWithConstraint(targetCompositionValue, targetMaterialConstraint, targetMainMaterialConstraint, targetSwingMaterialConstraint, row.SourceCompositionValue));
        }
    }
}
