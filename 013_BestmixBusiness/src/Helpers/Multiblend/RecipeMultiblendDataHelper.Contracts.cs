/*
 * Builds the multiblend data shared by an optimisation run. Production-property rows for
 * ingredients, recipes and products are filed into per-site dictionaries keyed by item id, each
 * guarded by a lock on its outer dictionary. Contract ids gathered by HydrateAddedContractIds are
 * fetched through one API call and built into Contract objects in parallel. The finished contracts
 * are then copied into the shared contracts dictionary. Each contract with a positive quantity
 * then gets any nutrient values it lacks from its ingredient, and its analysis is recalculated.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Models;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.ListObjects;
using Jaldatia.EquationKeywordParser;
using System.Collections.Concurrent;

namespace Bestmix.Business.Helpers.Multiblend;

public partial class RecipeMultiblendDataHelper
{
    /// <summary>
    /// Creates the per-site dictionary the first time a site id appears, then sets the entry for
    /// row.Id, so a repeated id for the same site overwrites the earlier properties. The lock
    /// covers both the lookup-or-add and the write into the inner dictionary, so concurrent callers
    /// cannot both create a site entry, where Add would throw on the duplicate key.
    /// </summary>
    private static void AddIngredientProductionProperties(
            RecipeMultiblendProductionPropertiesRowModel row,
            RecipeMultiblendFormulaRelatedData globalFormulaRelatedData)
    {
        var properties = new ProductionProperties(
                roundingFactor: row.RoundingFactor,
                threshold: row.Threshold,
                capacity: row.Capacity,
                available: row.Available);
        lock (globalFormulaRelatedData.IngredientProductionPropertiesBySiteId)
        {
            if (!globalFormulaRelatedData.IngredientProductionPropertiesBySiteId.TryGetValue(row.SiteId, out var forSite))
            {
                forSite = [];
                globalFormulaRelatedData.IngredientProductionPropertiesBySiteId.Add(row.SiteId, forSite);
            }
            forSite[row.Id] = properties;
        }
    }
    /// <summary>
    /// Same filing as for ingredients, but into the recipe dictionary, which has its own lock
    /// independent of the other two.
    /// </summary>
    private static void AddRecipeProductionProperties(
            RecipeMultiblendProductionPropertiesRowModel row,
            RecipeMultiblendFormulaRelatedData globalFormulaRelatedData)
    {
        var properties = new ProductionProperties(
                roundingFactor: row.RoundingFactor,
                threshold: row.Threshold,
                capacity: row.Capacity,
                available: row.Available);
        lock (globalFormulaRelatedData.RecipeProductionPropertiesBySiteId)
        {
            if (!globalFormulaRelatedData.RecipeProductionPropertiesBySiteId.TryGetValue(row.SiteId, out var forSite))
            {
                forSite = [];
                globalFormulaRelatedData.RecipeProductionPropertiesBySiteId.Add(row.SiteId, forSite);
            }
            forSite[row.Id] = properties;
        }
    }
    /// <summary>
    /// Same filing as for ingredients, but into the product dictionary, which has its own lock.
    /// </summary>
    private static void AddProductProductionProperties(
            RecipeMultiblendProductionPropertiesRowModel row,
            RecipeMultiblendFormulaRelatedData globalFormulaRelatedData)
    {
        var properties = new ProductionProperties(
                roundingFactor: row.RoundingFactor,
                threshold: row.Threshold,
                capacity: row.Capacity,
                available: row.Available);
        lock (globalFormulaRelatedData.ProductProductionPropertiesBySiteId)
        {
            if (!globalFormulaRelatedData.ProductProductionPropertiesBySiteId.TryGetValue(row.SiteId, out var forSite))
            {
                forSite = [];
                globalFormulaRelatedData.ProductProductionPropertiesBySiteId.Add(row.SiteId, forSite);
            }
            forSite[row.Id] = properties;
        }
    }
    /// <summary>
    /// Loads the contracts of the project's contract constraints that are not loaded yet into the
    /// shared multiblend contracts.
    /// </summary>
    public async Task GetContractsForOptimize()
    {
        var addedContractIds = new HashSet<int>();
        // When the helper adds no ids, the set stays empty and no API call is made.
        HydrateAddedContractIds(addedContractIds);
        if (addedContractIds.Any())
        {
            await GetContract(addedContractIds, _sharedState.GlobalFormulaRelatedData.MultiblendContractsById);
        }
    }

    private async Task GetContract(HashSet<int> addedContractIds, Dictionary<int, Contract> multiblendContractsById)
    {
        var response = await _businessServices.ExecuteFunction(ApiFunction.RecipeMultiblendGetContractForOptimize, _entity, new RecipeMultiblendGetContractForOptimizeArg(addedContractIds.ToList()));
        // A failed call aborts the load instead of returning a partial set of contracts.
        if (!response.Success)
            throw new Norrorel.Framework.Exceptions.NorrorelException(Norrorel.Framework.NorrorelEnums.NorrorelExceptionCode.Enums, response.ReasonFailure);
        // A null Contracts list in the result would make the following Select throw.
        var contractsRowModels = response.Result.Json.FromJson<RecipeMultiblendGetContractForOptimizeResult>().Contracts;
        // The cached list objects supply code, folder, status and quantity. ParallelAddContract
        // indexes this dictionary by row id, so every returned contract is expected to be in the
        // cache. ToDictionary throws if the cache returns one id twice.
        var listContractById = _businessServices.ListObjectCache.Get<ListContract>(contractsRowModels.Select(x => x.Id)).ToDictionary(x => x.Id);
        // Parallel workers write only to this concurrent dictionary. The plain shared dictionary
        // is filled afterwards on a single thread.
        var multiblendContractsByIdConcurrentDictionary = new ConcurrentDictionary<int, Contract>();
        // Parallel loop
        Parallel.ForEach(
                contractsRowModels.Where(x => x != null),
                (row) =>
                    ParallelAddContract(row, multiblendContractsByIdConcurrentDictionary, listContractById)
        );
        foreach (var keyValuePair in multiblendContractsByIdConcurrentDictionary)
        {
            // Add throws if an id is already in the shared dictionary, so the ids passed in must
            // not be loaded yet.
            multiblendContractsById.Add(keyValuePair.Key, keyValuePair.Value);
        }
        // Only the nutrients and the application settings are given; the other calculator inputs
        // stay null.
        var calcualtionData = new AnalysisCalculatorData(
                _sharedState.INutrientsById,
                null,
                null,
                _businessServices.ApplicationSettings,
                null);
        // The snapshot covers every contract in the shared dictionary, including any loaded before
        // this call, not only the ones just added.
        var contractsWithPositiveResult = multiblendContractsById
           .Values
           .Where(c => c.Quantity > 0)
           .ToList();
        // Parallel loop
        Parallel.ForEach(
                contractsWithPositiveResult,
                (contract) =>
                    ParallelTakeOverMissingIngredientAnalysisValuesInContract(contract, calcualtionData)
        );
    }
    /// <summary>
    /// A row becomes a contract only when its cached list object has a positive quantity and its
    /// price is non-zero. A null price counts as zero through GetValueOrDefault: a price of 12.5 is
    /// kept, while null or 0 is skipped. Quantity, code and status come from the list object, not
    /// from the row.
    /// </summary>
    private static void ParallelAddContract(
        RecipeMultiblendContractRowModel row,
        ConcurrentDictionary<int, Contract> multiblendContractsById,
        Dictionary<int, ListContract> listContractById)
    {
        var listContract = listContractById[row.Id];
        if (listContract.Quantity > 0)
        {
            var contractPriceData = row.PriceDataJson.FromJson<ContractPriceData>();
            var price = contractPriceData.Price;
            if (price.GetValueOrDefault() != 0)
            {
                var contract = new Contract
                {
                    Id = row.Id,
                    Description = row.DescriptionJson.FromJson<MultiLanguageText>(),
                    ExtendedDescription = row.ExtendedDescriptionJson.FromJson<MultiLanguageText>(),
                    IngredientId = row.IngredientId,
                    ModifiedOn = row.ModifiedOn,
                    PriceData = contractPriceData,
                    Analysis = row.AnalysisValuesJson.FromJson<AnalysisValueCollection>(),
                    ContractConstraints = row.ConstraintsJson.FromJson<ContractConstraintCollection>(),
                    Code = listContract.Code,
                    FolderId = listContract.FolderId,
                    DomainSubTypeName = listContract.DomainSubTypeName,
                    StatusId = listContract.StatusId,
                    Quantity = listContract.Quantity,
                };
                multiblendContractsById[contract.Id] = contract;
            }
        }
    }
    /// <summary>
    /// Each contract gets its own calculator, so parallel calls share no calculator state. The
    /// formula cache must hold the contract's ingredient, or the indexer throws.
    /// </summary>
    private void ParallelTakeOverMissingIngredientAnalysisValuesInContract(
            Contract contract,
            AnalysisCalculatorData analysisCalculatorData)
    {
        var analysisCalculator = new Calculation.AnalysisCalculator(
                contract,
                analysisCalculatorData,
                contract.PerBaseForAnalysisUnit);
        var ingredient = _formulaCache.IngredientsById[contract.IngredientId];
        TakeOverMissingIngredientAnalysisValuesInContract(analysisCalculator, ingredient, contract);
    }
    /// <summary>
    /// Only nutrients the contract lacks are copied, and values already on the contract are kept.
    /// For example, if the contract has nutrients 1 and 2 and the ingredient has 1, 2 and 3, only
    /// nutrient 3 is added, with the ingredient's persisted value. Dry matter is then updated
    /// before the values on a product basis are calculated.
    /// </summary>
    public static void TakeOverMissingIngredientAnalysisValuesInContract(
        Calculation.AnalysisCalculator analysisCalculator, 
        Ingredient ingredient, 
        Contract contract)
    {
        var existingNutrientIds = contract.Analysis.Select(x => x.NutrientId).ToHashSet();
        var toAddIdValues = ingredient
            .Analysis
            .Where(x => !existingNutrientIds.Contains(x.NutrientId));
        foreach (var toAddIdValue in toAddIdValues)
        {
            // Only the nutrient id and the persisted value are copied into a new AnalysisValue;
            // the ingredient's entry object itself is not added.
            var value = new AnalysisValue
            {
                NutrientId = toAddIdValue.NutrientId,
                PersistedValue = toAddIdValue.PersistedValue,
            };
            contract.Analysis.Add(value);
        }
        analysisCalculator.UpdateDryMatter();
        analysisCalculator.CalculateAnalysisOnProductValues();
    }
}
