/*
 * Adds contracts to a multiblend recipe on the client, working on a shared state object passed
 * alongside the call. It first checks the client context and arguments and syncs optimization
 * data. It then adds a site -1 constraint for each requested contract that does not already have
 * one, and refetches contract and price data. Next it copies each fetched contract's
 * dimension-independent limits onto constraints per site. Requested contracts missing from the
 * refetched data are handed to the remove-contracts shared function, and its response is returned
 * in place of Ok.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.SharedFunctions;


namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction(nameof(SharedFunction.RecipeMultiblendAddContracts))]
    public sealed class RecipeMultiblendAddContracts : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(RecipeMultiblendAddContracts)} requires {nameof(RecipeMultiblendSharedState)}");
            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;

            var addContractsArg = args.Json.FromJson<RecipeMultiblendAddContractsArg>();
            Ensure.That(addContractsArg != null, $"SharedFunction {nameof(RecipeMultiblendAddContracts)} requires {nameof(RecipeMultiblendAddContractsArg)}");

            await sharedState.SyncDataForOptimization();
            
            // Except also removes duplicates from the input, so requested ids [5, 7, 7] with an
            // existing site -1 constraint for 5 leave only [7].
            var contractIdsToAdd = addContractsArg.ContractIds
                .Except(Entity.ContractMaterialConstraints.Where(x => x.SiteId == -1).Select(x => x.Id)) // Contracts coming from grid, ie different sites fetches
                .ToList();
            // This is false only when the status is Loaded and the loaded results are not used;
            // the same flag goes to every constraint created below.
            var solutionAvailable = sharedState.ProjectOptimizationStatus != BestmixFormulaOptimizationStatus.Loaded || sharedState.UsesLoadedResults;
            // Site -1 contracts limits are refetched below and are applied also to all sites:
            var dummyPreviousSolutionDic = new Dictionary<int, Dictionary<NorrorelTypedId, double?>>();
            
            // Each remaining id gets a site -1 constraint appended to the entity before any data
            // is fetched.
            contractIdsToAdd
                .Select(contractId => RecipeMultiblendMaterialsHelper.GetOrCreateContractConstraintForSite(Entity, NorrorelTypedId.Create(BestmixDomainType.Contract.Name, contractId), siteId: -1, mappedDimensionId: null, solutionAvailable, dummyPreviousSolutionDic))
                .ForEach(Entity.ContractMaterialConstraints.Add);
            
            var dimensionId = sharedState.CurrentDimensionId;
            var dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId); // Don't bother syncing anything on dimension changed
            
            var dataHelper = new RecipeMultiblendDataHelper(BusinessServices, sharedState, dimensionId, dimensionData, Entity);
            // The orphan check below reads MultiblendContractsById only after this fetch and the
            // price update.
            await dataHelper.GetContractsForOptimize();
            
            var unitConverter = await UnitConverterFactory.BuildUnitConverter(BusinessServices, null);
            RecipeMultiblendCalculatePricesHelper.UpdatePriceDataFromContracts(sharedState, unitConverter, WorkingDataSet);
            
            // Remove/Update impacted properties for contracts in db that no longer exist in global data following above fetch:
            var orphanContractIds = new HashSet<int>();
            foreach (var contractId in contractIdsToAdd)
            {
                // A requested contract that is absent from the fetched data is set aside for
                // removal and gets no site limits copied.
                if (!sharedState.GlobalFormulaRelatedData.MultiblendContractsById.TryGetValue(contractId, out var contract))
                {
                    orphanContractIds.Add(contractId);
                    continue;
                }
                
                // Only constraints that have a value and no dimension id are copied, so
                // dimension-specific limits are skipped.
                contract.ContractConstraints
                    .Where(x => x.HasValue && !x.DimensionId.HasValue)
                    .ForEach(x =>
                {
                    var constraint = RecipeMultiblendMaterialsHelper.GetOrCreateContractConstraintForSite(Entity, NorrorelTypedId.Create(BestmixDomainType.Contract.Name, contractId), x.SiteId, mappedDimensionId: null, solutionAvailable, dummyPreviousSolutionDic);
                    constraint.Use = x.Use;
                    constraint.Minimum = x.Minimum;
                    constraint.VisualMinimum = x.VisualMinimum;
                    constraint.Maximum = x.Maximum;
                    constraint.VisualMaximum = x.VisualMaximum;
                    // Site -1 constraints for these ids were already appended above, so only
                    // constraints for other sites are added here.
                    if (constraint.SiteId != -1)
                    {
                        Entity.ContractMaterialConstraints.Add(constraint);
                    }
                });
            }
            
            if (orphanContractIds.Any()) 
            {
                var removeContractsArg = new RecipeMultiblendRemoveContractsArg(orphanContractIds);
                // Removal runs after the additions above, so for the orphan ids the site -1
                // constraints added earlier are what the remove function sees.
                var response = await ExecuteSharedFunction(SharedFunction.RecipeMultiblendRemoveContracts, Entity, removeContractsArg);
                return response;
            }
            
            return FunctionResponse.Ok();
        }
    }
}
