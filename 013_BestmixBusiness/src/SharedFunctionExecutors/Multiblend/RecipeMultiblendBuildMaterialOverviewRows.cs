using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.UnitConverter;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

/// <summary>
/// SharedFunctionExecutor for building material overview rows
/// </summary>
[ExecutesSharedFunction("RecipeMultiblendBuildMaterialOverviewRows", false)]
public class RecipeMultiblendBuildMaterialOverviewRows : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    /// <summary>
    /// Executes the logic and returns the material overview rows
    /// </summary>
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // PassThroughObject and NorrorelClientContext are NOT serialized over the wire conditions
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        // A null result here fails the check on the next line rather than throwing at once.
        RecipeMultiblendBuildMaterialOverviewRowsArg Argument = args.Json.FromJson<RecipeMultiblendBuildMaterialOverviewRowsArg>()!;
        Ensure.That(Argument != null, "SharedFunction RecipeMultiblendBuildMaterialOverviewRows requires RecipeMultiblendBuildMaterialOverviewRowsArg");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendBuildMaterialOverviewRows requires RecipeMultiblendSharedState");

        RecipeMultiblendSharedState sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;
        bool isMarketConsumption = Argument.IsMarketConsumption;
        bool applyStock = Argument.ApplyStock;
        bool applyContractStock = Argument.ApplyContractStock;
        bool applyContract = Argument.ApplyContract;
        bool applyBinAllocation = Argument.ApplyBinAllocation;
        bool isMultiDimension = Entity.IsMultiDimension;

        // we store the global constraint rows and the internal constraint rows in the same object
        // this way they are already sorted how we want, we do not need another function arg to sort this either in forworn or backend
        RecipeMultiblendMaterialOverviewRowCollection result = new();

        // Shared data must be synced before the helper reads it to compute min/max values and used
        // materials.
        await sharedState.SyncDataForOptimization();

        RecipeMultiblendMaterialsHelper materialsHelper = new(BusinessServices, sharedState, Entity);
        // As we only calculate min/max which would not be dependant on dimension or site or anything else, we just use a standard unit converter
        UnitConverterConsumption unitConverter = await UnitConverterFactory.BuildUnitConsumptionConverter(BusinessServices);

        // only calculate the 'actual' consumption when it actually 'should' use/mean something
        if (!isMarketConsumption)
            materialsHelper.CalculateMinMaxVisualValues(Entity.MaterialConstraints, unitConverter);

        // Market limits are always recalculated, since market rows are always built below.
        materialsHelper.CalculateMinMaxVisualValues(Entity.MaterialMarketConstraints, unitConverter);

        // Stock and contract-stock rows both come from MaterialStockConstraints, so one
        // recalculation serves either flag.
        if (applyStock || applyContractStock)
            materialsHelper.CalculateMinMaxVisualValues(Entity.MaterialStockConstraints, unitConverter);

        if (applyContract)
            materialsHelper.CalculateMinMaxVisualValues(Entity.ContractMaterialConstraints, unitConverter);

        // Internal (bin allocation) constraints are recalculated without the unit converter.
        if (applyBinAllocation)
            materialsHelper.CalculateMinMaxVisualValues(Entity.InternalMaterialConstraints);

        // build the dimensions we need to iterate over
        RecipeMultiblendDimensionHelper dimensionHelper = new(Entity);
        List<int> dimensionIds = [];
        if (isMultiDimension)
        {
            // -1 is put first so the general overview comes before the current and future
            // dimensions.
            dimensionIds.Add(-1); // starting dimension, or 'general' overview
            dimensionIds.AddRange(dimensionHelper.GetOrderedListOfCurrentAndFutureDimensionIds(sharedState.FirstDimensionId));
        }
        else
        {
            // A single-dimension plan shows only the current dimension.
            dimensionIds.Add(sharedState.CurrentDimensionId);
        }

        // BEWARE: Alert at the use of index here; we need this, because we do not actually need all data for each dimension
        for ((int index, int dimensionSequence) = (0, 1); index < dimensionIds.Count; index++, dimensionSequence++)
        {
            int dimensionId = dimensionIds[index];
            ListDimension dimension = BusinessServices.ListObjectCache.Get<ListDimension>(dimensionId);
            // Constraints are stored against the mapped dimension id, so that id, not the loop id,
            // is used for filtering and on every row.
            int? mappedDimensionId = dimensionHelper.GetMappedDimensionId(dimensionId);
            // Materials are looked up per dimension; a constraint whose material is missing here
            // yields no row.
            Dictionary<NorrorelTypedId, RecipeMultiblendMaterialForDimension> materialsForDimension = await materialsHelper.GetRecipesAndSitesByMaterialTypedId(dimensionId);

            if (!isMarketConsumption)
                AddGlobalConstraints(result, MultiblendGlobalConstraintType.Consumption, Entity.MaterialConstraints, dimensionSequence, mappedDimensionId, materialsForDimension);

            AddGlobalConstraints(result, MultiblendGlobalConstraintType.Market, Entity.MaterialMarketConstraints, dimensionSequence, mappedDimensionId, materialsForDimension);

            // Both stock subtypes live in one list and are split by DomainSubType so each gets its
            // own row type.
            IEnumerable<FormulaProjectMaterialStockConstraint> stockConstraints = Entity.MaterialStockConstraints.Where(x => x.DomainSubType == BestmixStockSubType.Stock);
            if (applyStock)
                AddGlobalConstraints(result, MultiblendGlobalConstraintType.Stock, stockConstraints, dimensionSequence, mappedDimensionId, materialsForDimension);

            IEnumerable<FormulaProjectMaterialStockConstraint> stockConstraintsContract = Entity.MaterialStockConstraints.Where(x => x.DomainSubType == BestmixStockSubType.Contract);
            if (applyContractStock)
                AddGlobalConstraints(result, MultiblendGlobalConstraintType.ContractStock, stockConstraintsContract, dimensionSequence, mappedDimensionId, materialsForDimension);

            if (applyContract)
                AddGlobalContractConstraints(result, dimensionSequence, mappedDimensionId, sharedState.GlobalFormulaRelatedData.MultiblendContractsById);

            if (applyBinAllocation)
                AddGlobalInternalConstraints(result, Entity.InternalMaterialConstraints, dimensionSequence, mappedDimensionId, materialsForDimension, materialsHelper, isMultiDimension, applyStock);
        }

        // anything that is a Elmer Model/LP Model specific row needs to take place BEFORE this ordering; otherwise it will not be in order!!!!
        if (result.IsNotNullOrEmpty())
        {
            // ensure specific ordering of the rows for blazor; this way the UI has a little less work to do
            List<RecipeMultiblendMaterialOverviewRow> orderedResults = result.OrderBy(row => row.DimensionSequence).ThenBy(row => row.Site).ToList();
            // The sort is stable: rows with the same sequence and site keep the order in which
            // they were added above.
            result = new RecipeMultiblendMaterialOverviewRowCollection(orderedResults);
        }

        return FunctionResponse.Ok(result);
    }

    /// <summary>
    /// add the global constraint rows to the result 
    /// </summary>
    private void AddGlobalConstraints<T>(
        RecipeMultiblendMaterialOverviewRowCollection result, MultiblendGlobalConstraintType constraintType,
        IEnumerable<T> globalConstraints, int dimensionSequence, int? mappedDimensionId,
        Dictionary<NorrorelTypedId, RecipeMultiblendMaterialForDimension> materialsForDimension)
        where T : IHasMaterialTypedId, IHasConsumption, IHasUseMinMaxLowerUpperLimit, IHasSite, IHasDimension, IHasVisualMinMax, IHasValue
    {
        // get the global constraint rows for this dimension only
        foreach (T? globalConstraint in globalConstraints.Where(x => x.DimensionId == mappedDimensionId))
        {
            // as we use all the project materials now, we do not include it if there are no materials for this project
            // i.e. we do not have ALL dimensions available and however it was imported
            if (materialsForDimension.TryGetValue(globalConstraint.MaterialTypedId, out RecipeMultiblendMaterialForDimension? recipeMultiblendMaterialForDimension))
                result.Add(new RecipeMultiblendMaterialOverviewRow(recipeMultiblendMaterialForDimension.FirstProjectMaterial!, mappedDimensionId, dimensionSequence).SetGlobalMaterialConstraint(constraintType, globalConstraint));
        }
    }

    /// <summary>
    /// add the global contract constraint rows to the result
    /// </summary>
    private void AddGlobalContractConstraints(RecipeMultiblendMaterialOverviewRowCollection result, int dimensionSequence, int? mappedDimensionId, Dictionary<int, Contract> contractsById)
    {
        // A contract constraint shows only when it has a value, belongs to this mapped dimension
        // and its contract is in the shared state; its Id is used as the contract key.
        IEnumerable<FormulaProjectContractMaterialConstraint> contractConstraints = Entity.ContractMaterialConstraints.Where(x => x.HasValue && x.DimensionId == mappedDimensionId && contractsById.ContainsKey(x.Id));
        // In a single-site plan the 'all sites' rows (SiteId -1) are left out.
        if (!Entity.IsMultiSite)
            contractConstraints = contractConstraints.Where(x => x.SiteId != -1);

        // get the global constraint rows for this dimension only
        foreach (FormulaProjectContractMaterialConstraint globalConstraint in contractConstraints)
        {
            // Present for every constraint here, because the filter above kept only ids found in
            // contractsById.
            Contract contract = contractsById.GetValueForKey(globalConstraint.Id);
            // The row type (market or other contract kind) comes from the contract's subtype name,
            // not from a fixed value.
            MultiblendGlobalConstraintType constraintType = RecipeMultiblendMaterialsHelper.GetGlobalConstraintTypeForContractSubTypeName(contract.DomainSubTypeName);
            result.Add(new RecipeMultiblendMaterialOverviewRow(contract, mappedDimensionId, dimensionSequence).SetGlobalMaterialConstraint(constraintType, globalConstraint));
        }
    }

    /// <summary>
    /// add the global internal constraint rows to the result
    /// </summary>
    private void AddGlobalInternalConstraints(
        RecipeMultiblendMaterialOverviewRowCollection result, IEnumerable<FormulaProjectInternalMaterialConstraint> globalInternalConstraints, int dimensionSequence, int? mappedDimensionId,
        Dictionary<NorrorelTypedId, RecipeMultiblendMaterialForDimension> materialsForDimension, RecipeMultiblendMaterialsHelper materialsHelper, bool isMultiDimension, bool applyStock)
    {
        // get only the Site main comb constraints (for the combination of the global optimization) that apply to this dimension
        // if "all sites" is used, there is only one set of 4 rows (as all those internal constraints have 'SiteId' -1
        List<FormulaProjectInternalMaterialConstraint> siteMainCombConstraints = Entity.InternalMaterialConstraints
            .Where(x => x.ExtraConstraintType == BestmixInternalMaterialConstraintType.MainComb && x.DimensionId == mappedDimensionId)
            .ToList();

        // Only materials that exist for this dimension can count as used by a site.
        List<NorrorelTypedId> availableMaterialTypedIds = materialsForDimension.Keys.ToList();

        List<int> siteIdsOfMainComb = siteMainCombConstraints.Select(x => x.SiteId).ToList();
        // Duplicate site ids just overwrite the same entry, so each site's used materials are
        // computed again but stored once.
        Dictionary<int, List<NorrorelTypedId>> usedMaterialsBySite = [];
        foreach (int siteId in siteIdsOfMainComb)
        {
            // With stock applied or in a multi-dimension plan the used materials come from
            // consumption; otherwise they come from market constraints.
            if (applyStock || isMultiDimension)
                usedMaterialsBySite[siteId] = materialsHelper.GetUsedConsumptionMaterialsForSite(availableMaterialTypedIds, siteId, mappedDimensionId);
            else
                usedMaterialsBySite[siteId] = materialsHelper.GetUsedMarketMaterialsForSite(availableMaterialTypedIds, siteId, mappedDimensionId);
        }
        foreach (FormulaProjectInternalMaterialConstraint siteMainCombConstraint in siteMainCombConstraints)
        {
            IEnumerable<NorrorelTypedId> numeratorTypedIds = siteMainCombConstraint.Constraints.NumeratorConstraints.Where(numc => numc.Factor != 0).Select(numc => numc.MaterialTypedId);
            // Every MainComb site id was added as a key above, so this lookup covers all
            // constraints in the list.
            List<NorrorelTypedId> siteUsedMaterials = usedMaterialsBySite.GetValueForKey(siteMainCombConstraint.SiteId);
            // NumberUsed is how many of the site's used materials appear in the numerator with a
            // nonzero factor; a material listed twice in either list still counts once, because
            // Intersect returns distinct values.
            siteMainCombConstraint.NumberUsed = siteUsedMaterials.Intersect(numeratorTypedIds).Count();
        }

        // Grouping by SiteId keeps each site's MainComb rows together, in the order their site
        // first appears in the list, so the index below numbers them site by site.
        Dictionary<int, List<FormulaProjectInternalMaterialConstraint>> siteMitConstraintsBySiteId = siteMainCombConstraints.GroupBy(x => x.SiteId).ToDictionary(x => x.Key, x => x.ToList());
        int visualMinMaxCombinationIndex = 1;
        // The combination index runs 1, 2, 3… across all sites of this dimension and restarts at 1
        // for each dimension, since it is a local of this method.
        foreach (FormulaProjectInternalMaterialConstraint siteMainCombination in siteMitConstraintsBySiteId.Values.SelectMany(x => x))
        {
            result.Add(new RecipeMultiblendMaterialOverviewRow(siteMainCombination, visualMinMaxCombinationIndex, mappedDimensionId, dimensionSequence));
            visualMinMaxCombinationIndex++;
        }
    }
}
