/*
 * Keeps one RecipeMultiblendDimensionData per dimension id in a concurrent dictionary and answers
 * formula queries against it. Each entry is created on first request and given the shared site
 * hierarchy helper. Each async query first awaits SyncDataForOptimization on the injected syncer,
 * then hands off to a WithoutSyncData twin that reads the cached data directly, so a caller that
 * has already synced can skip that call. A recipe id becomes a formula typed id through the
 * multiblend entity's project formula for the mapped dimension, and that typed id is then looked
 * up in the dimension's Formulas. Reset and ClearSolverModel walk every cached dimension, and
 * Reset also empties the dictionary.
 */
using System.Collections.Concurrent;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;

namespace Bestmix.Domain.Dtos.Multiblend;

public partial class RecipeMultiblendDimensions
{
    #region Fields

    /// <summary>
    /// Key is the dimension id.
    /// </summary>
    private readonly ConcurrentDictionary<int, RecipeMultiblendDimensionData> _dimensions;

    /// <summary>
    /// Its SyncDataForOptimization is awaited at the start of every async query method, before any
    /// dimension data is read.
    /// </summary>
    private readonly ICanSyncDataForOptimization _canSyncDataForOptimization;

    #endregion Fields

    #region Constructors

    #endregion

    #region Properties

    /// <summary>
    /// Passed to every RecipeMultiblendDimensionData this class creates.
    /// </summary>
    public HierarchyHelper SiteHierarchyHelper { get; }

    #endregion

    #region Public methods

    public RecipeMultiblendDimensions(ICanSyncDataForOptimization canSyncDataForOptimization,
        HierarchyHelper siteHierarchyHelper)
    {
        _canSyncDataForOptimization = canSyncDataForOptimization;
        SiteHierarchyHelper = siteHierarchyHelper;
        _dimensions = new ConcurrentDictionary<int, RecipeMultiblendDimensionData>();
    }

    public Task<RecipeMultiblendDimensionData> GetDimensionData(int dimensionId)
    {
        // The new instance is built before GetOrAdd runs, so each call constructs one, but it is
        // stored only when the id is absent; otherwise the existing data is returned.
        var recipeMultiblendDimensionData =
            _dimensions.GetOrAdd(dimensionId, new RecipeMultiblendDimensionData(SiteHierarchyHelper));
        
        // Completes synchronously; the Task wrapper only fits the async callers.
        return Task.FromResult(recipeMultiblendDimensionData);
    }
    

    /// <summary>
    /// Reset when sites / customers / dimensions changed in the UI.
    /// </summary>
    public async Task Reset()
    {
        // ConcurrentDictionary.Values returns a snapshot, so the loop is not disturbed by
        // concurrent adds or removes.
        var dimensions = _dimensions.Values;

        foreach (var dimension in dimensions)
        {
            // Dimensions are reset one at a time, each awaited before the next, and only then is
            // the dictionary cleared.
            await dimension.Reset();
        }

        _dimensions.Clear();
    }

    public void ClearSolverModel()
    {
        var dimensions = _dimensions.Values;

        foreach (var dimension in dimensions)
        {
            // Unlike Reset, the dimension entries stay cached and only their solver data is
            // cleared.
            dimension.ClearSolverData();
        }
    }


    public async Task<FormulaData?> GetFormulaByTypedId(
        RecipeMultiblend entity,
        int dimensionId,
        NorrorelTypedId formulaTypedId)
    {
        await _canSyncDataForOptimization.SyncDataForOptimization();
        // Yields null when the lookup finds no cached data for the dimension or no formula for the
        // typed id.
        return _dimensions.GetValueForKey(dimensionId)?.Formulas.GetValueForKey(formulaTypedId);
    }

    public async Task<FormulaData?> GetMainFormulaByRecipeId(
        RecipeMultiblend entity,
        int dimensionId,
        int mainRecipeId)
    {
        
        await _canSyncDataForOptimization.SyncDataForOptimization();

        return GetMainFormulaByRecipeIdWithoutSyncData(entity, dimensionId, mainRecipeId);
    }
    
    /// <summary>
    /// Returns null unless three things hold: the recipe maps to a typed id, that id is found in
    /// the dimension's Formulas, and the found formula has IsValidMainFormula set.
    /// </summary>
    public FormulaData? GetMainFormulaByRecipeIdWithoutSyncData(
        RecipeMultiblend entity,
        int dimensionId,
        int mainRecipeId)
    {
        FormulaData? formulaData = null;
        var dimensionHelper = new RecipeMultiblendDimensionHelper(entity);

        var formulaTypedId = RecipeIdToFormulaTypedId(entity, dimensionHelper, dimensionId, mainRecipeId);

        // None means there is no project formula or no cached dimension data, so no lookup is
        // attempted.
        if (formulaTypedId != NorrorelTypedId.None)
        {
            formulaData = _dimensions.GetValueForKey(dimensionId)?.Formulas.GetValueForKey(formulaTypedId);
        }

        if (formulaData == null || !formulaData.IsValidMainFormula)
        {
            return null;
        }

        return formulaData;
    }

    public async Task<List<FormulaData>> GetMainFormulasByRecipeIds(
        RecipeMultiblend entity,
        int dimensionId,
        IEnumerable<int> mainRecipeIds)
    {
        await _canSyncDataForOptimization.SyncDataForOptimization();

        return GetMainFormulasByRecipeIdsWithoutSyncData(entity, dimensionId, mainRecipeIds);
    }

    /// <summary>
    /// The main formula of each recipe, in the order given; recipes without a valid main formula
    /// are left out.
    /// </summary>
    public List<FormulaData> GetMainFormulasByRecipeIdsWithoutSyncData(
        RecipeMultiblend entity,
        int dimensionId,
        IEnumerable<int> mainRecipeIds)
    {
        // Order follows mainRecipeIds; the trailing ! only tells the compiler that nulls were
        // already filtered out.
        return mainRecipeIds
            .Select(mainRecipeId => GetMainFormulaByRecipeIdWithoutSyncData(entity, dimensionId, mainRecipeId))
            .Where(formulaData => formulaData != null)
            .ToList()!;
    }

    public async Task<List<FormulaData>> GetMainFormulas(
        RecipeMultiblend entity,
        int dimensionId)
    {
        await _canSyncDataForOptimization.SyncDataForOptimization();

        return GetMainFormulasWithoutSyncData(entity, dimensionId);
    }

    public List<FormulaData> GetMainFormulasWithoutSyncData(
        RecipeMultiblend entity,
        int dimensionId)
    {
        var dimensionHelper = new RecipeMultiblendDimensionHelper(entity);
        // The entity's project formulas are read under the mapped dimension id, but the unmapped
        // dimensionId is passed on because the cache is keyed by it.
        var mappedDimensionId = dimensionHelper.GetMappedDimensionId(dimensionId);
        var mainRecipeIds =
            dimensionHelper.GetProjectFormulas(mappedDimensionId).Select(x => x.EntityId).ToList(); // equals MainRecipeId.

        return GetMainFormulasByRecipeIdsWithoutSyncData(entity, dimensionId, mainRecipeIds);
    }
    
    /// <summary>
    /// Example: for recipe 42, a project formula of the Production optimization type yields the
    /// active product typed id stored for 42 in ActiveProductTypedIdByRecipeId, or None if there is
    /// none. Any other type yields the Recipe typed id for 42 itself.
    /// </summary>
    private NorrorelTypedId RecipeIdToFormulaTypedId(
        RecipeMultiblend entity,
        RecipeMultiblendDimensionHelper dimensionHelper,
        int dimensionId,
        int recipeId)
    {
        var formulaTypedId = NorrorelTypedId.None;
        var recipeTypedId =
            NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, recipeId);

        var mappedDimensionId = dimensionHelper.GetMappedDimensionId(dimensionId);
        var projectFormula = dimensionHelper.GetProjectFormula(mappedDimensionId, recipeTypedId);
        var dimensionFormulaRelatedData = _dimensions.GetValueForKey(dimensionId);

        // The project formula and the cached dimension data must both exist, or None is returned.
        if (projectFormula != null && dimensionFormulaRelatedData != null)
        {
            formulaTypedId = projectFormula.OptimizationTypeName == BestmixMultiblendOptimizationType.Production.Name
                ? dimensionFormulaRelatedData.ActiveProductTypedIdByRecipeId.GetValueForKey(recipeId) ?? NorrorelTypedId.None
                : recipeTypedId;
        }

        return formulaTypedId;
    }

       
    
    /// <summary>
    /// Returns true whenever an active product typed id is mapped for the recipe, even if that id
    /// is not in Formulas, so linkedActiveProduct can be null on a true result.
    /// </summary>
    public bool TryGetLinkedActiveProductWithoutSyncData(int mainRecipeId, int dimensionId, out FormulaData? linkedActiveProduct)
    {
        var dimensionFormulaRelatedData = _dimensions.GetValueForKey(dimensionId);

        var activeProductTypedId = dimensionFormulaRelatedData?.ActiveProductTypedIdByRecipeId.GetValueForKey(mainRecipeId);
        var hasValue = activeProductTypedId != null;
        linkedActiveProduct = hasValue
            ? dimensionFormulaRelatedData?.Formulas.GetValueForKey(activeProductTypedId!)
            : null;

        return hasValue;
    }
    
    
    public List<FormulaData> GetLinkedActiveProductsWithoutSyncData(List<int> mainRecipeIds, int dimensionId)
    {
        var dimensionFormulaRelatedData = _dimensions.GetValueForKey(dimensionId);

        // An unknown dimension gives an empty list rather than null.
        if (dimensionFormulaRelatedData == null)
        {
            return new List<FormulaData>();
        }
        
        var activeProductTypedId = dimensionFormulaRelatedData.ActiveProductTypedIdByRecipeId;
        var formulaDataByTypedId = dimensionFormulaRelatedData.Formulas;

        // Recipes with no mapped active product are dropped, and the rest keep the order of
        // mainRecipeIds.
        return mainRecipeIds
            .Select(recipeId => activeProductTypedId.GetValueForKey(recipeId))
            .Where(productTypedId => productTypedId != null)
            .Select(productTypedId => formulaDataByTypedId.GetValueForKey(productTypedId!)).ToList();
        
    }
    
    /// <summary>
    /// A copy of the keys taken at call time.
    /// </summary>
    public List<int> GetDimensionIds => _dimensions.Keys.ToList();

    public Task<bool> RemoveDimensionData(int dimensionId)
    {
        // True only when an entry existed; the removed data's Reset is not called.
        return Task.FromResult(_dimensions.TryRemove(dimensionId, out _));
    }

    #endregion
    
    /// <summary>
    /// Gets the site ids for all of the recipes in the multiblend (for multilevel, if used)
    /// </summary>
    public HashSet<int> GetSiteIds(RecipeMultiblend entity, int dimensionId,
        bool multiLevel,
        bool solutionAvailable)
    {
        var siteIds = new HashSet<int>();
        // Without multilevel or without a solution, sites come from the entity's formulas in the
        // mapped dimension, skipping entries with no Formula; the HashSet drops repeated sites.
        if (!multiLevel || !solutionAvailable)
        {
            var dimensionHelper = new RecipeMultiblendDimensionHelper(entity);
            var mappedDimensionId = dimensionHelper.GetMappedDimensionId(dimensionId);

            siteIds = entity.Formulas.Where(x =>
                    x.DimensionId == mappedDimensionId &&
                    x.Formula != null)
                .Select(x => x.Formula!.SiteId)
                .ToHashSet();
        }
        else if (_dimensions.TryGetValue(dimensionId, out var dimensionFormulaRelatedData))
        {
            // With both flags set, the sites are the keys of the dimension's price cache except
            // -1, and a dimension with no cached data yields an empty set.
            siteIds.AddRange(
                dimensionFormulaRelatedData.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId.Keys
                    .Where(x => x != -1));
        }

        return siteIds;
    }
}
