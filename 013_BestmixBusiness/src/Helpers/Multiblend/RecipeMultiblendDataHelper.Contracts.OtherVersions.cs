// GetContract of another generation of RecipeMultiblendDataHelper (from RecipeMultiblendDataHelper.Contracts.cs), kept here unchanged:
// built on a multiblend database service that exists nowhere in the tree (MultiblendDatabaseServices.GetRecipeMultiblendContractRowsAsync).
// RecipeMultiblendDataHelper.Contracts.cs holds the version that builds. This file is left out of the build.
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
using Bestmix.EquationKeywordParser;
using System.Collections.Concurrent;

namespace Bestmix.Business.Helpers.Multiblend;

public partial class RecipeMultiblendDataHelper
{
    /// <summary>
    /// Loads the contract rows for addedContractIds, builds one Contract per non-null row in
    /// parallel, and copies the results into the caller's multiblendContractsById. Then, for each
    /// contract with a positive Quantity, it runs
    /// ParallelTakeOverMissingIngredientAnalysisValuesInContract in parallel, passing one shared
    /// AnalysisCalculatorData to every call.
    /// </summary>
    private async Task GetContract(HashSet<int> addedContractIds, Dictionary<int, Contract> multiblendContractsById)
    {
        var contractsRowModels = await _formulaCache
                .MultiblendDatabaseServices
                .GetRecipeMultiblendContractRowsAsync(addedContractIds);
        // Keyed by row Id; ToDictionary throws if two rows share an Id.
        var listContractById = contractsRowModels.Results.ToDictionary(x => x.Id, x => new ListContract(x));
        // The parallel loop writes from several threads, so results go into a ConcurrentDictionary
        // first. A plain Dictionary is not safe for concurrent writes.
        var multiblendContractsByIdConcurrentDictionary = new ConcurrentDictionary<int, Contract>();
        // Parallel loop
        Parallel.ForEach(
                contractsRowModels.Results.Where(x => x != null),
                (row) =>
                    ParallelAddContract(row, multiblendContractsByIdConcurrentDictionary, listContractById)
        );
        foreach (var keyValuePair in multiblendContractsByIdConcurrentDictionary)
        {
            // Add throws if the caller's dictionary already holds the key, so the ids passed in
            // must not already be present in multiblendContractsById.
            multiblendContractsById.Add(keyValuePair.Key, keyValuePair.Value);
        }
        // Built once and shared by every parallel call below. Only the formula cache is set; the
        // other arguments are null or false.
        var calcualtionData = new AnalysisCalculatorData(
                _formulaCache,
                null,
                null,
                false,
                null);
        // This reads the caller's whole dictionary, so contracts that were there before this call
        // are included too. Contracts with Quantity 0 or below are skipped. ToList fixes the set
        // before the parallel loop starts.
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
}
