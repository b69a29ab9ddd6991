using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects;

/// <summary>
/// Builds one consolidated overview row per required material and returns them as JSON.
/// Requirements tied to a production order with a known material tree yield one row per material;
/// any other requirement yields a single row with production order id -1.
/// </summary>
[ExecutesSharedFunction("ProductionOrderProjectBuildConsolidatedMaterialOverviewRows")]
public class ProductionOrderProjectBuildConsolidatedMaterialOverviewRows : BestmixSharedFunctionExecutor<ProductionOrderProject> {
  public override async Task<FunctionResponse> Execute(FunctionArgument args) {
    Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderProjectSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
    Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderProjectBuildConsolidatedMaterialOverviewRows requires ProductionOrderProjectSharedState");
    ProductionOrderProjectSharedState sharedState = (ProductionOrderProjectSharedState)args.PassThroughObject;
    var buildArg = args.Json.FromJson<ProductionOrderProjectBuildConsolidatedMaterialOverviewRowsArg>();
    Ensure.That(buildArg != null, "SharedFunction ProductionOrderProjectBuildConsolidatedMaterialOverviewRows requires ProductionOrderProjectBuildConsolidatedMaterialOverviewRowsArg");

    var rows = new ProductionOrderProjectConsolidatedMaterialsOverviewRowCollection();
    UnitConverterComposition convertUnit = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
    var materials = GetMaterialsByMaterialTypedId(Entity, sharedState, buildArg.Synced);
    var materialsByTypedId = ProductionOrderInitializationHelper.GetMaterialsByTypedId(materials.Keys.ToHashSet(), sharedState.ProcisionFormulaCache.IngredientsById, sharedState.ProductsById, sharedState.ProductionOrdersById);
    var relatedData = sharedState.ProductionOrdersRelatedData;

    foreach (var (materialTypedId, projectMaterial) in materials) {
      var material = materialsByTypedId.GetValueForKey(materialTypedId);
      if (material is null)
        continue;

      // The allocation is the consolidated node amount of the material in every main production
      // order it takes part in, directly or through an include.
      double? visualAllocatedQuantity = projectMaterial.ParticipatingMainProductionOrderIds
        .Concat(projectMaterial.ParticipatingMainProductionOrderIdByIncludeId.Values)
        .Distinct()
        .Where(relatedData.MaterialTreeByMainProductionOrderId.ContainsKey)
        .Sum(mainProductionOrderId => ProductionOrderCalculateExtraConstraintValuesHelper.ConsolidateNodes(
            relatedData.MaterialTreeByMainProductionOrderId[mainProductionOrderId],
            relatedData.ProductionOrderDataByNodeIdByMainProductionOrderId[mainProductionOrderId])
          .GetValueForKey(materialTypedId)?.VisualAllocatedQuantity ?? 0);

      var lots = (GetLotIdsForMaterialTypedId(materialTypedId, sharedState, projectMaterial) ?? new List<int>())
        .Distinct()
        .Select(lotId => sharedState.LotsById.GetValueForKey(lotId))
        .Where(lot => lot is not null);

      var row = new ProductionOrderProjectConsolidatedMaterialsOverviewRow(materialTypedId.Id, materialTypedId.DomainTypeName)
        .SetMaterial(material)
        .SetMaterialConstraint(Entity.ProductionOrderConsolidatedMaterialConstraints.Find(materialTypedId.Id, false));
      row.AllocatedQuantity = visualAllocatedQuantity;
      row.AvailableQuantity = convertUnit.ConvertValueFromBaseToUnitSystem(lots.Sum(lot => lot.AvailableQuantity ?? 0));
      rows.Add(row);
    }

    return FunctionResponse.Ok(rows);
  }

  /// <summary>
  /// Get lot IDs that are part of consolidating the <paramref name="materialTypedId"/>
  /// This could be a lot or a production order (we call this consolidated material production order, e.g. a preform)
  /// </summary>
  private static List<int> GetLotIdsForMaterialTypedId(NorrorelTypedId materialTypedId, ProductionOrderProjectSharedState sharedState, ProcisionMaterial projectMaterial) {
    // A production order id collects lots recursively through its sub-orders. A plain material
    // takes its lots from a single participating main production order.
    if (materialTypedId.IsProductionOrder()) {
      // directly from all data involved
      return GetLotIdsForProductionOrder(materialTypedId, sharedState.ProductionOrdersRelatedData);
    }
    else {
      // we take the participating main production order with the lowest number
      var firstProductionOrderId = projectMaterial.ParticipatingMainProductionOrderIds.Any()
        ? projectMaterial.ParticipatingMainProductionOrderIds.First()
        : projectMaterial.ParticipatingMainProductionOrderIdByIncludeId.Any()
          ? projectMaterial.ParticipatingMainProductionOrderIdByIncludeId.First().Key
          : -1;
      // -1 marks that no participating production order exists, and then the result is an empty
      // list.
      if (firstProductionOrderId != -1) {
        var productionOrder = sharedState.ProductionOrdersById[firstProductionOrderId];
        return GetLotIdsForMaterial(sharedState.ProductionOrdersRelatedData, productionOrder, materialTypedId);
      }
      else {
        return new List<int>();
      }
    }
  }

  /// <summary>
  /// The outer lookup is asserted non-null, so the parent order must be present in
  /// LotIdsByLinkedMaterialTypedIdByProductionOrderId. The inner lookup may return null when the
  /// material has no linked lots.
  /// </summary>
  private static List<int> GetLotIdsForMaterial(ProductionOrdersRelatedData productionOrdersRelatedData, ProductionOrder parentProductionOrder, NorrorelTypedId materialTypedId) =>
    productionOrdersRelatedData
      .LotIdsByLinkedMaterialTypedIdByProductionOrderId
      .GetValueForKey(parentProductionOrder.Id)!
      .GetValueForKey(materialTypedId);

  /// <summary>
  /// Entries keyed by a production order are expanded recursively, while lot lists are flattened
  /// and null lists count as empty. A cycle between production orders would recurse without end.
  /// </summary>
  private static List<int> GetLotIdsForProductionOrder(NorrorelTypedId materialTypedId, ProductionOrdersRelatedData productionOrdersRelatedData) =>
    productionOrdersRelatedData
      .LotIdsByLinkedMaterialTypedIdByProductionOrderId
      .GetValueForKey(materialTypedId.Id)!
      .SelectMany(it => it.Key.IsProductionOrder() ? GetLotIdsForProductionOrder(it.Key, productionOrdersRelatedData) : (it.Value ?? new List<int>()))
      .ToList();

  /// <summary>
  /// Gathers materials only when synced. It uses the project's own production orders rather than
  /// the shared state's involved main orders.
  /// </summary>
  private static Dictionary<NorrorelTypedId, ProcisionMaterial> GetMaterialsByMaterialTypedId(
      ProductionOrderProject project,
      ProductionOrderProjectSharedState sharedState,
      bool synced
  ) {
    if (synced) {
      HashSet<int> includedProductionOrdersIds = project.ProductionOrders.Select(x => x.Id).ToHashSet();
      ProcisionMaterialsHelper procisionMaterialsHelper = new(sharedState);
      return procisionMaterialsHelper.GetMaterialsByMaterialTypedId(includedProductionOrdersIds);
    }
    else {
      // in synced = false case we assume we only need to calculate the material consumption in lot terms
      // e.g. in the client, to display which lot has which consumption, without collecting any materials themselves
      // so we don't actually account the consumption for produced materials as such
      return [];
    }
  }
}
