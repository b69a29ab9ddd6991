/*
 * Supports the multiblend optimizer by deciding which consumption, stock and contract constraint
 * sets a solve uses, narrowing them to one dimension, collecting per-site stock quantities and
 * prices, rolling site-level fixed amounts into global rows and setting formula statuses after a
 * solve. ApplyConstraints computes the switches; GetConstraints picks collections from
 * _recipeMultiblend by those switches and passes each through FilterDimension. DetermineStockData
 * turns consumption, transfer and stock constraints into a dictionary keyed by material, dimension
 * and site. The instance methods read the shared solver state in _sharedState and the recipe in
 * _recipeMultiblend.
 */
using System.Collections.Concurrent;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Optimization.Solvers;

namespace Bestmix.Business.Helpers.Multiblend;

public partial class MultiblendOptimizer
{
    /// <summary>
    /// For each material, sums the values of every entry whose SiteId is not -1 and writes that sum
    /// under the global key (site -1), in both the fixed and the consolidated fixed dictionaries.
    /// For example, site 1 = 3 and site 2 = 4 with an old global value of 10 gives a global value
    /// of 7. Because global rows are left out of the sum, running it again gives the same result.
    /// </summary>
    private static void CalculateSiteGlobalFixedAmounts(
        Bestmix.Domain.Dtos.Multiblend.RecipeMultiblendDimensionData dimensionData,
        bool inParallel)
    {
        // Both branches give the same result. In the parallel branch each material group writes
        // only its own global key, so no two iterations update the same entry.
        if (inParallel)
        {
            // GroupBy buffers every entry before it yields the first group, so the writes made
            // inside the loop do not change the grouping being iterated.
            System.Threading.Tasks.Parallel.ForEach(dimensionData.RecipeMultiblendDimensionOptimizationData.FixedAmountsMaterials.GroupBy(x => x.Key.MaterialTypedId), x =>
            {
                // Filtering out SiteId -1 keeps an existing global total from being added into the
                // new one.
                double contribution = x.Where(y => y.Key.SiteId != -1).Sum(y => y.Value);
                dimensionData.RecipeMultiblendDimensionOptimizationData.FixedAmountsMaterials.AddOrUpdate(
                    new Bestmix.Domain.Dtos.Multiblend.MultiblendOptimizerGlobalUsedMaterial(x.Key, -1, (NorrorelTypedId)null),
                    contribution,
                    (key, current) => contribution);
            });
            System.Threading.Tasks.Parallel.ForEach(dimensionData.RecipeMultiblendDimensionOptimizationData.FixedConsolidatedAmountsMaterials.GroupBy(x => x.Key.MaterialTypedId), x =>
            {
                double contribution = x.Where(y => y.Key.SiteId != -1).Sum(y => y.Value);
                dimensionData.RecipeMultiblendDimensionOptimizationData.FixedConsolidatedAmountsMaterials.AddOrUpdate(
                    new Bestmix.Domain.Dtos.Multiblend.MultiblendOptimizerGlobalUsedMaterial(x.Key, -1, (NorrorelTypedId)null),
                    contribution,
                    (key, current) => contribution);
            });
            // Returning here keeps the sequential pass below from running a second time.
            return;
        }

        dimensionData.RecipeMultiblendDimensionOptimizationData.FixedAmountsMaterials
            .GroupBy(x => x.Key.MaterialTypedId)
            .ForEach(x =>
            {
                double contribution = x.Where(y => y.Key.SiteId != -1).Sum(y => y.Value);
                dimensionData.RecipeMultiblendDimensionOptimizationData.FixedAmountsMaterials.AddOrUpdate(
                    new Bestmix.Domain.Dtos.Multiblend.MultiblendOptimizerGlobalUsedMaterial(x.Key, -1, (NorrorelTypedId)null),
                    contribution,
                    (key, current) => contribution);
            });

        dimensionData.RecipeMultiblendDimensionOptimizationData.FixedConsolidatedAmountsMaterials
            .GroupBy(x => x.Key.MaterialTypedId)
            .ForEach(x =>
            {
                double contribution = x.Where(y => y.Key.SiteId != -1).Sum(y => y.Value);
                dimensionData.RecipeMultiblendDimensionOptimizationData.FixedConsolidatedAmountsMaterials.AddOrUpdate(
                    new Bestmix.Domain.Dtos.Multiblend.MultiblendOptimizerGlobalUsedMaterial(x.Key, -1, (NorrorelTypedId)null),
                    contribution,
                    (key, current) => contribution);
            });
    }

    /// <summary>
    /// Loads sensitivity data into the shared solver solution only when the flag is true. Otherwise
    /// the solution is left as it is.
    /// </summary>
    private void LoadSensitivity(bool calculateSensitivity)
    {
        if (calculateSensitivity)
            _sharedState.SolverSolution.LoadSensitivity();
    }

    /// <summary>
    /// Requires the recipe to ask for sensitivity, a solution whose status is Optimal, and no
    /// alternative-solution mode. The null-conditional makes a missing solution compare unequal to
    /// Optimal, so the result is false.
    /// </summary>
    private bool CalculateSensitivity()
        => _recipeMultiblend.CalculateSensitivity &&
           _sharedState.SolverSolution?.Status == SolverStatus.Optimal &&
           !_showAlternativeSolutions;

    /// <summary>
    /// Stock and contract-stock switches each need the template flag to be exactly true (null
    /// counts as false) and the gold feature. When the argument is true, they also need the
    /// recipe's matching CalculateWith flag. For example, ApplyStock true, gold on and
    /// CalculateWithStock false gives stock true with argument false, but false with argument true.
    /// Consumption is on if any of the three switches is on or the recipe is multi-dimensional.
    /// </summary>
    private (bool ApplyConsumption, bool ApplyStockConsumption, bool ApplyContractStockConsumption, bool ApplyContractConsumption) ApplyConstraints(bool applyCalculateWithStockAndContract)
    {
        bool applyStockConsumption = _sharedState.ProjectTemplate.ApplyStock == true && _hasFeatureMultiblendGold;
        if (applyCalculateWithStockAndContract)
            applyStockConsumption &= _recipeMultiblend.CalculateWithStock;

        bool applyContractStockConsumption = _sharedState.ProjectTemplate.ApplyContractStock == true && _hasFeatureMultiblendGold;
        if (applyCalculateWithStockAndContract)
            applyContractStockConsumption &= _recipeMultiblend.CalculateWithContractStock;

        bool useContract = _calculateWithContract;

        return (applyStockConsumption || applyContractStockConsumption || useContract || _recipeMultiblend.IsMultiDimension,
            applyStockConsumption,
            applyContractStockConsumption,
            useContract);
    }

    /// <summary>
    /// Passes false, so the recipe's CalculateWithStock and CalculateWithContractStock flags are
    /// ignored. This can return true where GetConstraints called with true would leave consumption
    /// constraints off.
    /// </summary>
    private bool ApplyConsumption()
    {
        return ApplyConstraints(false).ApplyConsumption;
    }

    /// <summary>
    /// Market constraints are always returned. Each other collection is null when its switch is
    /// off, and that null survives the dimension filtering.
    /// </summary>
    private (FormulaProjectMaterialMarketConstraintCollection MaterialMarketConsumptionConstraints, FormulaProjectMaterialConstraintCollection MaterialConsumptionConstraints, FormulaProjectMaterialStockConstraintCollection MaterialStockConstraints, FormulaProjectMaterialStockConstraintCollection MaterialContractStockConstraints, FormulaProjectContractMaterialConstraintCollection ContractMaterialConsumptionConstraints) GetConstraints(
        int? mappedDimensionId,
        bool applyCalculateWithStockAndContract)
    {
        (bool ApplyConsumption, bool ApplyStockConsumption, bool ApplyContractStockConsumption, bool ApplyContractConsumption) = ApplyConstraints(applyCalculateWithStockAndContract);

        var materialMarketConsumptionConstraints = _recipeMultiblend.MaterialMarketConstraints;
        var materialConsumptionConstraints = ApplyConsumption ? _recipeMultiblend.MaterialConstraints : null;
        FormulaProjectMaterialStockConstraintCollection materialStockConstraints = ApplyStockConsumption ? _recipeMultiblend.MaterialStockConstraints : null;
        // Stock and contract-stock constraints come from the same MaterialStockConstraints source.
        // They are split by subtype name into new collections, so the recipe's collection is not
        // modified.
        if (materialStockConstraints != null)
            materialStockConstraints = new FormulaProjectMaterialStockConstraintCollection(_recipeMultiblend.MaterialStockConstraints.Where(x => x.DomainSubTypeName == BestmixStockSubType.Stock.Name));

        FormulaProjectMaterialStockConstraintCollection materialContractStockConstraints = ApplyContractStockConsumption ? _recipeMultiblend.MaterialStockConstraints : null;
        if (materialContractStockConstraints != null)
            materialContractStockConstraints = new FormulaProjectMaterialStockConstraintCollection(_recipeMultiblend.MaterialStockConstraints.Where(x => x.DomainSubTypeName == BestmixStockSubType.Contract.Name));

        FormulaProjectContractMaterialConstraintCollection contractMaterialConsumptionConstraints = ApplyContractConsumption ? _recipeMultiblend.ContractMaterialConstraints : null;

        // With no mapped dimension, each collection is returned as the same instance the recipe
        // holds, not a copy.
        materialMarketConsumptionConstraints = FilterDimension<FormulaProjectMaterialMarketConstraintCollection, FormulaProjectMaterialMarketConstraint>(materialMarketConsumptionConstraints, mappedDimensionId);
        materialConsumptionConstraints = FilterDimension<FormulaProjectMaterialConstraintCollection, FormulaProjectMaterialConstraint>(materialConsumptionConstraints, mappedDimensionId);
        materialStockConstraints = FilterDimension<FormulaProjectMaterialStockConstraintCollection, FormulaProjectMaterialStockConstraint>(materialStockConstraints, mappedDimensionId);
        materialContractStockConstraints = FilterDimension<FormulaProjectMaterialStockConstraintCollection, FormulaProjectMaterialStockConstraint>(materialContractStockConstraints, mappedDimensionId);
        contractMaterialConsumptionConstraints = FilterDimension<FormulaProjectContractMaterialConstraintCollection, FormulaProjectContractMaterialConstraint>(contractMaterialConsumptionConstraints, mappedDimensionId);

        return (materialMarketConsumptionConstraints, materialConsumptionConstraints, materialStockConstraints, materialContractStockConstraints, contractMaterialConsumptionConstraints);
    }

    /// <summary>
    /// Returns the input unchanged when mappedDimensionId is null or the collection is null.
    /// Otherwise it returns a new collection holding only items whose DimensionId equals the mapped
    /// id, which may be empty.
    /// </summary>
    private static T FilterDimension<T, U>(T collection, int? mappedDimensionId)
        where T : BlobValueCollection<U>, new()
        where U : BlobValue, IHasDimension, new()
    {
        var result = collection;
        if (mappedDimensionId.HasValue && collection != null)
        {
            result = new T();
            result.AddRange(collection.Where(x => x.DimensionId == mappedDimensionId), null);
        }

        return result;
    }

    /// <summary>
    /// Returns an empty dictionary when materialStockConstraints is null. Otherwise
    /// materialConsumptionConstraints must be non-null, and dimensionId must have a value once any
    /// pair reaches the price lookup, or .Value throws. Lookups use dimensionId, but result keys
    /// carry mappedDimensionId.
    /// </summary>
    private static Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, StockData> DetermineStockData(
        BestmixStockSubType bestmixStockSubType,
        int? dimensionId,
        int? mappedDimensionId,
        FormulaProjectMaterialConstraintCollection materialConsumptionConstraints,
        FormulaProjectMaterialStockConstraintCollection materialStockConstraints,
        int? stockPricelistId,
        Dictionary<int, StocklistSiteValues> stocklistSiteValuesBySiteId,
        ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, Bestmix.Domain.Dtos.PriceData>>> pricesCacheBySiteAndPriceListId,
        double priceFactor,
        CostsHelper costsHelper,
        RecipeMultiblendMaterialPricesHelper recipeMultiblendMaterialPricesHelper,
        IEnumerable<FormulaProjectMaterialStockTransferConstraint> materialStockTransferConstraints)
    {
        var result = new Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, StockData>();

        if (materialStockConstraints != null)
        {
            // Site -1 rows are global consumption constraints and are left out. Stock is looked up
            // only for concrete sites.
            IEnumerable<(NorrorelTypedId MaterialTypedId, int SiteId)> materialSiteConstraints = materialConsumptionConstraints
                .Where(x => x.SiteId != -1)
                .Select(x => (x.MaterialTypedId, x.SiteId));
            // Transfer constraints add (material, site) pairs so that sites which only appear in
            // transfers still get stock data.
            if (materialStockTransferConstraints != null)
                materialSiteConstraints = materialSiteConstraints.Concat(materialStockTransferConstraints.Select(x => (x.MaterialTypedId, x.SiteId)));

            // Distinct removes repeated pairs, so each material is priced once per site. Grouping
            // by site fetches each site's stock values and price cache only once.
            foreach (var materialSiteConstraintGroup in materialSiteConstraints.Distinct().GroupBy(x => x.SiteId))
            {
                int siteId = materialSiteConstraintGroup.Key;
                var (stockValues, pricesCache) = recipeMultiblendMaterialPricesHelper.GetStockDataForSite(siteId, stockPricelistId, stocklistSiteValuesBySiteId, pricesCacheBySiteAndPriceListId);
                // A site whose stock values or price cache is unavailable contributes nothing to
                // the result.
                if (stockValues != null && pricesCache != null)
                {
                    foreach (var materialSiteConstraint in materialSiteConstraintGroup)
                    {
                        (double stock, double price, bool priceUsed) = recipeMultiblendMaterialPricesHelper.GetStockAndPriceForSite(
                            bestmixStockSubType,
                            stockPricelistId,
                            stockValues,
                            pricesCache,
                            priceFactor,
                            materialSiteConstraint.Item1,
                            siteId,
                            dimensionId.Value,
                            materialStockConstraints,
                            false);
                        // Pairs with zero stock or zero price are dropped. For example, a stock of
                        // 50 with a price of 0 adds no entry.
                        if (stock != 0 && price != 0)
                        {
                            result.Add(new MultiblendOptimizerDimensionGlobalUsedMaterial(materialSiteConstraint.Item1, mappedDimensionId, siteId, null), new StockData(stock, price, priceUsed));
                        }
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Handles only formulas whose DimensionId equals mappedDimensionId, so a null id matches
    /// formulas with no dimension. A production formula becomes Optimal when it is used and its Id
    /// has an active product, and Loaded otherwise. Any other formula is updated only when it has
    /// dimension data marked fixed or manual; in every other case its status stays unchanged.
    /// </summary>
    private void SetFormulasOptimizationStatus(
        int? mappedDimensionId,
        Bestmix.Domain.Dtos.Multiblend.RecipeMultiblendDimensionData dimensionData)
    {
        foreach (var formula in _recipeMultiblend.Formulas.Where(x => x.DimensionId == mappedDimensionId))
            if (formula.OptimizationTypeName == BestmixMultiblendOptimizationType.Production.Name)
                formula.OptimizationStatusName = formula.Use && dimensionData.ActiveProductTypedIdByRecipeId.ContainsKey(formula.Id) ? BestmixFormulaOptimizationStatus.Optimal.Name : BestmixFormulaOptimizationStatus.Loaded.Name;
            else if (dimensionData.Formulas.TryGetValue(formula.FormulaTypedId, out var formulaData) && (formulaData.IsFixed || formulaData.IsManual))
                formula.OptimizationStatusName = formula.Use ? BestmixFormulaOptimizationStatus.Optimal.Name : BestmixFormulaOptimizationStatus.Loaded.Name;
    }
}
