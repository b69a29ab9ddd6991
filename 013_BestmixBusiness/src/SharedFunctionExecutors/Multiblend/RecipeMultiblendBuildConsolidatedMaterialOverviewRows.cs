/*
 * Builds the consolidated-material overview rows for a multiblend recipe in the current dimension,
 * working client side on the shared state passed through the function argument. The state is
 * synced first, then constraint min/max and sensitivity visual values are computed, then one row
 * is created per consolidated material constraint of the mapped dimension, with previous-solution
 * and production consumption attached when those comparisons apply. Prices are filled per site
 * when a solution is available; otherwise every row is marked price read-only. When comparing with
 * production, materials consumed by the production formula but missing from the constraints are
 * appended as product-only rows.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Norrorel.Framework.DomainObjects;
using Dict = System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<Norrorel.Framework.Core.NorrorelTypedId, double?>>;
using Dic = System.Collections.Generic.Dictionary<int, double?>;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

/// <summary>
/// Builds RecipeMultiblendConsolidatedMaterialOverviewRows.
/// </summary>
[ExecutesSharedFunction(nameof(RecipeMultiblendBuildConsolidatedMaterialOverviewRows))]
public class RecipeMultiblendBuildConsolidatedMaterialOverviewRows : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
  public override async Task<FunctionResponse> Execute(FunctionArgument args)
  {
    // The shared state exists only in process memory, so outside a client context the call fails
    // here instead of at the cast below.
    Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
    Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendBuildConsolidatedMaterialOverviewRows requires RecipeMultiblendSharedState");
    var sharedState = (RecipeMultiblendSharedState) args.PassThroughObject;
    // Syncing comes before any helper reads the shared state, so the availability flag and the
    // dimension lookups below work on current data.
    await sharedState.SyncDataForOptimization();
    // A solution counts as available unless the status is Loaded without loaded results; for
    // example, status Loaded with UsesLoadedResults false gives false, which later turns off
    // production comparison and price updates.
    var solutionAvailable = sharedState.ProjectOptimizationStatus != BestmixFormulaOptimizationStatus.Loaded || sharedState.UsesLoadedResults;

    var result = new RecipeMultiblendConsolidatedMaterialOverviewRowCollection();
    var materialsHelper = new RecipeMultiblendMaterialsHelper(BusinessServices, sharedState, Entity);
    await materialsHelper.CalculateMinMaxConsumptionAndSensitivityVisualValues(Entity.ConsolidatedMaterialConstraints);
    var dimensionHelper = new RecipeMultiblendDimensionHelper(Entity);
    // Constraints are filtered by this mapped id, not by the current dimension id itself.
    var mappedDimensionId = dimensionHelper.GetMappedDimensionId(sharedState.CurrentDimensionId);

    var dimensionData = await sharedState.Dimensions.GetDimensionData(sharedState.CurrentDimensionId);
    var formulaProjectMaterials = new FormulaProjectMaterialCollection();

    // Overlay description override per customer. Null when no customer is set or no overlay exists.
    var customerOverlayByIngredientId = Entity.CustomerId > 0
      ? sharedState.GlobalFormulaRelatedData.MultiblendFormulaCache.CustomerOverlayByCustomerId.GetValueForKey(Entity.CustomerId)
      : null;

    // Stays null when not comparing with the previous solution, so the null-conditional lookup in
    // the loop leaves each constraint's previous consumption null.
    Dict? previousSolutionConsumptionByMaterialTypedIdBySiteId = null;
    if (Entity.CompareWithPreviousSolution)
      previousSolutionConsumptionByMaterialTypedIdBySiteId = sharedState.PreviousSolutionData.PreviousSolutionConsolidatedMaterials.ConsolidatedMaterialsConsumptionValuesByMaterialTypedIdBySiteIdByDimensionId.GetValueForKey(sharedState.CurrentDimensionId);

    // Calculate visual consumption of production formula otherwise assign empty dictionary.
    var compareWithProduction = RecipeMultiblendDataHelper.CheckCompareWithProduction(BusinessServices.Context.Permissions, Entity);
    Dictionary<NorrorelTypedId, Dic> visualProductConsumptionBySiteIdByMaterialTypedId;
    // Without permission to compare or without a solution the map is empty, so every row's product
    // consumption is null and no product-only rows are added.
    if (compareWithProduction && solutionAvailable)
      visualProductConsumptionBySiteIdByMaterialTypedId = await materialsHelper.GetSyncedMaterialIdsByMainTypedIdAndMainRecipeId(sharedState.CurrentDimensionId);
    else
      visualProductConsumptionBySiteIdByMaterialTypedId = new Dictionary<NorrorelTypedId, Dic>();

    // Each matching constraint yields one material, with its site as the price site, and one row;
    // both go into parallel collections so the price update can group materials by site.
    Entity.ConsolidatedMaterialConstraints
      .Where(constraint => constraint.DimensionId == mappedDimensionId)
      .ForEach(constraint =>
      {
        // This map is keyed by site first, then by material typed id; a missing site or material
        // leaves the value null.
        constraint.VisualPreviousSolutionConsumption = previousSolutionConsumptionByMaterialTypedIdBySiteId?.GetValueForKey(constraint.SiteId)?.GetValueForKey(constraint.MaterialTypedId);
        var material = new FormulaProjectMaterial(constraint.MaterialTypedId, false, constraint.DimensionId)
        {
          IngredientPriceSiteId = constraint.SiteId
        };
        RecipeMultiblendMaterialsHelper.ApplyIngredientOverlayDescription(customerOverlayByIngredientId, material);
        var row = new RecipeMultiblendConsolidatedMaterialOverviewRow(material, constraint.DimensionId).SetMaterialConstraint(constraint);
        // The production map is keyed the other way round, by material typed id first and then by
        // site.
        row.VisualProductConsumption = visualProductConsumptionBySiteIdByMaterialTypedId.GetValueForKey(constraint.MaterialTypedId)?.GetValueForKey(constraint.SiteId);
        result.Add(row);
        formulaProjectMaterials.Add(material);
      });

    if (solutionAvailable)
      await UpdateMaterialPrices(result, mappedDimensionId, dimensionData, formulaProjectMaterials);
    else
      result.ForEach(x => x.IsPriceReadOnly = true);

    // Add consolidated materials which are in production formula but not in Bestmix formula.
    if (compareWithProduction && solutionAvailable)
    {
      // Only interested in ingredients, skip recipes since typedId might not be set.
      var regularMaterialTypedIds = Entity.ConsolidatedMaterialConstraints.Select(constraint => constraint.MaterialTypedId).Where(typedId => typedId.IsIngredient());

      // Production formula ingredients which are not in Bestmix formula.
      var ingredientTypedIdsNotUsed = visualProductConsumptionBySiteIdByMaterialTypedId.Keys.Except(regularMaterialTypedIds).ToList();

      // These are the production keys minus the constraint ingredient ids; for example, production
      // keys A and B with constraint ingredient A leave only B. Recipe ids are never in the
      // subtracted set, so they are not removed.
      if (ingredientTypedIdsNotUsed.Any())
      {
        foreach (var consolidatedMaterialTypedId in ingredientTypedIdsNotUsed)
        {
          var consumptionsPerSite = visualProductConsumptionBySiteIdByMaterialTypedId.GetValueForKey(consolidatedMaterialTypedId)!;
          foreach (var siteId in consumptionsPerSite.Keys)
          {
            // This placeholder constraint is unused and has zero consumption, so the row shows
            // only the production consumption.
            var constraint = new FormulaProjectConsolidatedMaterialConstraint(consolidatedMaterialTypedId.DomainTypeName, consolidatedMaterialTypedId.Id, siteId, mappedDimensionId)
            {
              Use = false,
              Consumption = 0d,
              VisualConsumption = 0d
            };
            // The site comes from this dictionary's own keys, so the lookup finds the entry,
            // although its value may be null.
            var visualProductConsumption = consumptionsPerSite?.GetValueForKey(constraint.SiteId);
            // Sites with null, zero or negative production consumption get no row.
            if ((visualProductConsumption ?? 0) > 0)
            {
              // These rows are added after the price update and are not in
              // formulaProjectMaterials, so they get no price update and no overlay description.
              var row = new RecipeMultiblendConsolidatedMaterialOverviewRow(
                new FormulaProjectMaterial(constraint.MaterialTypedId, false, constraint.DimensionId) { IngredientPriceSiteId = constraint.SiteId }, constraint.DimensionId)
                .SetMaterialConstraint(constraint)
                .SetProductOnlyMaterial();
              row.VisualProductConsumption = visualProductConsumption;
              result.Add(row);
            }
          }
        }
      }
    }

    return FunctionResponse.Ok(result);
  }

  private async Task UpdateMaterialPrices(
  RecipeMultiblendConsolidatedMaterialOverviewRowCollection result,
  int? mappedDimensionId,
  RecipeMultiblendDimensionData dimensionData,
  FormulaProjectMaterialCollection formulaProjectMaterials)
  {
    // One helper is created for the dimension and reused for every site.
    var pricesHelper = await RecipeMultiblendMaterialPricesHelper.CreateInstance(BusinessServices, mappedDimensionId, dimensionData, Entity);

    // One price update per distinct site id.
    var siteIds = result.Select(x => x.SiteId).ToHashSet();
    // Materials are grouped by site so that each price update receives only the materials of its
    // own site.
    var materialsBySiteId = formulaProjectMaterials.GroupBy(x => x.SiteId).ToDictionary(x => x.Key, x => new FormulaProjectMaterialCollection(x));

    // Each distinct row site triggers one update over the whole row collection, using the
    // dimension's ingredient price list.
    foreach (var siteId in siteIds)
      pricesHelper.UpdateMaterialPrices(result, siteId, dimensionData.IngredientPricelistId, materialsBySiteId.GetValueForKey(siteId));
  }
}
