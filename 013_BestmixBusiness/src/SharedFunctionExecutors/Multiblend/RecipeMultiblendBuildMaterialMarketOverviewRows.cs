/*
 * Builds the material market overview rows for one dimension on the client. Visual min/max values
 * are computed on the market constraints, and on the transfer constraints when transfer is on;
 * then the shared state is synced and the materials that occur at main recipe level are gathered
 * with their sites. Each such material gets an overall row, followed by one row per distinct site,
 * each with a constraint from the materials helper and an availability from the overlay helper.
 * When comparing with production while a solution exists, materials found only in production
 * consumption get per-site rows as well.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.Calculation;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(RecipeMultiblendBuildMaterialMarketOverviewRows))]
public class RecipeMultiblendBuildMaterialMarketOverviewRows : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The shared state travels only as an unserialized pass-through object, so this must run
        // client side.
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(RecipeMultiblendBuildMaterialMarketOverviewRows)} requires RecipeMultiblendSharedState");
        var buildRowsArg = args.Json.FromJson<RecipeMultiblendBuildMaterialMarketOverviewRowsArg>();
        Ensure.That(buildRowsArg != null, $"SharedFunction {nameof(RecipeMultiblendBuildMaterialMarketOverviewRows)} requires {nameof(RecipeMultiblendBuildMaterialMarketOverviewRowsArg)}");

        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
        // A solution counts as available unless the project status is Loaded and loaded results
        // are not in use.
        var solutionAvailable = sharedState.ProjectOptimizationStatus != BestmixFormulaOptimizationStatus.Loaded || sharedState.UsesLoadedResults;
        var dataLanguageId = buildRowsArg.DataLanguageId;

        var rows = new RecipeMultiblendMaterialMarketOverviewRowCollection();
        var materialsHelper = new RecipeMultiblendMaterialsHelper(BusinessServices, sharedState, Entity);

        var unitConsumptionConverter = await UnitConverterFactory.BuildUnitConsumptionConverter(BusinessServices);
        // Visual min/max values are computed on the constraint collections here, before the shared
        // state is synced.
        materialsHelper.CalculateMinMaxVisualValues(Entity.MaterialMarketConstraints, unitConsumptionConverter);
        if (Entity.CalculateWithTransfer)
        {
            materialsHelper.CalculateMinMaxVisualValues(Entity.MaterialMarketTransferConstraints, unitConsumptionConverter);
        }

        await sharedState.SyncDataForOptimization();
        // An explicit dimension in the argument takes precedence over the state's current one; the
        // rows and constraints below use the mapped dimension id derived from it.
        var currentDimensionId = buildRowsArg.DimensionId ?? sharedState.CurrentDimensionId;
        var recipesAndSitesByMaterialTypedId = await materialsHelper.GetRecipesAndSitesByMaterialTypedId(currentDimensionId);
        // Loads the data for the current dimension into the shared state before any constraints
        // are looked up.
        await sharedState.Dimensions.GetDimensionData(currentDimensionId);

        var dimensionHelper = new RecipeMultiblendDimensionHelper(Entity);
        var mappedDimensionId = dimensionHelper.GetMappedDimensionId(currentDimensionId);

        Dictionary<int, Dictionary<NorrorelTypedId, double?>>? previousSolutionConsumptionByMaterialTypedIdBySiteId = null;
        // Left null when previous-solution comparison is off; that null is then passed to every
        // constraint lookup below.
        if(Entity.CompareWithPreviousSolution)
        {
            previousSolutionConsumptionByMaterialTypedIdBySiteId = sharedState.PreviousSolutionData.PreviousSolutionMaterials.MaterialsMarketConsumptionValuesByMaterialTypedIdBySiteIdByDimensionId.GetValueForKey(currentDimensionId);
        }

        var compareWithProduction = RecipeMultiblendDataHelper.CheckCompareWithProduction(BusinessServices.Context.Permissions, Entity);
        
        // Without production comparison, or without a solution, an empty dictionary is used; the
        // same condition gates the product-only rows at the end.
        var visualProductConsumptions = compareWithProduction && solutionAvailable
            ? await materialsHelper.GetMaterialConsumptionByFormulaTypedIdByCachedModelDimensionIdAsync(currentDimensionId)
            : new Dictionary<NorrorelTypedId, Dictionary<int, double?>>();

        // Only materials with a main-level occurrence get overview rows; their ids also restrict
        // the overlays built below and are excluded from the product-only rows.
        var overviewRecipesAndSites = recipesAndSitesByMaterialTypedId.Values
            .Where(x => x.HasMainLevelOccurrence)
            .ToList();

        var mainRecipeMaterialTypedIds = overviewRecipesAndSites
            .Select(x => x.MaterialTypedId)
            .ToHashSet();

        var overlayIsApplicable = ApplicationSettings.RecipeApplyMaterialAvailability;
        // Missing entries for the market usage or for the current dimension are supplied by
        // empty-collection factories.
        var availabilityOverlays = sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.AvailabilityByMaterialTypedIdBySiteIdByDimensionIdByUsage
            .GetOrAddValueForKey((MultiblendAvailabilities.Market, true), () => [])
            .GetOrAddValueForKey(currentDimensionId, () => []);
        var availabilityOverlaysByFromDimensionId = RecipeMultiblendMaterialAvailabilityOverlayHelper.GetAvailabilityOverlaysDictionary(
            Entity.MaterialAvailabilityOverlays,
            mainRecipeMaterialTypedIds,
            currentDimensionId,
            mappedDimensionId);

        // The rows for one material are added together: the overall row first, then its site rows.
        foreach (var recipesAndSitesOfMaterial in overviewRecipesAndSites)
        {
            var material = recipesAndSitesOfMaterial.FirstProjectMaterial;
            // This is a hash set, so a site used by several participating main recipes still
            // yields only one site row.
            var siteIds = recipesAndSitesOfMaterial.ParticipatingMainRecipeIdsWithSiteId.Select(x => x.SiteId).ToHashSet();
            var materialVisualProductConsumptionBySiteId = visualProductConsumptions.GetValueForKey(material.MaterialTypedId);
            var (globalAvailability, globalOverlayIsSet) = RecipeMultiblendMaterialAvailabilityOverlayHelper.GetGlobalMaterialAvailability(
                availabilityOverlays,
                availabilityOverlaysByFromDimensionId,
                currentDimensionId,
                mappedDimensionId,
                material.MaterialTypedId,
                true);
            // Site id -1 builds the constraint for the material's overall row, which is added
            // before its per-site rows.
            var materialMarketConstraint = materialsHelper.GetOrCreateMaterialMarketConstraintForSite(
                material.MaterialTypedId,
                -1,
                mappedDimensionId,
                solutionAvailable,
                materialVisualProductConsumptionBySiteId,
                previousSolutionConsumptionByMaterialTypedIdBySiteId);

            rows.Add(
                new RecipeMultiblendMaterialMarketOverviewRow(material, mappedDimensionId, dataLanguageId)
                    .SetMaterialMarketConstraint(materialMarketConstraint)
                    .SetAvailability(overlayIsApplicable, globalAvailability, globalOverlayIsSet)
            );

            foreach (var siteId in siteIds)
            {
                // Per-site availability uses the same overlays as the global lookup, with the site
                // as an additional key.
                var (availability, overlayIsSet) = RecipeMultiblendMaterialAvailabilityOverlayHelper.GetSiteMaterialAvailability(
                    availabilityOverlays,
                    availabilityOverlaysByFromDimensionId,
                    siteId,
                    currentDimensionId,
                    mappedDimensionId,
                    material.MaterialTypedId,
                    true);
                var materialSiteConstraints = materialsHelper.GetOrCreateMaterialMarketConstraintForSite(
                    material.MaterialTypedId,
                    siteId,
                    mappedDimensionId,
                    solutionAvailable,
                    materialVisualProductConsumptionBySiteId,
                    previousSolutionConsumptionByMaterialTypedIdBySiteId);

                rows.Add(
                    new RecipeMultiblendMaterialMarketOverviewRow(material, mappedDimensionId, dataLanguageId)
                        .SetMaterialMarketConstraint(materialSiteConstraints)
                        .SetAvailability(overlayIsApplicable, availability, overlayIsSet)
                );
            }
        }

        if(compareWithProduction && solutionAvailable)
        {
            // These are materials that have production consumption but no main-level recipe
            // occurrence. For example, consumption keys A, B, C with overview materials A, B leave
            // only C.
            var productOnlyMaterialTypedIds = visualProductConsumptions.Keys
                .Except(overviewRecipesAndSites.Select(x => x.MaterialTypedId))
                .ToList();

            if(productOnlyMaterialTypedIds.Any())
            {
                foreach(var materialTypedId in productOnlyMaterialTypedIds)
                {
                    // These materials are not in the recipe data, so each one is loaded from the
                    // list object cache by its typed id's domain type and id.
                    var material = (IMaterial)BusinessServices.ListObjectCache.Get(materialTypedId.DomainType.ListObjectType, materialTypedId.Id, true);
                    var materialVisualProductConsumptionBySiteId = visualProductConsumptions.GetValueForKey(materialTypedId);

                    foreach(var siteId in visualProductConsumptions.GetValueForKey(materialTypedId).Keys)
                    {
                        var materialMarketConstraint = materialsHelper.CreateProductOnlyMaterialMarketConstraintForSite(
                            materialTypedId,
                            siteId,
                            mappedDimensionId,
                            materialVisualProductConsumptionBySiteId);

                        // Sites whose visual product consumption is not above zero are skipped;
                        // kept rows carry no overlay and show Available.
                        if (materialMarketConstraint.VisualProductConsumption > 0)
                        {
                            rows.Add(
                                new RecipeMultiblendMaterialMarketOverviewRow(material, mappedDimensionId, dataLanguageId)
                                    .SetMaterialMarketConstraint(materialMarketConstraint)
                                    .SetAvailability(false, BestmixMaterialAvailability.Available, false)
                            );
                        }
                    }
                }
            }
        }

        return FunctionResponse.Ok(rows);
    }
}
