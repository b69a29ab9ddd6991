/*
 * Builds the market detail rows for one material, with one row per participating site in each
 * dimension considered, and returns them without persisting anything. It syncs the shared state,
 * resolves either just the current dimension or all current and future ones, and for each
 * dimension finds the project material by its domain key. It then combines per-site market
 * constraints, effective availability and site prices into rows. Previous-solution and production
 * consumption feed the constraints only when the entity settings and permissions ask for them. The
 * rows are finally sorted by dimension sequence and site.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Multiblend;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Helpers.UnitConverter;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

/// <summary>
/// Builds material market detail per site rows.
///
/// SharedFunction: BUILD (no write, returns rows)
/// </summary>
[ExecutesSharedFunction("RecipeMultiblendBuildMaterialMarketDetailPerSiteRows")]
public class RecipeMultiblendBuildMaterialMarketDetailPerSiteRows : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    /// <summary>
    /// Execute the function.
    /// </summary>
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext,
            "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");

        Ensure.NotNull(args.PassThroughObject,
            "SharedFunction RecipeMultiblendBuildMaterialMarketDetailPerSiteRows requires RecipeMultiblendSharedState");
        
        RecipeMultiblendSharedState sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;

        RecipeMultiblendBuildMaterialMarketDetailPerSiteRowsArg buildRowsArg = args.Json.FromJson<RecipeMultiblendBuildMaterialMarketDetailPerSiteRowsArg>();

        Ensure.That(buildRowsArg != null,
            "SharedFunction RecipeMultiblendBuildMaterialMarketDetailPerSiteRows requires RecipeMultiblendBuildMaterialMarketDetailPerSiteRowsArg");

        // True unless the status is Loaded; when it is Loaded, true only if the loaded results are
        // used. This flag gates the loading of production consumption and is passed on to each
        // market constraint.
        bool solutionAvailable = sharedState.ProjectOptimizationStatus != BestmixFormulaOptimizationStatus.Loaded || sharedState.UsesLoadedResults;

        RecipeMultiblendMaterialMarketDetailPerSiteRowCollection result = new RecipeMultiblendMaterialMarketDetailPerSiteRowCollection();

        // Awaited before any helper is created, so every read below sees the state after the sync.
        await sharedState.SyncDataForOptimization();
        RecipeMultiblendMaterialsHelper materialsHelper = new RecipeMultiblendMaterialsHelper(BusinessServices, sharedState, Entity);
        // Decides, from the permissions and the entity, whether per-site production consumption is
        // loaded for comparison.
        bool compareWithProduction = RecipeMultiblendDataHelper.CheckCompareWithProduction(BusinessServices.Context.Permissions, Entity);

        UnitConverterComposition unitCompositionConverter = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
        unitCompositionConverter.ConvertValueFromUnitSystemToBase(0.01);

        int currentDimensionId = sharedState.CurrentDimensionId;

        RecipeMultiblendDimensionHelper dimensionHelper = new RecipeMultiblendDimensionHelper(Entity);

        // A current dimension id of -1 means no single dimension is selected, so every current and
        // future dimension is taken in order, starting from FirstDimensionId. Otherwise only the
        // current one is used; for example, a current id of 7 gives [7].
        List<int> dimensionIds = currentDimensionId != -1
            ? [currentDimensionId]
            : dimensionHelper.GetOrderedListOfCurrentAndFutureDimensionIds(sharedState.FirstDimensionId);

        // The sequence is 1-based and follows the list order; for example, ids [4, 9] give 4 the
        // sequence 1 and 9 the sequence 2. It is stored on each row and drives the final sort.
        for (int dimensionSequence = 1; dimensionSequence <= dimensionIds.Count; dimensionSequence++)
        {
            int dimensionId = dimensionIds[dimensionSequence - 1];

            ListDimension dimension = ((IListObjectRetriever)BusinessServices.ListObjectCache).Get<ListDimension>(dimensionId);

            Dictionary<int, Dictionary<NorrorelTypedId, double?>>? previousSolutionConsumptionByMaterialTypedIdBySiteId = null;
            // Previous-solution market consumption for this dimension is looked up only when the
            // entity compares with the previous solution; otherwise null goes to the constraint
            // builder.
            if (Entity.CompareWithPreviousSolution)
            {
                previousSolutionConsumptionByMaterialTypedIdBySiteId = sharedState.PreviousSolutionData.PreviousSolutionMaterials.MaterialsMarketConsumptionValuesByMaterialTypedIdBySiteIdByDimensionId
                    .GetValueForKey(dimensionId);
            }

            Dictionary<NorrorelTypedId, Dictionary<int, double?>> visualProductConsumptionBySiteIdByMaterialTypedId;
            // Production consumption is loaded only when the comparison is allowed and a solution
            // is available; in every other case an empty dictionary is used.
            if (compareWithProduction && solutionAvailable)
            {
                visualProductConsumptionBySiteIdByMaterialTypedId = await materialsHelper.GetMaterialConsumptionByFormulaTypedIdByCachedModelDimensionIdAsync(dimensionId);
            }
            else
            {
                visualProductConsumptionBySiteIdByMaterialTypedId = new Dictionary<NorrorelTypedId, Dictionary<int, double?>>();
            }

            // Can be null; the material key, the price helper, the availability lookups and the
            // constraints all use this mapped id.
            int? mappedDimensionId = dimensionHelper.GetMappedDimensionId(dimensionId);

            // A temporary FormulaProjectMaterial is built only to produce the domain key for
            // material, concentrate flag and mapped dimension.
            string materialDomainKey = new FormulaProjectMaterial(
                buildRowsArg.MaterialTypedId,
                buildRowsArg.IsConcentrate,
                mappedDimensionId).DomainKey;

            FormulaProjectMaterial? formulaProjectMaterial = Entity.Materials.GetByDomainKey(materialDomainKey);

            // If the material is not in the project for this dimension, the dimension adds no
            // rows.
            if (formulaProjectMaterial != null)
            {
                RecipeMultiblendDimensionData dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);

                RecipeMultiblendMaterialPricesHelper materialPricesHelper = await RecipeMultiblendMaterialPricesHelper.CreateInstance(BusinessServices, mappedDimensionId, dimensionData, Entity);

                // Distinct site ids across the participating main recipes, so a site used by
                // several recipes still gets a single row.
                IEnumerable<int> participatingSiteIds = (await materialsHelper
                    .GetRecipesAndSitesByMaterialTypedId(dimensionId)).GetValueForKey(buildRowsArg.MaterialTypedId)
                    .ParticipatingMainRecipeIdsWithSiteId
                    .Select(x => x.SiteId).Distinct();

                bool isMaterialAvailabilityEnabled = ApplicationSettings.RecipeApplyMaterialAvailability;

                // The get-or-add calls create empty cache entries for the Market usage key and for
                // the current dimension id when they are missing, so the cache is filled as a side
                // effect of this lookup.
                Dictionary<int, Dictionary<NorrorelTypedId, BestmixMaterialAvailability>> availabilityByMaterialTypedIdBySiteId =
                    sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.AvailabilityByMaterialTypedIdBySiteIdByDimensionIdByUsage
                        .GetOrAddValueForKey((MultiblendAvailabilities.Market, true), () => [])
                        .GetOrAddValueForKey(currentDimensionId, () => new Dictionary<int, Dictionary<NorrorelTypedId, BestmixMaterialAvailability>>());

                HashSet<NorrorelTypedId> showAvailabilityOverlaysMaterialTypedIds = new HashSet<NorrorelTypedId>();
                // The set holds at most this one material: overlays are considered only when the
                // material does not come from a future dimension.
                if (formulaProjectMaterial is { FromFutureDimension: false })
                {
                    showAvailabilityOverlaysMaterialTypedIds.Add(buildRowsArg.MaterialTypedId);
                }

                Dictionary<NorrorelTypedId, Dictionary<int, HashSet<int>>> availabilityOverlaysDictionary =
                    RecipeMultiblendMaterialAvailabilityOverlayHelper.GetAvailabilityOverlaysDictionary(
                        Entity.MaterialAvailabilityOverlays,
                        showAvailabilityOverlaysMaterialTypedIds,
                        currentDimensionId,
                        mappedDimensionId);

                // Builds one row per participating site.
                foreach (int siteId in participatingSiteIds)
                {
                    (BestmixMaterialAvailability effectiveAvailability, bool isOverwritten) =
                        RecipeMultiblendMaterialAvailabilityOverlayHelper.GetGlobalMaterialAvailability(
                            availabilityByMaterialTypedIdBySiteId,
                            availabilityOverlaysDictionary,
                            currentDimensionId,
                            mappedDimensionId,
                            buildRowsArg.MaterialTypedId,
                            true);

                    ListSite site = ((IListObjectRetriever)BusinessServices.ListObjectCache).Get<ListSite>(siteId);
                    Dictionary<int, double?> visualProductConsumptionBySiteId = visualProductConsumptionBySiteIdByMaterialTypedId.GetValueForKey(buildRowsArg.MaterialTypedId);

                    // Returns the site's market constraint, creating it if needed, using the
                    // availability flag and whatever production and previous-solution consumption
                    // were loaded above.
                    FormulaProjectMaterialMarketConstraint materialMarketConstraint = materialsHelper.GetOrCreateMaterialMarketConstraintForSite(
                        buildRowsArg.MaterialTypedId,
                        siteId,
                        mappedDimensionId,
                        solutionAvailable,
                        visualProductConsumptionBySiteId,
                        previousSolutionConsumptionByMaterialTypedIdBySiteId);

                    // Runs for each site before the row takes its price data, using the pricelist
                    // of this dimension.
                    materialPricesHelper.UpdateMaterialPrices(
                        siteId,
                        dimensionData.IngredientPricelistId,
                        Entity.Materials);

                    FormulaProjectMaterial? materialAtSite = Entity.Materials.Find(
                        buildRowsArg.MaterialTypedId,
                        buildRowsArg.IsConcentrate,
                        mappedDimensionId);

                    // The row carries the site, the dimension and the 1-based sequence used later
                    // for ordering.
                    RecipeMultiblendMaterialMarketDetailPerSiteRow row = new RecipeMultiblendMaterialMarketDetailPerSiteRow(site, dimension, dimensionSequence)
                        .SetMaterialMarketConstraint(materialMarketConstraint)
                        .SetAvailability(
                            isMaterialAvailabilityEnabled,
                            effectiveAvailability,
                            isOverwritten);

                    // Uses the material found for the row when Find returns one, and otherwise the
                    // material looked up by domain key.
                    row.SetPriceData(materialAtSite ?? formulaProjectMaterial);

                    result.Add(row);
                }
            }

            previousSolutionConsumptionByMaterialTypedIdBySiteId = null;
        }

        // A null or empty result is returned as it is; otherwise the rows are ordered by dimension
        // sequence and then by site.
        if (result.IsNotNullOrEmpty())
        {
            result = new RecipeMultiblendMaterialMarketDetailPerSiteRowCollection(result
                .OrderBy(row => row.DimensionSequence).ThenBy(row => row.Site).ToList());
        }

        // The result is empty when no dimension contains the material.
        return FunctionResponse.Ok(result);
    }
}
