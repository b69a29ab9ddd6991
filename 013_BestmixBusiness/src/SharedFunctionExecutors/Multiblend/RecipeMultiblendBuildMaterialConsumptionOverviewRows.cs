/*
 * Builds the rows of a multiblend recipe's material consumption overview, for either market
 * consumption or plain consumption as the argument selects. Execute checks that it runs client
 * side with the shared state passed through, computes visual min/max values and syncs the shared
 * state. It then walks every material that occurs at main level and adds one row for site -1 plus
 * one row per participating site, each carrying a constraint and an availability. When production
 * comparison is permitted and a solution exists, materials seen only in product consumption get
 * extra rows, kept only when their consumption is above zero.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction("RecipeMultiblendBuildMaterialConsumptionOverviewRows")]
public sealed class
    RecipeMultiblendBuildMaterialConsumptionOverviewRows : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The shared state arrives only as PassThroughObject, which is not serialized, so this
        // function must run in a client context.
        Ensure.That(BusinessServices.Context is INorrorelClientContext, $"RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, $"SharedFunction RecipeMultiblendBuildMaterialConsumptionOverviewRows requires RecipeMultiblendSharedState");
        var buildRowsArg = args.Json.FromJson<RecipeMultiblendBuildMaterialConsumptionOverviewRowsArg>();
        Ensure.That(buildRowsArg != null,
            $"SharedFunction RecipeMultiblendBuildMaterialConsumptionOverviewRows requires RecipeMultiblendBuildMaterialConsumptionOverviewRowsArg");
        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
        var isMarketConsumption = buildRowsArg.IsMarketConsumption;
        var dataLanguageId = buildRowsArg.DataLanguageId;
        // A solution counts as available unless the status is Loaded and loaded results are not in
        // use; for example, Loaded with UsesLoadedResults false gives false, which suppresses the
        // production comparison further down.
        var solutionAvailable = sharedState.ProjectOptimizationStatus != BestmixFormulaOptimizationStatus.Loaded ||
                                sharedState.UsesLoadedResults;
        var consumptionOverviewRowCollection =
            new RecipeMultiblendMaterialConsumptionOverviewRowCollection(); //this contains the final result
        var materialsHelper = new RecipeMultiblendMaterialsHelper(BusinessServices, sharedState, Entity);
        var unitConverter = await UnitConverterFactory.BuildUnitConsumptionConverter(BusinessServices);
        // Uses the market or the plain constraint list, matching the flag that later decides which
        // kind of constraint each row gets.
        CalculateMinMaxVisualValues(isMarketConsumption, materialsHelper, unitConverter);
        // The shared state is synced before its dimensions, caches and previous-solution data are
        // read below.
        await sharedState.SyncDataForOptimization();
        // A dimension given in the argument overrides the shared state's current dimension.
        var dimensionId = buildRowsArg.DimensionId ?? sharedState.CurrentDimensionId;
        var recipesAndSitesByMaterialTypedId =
            await materialsHelper.GetRecipesAndSitesByMaterialTypedId(dimensionId);
        var takeFutureDimensionsIntoAccount = sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache
            .TakeFutureDimensionsIntoAccount;
        var dimensionHelper = new RecipeMultiblendDimensionHelper(Entity);
        // The mapped id is handed to rows and constraints, while the unmapped dimensionId keys the
        // caches, overlays and previous-solution lookups.
        var mappedDimensionId = dimensionHelper.GetMappedDimensionId(dimensionId);
        Dictionary<int, Dictionary<NorrorelTypedId, double?>>? previousSolutionConsumptionByMaterialTypedIdBySiteId =
            null;
        // Previous-solution values are fetched only when comparison is enabled; otherwise null is
        // passed on to every row.
        if (Entity.CompareWithPreviousSolution)
        {
            if (isMarketConsumption)
                previousSolutionConsumptionByMaterialTypedIdBySiteId = sharedState.PreviousSolutionData
                    .PreviousSolutionMaterials
                    .MaterialsMarketConsumptionValuesByMaterialTypedIdBySiteIdByDimensionId.GetValueForKey(
                        dimensionId);
            else
                previousSolutionConsumptionByMaterialTypedIdBySiteId = sharedState.PreviousSolutionData
                    .PreviousSolutionMaterials
                    .MaterialsConsumptionValuesByMaterialTypedBySiteIdByDimensionId.GetValueForKey(dimensionId);
        }

        var compareWithProduction =
            RecipeMultiblendDataHelper.CheckCompareWithProduction(BusinessServices.Context.Permissions, Entity);
        // Without production comparison or without a solution the map is empty, so no material
        // gets product consumption and the product-only pass at the end is skipped.
        var productConsumptions = compareWithProduction && solutionAvailable
            ? await materialsHelper.GetMaterialConsumptionByFormulaTypedIdByCachedModelDimensionIdAsync(dimensionId)
            : new Dictionary<NorrorelTypedId, Dictionary<int, double?>>();
        // Only materials with a main-level occurrence get rows; their typed ids also limit which
        // availability overlays are gathered.
        var materials = recipesAndSitesByMaterialTypedId.Values.Where(x => x.HasMainLevelOccurrence).ToList();
        var globalMaterialTypedIds = materials.Select(x => x.MaterialTypedId).ToHashSet();
        var applyMaterialAvailability = ApplicationSettings.RecipeApplyMaterialAvailability;
        // Sub recipes are blocked only when the setting is on and this recipe has a customer.
        var subRecipesUnavailableInCustomerRecipes =
            ApplicationSettings.GeneralSubRecipesUnavailableInCustomerRecipes && Entity.HasCustomer;
        //material availability
        var availabilityRowDictionary = sharedState
            .GlobalFormulaRelatedData
            .MultiblendMaterialsCache
            .AvailabilityByMaterialTypedIdBySiteIdByDimensionIdByUsage
            .GetOrAddValueForKey((MultiblendAvailabilities.Consumption, true),
                () => new Dictionary<int, Dictionary<int, Dictionary<NorrorelTypedId, BestmixMaterialAvailability>>>())
            .GetOrAddValueForKey(dimensionId,
                () => new Dictionary<int, Dictionary<NorrorelTypedId, BestmixMaterialAvailability>>());
        var availabilityOverlayDictionary =
            RecipeMultiblendMaterialAvailabilityOverlayHelper.GetAvailabilityOverlaysDictionary(
                Entity.MaterialAvailabilityOverlays, globalMaterialTypedIds, dimensionId, mappedDimensionId);
        foreach (var material in materials)
        {
            var firstProjectMaterial = material.FirstProjectMaterial;
            // A material counts as a blocked sub recipe when blocking applies, its type is a
            // recipe, and that recipe itself has no customer.
            var subRecipesNotAvailable = subRecipesUnavailableInCustomerRecipes &&
                                         DomainTypeHelper.IsRecipe(firstProjectMaterial.MaterialTypeName) &&
                                         !firstProjectMaterial.HasCustomer;
            // Without future-dimension handling every dimension is relevant; with it, only
            // dimension -1 or a dimension that IsCurrentOrPassedDimension accepts against the
            // material's first dimension is, and otherwise the material gets no rows.
            var dimensionHasTimeDependentAvailabilityRelevance = true;
            if (takeFutureDimensionsIntoAccount)
                dimensionHasTimeDependentAvailabilityRelevance = dimensionId == -1 ||
                                                                 dimensionHelper.IsCurrentOrPassedDimension(
                                                                     material.FirstDimensionId, dimensionId);
            if (dimensionHasTimeDependentAvailabilityRelevance)
            {
                // A set is used so a site shared by several main recipes still yields one row.
                var parentSiteIds = material.ParticipatingMainRecipeIdsWithSiteId.Select(x => x.SiteId).ToHashSet();
                var visualProductConsumptionBySiteId = productConsumptions.GetValueForKey(firstProjectMaterial
                    .MaterialTypedId);
                (var availability, var isAvailabilityOverlay) = RecipeMultiblendMaterialAvailabilityOverlayHelper
                    .GetGlobalMaterialAvailability(availabilityRowDictionary, availabilityOverlayDictionary,
                        dimensionId, mappedDimensionId, firstProjectMaterial.MaterialTypedId,
                        isMarketConsumption);
                // Site -1 row with the global availability; the sub-recipe block below is applied
                // only to the per-site rows, not to this one.
                AddGlobalMaterialConstraintForSite(consumptionOverviewRowCollection,
                    isMarketConsumption, solutionAvailable, -1, mappedDimensionId, firstProjectMaterial,
                    visualProductConsumptionBySiteId, previousSolutionConsumptionByMaterialTypedIdBySiteId,
                    applyMaterialAvailability, availability, isAvailabilityOverlay, materialsHelper, dataLanguageId);
                foreach (var parentSiteId in parentSiteIds)
                {
                    (availability, isAvailabilityOverlay) = RecipeMultiblendMaterialAvailabilityOverlayHelper
                        .GetSiteMaterialAvailability(availabilityRowDictionary, availabilityOverlayDictionary,
                            parentSiteId, dimensionId, mappedDimensionId,
                            firstProjectMaterial.MaterialTypedId, isMarketConsumption);
                    // Overrides whatever availability the site lookup or overlay returned.
                    if (subRecipesNotAvailable) // if sub recipe is not available -> also sub recipe does not apply within customer recipes
                        availability = BestmixMaterialAvailability.NotAvailable;
                    AddGlobalMaterialConstraintForSite(consumptionOverviewRowCollection,
                        isMarketConsumption, solutionAvailable, parentSiteId, mappedDimensionId, firstProjectMaterial,
                        visualProductConsumptionBySiteId, previousSolutionConsumptionByMaterialTypedIdBySiteId,
                        applyMaterialAvailability, availability, isAvailabilityOverlay, materialsHelper,
                        dataLanguageId);
                }
            }
        }

        if (compareWithProduction && solutionAvailable)
        {
            // Typed ids that have production consumption but are not among the main-level
            // materials.
            var productOnlyTypedIds = productConsumptions.Keys.Except(
                materials.Select(x => x.MaterialTypedId)).ToList();
            if (productOnlyTypedIds.Any())
                foreach (var productOnlyTypedId in productOnlyTypedIds)
                {
                    // The material object is read from the list object cache by domain type and
                    // id, since these ids have no project material.
                    var productOnlyMaterial =
                        (IMaterial)BusinessServices.ListObjectCache.Get(productOnlyTypedId.DomainType.ListObjectType,
                            productOnlyTypedId.Id, true);
                    var visualProductConsumptionBySiteId = productConsumptions.GetValueForKey(productOnlyTypedId);
                    // One row attempt per site present in the product consumption for this
                    // material.
                    foreach (var siteId in productConsumptions.GetValueForKey(productOnlyTypedId).Keys)
                        AddProductOnlyGlobalMaterialConstraintForSite(consumptionOverviewRowCollection,
                            isMarketConsumption, siteId, mappedDimensionId, productOnlyTypedId,
                            productOnlyMaterial, visualProductConsumptionBySiteId, materialsHelper, dataLanguageId);
                }
        }

        // The collection is returned even when empty, for instance when no material passes the
        // dimension check.
        return FunctionResponse.Ok(consumptionOverviewRowCollection);
    }

    /// <summary>
    /// Chooses the constraint list that matches the consumption kind.
    /// </summary>
    private void CalculateMinMaxVisualValues(bool isMarketConsumption, RecipeMultiblendMaterialsHelper materialsHelper,
        UnitConverterConsumption unitConverter)
    {
        if (isMarketConsumption)
            materialsHelper.CalculateMinMaxVisualValues(Entity.MaterialMarketConstraints, unitConverter);
        else
            materialsHelper.CalculateMinMaxVisualValues(Entity.MaterialConstraints, unitConverter);
    }

    /// <summary>
    ///     Adds a material row at a particular site.
    /// </summary>
    private static void AddGlobalMaterialConstraintForSite(
        RecipeMultiblendMaterialConsumptionOverviewRowCollection result, bool isMarketConsumption,
        bool solutionAvailable, int parentSiteId, int? mappedDimensionId,
        FormulaProjectMaterial material, Dictionary<int, double?>? visualProductConsumptionBySiteId,
        Dictionary<int, Dictionary<NorrorelTypedId, double?>>? previousSolutionConsumptionByMaterialTypedIdBySiteId,
        bool applyMaterialAvailability, BestmixMaterialAvailability availability, bool isAvailabilityOverlay,
        RecipeMultiblendMaterialsHelper materialsHelper, int? dataLanguage)
    {
        // Both branches build the row identically; they differ only in which helper call gets or
        // creates the constraint for the site (-1 for the global row).
        if (isMarketConsumption)
        {
            var materialMarketConstraint = materialsHelper.GetOrCreateMaterialMarketConstraintForSite(
                material.MaterialTypedId, parentSiteId, mappedDimensionId, solutionAvailable,
                visualProductConsumptionBySiteId, previousSolutionConsumptionByMaterialTypedIdBySiteId);
            result.Add(new RecipeMultiblendMaterialConsumptionOverviewRow(material, mappedDimensionId, dataLanguage)
                .SetGlobalMaterialConstraint(materialMarketConstraint)
                .SetAvailability(applyMaterialAvailability, availability, isAvailabilityOverlay));
        }
        else
        {
            var materialConsumptionConstraint = materialsHelper
                .GetOrCreateMaterialConsumptionConstraintForSite(material.MaterialTypedId,
                    parentSiteId, mappedDimensionId, solutionAvailable, visualProductConsumptionBySiteId,
                    previousSolutionConsumptionByMaterialTypedIdBySiteId);
            result.Add(new RecipeMultiblendMaterialConsumptionOverviewRow(material, mappedDimensionId, dataLanguage)
                .SetGlobalMaterialConstraint(materialConsumptionConstraint)
                .SetAvailability(applyMaterialAvailability, availability, isAvailabilityOverlay));
        }
    }

    /// <summary>
    /// Product-only rows never apply material availability: they are always marked Available with
    /// no overlay, and the data language defaults to null.
    /// </summary>
    private static void AddProductOnlyGlobalMaterialConstraintForSite(
        RecipeMultiblendMaterialConsumptionOverviewRowCollection result, bool isMarketConsumption, int siteId,
        int? mappedDimensionId, NorrorelTypedId materialTypedId, IMaterial material,
        Dictionary<int, double?> visualProductConsumptionBySiteId, RecipeMultiblendMaterialsHelper materialsHelper,
        int? dataLanguageId = null)
    {
        if (isMarketConsumption)
        {
            var productOnlyMaterialMarketConstraint = materialsHelper.CreateProductOnlyMaterialMarketConstraintForSite(
                materialTypedId, siteId, mappedDimensionId, visualProductConsumptionBySiteId);
            // The row is added only when visual product consumption is above zero, so a site with
            // zero or no consumption produces nothing.
            if (productOnlyMaterialMarketConstraint.VisualProductConsumption > 0)
                result.Add(new RecipeMultiblendMaterialConsumptionOverviewRow(material, mappedDimensionId, dataLanguageId)
                    .SetGlobalMaterialConstraint(productOnlyMaterialMarketConstraint)
                    .SetAvailability(false, BestmixMaterialAvailability.Available, false));
        }
        else
        {
            var productOnlyMaterialConsumptionConstraint = materialsHelper
                .CreateProductOnlyMaterialConsumptionConstraintForSite(materialTypedId, siteId, mappedDimensionId,
                    visualProductConsumptionBySiteId);
            // Same rule as the market branch: zero or no consumption means no row.
            if (productOnlyMaterialConsumptionConstraint.VisualProductConsumption > 0)
                result.Add(new RecipeMultiblendMaterialConsumptionOverviewRow(material, mappedDimensionId, dataLanguageId)
                    .SetGlobalMaterialConstraint(productOnlyMaterialConsumptionConstraint)
                    .SetAvailability(false, BestmixMaterialAvailability.Available, false));
        }
    }
}
