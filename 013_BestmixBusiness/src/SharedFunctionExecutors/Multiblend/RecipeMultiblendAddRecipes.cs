/*
 * Adds recipes to a client-side multiblend shared state and loads the data needed to optimize
 * them. Execute works out, for each dimension, which recipe ids are new, adds them to Entity as
 * project formulas, and collects dimension-keyed entries for those that take part in that
 * dimension's forecast. It passes a background load to the shared state through AddDataTask and
 * awaits that call before answering. The load hydrates dimension and price data and, when swing
 * constraints apply, fetches swing data in parallel, then applies the swing constraints. A null id
 * list marks the initial load: every project formula is loaded, across current and future
 * dimensions for multi-dimension projects.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Tracking;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.References;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using System.Collections.Concurrent;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

/// <summary>
/// called from the client (SharedFunctionCaller.ExecuteForSpecificType) to add recipes to the shared state - 
/// - it is used so that clients can retrieve data only for the recipes they want
/// </summary>
[ExecutesSharedFunction(nameof(RecipeMultiblendAddRecipes), false)]
public sealed class RecipeMultiblendAddRecipes : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    /// <summary>
    /// Returns the ids loaded for the shared state's current dimension, not every id that was
    /// requested.
    /// </summary>
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The shared state arrives as PassThroughObject, which the ensure message says is not
        // serialized, so the call is refused outside a client context.
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(RecipeMultiblendAddRecipes)} requires RecipeMultiblendSharedState");

        // A null list selects the initial load below, while a non-null list must hold at least one
        // id; an empty list is rejected rather than treated as either case.
        if (args.IntListNonNullable is not null)
        {
            Ensure.That(args.IntListNonNullable.Count != 0, $"SharedFunction {nameof(RecipeMultiblendAddRecipes)} requires recipe ids to add");
        }

        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;

        var currentDimensionId = sharedState.CurrentDimensionId;
        var currentDimensionData = await sharedState.Dimensions.GetDimensionData(currentDimensionId);

        List<int>? idsToAdd = args.IntListNonNullable;
        var duringInitialLoad = idsToAdd is null;
        List<MaterialWithDimensionKey> recipesToBeLoaded = [];

        if (!duringInitialLoad)
        {
            // Splits the current dimension's recipe formulas into main recipes and all other
            // recipes.
            var (mainRecipesToRemove, otherRecipesToRemove) = currentDimensionData.Formulas
                .Values
                .Where(x => x.IsRecipe)
                .Partition(x => x.Model!.IsMainRecipe);

            // Requested ids already present as non-main recipes lose their entry, so they go
            // through the load below. ToList takes a copy of the intersection before the
            // dictionary is changed.
            foreach (var idToRemove in idsToAdd!.Intersect(otherRecipesToRemove.Select(x => x.Id)).ToList())
            {
                currentDimensionData.Formulas.TryRemove(NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, idToRemove), out _);
            }

            // Ids already loaded as main recipes are dropped. Example: adding [5,7,9] when 5 is a
            // main recipe and 7 a non-main one removes 7's entry and leaves [7,9] to load.
            idsToAdd = idsToAdd!.Except(mainRecipesToRemove.Select(x => x.Id)).ToList();
        }

        var formulaTypeName = Entity!.ForFormulaType.Name;

        RecipeMultiblendDimensionHelper dimensionHelper = new(Entity);

        // Several dimensions are walked only on the initial load of a multi-dimension project,
        // starting at FirstDimensionId; every other case handles just the current dimension.
        List<int> dimensionIds = !duringInitialLoad || !Entity!.IsMultiDimension
            ? new(1) { currentDimensionId }
            : dimensionHelper.GetOrderedListOfCurrentAndFutureDimensionIds(sharedState.FirstDimensionId);

        foreach (var dimensionId in dimensionIds)
        {
            // During the initial load idsToAdd stays null on every pass, so each dimension falls
            // back to its own project formulas.
            currentDimensionId = dimensionId;
            currentDimensionData = await sharedState.Dimensions.GetDimensionData(currentDimensionId);

            var recipesToRequest = DetermineIdsToLoadForDimension(formulaTypeName, idsToAdd, currentDimensionId, currentDimensionData, dimensionHelper);
            recipesToBeLoaded.AddRange(recipesToRequest);
        }

        // With nothing to load, no background task is queued and the result list is empty.
        if (recipesToBeLoaded.Any())
        {
            // only return the results after the recipe data is added - accept the trade-off of the current UpdateData message taking a while to return
            await sharedState.AddDataTask(Task.Run(() => RecipeMultiblendGetDataForOptimize(sharedState, Entity, recipesToBeLoaded, duringInitialLoad)));
        }

        // After the loop currentDimensionId holds the last dimension processed, which is the
        // shared state's current dimension unless this is a multi-dimension initial load; only ids
        // loaded for the shared state's current dimension are returned.
        var result = new RecipeMultiblendAddRecipesResult(
            recipesToBeLoaded
                .Where(x => x.DimensionId == sharedState.CurrentDimensionId)
                .Select(x => x.MaterialTypedId.Id).ToList());

        return FunctionResponse.Ok(result);
    }

    /// <summary>
    /// Returns dimension-keyed entries for the ids to load into one dimension. As side effects, it
    /// adds ids not yet in the project to Entity.Formulas and may record user-set optimization
    /// types and batch forecast defaults.
    /// </summary>
    private List<MaterialWithDimensionKey> DetermineIdsToLoadForDimension(
        string formulaTypeName,
        List<int>? idsToAdd,
        int currentDimensionId,
        RecipeMultiblendDimensionData currentDimensionData,
        RecipeMultiblendDimensionHelper dimensionHelper)
    {
        List<MaterialWithDimensionKey> recipesToBeLoaded = [];

        // Project formulas are looked up by the mapped dimension id, and new formulas store it
        // too, while the returned keys use the unmapped currentDimensionId.
        var mappedDimensionId = dimensionHelper.GetMappedDimensionId(currentDimensionId);
        var projectFormulas = dimensionHelper.GetProjectFormulas(mappedDimensionId).ToList();

        // The ??= assigns only the parameter, so the caller's null survives and the next dimension
        // again defaults to its own project formulas.
        idsToAdd ??= projectFormulas.Select(x => x.Id).ToList();

        if (idsToAdd!.Any())
        {
            // recipesById is indexed below for every new id, so the cache must return a ListRecipe
            // for each of them.
            var listRecipes = BusinessServices.ListObjectCache.Get<ListRecipe>(idsToAdd);
            Dictionary<int, ListRecipe> recipesById = listRecipes.ToDictionary(listRecipe => listRecipe.Id);
            // Read permission is checked for all requested recipes before any formula is added.
            Permissions.HasDataPermissionForAll(listRecipes, EntityPermission.Read, true);

            HashSet<int> existingIdsInMultiblend = projectFormulas.Select(x => x.Id).ToHashSet();

            var existingUserSetOptimizationTypes = Entity!.UserSetOptimizationTypes
                .ToDictionary(x => (x.FormulaTypedId, x.DimensionId));

            // Batch projects default to Singleblend and all others to Multiblend.
            var defaultOptimizationType = Entity.IsBatchProject
                ? BestmixMultiblendOptimizationType.Singleblend
                : BestmixMultiblendOptimizationType.Multiblend;

            // Only ids missing from this dimension's project formulas become new formulas. Ids
            // already in the project are not added again but can still be returned for loading.
            Entity!.Formulas.AddRange(idsToAdd!.Where(id => !existingIdsInMultiblend.Contains(id)).Select(id =>
            {
                var recipe = recipesById[id];

                // A recipe's own setting wins, except that a batch project replaces Multiblend
                // with its Singleblend default; no setting means the default. Example: in a batch
                // project, Multiblend becomes Singleblend, Singleblend stays, and null becomes
                // Singleblend.
                var optimizationTypeName = recipe.WhenUsedInMultiblendName is not null
                    ? (Entity.IsBatchProject && recipe.WhenUsedInMultiblendName == BestmixMultiblendOptimizationType.Multiblend.Name
                        ? defaultOptimizationType.Name
                        : recipe.WhenUsedInMultiblendName)
                    : defaultOptimizationType.Name;

                // set dimensionId for future use
                FormulaProjectFormula formula = new()
                {
                    FormulaTypeName = formulaTypeName,
                    Id = id,
                    DimensionId = mappedDimensionId,
                    OptimizationStatus = BestmixFormulaOptimizationStatus.Loaded,
                    OptimizationTypeName = optimizationTypeName,
                    Use = true,
                };

                // A user-set type is recorded only when the recipe's own setting was kept. A null
                // setting, or a batch project's Multiblend replaced by Singleblend, records
                // nothing.
                if (formula.OptimizationTypeName == recipe.WhenUsedInMultiblendName)
                {
                    Entity.UserSetOptimizationTypes.Add(new FormulaProjectUserSetOptimizationType(formula.FormulaTypedId, formula.DimensionId, true));
                }

                return formula;
            }));

            // Receives the whole idsToAdd list, not only the ids added to the project just above.
            EnsureBatchForecastListDefaults(formulaTypeName, idsToAdd, currentDimensionData);

            // only retrieve data for formulas that participate in the current dimension
            MultiblendForecastHelper forecastHelper = new(Entity, currentDimensionData.ForecastList);
            // Only ids the forecast marks as participating main recipes are returned. An added
            // recipe outside the forecast becomes a project formula, but no data is requested for
            // it.
            HashSet<int> participatingIds = forecastHelper.GetMainRecipeIdsThatParticipate(currentDimensionId);
            recipesToBeLoaded.AddRange(idsToAdd!.Where(participatingIds.Contains).Select(id => new MaterialWithDimensionKey(formulaTypeName, id, currentDimensionId)));
        }

        return recipesToBeLoaded;
    }

    /// <summary>
    /// For batch projects only: creates the forecast list with Id -3 when it is missing, and fills
    /// an empty one with a value of 1 for each given id. A list that already has values is left as
    /// it is.
    /// </summary>
    private void EnsureBatchForecastListDefaults(
        string formulaTypeName,
        List<int> idsToAdd,
        RecipeMultiblendDimensionData currentDimensionData)
    {
        if (!Entity!.IsBatchProject)
        {
            return;
        }

        currentDimensionData.ForecastList ??= new ForecastList { Id = -3 };

        if (currentDimensionData.ForecastList.ForecastValues.Any())
        {
            return;
        }

        currentDimensionData.ForecastList.ForecastValues.AddRange(idsToAdd.Select(id => new ForecastValue
        {
            ForecastListId = -3,
            FormulaId = id,
            FormulaTypeName = formulaTypeName,
            Value = 1,
        }));
    }

    /// <summary>
    /// Runs through Task.Run from Execute. It initializes the shared state, then loads optimize
    /// data for the collected entries and reports failure as a response instead of throwing.
    /// </summary>
    private async Task<FunctionResponse> RecipeMultiblendGetDataForOptimize(
        RecipeMultiblendSharedState sharedState,
        RecipeMultiblend entity,
        List<MaterialWithDimensionKey> recipesToBeLoaded,
        bool duringInitialLoad)
    {
        using (NorrorelTracker.StartRequest("RecipeMultiblendGetDataForOptimize - with parallelized GetData Tasks"))
        {
            await sharedState.Initialize();

            if (recipesToBeLoaded.Any())
            {
                try
                {
                    // Both flags must be set before the tasks start: the swing task reads
                    // DuringInitialLoad to choose its dimensions, and the hydration task reads
                    // TakeFutureDimensionsIntoAccount. A null ApplyTransfer counts as false.
                    sharedState.DuringInitialLoad = duringInitialLoad;
                    sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.TakeFutureDimensionsIntoAccount = entity.RecipeProjectTemplate.ApplyTransfer ?? false;

                    List<Task> parallelizedTasks = [];
                    // two parallel tasks are triggered: 1. MultiblendRecipeDataHelper.GetDataForOptimize()
                    // 2. GetRecipeSwingData() that fetches additional data to determine recipe swing constraints - its result is stored on the shared state

                    bool applySwingConstraints = WorkingDataSet.SwingEnabled() && BestmixApplySwingConstraintsSetting.ApplySwingConstraints(entity.ApplySwingConstraintsSettingName);

                    // hydrate dimension data

                    Task dataHelperTask = HydrateDimensionDataAndPriceData(BusinessServices, sharedState, entity, recipesToBeLoaded);
                    // The hydration task always runs; the swing task is added only when swing is
                    // enabled and the entity's setting applies constraints.
                    parallelizedTasks.Add(dataHelperTask);

                    // These stay null when swing constraints are off, and the check after WhenAll
                    // reads them only when applySwingConstraints is true.
                    Task<RecipeMultiblendGetSwingDataForOptimizeResult>? swingHelperTask = null;
                    RecipeMultiblendSwingHelper? swingHelper = null;
                    if (applySwingConstraints)
                    {
                        swingHelper = new(BusinessServices, entity);
                        swingHelperTask = GetRecipeSwingData(swingHelper, recipesToBeLoaded, sharedState);
                        parallelizedTasks.Add(swingHelperTask);
                    }

                    // Both tasks run concurrently. Awaiting WhenAll rethrows the first failure,
                    // which the catch turns into a failed response.
                    await Task.WhenAll(parallelizedTasks);

                    // optimize recipe swing items where constraints apply
                    if (applySwingConstraints && swingHelperTask!.Result.SwingReferencesByRecipeId.Any())
                    {
                        // Swing constraints are applied only after both tasks finish and only when
                        // swing references were found.
                        using (NorrorelTracker.StartRequest("ApplyRecipeConstraints"))
                        {
                            await swingHelper!.ApplyRecipeConstraints(swingHelperTask.Result, sharedState);
                        }
                    }

                    sharedState.DuringInitialLoad = false;
                }
                catch (Exception e)
                {
                    // The response carries only the exception's message.
                    return FunctionResponse.Fail(new(e.Message));
                }
            }

            return FunctionResponse.Ok();
        }
    }

    /// <summary>
    /// Loads recipe data, material trees, fixed formulas and prices for each dimension that has
    /// requested recipes. Dimensions are processed from last to first, so a dimension can use the
    /// prices of the dimension after it.
    /// </summary>
    private static async Task HydrateDimensionDataAndPriceData(
        BestmixSharedBusinessServices businessServices,
        RecipeMultiblendSharedState sharedState,
        RecipeMultiblend entity,
        List<MaterialWithDimensionKey> recipesToBeLoaded)
    {
        using (NorrorelTracker.StartRequest("dataHelperTask - HydrateDimensionDataAndPriceData"))
        {
            // Groups the entries by dimension. A dimension absent from the dimension list below is
            // never processed.
            var recipesForDimension = recipesToBeLoaded.GroupBy(x => x.DimensionId).ToDictionary(x => x.Key, x => x.ToList());

            int firstDimensionId = sharedState.FirstDimensionId;

            var takeFutureDimensionsIntoAccount = sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.TakeFutureDimensionsIntoAccount;

            // retrieve current dimension and all future dimensions
            RecipeMultiblendDimensionHelper dimensionHelper = new(entity);
            // The list always starts at FirstDimensionId; a single-dimension project handles only
            // that dimension.
            List<int> dimensionIds = !entity.IsMultiDimension
                ? new(1) { firstDimensionId }
                : dimensionHelper.GetOrderedListOfCurrentAndFutureDimensionIds(firstDimensionId);

            // Walks backwards. Example: for dimensions [10,11,12], 12 runs first with no
            // next-dimension prices, then 11 uses 12's prices, then 10 uses 11's prices.
            for (int dimensionIndex = dimensionIds.Count - 1; dimensionIndex >= 0; dimensionIndex--)
            {
                int dimensionId = dimensionIds[dimensionIndex];

                // Dimensions without requested recipes are skipped.
                if (recipesForDimension.GetValueForKey(dimensionId) is { } recipesForCurrentDimension)
                {
                    List<int> recipeIds = recipesForCurrentDimension.Select(x => x.MaterialTypedId.Id).ToList();

                    var dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);

                    RecipeMultiblendDataHelper dataHelper = new(businessServices, sharedState, dimensionId, dimensionData, entity);

                    // The steps run in order: recipe data is fetched first, and
                    // EnsureMaterialTrees then returns the main and all formula typed ids that the
                    // later steps use.
                    await dataHelper.GetRecipeDataForOptimize(recipeIds);

                    var (mainFormulaTypedIds, allFormulaTypedIds) = dataHelper.EnsureMaterialTrees(recipeIds);

                    await dataHelper.ConvertIncludedProductMastersToTheirActiveProducts(mainFormulaTypedIds);

                    await dataHelper.InitializeFixedFormulas(mainFormulaTypedIds, allFormulaTypedIds);

                    // when takeFutureDimensionsIntoAccount - then we need to order by dimension DESC
                    // and we need to keep price data of nextDimension in order to calculate prices ...

                    ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>>? priceDataOfNextDimension = null;
                    // Next-dimension prices are passed only when future dimensions are taken into
                    // account and a later dimension exists; that dimension was priced earlier in
                    // this backward loop.
                    if (takeFutureDimensionsIntoAccount && (dimensionIndex < dimensionIds.Count - 1))
                    {
                        int nextDimensionId = dimensionIds[dimensionIndex + 1];
                        var nextDimensionData = await sharedState.Dimensions.GetDimensionData(nextDimensionId);
                        priceDataOfNextDimension = nextDimensionData.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId;
                    }

                    RecipeMultiblendCalculatePricesHelper priceHelper = new(businessServices, sharedState, dimensionData, entity, priceDataOfNextDimension);
                    // Prices are updated for all formula typed ids from the material trees, not
                    // only for the main recipes.
                    await priceHelper.UpdatePriceData(allFormulaTypedIds);
                }
            }
        }
    }

    /// <summary>
    /// Groups the requested recipe ids by dimension and asks the swing helper for their swing data.
    /// </summary>
    private async Task<RecipeMultiblendGetSwingDataForOptimizeResult> GetRecipeSwingData(
        RecipeMultiblendSwingHelper swingHelper,
        List<MaterialWithDimensionKey> recipesToBeLoaded,
        RecipeMultiblendSharedState sharedState)
    {
        using (NorrorelTracker.StartRequest("swingHelperTask - GetRecipeSwingData"))
        {
            var recipesForDimension = recipesToBeLoaded.GroupBy(x => x.DimensionId).ToDictionary(x => x.Key, x => x.Select(x => x.MaterialTypedId.Id).ToList());

            int firstDimensionId = sharedState.FirstDimensionId;

            // retrieve current dimension and all future dimensions (only during the initial load)
            List<int> dimensionIds = !sharedState.DuringInitialLoad || !Entity!.IsMultiDimension
               ? new(1) { firstDimensionId }
               : new RecipeMultiblendDimensionHelper(Entity).GetOrderedListOfCurrentAndFutureDimensionIds(firstDimensionId);

            // Outside a multi-dimension initial load, only FirstDimensionId is passed, so entries
            // keyed to other dimensions are not covered by that list.
            return await swingHelper.GetRecipeSwingData(recipesForDimension, dimensionIds);
        }
    }
}
