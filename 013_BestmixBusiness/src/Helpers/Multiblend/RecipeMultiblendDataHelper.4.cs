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
using Bestmix.Domain.ListObjects;
using Jaldatia.EquationKeywordParser;
using System.Collections.Concurrent;

namespace Bestmix.Business.Helpers.Multiblend;

public partial class RecipeMultiblendDataHelper
{
    private static void AddIngredientProductionProperties(
            RecipeMultiblendProductionPropertiesRowModel row,
            RecipeMultiblendFormulaRelatedData globalFormulaRelatedData)
    {
        var properties = new ProductionProperties(
                roundingFactor: row.RoundingFactor,
                threshold: row.Threshold,
                capacity: row.Capacity,
                available: row.Available);
        // The lock is taken on the outer dictionary because rows may arrive from parallel loops;
        // the same site and id written twice keeps the last row.
        lock (globalFormulaRelatedData.IngredientProductionPropertiesBySiteId)
        {
            // The inner dictionary for a site is created the first time that site is seen.
            if (!globalFormulaRelatedData.IngredientProductionPropertiesBySiteId.TryGetValue(row.SiteId, out var forSite))
            {
                forSite = [];
                globalFormulaRelatedData.IngredientProductionPropertiesBySiteId.Add(row.SiteId, forSite);
            }
            forSite[row.Id] = properties;
        }
    }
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
    public async Task GetContractsForOptimize()
    {
        var addedContractIds = new HashSet<int>();
        var multiblendContractsById = new Dictionary<int, Contract>();
        var tasks = new List<Task>();
        // One query task is started per formula, and all of them run at the same time against the
        // same collections.
        for (int i = 0; i < _formulaCache.Context.OptimizerDataInput.Formulas.Count; i++)
        {
            foreach (var component in _formulaCache.Context.OptimizerDataInput.Formulas[i].Components)
            {
                if (component.Contract == null || addedContractIds.Contains(component.Contract.Id))
                {
                    continue;
                }
                addedContractIds.Add(component.Contract.Id);
                // Contracts taken from the components are stored before the database rows are
                // loaded; the rows are added later with Add, which throws if the same id is
                // already present.
                multiblendContractsById.Add(component.Contract.Id, component.Contract);
            }
            // Each pass hands the same shared set and dictionary to a new task, so later tasks see
            // the contracts added by earlier formulas as well as their own.
            tasks.Add(GetContract(addedContractIds, multiblendContractsById));
        }
        await Task.WhenAll(tasks);
    }

    private async Task GetContract(HashSet<int> addedContractIds, Dictionary<int, Contract> multiblendContractsById)
    {
        var contractsRowModels = await _formulaCache
                .MultiblendDatabaseServices
                .GetRecipeMultiblendContractRowsAsync(addedContractIds);
        var listContractById = contractsRowModels.Results.ToDictionary(x => x.Id, x => new ListContract(x));
        // The parallel loop writes into a concurrent dictionary, and the results are copied into
        // the plain dictionary only after the loop has finished, because a plain Dictionary cannot
        // take parallel writes.
        var multiblendContractsByIdConcurrentDictionary = new ConcurrentDictionary<int, Contract>();
        // Parallel loop
        Parallel.ForEach(
                contractsRowModels.Results.Where(x => x != null),
                (row) =>
                    ParallelAddContract(row, multiblendContractsByIdConcurrentDictionary, listContractById)
        );
        foreach (var keyValuePair in multiblendContractsByIdConcurrentDictionary)
        {
            multiblendContractsById.Add(keyValuePair.Key, keyValuePair.Value);
        }
        // One calculator data object is shared by every parallel recalculation below.
        var calcualtionData = new AnalysisCalculatorData(
                _formulaCache,
                null,
                null,
                false,
                null);
        // Only contracts with stock get the nutrient values copied from their ingredient and their
        // analysis recalculated.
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
    private static void ParallelAddContract(
        RecipeMultiblendContractRowModel row,
        ConcurrentDictionary<int, Contract> multiblendContractsById,
        Dictionary<int, ListContract> listContractById)
    {
        // The indexer throws if a row id is missing from the lookup; both come from the same
        // result set, so each row has an entry.
        var listContract = listContractById[row.Id];
        if (listContract.Quantity > 0)
        {
            var contractPriceData = row.PriceDataJson.FromJson<ContractPriceData>();
            var price = contractPriceData.Price;
            // A contract is kept only when it has stock and a price that is neither null nor zero;
            // a missing price counts as zero.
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
                // The indexer overwrites, so a repeated row id keeps only the last contract and
                // does not throw.
                multiblendContractsById[contract.Id] = contract;
            }
        }
    }
    private void ParallelTakeOverMissingIngredientAnalysisValuesInContract(
            Contract contract,
            AnalysisCalculatorData analysisCalculatorData)
    {
        var analysisCalculator = new Calculation.AnalysisCalculator(
                contract,
                analysisCalculatorData,
                contract.PerBaseForAnalysisUnit);
        // Throws if the contract refers to an ingredient that is not in the cache.
        var ingredient = _formulaCache.IngredientsById[contract.IngredientId];
        TakeOverMissingIngredientAnalysisValuesInContract(analysisCalculator, ingredient, contract);
    }
    public static void TakeOverMissingIngredientAnalysisValuesInContract(
        Calculation.AnalysisCalculator analysisCalculator, 
        Ingredient ingredient, 
        Contract contract)
    {
        // Values the contract already has take priority, and only nutrients it lacks are copied
        // from the ingredient.
        var existingNutrientIds = contract.Analysis.Select(x => x.NutrientId).ToHashSet();
        var toAddIdValues = ingredient
            .Analysis
            .Where(x => !existingNutrientIds.Contains(x.NutrientId));
        foreach (var toAddIdValue in toAddIdValues)
        {
            // A new AnalysisValue is created with just the nutrient id and the persisted value, so
            // other fields of the ingredient value are not copied over.
            var value = new AnalysisValue
            {
                NutrientId = toAddIdValue.NutrientId,
                PersistedValue = toAddIdValue.PersistedValue,
            };
            contract.Analysis.Add(value);
        }
        // Dry matter is updated first so that the product-value calculation after it uses the
        // completed analysis.
        analysisCalculator.UpdateDryMatter();
        analysisCalculator.CalculateAnalysisOnProductValues();
    }
}
