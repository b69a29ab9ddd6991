/*
 * Builds the material position monitor rows for a multiblend recipe in the current dimension. It
 * runs on the client against the shared state handed in as the pass-through object, which is
 * synced before anything is read from it. For each material with a main-level occurrence it adds
 * one row for the entire setup, keyed by site id -1, followed by one row per distinct
 * participating site. Each row combines the consumption, market purchase, stock and contract
 * constraints from the materials helper with visual stock from the stock caches. It also adds
 * agreement and option contract figures aggregated from the recipe's contract material
 * constraints.
 */
using System;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using System.Threading.Tasks;
using System.Collections.Generic;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Blobs;
using System.Linq;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Business.Calculation;
using Bestmix.Domain.Helpers;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunctionAttribute("RecipeMultiblendBuildMaterialPositionMonitorRows")]
public class RecipeMultiblendBuildMaterialPositionMonitorRows : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    /// <summary>
    /// Returns all rows in one collection in the order they were built: for each material, the
    /// entire-setup row comes first, then its site rows in the order their site ids first appear
    /// among the participating main recipes.
    /// </summary>
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // Both guards run before anything else, so a server-side call or a missing pass-through
        // object fails here and never reaches the cast to the shared state below.
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(RecipeMultiblendBuildMaterialPositionMonitorRows)} requires {nameof(RecipeMultiblendSharedState)}");

        var arg = args.Json.FromJson<RecipeMultiblendBuildMaterialPositionMonitorRowsArg>();
        Ensure.That(arg != null, $"SharedFunction {nameof(RecipeMultiblendBuildMaterialPositionMonitorRows)} requires {nameof(RecipeMultiblendBuildMaterialPositionMonitorRowsArg)}");
        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;

        // The stock subtype from the argument is only stamped on each row; the stock and contract
        // constraint lookups below always ask for Stock and Contract explicitly.
        var stockType = BestmixStockSubType.GetByName(arg.StockSubTypeName);
        // Constraints count as having a solution unless the project status is Loaded and loaded
        // results are not in use: Loaded with UsesLoadedResults false gives false, while any other
        // status, or Loaded with loaded results in use, gives true.
        bool solutionAvailable = sharedState.ProjectOptimizationStatus != BestmixFormulaOptimizationStatus.Loaded || sharedState.UsesLoadedResults;

        var result = new RecipeMultiblendMaterialPositionMonitorRowCollection();

        // Awaited before any helper is built or any cache and dimension data is read, so every
        // read below sees the synced shared state.
        await sharedState.SyncDataForOptimization();

        var currentDimensionId = sharedState.CurrentDimensionId;

        // The materials helper is shared by every constraint lookup in the loop and is built on
        // the same shared state and recipe entity.
        var materialsHelper = new RecipeMultiblendMaterialsHelper(this.BusinessServices, sharedState, this.Entity);
        // The values of this map are the materials the loop walks; the keys are not used further
        // here.
        var recipesAndSitesByMaterialTypedId = await materialsHelper.GetRecipesAndSitesByMaterialTypedId(currentDimensionId);

        // When this option is set, materials whose first dimension lies after the current one
        // produce no rows at all.
        bool takeFutureDimensionsIntoAccount = sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.TakeFutureDimensionsIntoAccount;

        // Plain stock values come from the global stock cache, while contract stock values come
        // from the current dimension's own data.
        var stocklistSiteValuesBySiteId = sharedState.GlobalFormulaRelatedData.MultiblendStockCache.StocklistSiteValuesBySiteId;
        var currentDimensionData = await sharedState.Dimensions.GetDimensionData(currentDimensionId);
        var contractStocklistSiteValuesBySiteId = currentDimensionData.MultiblendContractStockCache.StocklistSiteValuesBySiteId;


        var dimensionHelper = new RecipeMultiblendDimensionHelper(this.Entity);
        // This mapped id, which may be null, is what every constraint lookup and every row
        // receives in place of the current dimension id.
        int? mappedDimensionId = dimensionHelper.GetMappedDimensionId(currentDimensionId);
        var unitPriceConveter = await UnitConverterFactory.BuildUnitPriceConverter(this.BusinessServices);
        var costsHelper = new CostsHelper(this.BusinessServices, unitPriceConveter);
        // Set up once before the loop, using a costs helper that works through the unit price
        // converter built just above.
        RecipeMultiblendMaterialPricesHelper.CreateInstance(this.BusinessServices, mappedDimensionId, currentDimensionData, this.Entity, costsHelper);

        // Materials without a main-level occurrence produce neither an entire-setup row nor site
        // rows.
        foreach (var material in recipesAndSitesByMaterialTypedId.Values.Where(x => x.HasMainLevelOccurrence).ToList())
        {
            var projectMaterial = material.FirstProjectMaterial;

            // Defaults to true, so without the future-dimension option every remaining material
            // gets its rows.
            bool showAllLines = true;

            if (takeFutureDimensionsIntoAccount)
            {
                // Example: with the option on, a material first used in a later dimension gives
                // false and is skipped entirely, while one first used in the current or an earlier
                // dimension keeps its rows.
                showAllLines = dimensionHelper.IsCurrentOrPassedDimension(material.FirstDimensionId, currentDimensionId);
            }

            if (showAllLines)
            {
                // Site id -1 selects the entire-setup level; the same -1 is used as the row's site
                // and as the key for the stock and contract lookups below.
                FormulaProjectMaterialConstraint consumptionConstraint = materialsHelper.GetOrCreateMaterialConsumptionConstraintForSite(materialTypedId: projectMaterial.MaterialTypedId,
                                                                                                                                        siteId: -1,
                                                                                                                                        mappedDimensionId: mappedDimensionId,
                                                                                                                                        solutionAvailable: solutionAvailable,
                                                                                                                                        null,
                                                                                                                                        null);

                var marketConstraint = materialsHelper.GetOrCreateMaterialMarketConstraintForSite(materialTypedId: projectMaterial.MaterialTypedId,
                                                                                                  siteId: -1,
                                                                                                  mappedDimensionId: mappedDimensionId,
                                                                                                  solutionAvailable: solutionAvailable,
                                                                                                  null,
                                                                                                  null);

                // Plain stock consumption is always requested as the Stock subtype, whatever
                // subtype the argument named.
                var stockConstraint = materialsHelper.GetOrCreateMaterialStockConstraintForSite(stockType: BestmixStockSubType.Stock,
                                                                                                materialTypedId: projectMaterial.MaterialTypedId,
                                                                                                siteId: -1,
                                                                                                mappedDimensionId: mappedDimensionId,
                                                                                                solutionAvailable: solutionAvailable,
                                                                                                null,
                                                                                                null);

                // Reads visual stock for site -1 from the global stock values keyed by site id.
                var visualStockForEntireSetup = RecipeMultiblendStockHelper.GetVisualStock(projectMaterial.MaterialTypedId, -1, stocklistSiteValuesBySiteId);

                // Contract stock consumption goes through the same stock constraint lookup,
                // distinguished only by the Contract subtype.
                var contractConstraint = materialsHelper.GetOrCreateMaterialStockConstraintForSite(stockType: BestmixStockSubType.Contract,
                                                                                                   materialTypedId: projectMaterial.MaterialTypedId,
                                                                                                   siteId: -1,
                                                                                                   mappedDimensionId: mappedDimensionId,
                                                                                                   solutionAvailable: solutionAvailable,
                                                                                                   null,
                                                                                                   null);

                // Contract stock is read from the current dimension's contract stock values,
                // unlike the plain stock read above.
                var visualContractStockForEntireSetup = RecipeMultiblendStockHelper.GetVisualStock(projectMaterial.MaterialTypedId, -1, contractStocklistSiteValuesBySiteId);
                // Both maps are built from the recipe's contract material constraints, split by
                // contract subtype name, and are reused for this material's site rows below.
                var contractsByAgreementByMaterialId = this.GetContractsBySiteIdByIngredientId(BestmixContractSubType.Agreement, sharedState);
                var contractsByOptionByMaterialId = this.GetContractsBySiteIdByIngredientId(BestmixContractSubType.Option, sharedState);
                // The -1 key picks the aggregate of contract constraints whose own site id is -1;
                // non-ingredient materials and missing entries yield the empty aggregate.
                var contractAgreementData = GetAggregatedContractData(projectMaterial, contractsByAgreementByMaterialId, -1);
                var contractOptionData = GetAggregatedContractData(projectMaterial, contractsByOptionByMaterialId, -1);

                // The entire-setup row is added before any site row of the same material, which
                // fixes the row order of the result.
                result.Add(new RecipeMultiblendMaterialPositionMonitorRow(projectMaterial,
                                                                          stockType,
                                                                          mappedDimensionId,
                                                                          -1)
                                                                        .SetVisualConsumption(consumptionConstraint)
                                                                        .SetVisualMarketPurchased(marketConstraint)
                                                                        .SetVisualStockConsumption(stockConstraint)
                                                                        .SetVisualStock(visualStockForEntireSetup)
                                                                        .SetVisualContractStockConsumption(contractConstraint)
                                                                        .SetVisualContractStock(visualContractStockForEntireSetup)
                                                                        .SetVisualContractAgreementData(contractAgreementData)
                                                                        .SetVisualContractOptionData(contractOptionData));


                // Distinct collapses a site shared by several participating main recipes, so each
                // site gets exactly one row per material.
                foreach (var siteId in material.ParticipatingMainRecipeIdsWithSiteId.Select(x => x.SiteId).Distinct())
                {
                    // Repeats the lookups made for the entire setup, now with the concrete site
                    // id; reassigning the variables gives each site row its own values.
                    consumptionConstraint = materialsHelper.GetOrCreateMaterialConsumptionConstraintForSite(materialTypedId: projectMaterial.MaterialTypedId,
                                                                                                            siteId: siteId,
                                                                                                            mappedDimensionId: mappedDimensionId,
                                                                                                            solutionAvailable: solutionAvailable,
                                                                                                            null,
                                                                                                            null);

                    marketConstraint = materialsHelper.GetOrCreateMaterialMarketConstraintForSite(materialTypedId: projectMaterial.MaterialTypedId,
                                                                                                  siteId: siteId,
                                                                                                  mappedDimensionId: mappedDimensionId,
                                                                                                  solutionAvailable: solutionAvailable,
                                                                                                  null,
                                                                                                  null);

                    stockConstraint = materialsHelper.GetOrCreateMaterialStockConstraintForSite(stockType: BestmixStockSubType.Stock,
                                                                                                materialTypedId: projectMaterial.MaterialTypedId,
                                                                                                siteId: siteId,
                                                                                                mappedDimensionId: mappedDimensionId,
                                                                                                solutionAvailable: solutionAvailable,
                                                                                                null,
                                                                                                null);

                    var visualStockForLocalSite = RecipeMultiblendStockHelper.GetVisualStock(projectMaterial.MaterialTypedId, siteId, stocklistSiteValuesBySiteId);

                    contractConstraint = materialsHelper.GetOrCreateMaterialStockConstraintForSite(stockType: BestmixStockSubType.Contract,
                                                                                                   materialTypedId: projectMaterial.MaterialTypedId,
                                                                                                   siteId: siteId,
                                                                                                   mappedDimensionId: mappedDimensionId,
                                                                                                   solutionAvailable: solutionAvailable,
                                                                                                   null,
                                                                                                   null);

                    var visualContractStockForLocalSite = RecipeMultiblendStockHelper.GetVisualStock(projectMaterial.MaterialTypedId, siteId, contractStocklistSiteValuesBySiteId);

                    // Reads from the maps built once for this material, keyed by the current site
                    // instead of -1.
                    contractAgreementData = GetAggregatedContractData(projectMaterial, contractsByAgreementByMaterialId, siteId);
                    contractOptionData = GetAggregatedContractData(projectMaterial, contractsByOptionByMaterialId, siteId);

                    result.Add(new RecipeMultiblendMaterialPositionMonitorRow(projectMaterial,
                                                                              stockType,
                                                                              mappedDimensionId,
                                                                              siteId)
                                                                            .SetVisualConsumption(consumptionConstraint)
                                                                            .SetVisualMarketPurchased(marketConstraint)
                                                                            .SetVisualStockConsumption(stockConstraint)
                                                                            .SetVisualStock(visualStockForLocalSite)
                                                                            .SetVisualContractStockConsumption(contractConstraint)
                                                                            .SetVisualContractStock(visualContractStockForLocalSite)
                                                                            .SetVisualContractAgreementData(contractAgreementData)
                                                                            .SetVisualContractOptionData(contractOptionData));
                }
            }
        }

        // Returns Ok with an empty collection when no material qualifies.
        return FunctionResponse.Ok(result);
    }

    /// <summary>
    /// Pairs each contract material constraint with its contract, found by the constraint's Id in
    /// the shared contracts map, and keeps only contracts whose subtype name matches. The outer key
    /// is the contract's ingredient id and the inner key is the constraint's site id. Grouping at
    /// both levels keeps keys unique, so neither ToDictionary sees duplicates.
    /// </summary>
    private Dictionary<int, Dictionary<int, AggregatedContractData>> GetContractsBySiteIdByIngredientId(BestmixContractSubType contractType, RecipeMultiblendSharedState sharedState)
    {
        return this.Entity
                   .ContractMaterialConstraints
                   .Select(x => (Blob: x, Contract: sharedState.GlobalFormulaRelatedData.MultiblendContractsById.GetValueForKey(x.Id)))
                   .Where(x => x.Contract.DomainSubTypeName == contractType.Name)
                   .GroupBy(x => x.Contract.IngredientId)
                   .ToDictionary(x => x.Key, x => x.GroupBy(a => a.Blob.SiteId).ToDictionary(c => c.Key, d => MapToAggregatedContractData(d.ToList())));
    }

    /// <summary>
    /// Sums quantity and consumption separately, each staying null when no row has a value, and
    /// turns price into a consumption-weighted average. For example, consumptions 10 and 30 at site
    /// prices 2 and 4 give a weighted sum of 20 + 120 = 140, a total consumption of 40 and an
    /// average price of 3.5.
    /// </summary>
    private static AggregatedContractData MapToAggregatedContractData(List<(FormulaProjectContractMaterialConstraint Blob, Contract Contract)> list)
    {
        double? quantity = null;
        double? consumption = null;
        double? sumAmountTimesPriceForSite = null;

        foreach (var row in list)
        {
            FormulaProjectContractMaterialConstraint contractConstraint = row.Blob;
            Contract contract = row.Contract;

            // Quantity comes from the contract itself and is added once for each row in the group
            // that carries a value.
            if (contract.VisualQuantity != null)
            {
                quantity = quantity == null ?
                              contract.VisualQuantity :
                              quantity + contract.VisualQuantity;
            }

            if (contractConstraint.VisualConsumption != null)
            {
                consumption = consumption == null ?
                                  contractConstraint.VisualConsumption :
                                  consumption + contractConstraint.VisualConsumption;

                // A row whose consumption is at or below 1e-6 in absolute value still counts
                // toward total consumption but adds nothing to the weighted price sum.
                if (EnsureConsumption(contractConstraint.VisualConsumption))
                {
                    // The price is taken for the constraint's own site, which within one group is
                    // the same site for every row.
                    var price = contract.PriceData.VisualPriceForSite(contractConstraint.SiteId);
                    sumAmountTimesPriceForSite = sumAmountTimesPriceForSite == null ?
                                                     price * contractConstraint.VisualConsumption :
                                                     sumAmountTimesPriceForSite + (price * contractConstraint.VisualConsumption);
                }
            }
        }

        // Divides only when the total consumption is above the threshold, so a zero or near-zero
        // total is never used as a divisor.
        if (sumAmountTimesPriceForSite != null && consumption != null && EnsureConsumption(consumption))
        {
            sumAmountTimesPriceForSite = sumAmountTimesPriceForSite / consumption;
        }

        return new AggregatedContractData(quantity, consumption, sumAmountTimesPriceForSite);
    }

    /// <summary>
    /// Returns true when the magnitude exceeds 1e-6, so negative values count as consumption too;
    /// the value must be non-null, and both callers check this before calling.
    /// </summary>
    private static bool EnsureConsumption(double? value) => Math.Abs(value!.Value) > 0.000001;

    /// <summary>
    /// The lookup key is the material's Id, matched against contract ingredient ids; the same
    /// method serves both the agreement map and the option map.
    /// </summary>
    private static AggregatedContractData GetAggregatedContractData(FormulaProjectMaterial material, Dictionary<int, Dictionary<int, AggregatedContractData>> optionContractsBySiteIdByIngredientId, int parentSiteId)
    {
        // Only ingredient materials can have contract data; any other material gets the empty
        // aggregate without a lookup.
        if (!material.IsIngredient) return AggregatedContractData.Empty;
        var byIngredient = optionContractsBySiteIdByIngredientId.GetValueForKey(material.Id);
        // A missing ingredient entry or site entry ends up as the empty aggregate, never as null.
        var data = byIngredient?.GetValueForKey(parentSiteId);
        return data ?? AggregatedContractData.Empty;
    }
}
