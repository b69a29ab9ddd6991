/*
 * Checks whether the current multiblend dimension may be post-processed and returns any problems
 * it finds as translate-token names, some with parameters, instead of failing the call. Execute
 * takes the client-side shared state from the argument and synchronises it. It then narrows the
 * dimension's main recipes and project formulas to those the forecast selects for post-processing.
 * A series of independent checks follows, each appending to the same token list and parameter
 * dictionary. The two private methods supply the included-recipe map used by the sub-recipe status
 * check and the product-master permission check.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(RecipeMultiblendExecuteValidationForPostProcessing), false)]
public class RecipeMultiblendExecuteValidationForPostProcessing : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    /// <summary>
    /// The response is always Ok, and failures reach the caller only as token names in the result,
    /// which stays empty when every check passes. Each token is added at most once per call, so the
    /// Add calls on the parameter dictionary never meet a duplicate key.
    /// </summary>
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(RecipeMultiblendExecuteValidationForPostProcessing)} requires {nameof(RecipeMultiblendSharedState)}");
        // The cast is unchecked, so a pass-through object of another type throws
        // InvalidCastException here.
        RecipeMultiblendSharedState sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;
        // Synchronisation runs before any dimension data is read, so the checks below work on the
        // synchronised state.
        await sharedState.SyncDataForOptimization();

        int currentDimensionId = sharedState.CurrentDimensionId;
        RecipeMultiblendDimensionData dimensionData = await sharedState.Dimensions.GetDimensionData(currentDimensionId);
        List<FormulaData> dimensionMainFormulas = sharedState.Dimensions.GetMainFormulasWithoutSyncData(Entity, currentDimensionId);
        RecipeMultiblendDimensionHelper helper = new RecipeMultiblendDimensionHelper(Entity);
        int? mappedMultiblendId = helper.GetMappedDimensionId(currentDimensionId);
        // Project formulas come from the dimension mapped to the current one, and DistinctBy keeps
        // the first entry per Id, so a formula listed twice is checked once.
        List<FormulaProjectFormula> mappedFormulas = helper.GetProjectFormulas(mappedMultiblendId).DistinctBy(x => x.Id).ToList();
        MultiblendForecastHelper multiblendForecastHelper = new(Entity, dimensionData.ForecastList);
        // Both lists below are filtered by this set, and the formula data list is further limited
        // to entries flagged as main recipes.
        HashSet<int> mainRecipeIdsThatParticipate = multiblendForecastHelper.GetMainRecipeIdsForPostProcessing(currentDimensionId);
        List<FormulaData> mainRecipesThatParticipate = dimensionMainFormulas.Where(mainFormula => mainFormula.Model.IsMainRecipe && mainRecipeIdsThatParticipate.Contains(mainFormula.Id)).ToList();
        List<FormulaProjectFormula> mainProjectFormulas = mappedFormulas.Where(mainFormula => mainRecipeIdsThatParticipate.Contains(mainFormula.Id)).ToList();
        List<string> errorTokenNames = new();
        Dictionary<string, List<string>> errorParametersByTokenName = new();

        List<ListRecipe> participatingRecipes = BusinessServices.ListObjectCache.Get<ListRecipe>(mainRecipeIdsThatParticipate);
        // First status check: each participating main recipe whose status settings forbid
        // post-processing is named, with its version only when recipe versions are in use.
        List<string> mainRecipesThatMustBeUpdatedToEnsureConsistency = participatingRecipes
            .Where(recipe => !StatusSettingsHelper.CanExecutePostProcessing(recipe))
            .Select(recipe => Formula.UseRecipeVersions
                ? recipe.DisplayValue
                : recipe.DisplayValueWithoutVersion)
            .ToList();
        if (mainRecipesThatMustBeUpdatedToEnsureConsistency.Any())
        {
            errorTokenNames.Add(BestmixToken.ErrMsg_MissingStatusSetting_CannotPostProcess_Multiblend.Name);
            // The failing names are joined by newlines into a single parameter, so the message
            // receives one multi-line list.
            errorParametersByTokenName.Add(
                BestmixToken.ErrMsg_MissingStatusSetting_CannotPostProcess_Multiblend.Name,
                new List<string>(1)
                {
                    string.Join("\n", mainRecipesThatMustBeUpdatedToEnsureConsistency)
                }
            );
        }

        Dictionary<int, HashSet<int>> orderedIncludedRecipeIdsByMainRecipeId = GetOrderedIncludedRecipeIdsByMainRecipeId(mainProjectFormulas, dimensionData);
        // The main-to-included map is inverted so that each included recipe failing the status
        // test can be traced back to every main recipe that contains it.
        Dictionary<int, HashSet<int>> mainRecipeIdsByIncludedRecipeId = orderedIncludedRecipeIdsByMainRecipeId.SelectMany(kvp => kvp.Value.Select(id => new { Id = id, MainRecipeId = kvp.Key })).GroupBy(x => x.Id).ToDictionary(g => g.Key, g => g.Select(x => x.MainRecipeId).ToHashSet());
        List<int> participatingRecipesWithInvalidOptimizationStatus = BusinessServices.ListObjectCache.Get<ListRecipe>(mainRecipeIdsByIncludedRecipeId.Keys)
            .Where(includedRecipe => !StatusSettingsHelper.CanExecutePostProcessing(includedRecipe))
            .Select(x => x.Id).ToList();

        Dictionary<int, ListRecipe> mainRecipeById = participatingRecipes.ToDictionary(recipe => recipe.Id, recipe => recipe);
        // Example: if main recipes 10 and 20 both include recipe 5 and recipe 5 fails, the error
        // names 10 and 20, each once because of Distinct.
        mainRecipesThatMustBeUpdatedToEnsureConsistency = participatingRecipesWithInvalidOptimizationStatus
            .SelectMany(includedRecipeId => mainRecipeIdsByIncludedRecipeId[includedRecipeId])
            .Distinct()
            .Select(mainRecipeId => mainRecipeById[mainRecipeId])
            .Select(recipe => Formula.UseRecipeVersions
                ? recipe.DisplayValue
                : recipe.DisplayValueWithoutVersion)
            .ToList();

        if (mainRecipesThatMustBeUpdatedToEnsureConsistency.Count > 0)
        {
            errorTokenNames.Add(BestmixToken.ErrMsg_MissingStatusSettingInSubRecipe_CannotPostProcess_Multiblend.Name);
            errorParametersByTokenName.Add(
                BestmixToken.ErrMsg_MissingStatusSettingInSubRecipe_CannotPostProcess_Multiblend.Name,
                new List<string>(1)
                {
                    string.Join("\n", mainRecipesThatMustBeUpdatedToEnsureConsistency)
                }
            );
        }

        // Flags any participating main recipe whose id is a key of
        // MainRecipeIdsForIncludedRecipeId; this check adds no parameters.
        if (mainRecipesThatParticipate.Select(x => x.Model.Id).Intersect(dimensionData.DimensionFormulaRelatedData.MainRecipeIdsForIncludedRecipeId.Keys).Any())
        {
            errorTokenNames.Add(BestmixToken.ErrMsg_MBPostProcessingMainUsedAsSubRecipe.Name);
        }

        if (mainRecipesThatParticipate.Any(mainRecipe => mainRecipe.InvalidRecipeWithNoMaterials))
        {
             errorTokenNames.Add(BestmixToken.ErrMsg_MBPostProcessingRecipeHasNoMaterials.Name);
        }

        if (ApplicationSettings.UseRecipeVersions && mainRecipesThatParticipate.Any(mainRecipe => mainRecipe.HasMultipleVersionsOfSameIncludedRecipe))
        {
            errorTokenNames.Add(BestmixToken.ErrMsg_PostProcessingMultipleVersionsOfSameRecipeInComposition.Name);
        }

        List<FormulaProjectFormula> manualMainProjectFormulas = mainProjectFormulas.Where(mainProjectFormula => mainProjectFormula.CompositionStateName == BestmixFormulaCompositionState.Manual.Name).ToList();
        // Formulas in the Manual composition state are exempt. If every participating formula is
        // Manual or none participate, All over the empty remainder yields true and no error is
        // added.
        bool allPassesMinimalOptimizationStatus = mainProjectFormulas.Except(manualMainProjectFormulas).All(mainProjectFormula => mainProjectFormula.OptimizationStatus.DoesStatusMeetMinimalRequirement(ApplicationSettings.PostProcessingMinimalOptimizationStatusName));
        if (!allPassesMinimalOptimizationStatus)
        {
            var errorToken = BestmixToken.ErrMsg_PostProcessingMinimalOptimizationStatusNotMet.Name;
            // The parameter is the translated name of the required status, lower-cased for use
            // inside the message.
            var minimalOptimizationStatusName = ApplicationSettings.PostProcessingMinimalOptimizationStatus.TranslateToken.TokenTranslatedValue.ToLower();
            var parameters = new List<string> { minimalOptimizationStatusName };
            errorTokenNames.Add(errorToken);
            errorParametersByTokenName.Add(errorToken, parameters);
        }

        await CheckUpdatePermissionOnProductMasters(errorTokenNames, dimensionData, mainRecipesThatParticipate);

        return FunctionResponse.Ok(new RecipeMultiblendGenericValidationResult(errorTokenNames, errorParametersByTokenName));
    }

    /// <summary>
    /// Gathers the product masters linked to the participating main recipes and to their
    /// constrained included recipes, and adds an error token unless the user may update all of
    /// them.
    /// </summary>
    private async Task CheckUpdatePermissionOnProductMasters(List<string> errorTokenNames, RecipeMultiblendDimensionData dimensionData, List<FormulaData> mainRecipesThatParticipate)
    {
        // For each main recipe, the recipe typed ids in its material tree are deduplicated and
        // resolved to formula data, and only those with non-empty UsedMainMaterialConstraints are
        // kept. The sequence is lazy and is enumerated once, when recipeIds is built.
        IEnumerable<FormulaData> includedRecipes = mainRecipesThatParticipate.Select(
            x => dimensionData
                .DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId
                .GetValueForKey(x.Model.TypedId)).SelectMany(x => x.GetMaterialTypedIds().Where(typedId => typedId.IsRecipe())
                .Distinct()
                .Select(typedId => dimensionData.Formulas.GetValueForKey(typedId))
                .Where(a => a.UsedMainMaterialConstraints.IsNotNullOrEmpty()).ToList());

        HashSet<int> recipeIds = includedRecipes.Concat(mainRecipesThatParticipate).Select(x => x.Id).ToHashSet();
        IEnumerable<IListObject> enumerable = BusinessServices.ListObjectCache.Get<ListProductMaster>();
        // A product master without a recipe id is compared as 0 through GetValueOrDefault.
        enumerable = enumerable.Where(x => recipeIds.Contains(((ListProductMaster)x).RecipeId.GetValueOrDefault()));

        bool isAllowed = await BusinessServices.SecurityManager.HasEntityPermissionForAll(enumerable.Cast<IListObject>().ToList(), EntityPermission.Update);
        if (!isAllowed)
        {
            errorTokenNames.Add(BestmixToken.ErrMsg_MBYouCannotPostProcessBecauseNoPermissionOnSomeProductMasters.Name);
        }
    }

    /// <summary>
    /// For each main formula that has included recipes, collects the included recipe ids reached by
    /// walking its material tree's node list, where each branch occupies a contiguous index range.
    /// The result is keyed by the main formula's Id, and main formulas where no recipe passes the
    /// first-seen test are left out.
    /// </summary>
    private Dictionary<int, HashSet<int>> GetOrderedIncludedRecipeIdsByMainRecipeId(List<FormulaProjectFormula> mainProjectFormulas, RecipeMultiblendDimensionData dimensionData)
    {
        Dictionary<int, HashSet<int>> orderedIncludedRecipeIdsByMainRecipeTypedId = new();
        foreach (NorrorelTypedId mainNorrorelTypedId in mainProjectFormulas.Select(x => x.FormulaTypedId))
        {
            FormulaData mainFormula = dimensionData.Formulas.GetValueForKey(mainNorrorelTypedId);
            if (!mainFormula.HasIncludedRecipes)
                continue;
            
            HashSet<int> ids = new();
            HashSet<int> fixedIncludedRecipesIds = new();
            MaterialTree materialTree = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainFormula.Model.TypedId);
            FormulaData? parentFormula = null;
            // int.MinValue matches no parent id, so the parent formula is resolved for the first
            // node. After that it is looked up again only when the parent id differs from the
            // previous node's.
            int previousParentNodeId = int.MinValue;

            // The loop starts at index 1 and skips the first node. Nodes whose parent id is 0 hang
            // directly under the main formula.
            for (int i = 1; i < materialTree.TreeNodes.Count; i++)
            {
                NorrorelTreeNode currentNode = materialTree.TreeNodes[i];
                NorrorelTypedId nodeTypedId = materialTree.GetTypedIdForNodeId(currentNode.NodeId);

                if (currentNode.ParentNodeId != previousParentNodeId)
                {
                    parentFormula = currentNode.ParentNodeId == 0
                        ? mainFormula
                        : FormulaDataMaterialTreeHelper.GetFormulaForNodeId(currentNode.ParentNodeId, materialTree, dimensionData.Formulas);

                    previousParentNodeId = currentNode.ParentNodeId;
                }

                if (nodeTypedId.IsRecipe())
                {
                    CompositionValue compositionValue = parentFormula!.Composition.Find(nodeTypedId) ?? new CompositionValue(nodeTypedId);
                    // A recipe whose own formula has the Fixed composition state is recorded even
                    // if it is rejected on base or was already seen.
                    if (dimensionData.Formulas.TryGetValue(nodeTypedId, out FormulaData? materialFormula) && materialFormula.CompositionStateIncName == BestmixFormulaCompositionState.Fixed.Name)
                    {
                        fixedIncludedRecipesIds.Add(compositionValue.Id);
                    }

                    // A recipe that is not rejected on base and is seen for the first time is
                    // recorded and its subtree is walked. Otherwise i jumps to the last index of
                    // its branch, so the loop's i++ resumes after the subtree. Example: recipe A
                    // at index 1, its children at 2 and 3, and A again at 4; index 4 fails ids.Add
                    // and its children are skipped.
                    if (!compositionValue.RejectedOnBase && ids.Add(compositionValue.Id))
                    {
                        fixedIncludedRecipesIds.Add(compositionValue.Id);
                    }
                    else
                    {
                        i = materialTree.GetLastIndexForBranchStartingAt(i);
                    }
                }
            }

            if (ids.Count > 0)
            {
                // The stored set is fixedIncludedRecipesIds, which holds every recorded id,
                // including the Fixed ones.
                orderedIncludedRecipeIdsByMainRecipeTypedId[mainFormula.Id] = fixedIncludedRecipesIds;
            }
        }

        return orderedIncludedRecipeIdsByMainRecipeTypedId;
    }
}
