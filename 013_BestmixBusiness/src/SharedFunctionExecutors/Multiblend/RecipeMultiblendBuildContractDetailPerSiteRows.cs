/*
 * Builds per-site detail rows for one contract of a multiblend recipe, working client side on the
 * shared state passed through the function argument. The contract comes from the JSON argument.
 * The state is synced, contract constraint min/max visual values are computed with a consumption
 * unit converter, and recipes and sites per material are loaded for the current dimension. The
 * single-level sites of that dimension are resolved to list objects, and the row builder calls
 * back once per site to get or create that site's contract constraint.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

/// <summary>
/// Builds per-Site detail rows for a contract.
/// Runs client-side so it can access PassThroughObject (RecipeMultiblendSharedState).
/// </summary>
[ExecutesSharedFunction(nameof(RecipeMultiblendBuildContractDetailPerSiteRows))]
public class RecipeMultiblendBuildContractDetailPerSiteRows : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
  public override async Task<FunctionResponse> Execute(FunctionArgument args)
  {
    Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState must remain client side; PassThroughObject is NOT serialized over the wire");
    Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendBuildContractDetailPerSiteRows requires RecipeMultiblendSharedState");

    // The contract to detail is named in the JSON argument; a null result fails the check below.
    var buildRowsArg = args.Json.FromJson<RecipeMultiblendBuildContractDetailPerSiteRowsArg>();
    Ensure.That(buildRowsArg != null, "SharedFunction RecipeMultiblendBuildContractDetailPerSiteRows requires RecipeMultiblendBuildContractDetailPerSiteRowsArg");

    var sharedState = (RecipeMultiblendSharedState) args.PassThroughObject;
    // Available unless the status is Loaded without loaded results; here it is read before the
    // sync.
    var solutionAvailable = sharedState.ProjectOptimizationStatus != BestmixFormulaOptimizationStatus.Loaded || sharedState.UsesLoadedResults;

    await sharedState.SyncDataForOptimization();

    var materialsHelper = new RecipeMultiblendMaterialsHelper(BusinessServices, sharedState, Entity);

    var unitConverterConsumption = await UnitConverterFactory.BuildUnitConsumptionConverter(BusinessServices);
    materialsHelper.CalculateMinMaxVisualValues(Entity.ContractMaterialConstraints, unitConverterConsumption);

    var currentDimensionId = sharedState.CurrentDimensionId;
    await materialsHelper.GetRecipesAndSitesByMaterialTypedId(currentDimensionId);

    // Only single-level site ids are taken, and entries of -1 are dropped before rows are built.
    var sites = sharedState.Dimensions
      .GetSiteIds(Entity, currentDimensionId, multiLevel: false, solutionAvailable: solutionAvailable)
      .Where(siteId => siteId != -1)
      .ToList();

    Dictionary<int, Dictionary<NorrorelTypedId, double?>>? previousSolutionConsumptionByMaterialTypedIdBySiteId = null;
    if (Entity.CompareWithPreviousSolution)
      previousSolutionConsumptionByMaterialTypedIdBySiteId = sharedState.PreviousSolutionData.PreviousSolutionMaterials.MaterialsContractConsumptionValuesByContractTypedIdBySiteIdByDimensionId.GetValueForKey(currentDimensionId);

    // The non-null assertion relies on the argument's contract id being present in the cached
    // contracts.
    var contract = sharedState.GlobalFormulaRelatedData.MultiblendContractsById.GetValueForKey(buildRowsArg.ContractTypedId.Id)!;

    var listSites = BusinessServices.ListObjectCache.Get<Bestmix.Domain.ListObjects.ListSite>(sites);

    // The builder gets a per-site factory that passes no mapped dimension id and a
    // previous-solution map that stays null unless comparison is on.
    return FunctionResponse.Ok(ContractDetailPerSiteRowBuilder.Build(contract, listSites,
      siteId => RecipeMultiblendMaterialsHelper.GetOrCreateContractConstraintForSite(Entity, contract.GetTypedId(), siteId, mappedDimensionId: null, solutionAvailable, previousSolutionConsumptionByMaterialTypedIdBySiteId)));
  }
}
