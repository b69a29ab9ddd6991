/*
 * Applies batch changes from a change-composition wizard to the main recipe formulas of one
 * multiblend dimension: adding materials, adding them to sub recipes, replacing, removing, and
 * editing material or consolidated constraints. Each public Execute method runs the same four
 * steps in order. It loads data for selected materials that the dimension lacks, strips each
 * affected formula's derived caches and swaps active products back to their product masters, edits
 * composition and constraints in place, then rebuilds material trees, caches, prices and recipe
 * models. The Set methods turn grid edits into a list of recipe and material pairs, send it to a
 * shared function, and copy the returned rows onto the caller's base rows by Id. Everything works
 * on the dimension data and multiblend shared state passed to the constructor, which the helpers
 * created here also hold.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Tracking;
using Bestmix.Business.Helpers.Formulas.PushPull;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.MultiblendItemReport;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;
using System.Collections.Concurrent;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Multiblend;

/// <summary>
/// Bound to one dimension for its lifetime; every Execute call mutates the FormulaData objects
/// inside _dimensionData, so callers see the results through the objects they passed in, not
/// through return values.
/// </summary>
public class MultiblendBatchProcessingChangeCompositionHelper
{

    private readonly IBestmixSharedBusinessServices _bestmixSharedBusinessServices;
    private readonly RecipeMultiblend _multiblend;
    private readonly RecipeMultiblendSharedState _multiblendSharedState;
    private readonly RecipeMultiblendDataHelper _recipeMultiblendDataHelper;
    /// <summary>
    /// Supplies the selected recipe ids (Configuration.Selections.ObjectCollection1) and the chosen
    /// material typed ids that drive fetching, dehydrating and rehydrating.
    /// </summary>
    private readonly RecipeChangeCompositionSharedState _sharedState;
    private readonly RecipeMultiblendBatchProcessingChangeCompositionHelper _batchProcessingChangeCompositionHelper;

    private readonly int _dimensionId;
    /// <summary>
    /// Holds this dimension's formulas keyed by main recipe typed id, plus the per-dimension caches
    /// that the dehydrate step clears and the rehydrate step rebuilds.
    /// </summary>
    private RecipeMultiblendDimensionData _dimensionData;

    /// <summary>
    /// Filled only by the two constraint-change steps, once per recipe id because it is a set;
    /// nothing in this class clears it, so repeated calls on one instance accumulate ids.
    /// </summary>
    public HashSet<int> ChangedRecipeIds { get; private set; } = new();

    /// <summary>
    /// The data helper gets the same dimension id and dimension data as this class, so ingredient,
    /// recipe and product master data it fetches lands in the dimension this class later edits.
    /// </summary>
    public MultiblendBatchProcessingChangeCompositionHelper(RecipeChangeCompositionSharedState sharedState, RecipeMultiblend multiblend, RecipeMultiblendSharedState multiblendSharedState, IBestmixSharedBusinessServices bestmixSharedBusinessServices, int dimensionId, RecipeMultiblendDimensionData dimensionData)
    {
        _multiblend = multiblend;
        _multiblendSharedState = multiblendSharedState;
        _bestmixSharedBusinessServices = bestmixSharedBusinessServices;
        _sharedState = sharedState;
        _dimensionId = dimensionId;
        _dimensionData = dimensionData;
        // Shared by FetchMaterials and RehydrateSharedStateAfterChangingMaterials, so data loaded
        // in the first step is present when trees and fixed formulas are rebuilt.
        _recipeMultiblendDataHelper = new RecipeMultiblendDataHelper(bestmixSharedBusinessServices, multiblendSharedState, dimensionId, dimensionData, multiblend);
        // Used only by the single-row SetMaterialConstraintValues overload to get the consolidated
        // composition factor.
        _batchProcessingChangeCompositionHelper = new RecipeMultiblendBatchProcessingChangeCompositionHelper(bestmixSharedBusinessServices);
    }

    /// <summary>
    /// The steps must run in this order: missing material data is fetched first, formulas are
    /// reduced to product-master form before edits, and all derived data is rebuilt afterwards.
    /// Each step is timed in its own tracker request, and exceptions from any step propagate; the
    /// method itself only ever returns Ok.
    /// </summary>
    public async Task<FunctionResponse> ExecuteAddMaterials(List<BatchProcessingChangeCompositionPerRecipeRow> batchProcessingRows)
    {
        // Awaited before dehydrating so that the rebuild at the end finds data for every newly
        // added ingredient, recipe or product master.
        using (NorrorelTracker.StartRequest("MultiblendBatchProcessingChangeCompositionHelper.FetchMaterials")) await FetchMaterials();
        using (NorrorelTracker.StartRequest("MultiblendBatchProcessingChangeCompositionHelper.DehydrateSharedStateBeforeChangingMaterials")) DehydrateSharedStateBeforeChangingMaterials();
        using (NorrorelTracker.StartRequest("MultiblendBatchProcessingChangeCompositionHelper.AddMaterials")) AddMaterials(batchProcessingRows);
        using (NorrorelTracker.StartRequest("MultiblendBatchProcessingChangeCompositionHelper.RehydrateSharedStateAfterChangingMaterials")) await RehydrateSharedStateAfterChangingMaterials();
        return FunctionResponse.Ok();
    }

    /// <summary>
    /// Here the selection holds sub recipe ids, and the formulas that need rebuilding are the main
    /// recipes that include them. For example, if sub recipe 5 sits in main recipes 1 and 2 and sub
    /// recipe 7 in 2 and 3, mainRecipeIds becomes [1, 2, 3].
    /// </summary>
    public async Task<FunctionResponse> ExecuteAddToSubRecipes(List<BatchProcessingChangeCompositionPerRecipeRow> batchProcessingRows)
    {
        var subRecipeIds = _sharedState.Configuration.Selections.ObjectCollection1.EntityIds.ToList();
        // Distinct keeps a main recipe shared by several selected sub recipes from being
        // dehydrated and rehydrated twice.
        var mainRecipeIds = subRecipeIds.SelectMany(subRecipeId => _dimensionData.DimensionFormulaRelatedData.MainRecipeIdsForIncludedRecipeId[subRecipeId]).Distinct().ToList();

        using (NorrorelTracker.StartRequest("MultiblendBatchProcessingChangeCompositionHelper.FetchMaterials"))await FetchMaterials();
        // Only the derived main recipes are dehydrated and rehydrated here, while AddMaterials
        // still walks the selected ids and the rows for them.
        using (NorrorelTracker.StartRequest("MultiblendBatchProcessingChangeCompositionHelper.DehydrateSharedStateBeforeChangingMaterials")) DehydrateSharedStateBeforeChangingMaterials(mainRecipeIds);
        using (NorrorelTracker.StartRequest("MultiblendBatchProcessingChangeCompositionHelper.AddMaterials")) AddMaterials(batchProcessingRows);
        using (NorrorelTracker.StartRequest("MultiblendBatchProcessingChangeCompositionHelper.RehydrateSharedStateAfterChangingMaterials")) await RehydrateSharedStateAfterChangingMaterials(mainRecipeIds);
        return FunctionResponse.Ok();
    }

    /// <summary>
    /// Each pair in materialsTypedIds is (old material, new material); ReplaceMaterials uses the
    /// pair whose new id matches a row's material. Unlike its siblings, this method returns no
    /// FunctionResponse.
    /// </summary>
    public async Task ExecuteReplaceMaterials(List<BatchProcessingChangeCompositionPerRecipeRow> batchProcessingRows, List<(NorrorelTypedId, NorrorelTypedId)> materialsTypedIds)
    {
        using (NorrorelTracker.StartRequest("MultiblendBatchProcessingChangeCompositionHelper.FetchMaterials")) await FetchMaterials();
        using (NorrorelTracker.StartRequest("MultiblendBatchProcessingChangeCompositionHelper.DehydrateSharedStateBeforeChangingMaterials")) DehydrateSharedStateBeforeChangingMaterials();
        using (NorrorelTracker.StartRequest("MultiblendBatchProcessingChangeCompositionHelper.ReplaceMaterials")) ReplaceMaterials(batchProcessingRows, materialsTypedIds);
        using (NorrorelTracker.StartRequest("MultiblendBatchProcessingChangeCompositionHelper.RehydrateSharedStateAfterChangingMaterials")) await RehydrateSharedStateAfterChangingMaterials();
    }

    /// <summary>
    /// Removal needs no extra material data, but the full fetch, dehydrate and rehydrate cycle
    /// still runs so caches, prices and models match the shortened formulas.
    /// </summary>
    public async Task ExecuteRemoveMaterials(List<BatchProcessingChangeCompositionPerRecipeRow> batchProcessingRows)
    {
        using (NorrorelTracker.StartRequest("MultiblendBatchProcessingChangeCompositionHelper.FetchMaterials")) await FetchMaterials();
        using (NorrorelTracker.StartRequest("MultiblendBatchProcessingChangeCompositionHelper.DehydrateSharedStateBeforeChangingMaterials")) DehydrateSharedStateBeforeChangingMaterials();
        using (NorrorelTracker.StartRequest("MultiblendBatchProcessingChangeCompositionHelper.RemoveMaterials")) RemoveMaterials(batchProcessingRows);
        using (NorrorelTracker.StartRequest("MultiblendBatchProcessingChangeCompositionHelper.RehydrateSharedStateAfterChangingMaterials")) await RehydrateSharedStateAfterChangingMaterials();
    }

    /// <summary>
    /// Only rows marked Update are applied, and each recipe that receives one is recorded in
    /// ChangedRecipeIds.
    /// </summary>
    public async Task<FunctionResponse> ExecuteChangeMaterialConstraints(List<BatchProcessingChangeCompositionPerRecipeRow> batchProcessingRows)
    {
        using (NorrorelTracker.StartRequest("MultiblendBatchProcessingChangeCompositionHelper.FetchMaterials")) await FetchMaterials();
        using (NorrorelTracker.StartRequest("MultiblendBatchProcessingChangeCompositionHelper.DehydrateSharedStateBeforeChangingMaterials")) DehydrateSharedStateBeforeChangingMaterials();
        using (NorrorelTracker.StartRequest("MultiblendBatchProcessingChangeCompositionHelper.ChangeMaterialConstraints")) ChangeMaterialConstraints(batchProcessingRows);
        using (NorrorelTracker.StartRequest("MultiblendBatchProcessingChangeCompositionHelper.RehydrateSharedStateAfterChangingMaterials")) await RehydrateSharedStateAfterChangingMaterials();
        return FunctionResponse.Ok();
    }

    /// <summary>
    /// Same cycle as ExecuteChangeMaterialConstraints, but the edits go to the formulas'
    /// ConsolidatedMaterialConstraints.
    /// </summary>
    public async Task<FunctionResponse> ExecuteChangeConsolidatedMaterialConstraints(List<BatchProcessingChangeConsolidatedCompositionPerRecipeRow> batchProcessingRows)
    {
        using (NorrorelTracker.StartRequest("MultiblendBatchProcessingChangeCompositionHelper.FetchMaterials")) await FetchMaterials();
        using (NorrorelTracker.StartRequest("MultiblendBatchProcessingChangeCompositionHelper.DehydrateSharedStateBeforeChangingMaterials")) DehydrateSharedStateBeforeChangingMaterials();
        using (NorrorelTracker.StartRequest("MultiblendBatchProcessingChangeCompositionHelper.ChangeConsolidatedMaterialConstraints")) ChangeConsolidatedMaterialConstraints(batchProcessingRows);
        using (NorrorelTracker.StartRequest("MultiblendBatchProcessingChangeCompositionHelper.RehydrateSharedStateAfterChangingMaterials")) await RehydrateSharedStateAfterChangingMaterials();
        return FunctionResponse.Ok();
    }

    /// <summary>
    /// Sorts the selected material typed ids by domain type name into ingredients, recipes and
    /// product masters, and loads only the ids the shared state or dimension does not already hold.
    /// Ids of any other type are ignored, and an empty group makes no call. Callers ignore the
    /// result.
    /// </summary>
    private async Task<FunctionResponse> FetchMaterials()
    {
        // ToHashSet drops duplicate ids, so each missing ingredient is requested once.
        var ingredientIds = _sharedState.MaterialTypedIds.Where(x => x.DomainTypeName == nameof(Ingredient)).Select(x => x.Id).ToHashSet();
        if (ingredientIds.Any())
        {
            // Ingredients are checked against the global formula cache shared by all dimensions,
            // not against this dimension.
            var ingredientsByIdFromSharedState = _multiblendSharedState.GlobalFormulaRelatedData.MultiblendFormulaCache.IngredientsById.Keys.ToHashSet();
            var missingIngredientIds = ingredientIds.Except(ingredientsByIdFromSharedState).ToHashSet();
            if (missingIngredientIds.Any())
            {
                await _recipeMultiblendDataHelper.GetIngredientDataForOptimize(missingIngredientIds);
            }
        }

        var recipeIds = _sharedState.MaterialTypedIds.Where(x => x.DomainTypeName == nameof(Recipe)).Select(x => x.Id).ToList();
        if (recipeIds.Any())
        {
            // A recipe counts as loaded when any formula in this dimension already has a
            // recipe-typed material constraint with that id.
            var mainRecipeDataFromDimensionData = _dimensionData.Formulas.Values.SelectMany(x => x.MaterialConstraints.Where(y => y.MaterialType.Name == BestmixDomainType.Recipe.Name).Select(z => z.Id)).ToHashSet();
            var missingRecipeIds = recipeIds.Except(mainRecipeDataFromDimensionData).ToList();
            if (missingRecipeIds.Any())
            {
                await _recipeMultiblendDataHelper.GetRecipeDataForOptimize(missingRecipeIds);
            }
        }

        var productMasterIds = _sharedState.MaterialTypedIds.Where(x => x.DomainTypeName == nameof(ProductMaster)).Select(x => x.Id).ToList();
        if (productMasterIds.Any())
        {
            // A product master counts as loaded when the dimension already maps it to an active
            // product.
            var productMastersByIdFromDimensionData = _dimensionData.ActiveProductTypedIdByProductMasterId.Keys.ToList();
            // Cast to nullable ints, the element type of the list the product master loader takes.
            var missingProductMasterIds = productMasterIds.Except(productMastersByIdFromDimensionData).Cast<int?>().ToList();
            if (missingProductMasterIds.Any())
            {
                await _recipeMultiblendDataHelper.GetBatchProcessingProductMasterDataForOptimize(missingProductMasterIds);
            }
        }

        return FunctionResponse.Ok();
    }

    /// <summary>
    /// With no ids given it uses the selected recipe ids. For each main formula it puts product
    /// masters back in place of active products, marks the formula uninitialized, drops its
    /// material tree, ingredient cache and visual amounts, then removes the related data of every
    /// recipe in the old tree and of its included products. This must precede the edit step, which
    /// matches product rows through product master constraints.
    /// </summary>
    private void DehydrateSharedStateBeforeChangingMaterials(List<int>? mainRecipeIds = null)
    {
        mainRecipeIds ??= _sharedState.Configuration.Selections.ObjectCollection1.EntityIds.ToList();
        foreach (var mainRecipeId in mainRecipeIds)
        {
            var mainTypedId = NorrorelTypedId.Create(BestmixDomainType.Recipe, mainRecipeId);
            var formulaData = _dimensionData.Formulas.GetValueForKey(mainTypedId);

            // Cleared after the swap so it is not repeated. The rehydrate step converts back to
            // active products only when a recipe or product master is among the selected
            // materials.
            if (formulaData.HasIncludedMaster)
            {
                RecipeMultiblendDataHelper.ReplaceActiveProductsWithTheirProductMasterForFormula(
                    NorrorelTypedId.Create(nameof(Recipe), formulaData.Id),
                    formulaData.Model.TypedId,
                    formulaData as IHasMultiblendEditableFormulaCollections,
                    _dimensionData.ActiveProductTypedIdByProductMasterId,
                    _dimensionData.DimensionFormulaRelatedData);
                formulaData.HasIncludedMaster = false;
            }

            // Resetting the phase to NotInitialized lets the model initialization in
            // RehydrateSharedStateAfterChangingMaterials treat the formula as new.
            formulaData.InitializationPhase.ClearDirty(FormulaInitializationPhase.NotInitialized);
            // The removed tree is kept in materialTree because its recipe ids decide which
            // included recipe data is cleared below; EnsureMaterialTrees builds a fresh tree
            // later.
            _dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.TryRemove(mainTypedId, out var materialTree);
            _dimensionData.DimensionFormulaRelatedData.IngredientsCacheByMainFormulaTypedId.TryRemove(mainTypedId, out _);
            _dimensionData.DimensionFormulaRelatedData.VisualAmountsMainByMainFormulaTypedId.Remove(mainTypedId);

            // One-element array holding the main formula id, passed to the remove helpers as the
            // set of including formulas.
            var includedRecipeIds = new[] { formulaData.Id };
            // Every recipe-typed material in the old tree, whether included directly or nested,
            // has its related data removed for this main formula.
            var includedRecipeTypedIds = materialTree.GetMaterialTypedIds().Where(typedId => typedId.IsRecipe()).Select(typedId => typedId.Id).ToList();
            foreach (var includedRecipeId in includedRecipeTypedIds)
            {
                FormulaDataMaterialTreeHelper.RemoveFormulaRelatedDataForIncludedRecipe(includedRecipeId, includedRecipeIds, _multiblendSharedState.GlobalFormulaRelatedData,
                    _dimensionData.DimensionFormulaRelatedData, _dimensionId);
            }

            FormulaDataMaterialTreeHelper.RemoveFormulaRelatedDataForIncludedProducts(includedRecipeIds, _multiblendSharedState.GlobalFormulaRelatedData, _dimensionData.DimensionFormulaRelatedData);
        }
    }

    /// <summary>
    /// For each selected recipe, rows marked Add become new constraints and rows marked Update
    /// overwrite existing ones. Rows for other recipes or with other result names are skipped.
    /// Products are stored as product master constraints: if the dimension maps master 12 to
    /// product P and an Add row names P, the formula gets a constraint for master 12.
    /// </summary>
    private void AddMaterials(List<BatchProcessingChangeCompositionPerRecipeRow> batchProcessingCompositionRows)
    {
        foreach (var mainRecipeId in _sharedState.Configuration.Selections.ObjectCollection1.EntityIds.ToList())
        {
            var mainTypedId = NorrorelTypedId.Create(BestmixDomainType.Recipe, mainRecipeId);
            var formulaData = _dimensionData.Formulas.GetValueForKey(mainTypedId);

            // ToList takes a snapshot of the matching rows before formulaData is changed.
            foreach (var addConstraint in batchProcessingCompositionRows.Where(x => x.RecipeId == mainRecipeId && x.ChangeCompositionResultName == BestmixChangeCompositionResult.Add.Name).Select(x => x.MaterialConstraint).ToList())
            {
                var materialConstraint = ConvertToMaterialConstraint(addConstraint);

                // Ingredients and recipes keep their own typed id; only products are re-targeted
                // to their master below.
                if (materialConstraint.IsIngredient || materialConstraint.IsRecipe)
                {
                    formulaData.MaterialConstraints.Add(materialConstraint);
                }
                else if (materialConstraint.IsProduct)
                {
                    // Reverse lookup in the master-to-active-product map; if no master maps to the
                    // product, FirstOrDefault yields the default key.
                    var productMasterId = _dimensionData.ActiveProductTypedIdByProductMasterId.FirstOrDefault(x => x.Value == addConstraint.MaterialTypedId).Key;
                    // A second conversion builds a separate constraint object, which SetMaterial
                    // then re-targets to the product master.
                    var productMasterConstraint = ConvertToMaterialConstraint(addConstraint);
                    productMasterConstraint.SetMaterial(productMasterId, nameof(ProductMaster));
                    formulaData.MaterialConstraints.Add(productMasterConstraint);
                }
                else
                {
                    // Any material type other than ingredient, recipe or product stops the whole
                    // batch with an exception, leaving earlier rows already applied.
                    throw new NotImplementedException($"materialConstraint of type {materialConstraint.MaterialTypeName} is not implemented yet");
                }

                // Fixed and manual formulas also keep an explicit composition, so an added
                // material gets a composition entry too; it carries only type, id, concentrate
                // flag and constraint type.
                if (formulaData.IsFixed || formulaData.IsManual)
                {
                    formulaData.Composition.Add(ConvertToCompositionValue(addConstraint));
                }
            }
            foreach (var updateConstraint in batchProcessingCompositionRows.Where(x => x.RecipeId == mainRecipeId && x.ChangeCompositionResultName == BestmixChangeCompositionResult.Update.Name).Select(x => x.MaterialConstraint).ToList())
            {
                if (updateConstraint.IsIngredient || updateConstraint.IsRecipe)
                {
                    // Precondition: the formula must already hold a constraint with this typed id,
                    // because UpdateMaterialConstraint writes to it without checking for null.
                    var existingConstraint = formulaData.MaterialConstraints.FirstOrDefault(x => x.MaterialTypedId == updateConstraint.MaterialTypedId);
                    UpdateMaterialConstraint(updateConstraint, existingConstraint);
                }
                else if (updateConstraint.IsProduct)
                {
                    var productMasterId = _dimensionData.ActiveProductTypedIdByProductMasterId.FirstOrDefault(x => x.Value == updateConstraint.MaterialTypedId).Key;
                    var productMasterConstraint = ConvertToMaterialConstraint(updateConstraint);
                    productMasterConstraint.SetMaterial(productMasterId, nameof(ProductMaster));

                    // The existing constraint is found by the product master typed id, since the
                    // dehydrate step put masters back in place of products; the values are still
                    // copied from the row itself.
                    var existingConstraint = formulaData.MaterialConstraints.FirstOrDefault(x => x.MaterialTypedId == productMasterConstraint.MaterialTypedId);
                    UpdateMaterialConstraint(updateConstraint, existingConstraint);
                }
                else
                {
                    throw new NotImplementedException($"updateConstraint of type {updateConstraint.MaterialTypeName} is not implemented yet");
                }
            }
        }
    }

    /// <summary>
    /// Applies only Update rows, copying every editable field onto the formula's matching
    /// constraint, and records the recipe in ChangedRecipeIds once per matching row.
    /// </summary>
    private void ChangeMaterialConstraints(List<BatchProcessingChangeCompositionPerRecipeRow> batchProcessingCompositionRows)
    {
        foreach (var mainRecipeId in _sharedState.Configuration.Selections.ObjectCollection1.EntityIds.ToList())
        {
            var mainTypedId = NorrorelTypedId.Create(BestmixDomainType.Recipe, mainRecipeId);
            var formulaData = _dimensionData.Formulas.GetValueForKey(mainTypedId);

            foreach (var updateConstraint in batchProcessingCompositionRows.Where(x => x.RecipeId == mainRecipeId && x.ChangeCompositionResultName == BestmixChangeCompositionResult.Update.Name).Select(x => x.MaterialConstraint).ToList())
            {
                // Precondition: a constraint with the row's typed id must exist, because
                // UpdateMaterialConstraint dereferences it directly.
                var existingConstraint = formulaData.MaterialConstraints.FirstOrDefault(x => x.MaterialTypedId == updateConstraint.MaterialTypedId);
                UpdateMaterialConstraint(updateConstraint, existingConstraint);

                ChangedRecipeIds.Add(mainRecipeId);
            }
        }
    }

    /// <summary>
    /// Same as ChangeMaterialConstraints, but reads each row's ConsolidatedMaterialConstraint,
    /// matches it against the formula's consolidated constraints, and copies the smaller
    /// consolidated field set.
    /// </summary>
    private void ChangeConsolidatedMaterialConstraints(List<BatchProcessingChangeConsolidatedCompositionPerRecipeRow> batchProcessingCompositionRows)
    {
        foreach (var mainRecipeId in _sharedState.Configuration.Selections.ObjectCollection1.EntityIds.ToList())
        {
            var mainTypedId = NorrorelTypedId.Create(BestmixDomainType.Recipe, mainRecipeId);
            var formulaData = _dimensionData.Formulas.GetValueForKey(mainTypedId);

            foreach (var updateConstraint in batchProcessingCompositionRows.Where(x => x.RecipeId == mainRecipeId && x.ChangeCompositionResultName == BestmixChangeCompositionResult.Update.Name).Select(x => x.ConsolidatedMaterialConstraint).ToList())
            {
                var existingConstraint = formulaData.ConsolidatedMaterialConstraints.FirstOrDefault(x => x.MaterialTypedId == updateConstraint.MaterialTypedId);
                UpdateConsolidatedMaterialConstraint(updateConstraint, existingConstraint);

                ChangedRecipeIds.Add(mainRecipeId);
            }
        }
    }
    
    /// <summary>
    /// Builds a new domain constraint from a wizard row, taking type name, id and concentrate flag
    /// through the constructor and every bound, visual value, command id, override flag and
    /// production parameter through the initializer.
    /// </summary>
    private MaterialConstraint ConvertToMaterialConstraint(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint changeCompositionMaterialConstraint)
    {
        return new MaterialConstraint(changeCompositionMaterialConstraint.MaterialTypeName, changeCompositionMaterialConstraint.Id, changeCompositionMaterialConstraint.IsConcentrate)
        {
            Use = changeCompositionMaterialConstraint.Use,
            Minimum = changeCompositionMaterialConstraint.Minimum,
            Maximum = changeCompositionMaterialConstraint.Maximum,
            LowerLimit = changeCompositionMaterialConstraint.LowerLimit,
            UpperLimit = changeCompositionMaterialConstraint.UpperLimit,
            VisualMinimum = changeCompositionMaterialConstraint.VisualMinimum,
            VisualMaximum = changeCompositionMaterialConstraint.VisualMaximum,
            VisualLowerLimit = changeCompositionMaterialConstraint.VisualLowerLimit,
            VisualUpperLimit = changeCompositionMaterialConstraint.VisualUpperLimit,
            ConstraintTypeName = changeCompositionMaterialConstraint.ConstraintTypeName,
            VisualProductionMinimum = changeCompositionMaterialConstraint.VisualProductionMinimum,
            VisualStepValue = changeCompositionMaterialConstraint.VisualStepValue,
            StepValueFromProductionParameters = changeCompositionMaterialConstraint.StepValueFromProductionParameters,
            MinMaxCommandId = changeCompositionMaterialConstraint.MinMaxCommandId,
            LimitsCommandId = changeCompositionMaterialConstraint.LimitsCommandId,
            IsMinMaxFrameworkValueOverwritten = changeCompositionMaterialConstraint.IsMinMaxFrameworkValueOverwritten,
            IsLimitsFrameworkValueOverwritten = changeCompositionMaterialConstraint.IsLimitsFrameworkValueOverwritten,
            EnzymeTypeName = changeCompositionMaterialConstraint.EnzymeTypeName,
            ProductionMinimumFromProductionParameters = changeCompositionMaterialConstraint.ProductionMinimumFromProductionParameters,
            CapacityFromProductionParameters = changeCompositionMaterialConstraint.CapacityFromProductionParameters
        };
    }

    /// <summary>
    /// Walks recipes in the order they first appear in the rows, not the selection. For each
    /// non-Add row, whose constraint describes the new material, the old material's composition
    /// entry and constraint are re-targeted to the new material or merged into an existing entry
    /// for it. Removing and re-adding moves the changed entries to the end of their collections.
    /// </summary>
    private FunctionResponse ReplaceMaterials(List<BatchProcessingChangeCompositionPerRecipeRow> batchProcessingCompositionRows, List<(NorrorelTypedId, NorrorelTypedId)> materialsTypedIds)
    {
        foreach (var recipeId in batchProcessingCompositionRows.Select(x => x.RecipeId).Distinct().ToList())
        {
            var mainTypedId = NorrorelTypedId.Create(BestmixDomainType.Recipe, recipeId);
            var formulaData = _dimensionData.Formulas.GetValueForKey(mainTypedId);

            // Rows marked Add are skipped here; every other row is treated as the replacement
            // target for its recipe.
            foreach (var materialToBeAdded in batchProcessingCompositionRows.Where(x => x.RecipeId == recipeId && x.ChangeCompositionResultName != BestmixChangeCompositionResult.Add.Name).Select(x => x.MaterialConstraint).ToList())
            {
                // Expects a row for this recipe whose MaterialId equals the new material's id,
                // because the null-forgiving operator is applied to the FirstOrDefault result.
                var takeOverAmount = batchProcessingCompositionRows.Where(x => x.RecipeId == recipeId && x.MaterialId == materialToBeAdded.Id).FirstOrDefault()!.TakeOverAmount;
                // The pair is matched on the new material's numeric Id only, not its domain type;
                // with no match the default tuple is used.
                var materialIds = materialsTypedIds.Where(x => x.Item2.Id == materialToBeAdded.MaterialTypedId.Id).FirstOrDefault();
                var oldMaterialTypedId = materialIds.Item1;
                var newMaterialTypedId = materialIds.Item2;

                // The entry is removed before its fields change and is added back after them, so
                // the collection never holds it under a half-updated id.
                var compositionValue = formulaData.Composition.Find(oldMaterialTypedId, false);
                if (compositionValue != null)
                {
                    formulaData.Composition.Remove(compositionValue);

                    // Looks for a composition entry that the new material already has, which is
                    // merged into the re-targeted entry below.
                    var existingProductMaster = formulaData.Composition.Find(materialToBeAdded.MaterialTypedId, false);

                    compositionValue.MaterialTypeName = materialToBeAdded.MaterialTypedId.DomainTypeName;
                    compositionValue.Id = materialToBeAdded.MaterialTypedId.Id;
                    // The re-targeted entry always has Not100Percent cleared, whatever it held for
                    // the old material.
                    compositionValue.Not100Percent = false;

                    if (existingProductMaster != null)
                    {
                        // Amount merge, using old amount 10: existing amount 5 with takeOverAmount
                        // gives 15, without it gives 5; a null existing amount leaves 10. With no
                        // existing entry, takeOverAmount keeps 10 and otherwise the amount becomes
                        // 0.
                        if (existingProductMaster.AmountOnBase != null)
                        {
                            compositionValue.AmountOnBase = takeOverAmount ? (compositionValue.AmountOnBase ?? 0) + existingProductMaster.AmountOnBase : existingProductMaster.AmountOnBase;
                        }
                        // The duplicate entry is dropped so the new material appears only once in
                        // the composition.
                        formulaData.Composition.Remove(existingProductMaster);
                    }
                    else if (!takeOverAmount)
                    {
                        compositionValue.AmountOnBase = 0;
                    }

                    formulaData.Composition.Add(compositionValue);
                }


                // Both constraints are looked up before anything is removed, so the later IndexOf
                // calls see the original objects.
                var oldMaterialConstraint = formulaData.MaterialConstraints.Find(oldMaterialTypedId, false);
                var newMaterialConstraint = formulaData.MaterialConstraints.Find(newMaterialTypedId, false);
                // When the old material has no constraint, the constraints are left as they are
                // even if the new material has one.
                if (oldMaterialConstraint != null)
                {
                    var oldConstraintIndex = formulaData.MaterialConstraints.IndexOf(oldMaterialConstraint);
                    formulaData.MaterialConstraints.RemoveAt(oldConstraintIndex);
                    // When the new material already has a constraint, that one survives with the
                    // row's bounds and the old material's constraint is dropped.
                    if (newMaterialConstraint != null)
                    {
                        var newConstraintIndex = formulaData.MaterialConstraints.IndexOf(newMaterialConstraint);
                        formulaData.MaterialConstraints.RemoveAt(newConstraintIndex);

                        UpdateReplaceConstraint(materialToBeAdded, newMaterialConstraint);

                        formulaData.MaterialConstraints.Add(newMaterialConstraint);
                    }
                    else
                    {
                        // With no constraint for the new material, the old constraint object is
                        // reused under the new type and id; its enzyme type is reset to Unknown
                        // and it keeps its command ids and production parameters.
                        oldMaterialConstraint.MaterialTypeName = materialToBeAdded.MaterialTypeName;
                        oldMaterialConstraint.Id = materialToBeAdded.MaterialTypedId.Id;
                        oldMaterialConstraint.EnzymeTypeName = EnzymeType.Unknown.Name;

                        UpdateReplaceConstraint(materialToBeAdded, oldMaterialConstraint);

                        formulaData.MaterialConstraints.Add(oldMaterialConstraint);
                    }
                }
            }
        }

        return FunctionResponse.Ok();
    }

    /// <summary>
    /// A composition entry carries only the material identity and constraint type here; amounts
    /// stay at constructor defaults.
    /// </summary>
    private CompositionValue ConvertToCompositionValue(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint changeCompositionMaterialConstraint)
    {
        return new CompositionValue(changeCompositionMaterialConstraint.MaterialTypeName, changeCompositionMaterialConstraint.Id, changeCompositionMaterialConstraint.IsConcentrate)
        {
            ConstraintTypeName = changeCompositionMaterialConstraint.ConstraintTypeName
        };
    }

    /// <summary>
    /// Full overwrite of every editable field, including command ids, framework-override flags,
    /// enzyme type and production parameters, so the target ends up matching the row exactly.
    /// </summary>
    private void UpdateMaterialConstraint(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint fromMaterialConstraint, MaterialConstraint toMaterialConstraint)
    {
        toMaterialConstraint.Use = fromMaterialConstraint.Use;
        toMaterialConstraint.Minimum = fromMaterialConstraint.Minimum;
        toMaterialConstraint.Maximum = fromMaterialConstraint.Maximum;
        toMaterialConstraint.LowerLimit = fromMaterialConstraint.LowerLimit;
        toMaterialConstraint.UpperLimit = fromMaterialConstraint.UpperLimit;
        toMaterialConstraint.VisualMinimum = fromMaterialConstraint.VisualMinimum;
        toMaterialConstraint.VisualMaximum = fromMaterialConstraint.VisualMaximum;
        toMaterialConstraint.VisualLowerLimit = fromMaterialConstraint.VisualLowerLimit;
        toMaterialConstraint.VisualUpperLimit = fromMaterialConstraint.VisualUpperLimit;
        toMaterialConstraint.ConstraintTypeName = fromMaterialConstraint.ConstraintTypeName;
        toMaterialConstraint.VisualProductionMinimum = fromMaterialConstraint.VisualProductionMinimum;
        toMaterialConstraint.VisualStepValue = fromMaterialConstraint.VisualStepValue;
        toMaterialConstraint.StepValueFromProductionParameters = fromMaterialConstraint.StepValueFromProductionParameters;
        toMaterialConstraint.MinMaxCommandId = fromMaterialConstraint.MinMaxCommandId;
        toMaterialConstraint.LimitsCommandId = fromMaterialConstraint.LimitsCommandId;
        toMaterialConstraint.IsMinMaxFrameworkValueOverwritten = fromMaterialConstraint.IsMinMaxFrameworkValueOverwritten;
        toMaterialConstraint.IsLimitsFrameworkValueOverwritten = fromMaterialConstraint.IsLimitsFrameworkValueOverwritten;
        toMaterialConstraint.EnzymeTypeName = fromMaterialConstraint.EnzymeTypeName;
        toMaterialConstraint.ProductionMinimumFromProductionParameters = fromMaterialConstraint.ProductionMinimumFromProductionParameters;
        toMaterialConstraint.CapacityFromProductionParameters = fromMaterialConstraint.CapacityFromProductionParameters;
    }

    /// <summary>
    /// Copies bounds, visual bounds, constraint type, command ids and override flags; consolidated
    /// constraints get no step, enzyme or production parameter values from here.
    /// </summary>
    private void UpdateConsolidatedMaterialConstraint(BatchProcessingChangeConsolidatedCompositionMaterialRow.ChangeCompositionConsolidatedMaterialConstraint fromMaterialConstraint, ConsolidatedMaterialConstraint toMaterialConstraint)
    {
        toMaterialConstraint.Use = fromMaterialConstraint.Use;
        toMaterialConstraint.Minimum = fromMaterialConstraint.Minimum;
        toMaterialConstraint.Maximum = fromMaterialConstraint.Maximum;
        toMaterialConstraint.LowerLimit = fromMaterialConstraint.LowerLimit;
        toMaterialConstraint.UpperLimit = fromMaterialConstraint.UpperLimit;
        toMaterialConstraint.VisualMinimum = fromMaterialConstraint.VisualMinimum;
        toMaterialConstraint.VisualMaximum = fromMaterialConstraint.VisualMaximum;
        toMaterialConstraint.VisualLowerLimit = fromMaterialConstraint.VisualLowerLimit;
        toMaterialConstraint.VisualUpperLimit = fromMaterialConstraint.VisualUpperLimit;
        toMaterialConstraint.ConstraintTypeName = fromMaterialConstraint.ConstraintTypeName;
        toMaterialConstraint.MinMaxCommandId = fromMaterialConstraint.MinMaxCommandId;
        toMaterialConstraint.LimitsCommandId = fromMaterialConstraint.LimitsCommandId;
        toMaterialConstraint.IsMinMaxFrameworkValueOverwritten = fromMaterialConstraint.IsMinMaxFrameworkValueOverwritten;
        toMaterialConstraint.IsLimitsFrameworkValueOverwritten = fromMaterialConstraint.IsLimitsFrameworkValueOverwritten;
    }

    /// <summary>
    /// Used by replacement: copies only constraint type, use and the four actual and visual bound
    /// pairs, so the target keeps its command ids, override flags, step and production parameters.
    /// </summary>
    private void UpdateReplaceConstraint(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint fromMaterialConstraint, MaterialConstraint toMaterialConstraint)
    {
        toMaterialConstraint.ConstraintTypeName = fromMaterialConstraint.ConstraintTypeName;
        toMaterialConstraint.Use = fromMaterialConstraint.Use;
        toMaterialConstraint.Minimum = fromMaterialConstraint.Minimum;
        toMaterialConstraint.Maximum = fromMaterialConstraint.Maximum;
        toMaterialConstraint.LowerLimit = fromMaterialConstraint.LowerLimit;
        toMaterialConstraint.UpperLimit = fromMaterialConstraint.UpperLimit;
        toMaterialConstraint.VisualMinimum = fromMaterialConstraint.VisualMinimum;
        toMaterialConstraint.VisualMaximum = fromMaterialConstraint.VisualMaximum;
        toMaterialConstraint.VisualLowerLimit = fromMaterialConstraint.VisualLowerLimit;
        toMaterialConstraint.VisualUpperLimit = fromMaterialConstraint.VisualUpperLimit;
    }

    /// <summary>
    /// True when any selected material is a recipe or a product master, the cases whose included
    /// structure must be expanded again after editing.
    /// </summary>
    private bool IsFormulaMaterialSelected => _sharedState.MaterialTypedIds.Any(x => x.DomainTypeName == nameof(Recipe) || x.DomainTypeName == nameof(ProductMaster));

    /// <summary>
    /// Rebuild order matters: material trees first, since product master conversion and fixed
    /// formulas need them; then the materials cache and global constraints; then prices for every
    /// formula in the trees; finally model initialization for valid main formulas. With no ids
    /// given it uses the selected recipe ids, matching the dehydrate step.
    /// </summary>
    private async Task<FunctionResponse> RehydrateSharedStateAfterChangingMaterials(List<int>? mainRecipeIds = null)
    {
        mainRecipeIds ??= _sharedState.Configuration.Selections.ObjectCollection1.EntityIds.ToList();

        // Returns the main formula typed ids and a larger set that also holds the recipes included
        // in their trees.
        var (mainFormulaTypedIds, allFormulaTypedIds) = _recipeMultiblendDataHelper.EnsureMaterialTrees(mainRecipeIds);
        if (IsFormulaMaterialSelected)
        {
            // Swaps product masters back to active products, undoing the conversion done while
            // dehydrating.
            await _recipeMultiblendDataHelper.ConvertIncludedProductMastersToTheirActiveProducts(mainFormulaTypedIds);
            await _recipeMultiblendDataHelper.InitializeFixedFormulas(mainFormulaTypedIds, allFormulaTypedIds);
        }

        var dimensionHelper = new RecipeMultiblendDimensionHelper(_multiblend);
        var materialsHelper = new RecipeMultiblendMaterialsHelper(_bestmixSharedBusinessServices, _multiblendSharedState, _multiblend);
        // The dimension helper is built from the multiblend itself and passed in so the cache
        // rebuild can reach its dimensions.
        await materialsHelper.RebuildMaterialsCacheAndSyncGlobalConstraints(_multiblendSharedState, _dimensionId, dimensionHelper);

        var priceHelper = new RecipeMultiblendCalculatePricesHelper(_bestmixSharedBusinessServices, _multiblendSharedState, _dimensionData, _multiblend);
        // Prices are refreshed for all formulas, included recipes too, since their materials can
        // change along with the main ones.
        await priceHelper.UpdatePriceData(allFormulaTypedIds);

        // Only main formulas marked valid are initialized; the rest stay in the NotInitialized
        // phase set while dehydrating.
        var uninitializedFormulas = new List<FormulaData>();
        foreach (var mainRecipeId in mainRecipeIds)
        {
            var formulaData = _dimensionData.Formulas.GetValueForKey(NorrorelTypedId.Create(BestmixDomainType.Recipe, mainRecipeId));
            if (formulaData.IsValidMainFormula)
            {
                uninitializedFormulas.Add(formulaData);
            }
        }

        var formulaDataHelper = new FormulaDataHelper(_bestmixSharedBusinessServices);
        // Optimization models are initialized before consumption, which also takes the forecast
        // list, external constraints and nutrients of the shared state.
        await formulaDataHelper.InitializeRecipeModelsForOptimization(_multiblend, uninitializedFormulas, _dimensionData.Formulas, _multiblendSharedState.GlobalFormulaRelatedData, _dimensionData.DimensionFormulaRelatedData);
        await formulaDataHelper.InitializeRecipeModelsConsumption(_multiblend, _dimensionId, uninitializedFormulas, _dimensionData.ForecastList, _dimensionData.Formulas, _multiblendSharedState.GlobalFormulaRelatedData, _dimensionData.DimensionFormulaRelatedData, _multiblendSharedState.ExternalConstraintsById, _multiblendSharedState.INutrientsById);

        return FunctionResponse.Ok();
    }

    /// <summary>
    /// Each row removes its material from its own recipe's composition and constraints; the row's
    /// result name is not checked, and a material absent from either collection is skipped there.
    /// </summary>
    private FunctionResponse RemoveMaterials(List<BatchProcessingChangeCompositionPerRecipeRow> batchProcessingCompositionRows)
    {
        foreach (var batchProcessingCompositionRow in batchProcessingCompositionRows)
        {
            var mainTypedId = NorrorelTypedId.Create(BestmixDomainType.Recipe, batchProcessingCompositionRow.RecipeId);
            var formulaData = _dimensionData.Formulas.GetValueForKey(mainTypedId);

            var existingCompositionValue = formulaData.Composition.Find(batchProcessingCompositionRow.MaterialTypedId, false);
            if (existingCompositionValue != null)
            {
                formulaData.Composition.Remove(existingCompositionValue);
            }

            var existingMaterialConstraint = formulaData.MaterialConstraints.Find(batchProcessingCompositionRow.MaterialTypedId, false);
            if (existingMaterialConstraint != null)
            {
                formulaData.MaterialConstraints.Remove(existingMaterialConstraint);
            }
        }

        return FunctionResponse.Ok();
    }

    /// <summary>
    /// Turns a row's visual bounds into stored bounds by dividing by the recipe's consolidated
    /// factor; with factor 0.5, a visual minimum of 10 gives a minimum of 20. A zero factor leaves
    /// the row unchanged rather than dividing by zero. The formula is looked up in the shared
    /// state's current dimension and must exist, given the null-forgiving operator.
    /// </summary>
    public async Task SetMaterialConstraintValues(BatchProcessingChangeConsolidatedCompositionMaterialRow row, BestmixFormulaConsolidatedMaterialConstraintType constraintType)
    {
        var formulaDataById = (await _multiblendSharedState.Dimensions.GetDimensionData(_multiblendSharedState.CurrentDimensionId)).Formulas.Values;

        var formulaData = formulaDataById.FirstOrDefault(x => x.Id == row.RecipeId);
        var consolidatedFactor = await _batchProcessingChangeCompositionHelper.GetConsolidatedCompositionFactor(formulaData!, constraintType);

        if (consolidatedFactor != 0)
        {
            var constraint = row.ConsolidatedMaterialConstraint;
            constraint.Minimum = constraint.VisualMinimum / consolidatedFactor;
            constraint.Maximum = constraint.VisualMaximum / consolidatedFactor;
            constraint.LowerLimit = constraint.VisualLowerLimit / consolidatedFactor;
            constraint.UpperLimit = constraint.VisualUpperLimit / consolidatedFactor;
        }
    }

    /// <summary>
    /// Sends one field value for all visible consolidated rows at once. Each row becomes a recipe
    /// material carrying only whether a framework override applies for the restore mode, with no
    /// per-row values. Only base rows whose recipe and material pair is among the visible rows are
    /// sent with the argument.
    /// </summary>
    public async Task SetValueBatchProcessing(ViewModelBase viewModel, List<BatchProcessingChangeConsolidatedCompositionMaterialRow> visibleRows, FormulaPushPullRestoreMode pushPullRestoreMode, string fieldName, double? fieldValue, string token, List<BatchProcessingChangeConsolidatedCompositionPerRecipeRow> baseProcessingRows, Domain.DomainObjects.Configuration configuration)
    {

        var recipeMaterials = new List<RecipeMaterialWithFrameworkValueOverwritten>();
        foreach (var row in visibleRows)
        {
            if (FormulaPushPullFrameworkViewModelHelper.IsPushPullFrameworkOverrideApplicable(row.ConsolidatedMaterialConstraint, true, pushPullRestoreMode))
            {
                recipeMaterials.Add(new RecipeMaterialWithFrameworkValueOverwritten(row.MaterialTypedId, row.RecipeId, true, null, null, null, null));
            }
            else
            {
                recipeMaterials.Add(new RecipeMaterialWithFrameworkValueOverwritten(row.MaterialTypedId, row.RecipeId, false, null, null, null, null));
            }
        }

        // A base row is kept when its (RecipeId, MaterialTypedId) pair equals the pair of one of
        // the visible rows.
        var listRowCellArgRows = baseProcessingRows.Where(x => recipeMaterials.Select(y => (y.RecipeId, y.MaterialTypedId)).Contains((x.RecipeId, x.MaterialTypedId))).ToList();
        var args = new RecipeMultiblendBatchProcessingSetConsolidatedCompositionValueChangeCompositionArg(recipeMaterials, fieldName, fieldValue, token, listRowCellArgRows);
        await ExecuteSetValueBatchProcessing(viewModel, args, baseProcessingRows, configuration);
    }

    /// <summary>
    /// Non-consolidated counterpart of the overload above; the field value is an object rather than
    /// a double, and the token comes from the shared state's translated enum helper, null if that
    /// helper is absent.
    /// </summary>
    public async Task SetValueBatchProcessing(ViewModelBase viewModel, List<BatchProcessingChangeCompositionMaterialRow> visibleRows, FormulaPushPullRestoreMode pushPullRestoreMode, string fieldName, object fieldValue, string token, List<BatchProcessingChangeCompositionPerRecipeRow> baseProcessingRows, Domain.DomainObjects.Configuration configuration)
    {
        
        var recipeMaterials = new List<RecipeMaterialWithFrameworkValueOverwritten>();
        foreach (var row in visibleRows)
        {
            if (FormulaPushPullFrameworkViewModelHelper.IsPushPullFrameworkOverrideApplicable(row.MaterialConstraint, true, pushPullRestoreMode))
            {
                recipeMaterials.Add(new RecipeMaterialWithFrameworkValueOverwritten(row.MaterialTypedId, row.RecipeId, true, null, null, null, null));
            }
            else
            {
                recipeMaterials.Add(new RecipeMaterialWithFrameworkValueOverwritten(row.MaterialTypedId, row.RecipeId, false, null, null, null, null));
            }
        }

        var listRowCellArgRows = baseProcessingRows.Where(x => recipeMaterials.Select(y => (y.RecipeId, y.MaterialTypedId)).Contains((x.RecipeId, x.MaterialTypedId))).ToList();
        var args = new RecipeMultiblendBatchProcessingSetCompositionValueChangeCompositionArg(recipeMaterials, fieldName, fieldValue, _sharedState.FormulaTranslatedEnumHelper?.Token, listRowCellArgRows);
        await ExecuteSetValueBatchProcessing(viewModel, args, baseProcessingRows, configuration);
    }

    /// <summary>
    /// Handles per-cell edits of consolidated constraints. It first pairs each cell with its
    /// constraint, override flag and applicability so HandlePushPullValueClearing can stop the
    /// edit. Then it builds one recipe material per cell from the cached framework value and the
    /// overwritten state for the restore mode. The field value is sent as null because each
    /// material carries its own cell value.
    /// </summary>
    public async Task SetMaterialConstraintValues(ViewModelBase viewModel, List<RowCellValue> listRowCellArg, string fieldName, string token, FormulaPushPullFrameworkCacheHelper formulaPushPullFrameworkCacheHelper, List<BatchProcessingChangeConsolidatedCompositionPerRecipeRow> baseProcessingRows, Domain.DomainObjects.Configuration configuration)
    {
        FormulaPushPullRestoreMode pushPullRestoreMode = FormulaPushPullRestoreModeExtensions.DetermineRestoreMode(fieldName);
        // The restore mode comes from the edited field name. Only RestoreLimits, RestoreMinMax and None
        // are valid here, and any other mode throws.
        var rowsWithData = listRowCellArg.Select(x =>
        {
            // Each cell's CurrentRow must be a consolidated material row, or the cast throws.
            var frameworkConstraint = ((BatchProcessingChangeConsolidatedCompositionMaterialRow)x.CurrentRow).ConsolidatedMaterialConstraint;
            bool isOverwritten = pushPullRestoreMode switch
            {
                FormulaPushPullRestoreMode.RestoreLimits => ((BatchProcessingChangeConsolidatedCompositionMaterialRow)x.CurrentRow).ConsolidatedMaterialConstraint.IsLimitsFrameworkValueOverwritten,
                FormulaPushPullRestoreMode.RestoreMinMax => ((BatchProcessingChangeConsolidatedCompositionMaterialRow)x.CurrentRow).ConsolidatedMaterialConstraint.IsMinMaxFrameworkValueOverwritten,
                FormulaPushPullRestoreMode.None => false,
                _ => throw new ArgumentOutOfRangeException("This FormulaPushPullRestoreMode is not supported is this context")
            };
            return (x, frameworkValue: (IHasPushPullFrameworkVisualMinMaxLowerUpperLimit)frameworkConstraint, isOverwritten, isApplicable: FormulaPushPullFrameworkViewModelHelper.IsPushPullFrameworkOverrideApplicable(((BatchProcessingChangeConsolidatedCompositionMaterialRow)x.CurrentRow).ConsolidatedMaterialConstraint, true, pushPullRestoreMode));
        }).ToList();

        var shouldContinue = FormulaPushPullFrameworkViewModelHelper.HandlePushPullValueClearing(viewModel, fieldName, rowsWithData);
        if (!shouldContinue)
            return;
        
        var recipeMaterials = new List<RecipeMaterialWithFrameworkValueOverwritten>();
        foreach (var row in listRowCellArg)
        {
            var isPushPullFrameworkOverrideApplicable = FormulaPushPullFrameworkViewModelHelper.IsPushPullFrameworkOverrideApplicable(((BatchProcessingChangeConsolidatedCompositionMaterialRow)row.CurrentRow).ConsolidatedMaterialConstraint, true, pushPullRestoreMode);
            var (cacheValue, frameworkValueOverwritten) = await FormulaPushPullFrameworkViewModelHelper.GetFrameworkConstraintDataForConsolidatedComposition(((BatchProcessingChangeConsolidatedCompositionMaterialRow)row.CurrentRow).ConsolidatedMaterialConstraint, formulaPushPullFrameworkCacheHelper, isPushPullFrameworkOverrideApplicable, row.CellValue, pushPullRestoreMode);
            
            // The cell value is cast to a nullable double, so a cell holding any other boxed type
            // throws; the cache value goes into the last argument slot, which the non-consolidated
            // overload leaves null.
            recipeMaterials.Add(new RecipeMaterialWithFrameworkValueOverwritten(((BatchProcessingChangeConsolidatedCompositionMaterialRow)row.CurrentRow).MaterialTypedId, 
                ((BatchProcessingChangeConsolidatedCompositionMaterialRow)row.CurrentRow).RecipeId, 
                frameworkValueOverwritten, 
                (double?)row.CellValue, 
                null, 
                null, 
                cacheValue));
        }

        var listRowCellArgRows = baseProcessingRows.Where(x => recipeMaterials.Select(y => (y.RecipeId, y.MaterialTypedId)).Contains((x.RecipeId, x.MaterialTypedId))).ToList();
        var args = new RecipeMultiblendBatchProcessingSetConsolidatedCompositionValueChangeCompositionArg(recipeMaterials, fieldName, null, token, listRowCellArgRows);
        await ExecuteSetValueBatchProcessing(viewModel, args, baseProcessingRows, configuration);
    }

    /// <summary>
    /// Per-cell counterpart for plain material constraints. After the clearing check it also clears
    /// dependent production parameter fields. Each cell's main formula is mapped to a recipe so
    /// framework data can be read against it, and the cache value goes into the fifth argument
    /// slot.
    /// </summary>
    public async Task SetMaterialConstraintValues(ViewModelBase viewModel, List<RowCellValue> listRowCellArg, string fieldName, FormulaPushPullFrameworkCacheHelper formulaPushPullFrameworkCacheHelper, List<BatchProcessingChangeCompositionPerRecipeRow> baseProcessingRows, Domain.DomainObjects.Configuration configuration)
    {
        FormulaPushPullRestoreMode pushPullRestoreMode = FormulaPushPullRestoreModeExtensions.DetermineRestoreMode(fieldName);
        var rowsWithData = listRowCellArg.Select(x =>
        {
            var frameworkConstraint = ((BatchProcessingChangeCompositionMaterialRow)x.CurrentRow).MaterialConstraint;
            bool isOverwritten = pushPullRestoreMode switch
            {
                FormulaPushPullRestoreMode.RestoreLimits => ((BatchProcessingChangeCompositionMaterialRow)x.CurrentRow).MaterialConstraint.IsLimitsFrameworkValueOverwritten,
                FormulaPushPullRestoreMode.RestoreMinMax => ((BatchProcessingChangeCompositionMaterialRow)x.CurrentRow).MaterialConstraint.IsMinMaxFrameworkValueOverwritten,
                FormulaPushPullRestoreMode.None => false,
                _ => throw new ArgumentOutOfRangeException("This FormulaPushPullRestoreMode is not supported is this context")
            };
            return (x, frameworkValue: (IHasPushPullFrameworkVisualMinMaxLowerUpperLimit)frameworkConstraint, isOverwritten, isApplicable: FormulaPushPullFrameworkViewModelHelper.IsPushPullFrameworkOverrideApplicable(((BatchProcessingChangeCompositionMaterialRow)x.CurrentRow).MaterialConstraint, true, pushPullRestoreMode));
        }).ToList();
        
        var shouldContinue = FormulaPushPullFrameworkViewModelHelper.HandlePushPullValueClearing(viewModel, fieldName, rowsWithData);
        if (!shouldContinue)
            return;
        
        // Runs only after the clearing check has let the edit continue.
        MaterialConstraintProductionParamsHelper.HandleBatchProcessingFieldClearing(fieldName, listRowCellArg);

        // The current dimension and the item report helper are loaded once, outside the loop over
        // cells.
        var dimensionById = await _multiblendSharedState.Dimensions.GetDimensionData(_multiblendSharedState.CurrentDimensionId);
        var multiblendItemReportHelper = await MultiblendRecipeItemReportHelper.CreateInstance(_multiblend, _multiblendSharedState, _bestmixSharedBusinessServices);
        List<RecipeMaterialWithFrameworkValueOverwritten> recipeMaterials = new List<RecipeMaterialWithFrameworkValueOverwritten>();
        foreach (var row in listRowCellArg)
        {
            // The formula is looked up by recipe id in the shared state's current dimension, which
            // may differ from the dimension this instance was built for.
            var formulaData = dimensionById.Formulas.Values.FirstOrDefault(x => x.Id == ((BatchProcessingChangeCompositionMaterialRow)row.CurrentRow).RecipeId);
            RecipeBase recipe = multiblendItemReportHelper.MapMainFormula(formulaData, dimensionById, null);
            var isPushPullFrameworkOverrideApplicable = FormulaPushPullFrameworkViewModelHelper.IsPushPullFrameworkOverrideApplicable(((BatchProcessingChangeCompositionMaterialRow)row.CurrentRow).MaterialConstraint, true, pushPullRestoreMode);
            var (cacheValue, frameworkValueOverwritten) = await FormulaPushPullFrameworkViewModelHelper.GetFrameworkConstraintDataForComposition(recipe, ((BatchProcessingChangeCompositionMaterialRow)row.CurrentRow).MaterialConstraint, formulaPushPullFrameworkCacheHelper, isPushPullFrameworkOverrideApplicable, row.CellValue, pushPullRestoreMode);
            
            recipeMaterials.Add(new RecipeMaterialWithFrameworkValueOverwritten(((BatchProcessingChangeCompositionMaterialRow)row.CurrentRow).MaterialTypedId, 
                ((BatchProcessingChangeCompositionMaterialRow)row.CurrentRow).RecipeId, 
                frameworkValueOverwritten, 
                (double?)row.CellValue, 
                cacheValue, 
                null, 
                null));
        }
        
        var listRowCellArgRows = baseProcessingRows.Where(x => recipeMaterials.Select(y => (y.RecipeId, y.MaterialTypedId)).Contains((x.RecipeId, x.MaterialTypedId))).ToList();
        var argsC = new RecipeMultiblendBatchProcessingSetCompositionValueChangeCompositionArg(recipeMaterials, fieldName, null, _sharedState.FormulaTranslatedEnumHelper?.Token, listRowCellArgRows);
        await ExecuteSetValueBatchProcessing(viewModel, argsC, baseProcessingRows, configuration);
    }
    
    /// <summary>
    /// Attaches the multiblend shared state as a pass-through object, runs the shared function, and
    /// reads its JSON result back as per-recipe rows. Each returned row overwrites the base row
    /// with the same Id in place; Ids with no base row are skipped, and duplicate Ids in the base
    /// rows make ToDictionary throw.
    /// </summary>
    private async Task ExecuteSetValueBatchProcessing(ViewModelBase viewModel, FunctionArgument args, List<BatchProcessingChangeCompositionPerRecipeRow> baseProcessingRows, Domain.DomainObjects.Configuration configuration)
    {
        args.PassThroughObject = _multiblendSharedState;
        var batchProcessingRowsJson = await viewModel.ExecuteSharedFunction<Domain.DomainObjects.Configuration>(SharedFunction.RecipeMultiblendBatchProcessingSetCompositionValueChangeComposition, configuration, args);
        var updatedRows = batchProcessingRowsJson.Result.Json.FromJson<List<BatchProcessingChangeCompositionPerRecipeRow>>();
        var baseRowsById = baseProcessingRows.ToDictionary(x => x.Id);
        foreach (var row in updatedRows)
        {
            var baseRow = baseRowsById.GetValueForKey(row.Id);
            baseRow?.OverwriteFrom(row);
        }
    }
    
    /// <summary>
    /// Same as the overload above, but calls the consolidated shared function and reads
    /// consolidated rows back.
    /// </summary>
    private async Task ExecuteSetValueBatchProcessing(ViewModelBase viewModel, FunctionArgument args, List<BatchProcessingChangeConsolidatedCompositionPerRecipeRow> baseProcessingRows, Domain.DomainObjects.Configuration configuration)
    {
        args.PassThroughObject = _multiblendSharedState;
        var batchProcessingRowsJson = await viewModel.ExecuteSharedFunction<Domain.DomainObjects.Configuration>(SharedFunction.RecipeMultiblendBatchProcessingSetConsolidatedCompositionValueChangeComposition, configuration, args);
        var updatedRows = batchProcessingRowsJson.Result.Json.FromJson<List<BatchProcessingChangeConsolidatedCompositionPerRecipeRow>>();
        var baseRowsById = baseProcessingRows.ToDictionary(x => x.Id);
        foreach (var row in updatedRows)
        {
            var baseRow = baseRowsById.GetValueForKey(row.Id);
            baseRow?.OverwriteFrom(row);
        }
    }

}
