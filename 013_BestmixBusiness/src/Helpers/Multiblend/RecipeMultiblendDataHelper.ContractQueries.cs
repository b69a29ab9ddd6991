/*
 * Loads the data that a multiblend optimization needs beyond the formulas themselves. The contract
 * query calls a server function for the requested contract ids and builds Contract objects from
 * its JSON payloads and from cached list objects. It then converts their quantities and
 * constraints for display and merges them into a dictionary the caller supplies. The pricelist
 * query works out which ingredient pricelists the current dimension requires and fetches only
 * those not already held in `_sharedState`, followed by their site overlays.
 */
using Norrorel.Framework.Blobs;
using Bestmix.Domain.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Contracts;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Models;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.ListObjects;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Multiblend
{
    public partial class RecipeMultiblendDataHelper
    {
        /// <summary>
        /// Runs only when the project template applies contracts, the MultiblendSilver feature is
        /// granted and at least one id is given. Results overwrite entries with the same id in
        /// `multiblendContractsById`, and entries for other ids stay untouched.
        /// </summary>
        public async Task QueryContracts(HashSet<int> addedContractIds, Dictionary<int, Contract> multiblendContractsById)
        {
            if (_sharedState.ProjectTemplate?.ApplyContract == true
                && _businessServices.Context.Permissions.HasFeature((Norrorel.Framework.NorrorelEnums.NorrorelFeature)Bestmix.Domain.NorrorelEnums.BestmixFeature.MultiblendSilver)
                && addedContractIds.Any())
            {
                var arg = new RecipeMultiblendGetContractForOptimizeArg(addedContractIds.ToList());
                var response = await _businessServices.ExecuteFunction(ApiFunction.RecipeMultiblendGetContractForOptimize, _entity, arg);

                // A failed response throws with the server's failure reason, so the caller's
                // dictionary is left unchanged.
                if (!response.Success)
                    throw new Norrorel.Framework.Exceptions.NorrorelException(Norrorel.Framework.NorrorelEnums.NorrorelExceptionCode.Enums, response.ReasonFailure);

                var responseResult = response.Result.Json.FromJson<RecipeMultiblendGetContractForOptimizeResult>();

                if (responseResult.Contracts.Any())
                {
                    // Fetches the list objects in one cache lookup keyed by id. `ToDictionary`
                    // throws on duplicate ids, and the indexer below throws if the cache returned
                    // nothing for a contract id.
                    var listContractById = _businessServices.ListObjectCache.Get<ListContract>(responseResult.Contracts.Select(x => x.Id)).ToDictionary(x => x.Id);

                    // The parallel loop body writes from several threads at once, which a plain
                    // Dictionary does not support.
                    var contractsById = new ConcurrentDictionary<int, Contract>();
                    Parallel.ForEach(responseResult.Contracts, new ParallelOptions(), rcc =>
                    {
                        // Detail fields come from the JSON returned by the function, while code,
                        // folder, status and quantity come from the list object.
                        var multiblendContract = new Contract();
                        multiblendContract.Id = rcc.Id;
                        multiblendContract.Description = rcc.DescriptionJson.FromJson<MultiLanguageText>();
                        multiblendContract.ExtendedDescription = rcc.ExtendedDescriptionJson.FromJson<MultiLanguageText>();
                        multiblendContract.IngredientId = rcc.IngredientId;
                        multiblendContract.ModifiedOn = rcc.ModifiedOn;
                        multiblendContract.PriceData = rcc.PriceDataJson.FromJson<ContractPriceData>();
                        multiblendContract.Analysis = rcc.AnalysisValuesJson.FromJson<AnalysisValueCollection>();
                        multiblendContract.ContractConstraints = rcc.ConstraintsJson.FromJson<ContractConstraintCollection>();
                        multiblendContract.DryMatterValue = rcc.DryMatterValue;

                        var listObject = listContractById[rcc.Id];

                        multiblendContract.Code = listObject.Code;
                        multiblendContract.FolderId = listObject.FolderId;
                        multiblendContract.DomainSubTypeName = listObject.DomainSubTypeName;
                        multiblendContract.StatusId = listObject.StatusId;
                        multiblendContract.Quantity = listObject.Quantity;
                        contractsById[multiblendContract.Id] = multiblendContract;
                    });

                    // Quantities and constraints are converted only after every contract is built,
                    // because both helpers work on the whole collection at once.
                    var unitConverterHelper = await UnitConverterFactory.BuildUnitConverter(_businessServices);

                    var multiblendContracts = contractsById.Values;
                    ContractQuantityHelper.CalculateVisualQuantities(unitConverterHelper, _businessServices.WorkingDataSet, multiblendContracts);
                    ContractConstraintHelper.CalculateVisualConstraints(unitConverterHelper, _businessServices.WorkingDataSet, multiblendContracts);

                    // The merge into the caller's dictionary runs on one thread after the parallel
                    // step. The enumeration order of `Values` is unspecified, but this does not
                    // matter because entries are keyed by id.
                    foreach (var multiblendContract in multiblendContracts)
                    {
                        multiblendContractsById[multiblendContract.Id] = multiblendContract;
                    }
                }
            }
        }
        public async Task<FunctionResponse> QueryIngredientPricelistsForOptimize()
        {
            // For example, formulas at sites 5, 5 and 7 give [5, 7]. Each site is then expanded
            // through the hierarchy helper, and the combined list is deduplicated.
            var pricelistRelatedSiteIds = _dimensionData.Formulas.Values.Select(x => x.SiteId).Distinct().ToList();
            var siteIds = pricelistRelatedSiteIds.SelectMany(x => _dimensionData.SiteHierarchyHelper.GetParentsWithoutBase(x, true, true)).Distinct().ToList();

            var allIngredientPricelists =
                _sharedState.GlobalFormulaRelatedData.IngredientPricelistById.Keys.ToHashSet();
            // The dimension's ingredient pricelist is always required. Stock and contract-stock
            // pricelists are added only when the template flag is set and the id is present, and
            // the transfer pricelist is added whenever present. The set absorbs repeated ids.
            var requiredIngredientPricelists = new HashSet<int>() { _dimensionData.IngredientPricelistId };

            if (_sharedState.ProjectTemplate?.ApplyStock == true && _dimensionData.StockPricelistId != null)
                requiredIngredientPricelists.Add(_dimensionData.StockPricelistId.Value);

            if (_sharedState.ProjectTemplate?.ApplyContractStock == true &&
                _dimensionData.ContractStockPricelistId != null)
                requiredIngredientPricelists.Add(_dimensionData.ContractStockPricelistId.Value);

            if (_dimensionData.TransferPricelistId != null)
                requiredIngredientPricelists.Add(_dimensionData.TransferPricelistId.Value);

            // For example, if {10, 12} are required and {10} are already loaded, only {12} is
            // fetched.
            var missingIngredientPricelists = requiredIngredientPricelists.Except(allIngredientPricelists).ToHashSet();

            // When every required pricelist is already loaded, nothing is fetched and the method
            // returns straight away.
            if (missingIngredientPricelists.Count > 0)
            {
                //First get all ingredientpricelists not already retrieved
                using (new StopWatchTimer("RecipeMultiblendGetRecipeDataForOptimize - Get ingredientpricelists",
                           Norrorel.Framework.Tracking.NorrorelTrackCategory.Performance))
                {
                    await GetIngredientPriceList(missingIngredientPricelists.ToList(), _entity.CustomerId);
                }

                //After we have all ingredientpricelists that are NOT retrieved above, get all overlays
                using (new StopWatchTimer(
                           "RecipeMultiblendGetRecipeDataForOptimize - Get ingredientpricelist overlays for all sites",
                           Norrorel.Framework.Tracking.NorrorelTrackCategory.Performance))
                {
                    // Overlays are requested only for the newly fetched pricelists, across every
                    // collected site, and only after the pricelists themselves have been
                    // retrieved.
                    await GetIngredientPricelistSiteOverlay(missingIngredientPricelists.ToList(), siteIds);
                }
            }

            return FunctionResponse.Ok();
        }
    }
}
