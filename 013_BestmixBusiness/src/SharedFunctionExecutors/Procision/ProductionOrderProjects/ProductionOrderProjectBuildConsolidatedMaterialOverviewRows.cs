using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Framework;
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
#pragma warning disable 0618
    // This SharedFunction works for the client context and the server context.
    // For the client we have the flag Synced to have a light weight evaluation of the visuals for changing load plan on click events
    // When invoked to preview for copy/new we simple use sharedState of the project, which is fully loaded.
    // The CalculationMultiblendPack ensures that in the generation/update case, there is no connection to the draftset of
    // the project, but a copy is used.
    // So we basically have to do the total update always anyway on a generation/update, so this way we JUST do the totally expensive minimization.
    // Otherwise, we have the light weight algorithm for when switching the load-plan
    FunctionResponse response = Check.PreCondition(BusinessServices.Context is null, "SharedFunction ProductionOrderProjectMaterialTableUpdate needs a BusinessServices.Context");

    // A missing argument leaves synced null. The early return is taken only when synced is null
    // and the context is not a client context, and then the response from the precondition check
    // is returned.
    bool? synced = args.Json?.FromJson<ProductionOrderProjectBuildConsolidatedMaterialOverviewRowsArg>()?.Synced;
    if (synced is null && BusinessServices.Context is not INorrorelClientContext context)
      return response;

    Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderProjectBuildConsolidatedMaterialOverviewRows requires ProductionOrderProjectSharedState");
    ProductionOrderProjectSharedState sharedState = (ProductionOrderProjectSharedState)args.PassThroughObject;
    var rows = new ProductionOrderProjectConsolidatedMaterialsOverviewRowCollection();
    UnitConverterComposition convertUnit = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
    // With synced null or false on a client the dictionary stays empty; on the server it is always
    // filled, since the server branch below needs the project material.
    var materials = synced is null or false && BusinessServices.Context is not INorrorelServerContext
      ? new Dictionary<NorrorelTypedId, ProcisionMaterial>()
      : new ProcisionMaterialsHelper(sharedState).GetMaterialsByMaterialTypedId(sharedState.ProductionOrdersRelatedData.AllInvolvedMainProductionOrderIds);

    foreach (RequiresMaterial requiresMaterial in base.Entity.RequiresMaterials) {
      NorrorelTypedId requiredDomainOrProductionOrderTypedId = requiresMaterial.ProductionOrderTypedId;

      // Required from production order
      if (sharedState.ProductionOrdersRelatedData.MaterialTreeByMainProductionOrderId.TryGetValue(requiredDomainOrProductionOrderTypedId.Id, out MaterialTree parentProductionOrderMaterialTree)) {
        var productionOrder = sharedState.ProductionOrdersById[requiredDomainOrProductionOrderTypedId.Id];
        Dictionary<int, ProductionOrderMaterialNodeData> productionOrderDataByNodeId = sharedState.ProductionOrdersRelatedData.ProductionOrderDataByNodeIdByMainProductionOrderId[productionOrder.Id];
        foreach (NorrorelTypedId materialTypedId in requiresMaterial.MaterialTypedIds) {
          var row = new ProductionOrderProjectConsolidatedMaterialsOverviewRow(productionOrder, materialTypedId);
          // The node values of every tree node carrying the material's typed id are summed, with
          // missing values taken as 0. For example, nodes holding 2, null and 5 give 7.
          var visualAllocatedQuantity = parentProductionOrderMaterialTree.GetNodeIdsForTypedId(materialTypedId).Sum(nodeId => productionOrderDataByNodeId[nodeId].VisualAllocatedQuantity ?? 0);
          row.AllocatedQuantity = visualAllocatedQuantity;
          row.VisualMinimum = convertUnit.ConvertValueFromBaseToUnitSystem(requiresMaterial.Minimum);
          row.VisualMaximum = convertUnit.ConvertValueFromBaseToUnitSystem(requiresMaterial.Maximum);
          // VisualPriceOnProduct is whatever the row constructor set; it is converted in place, so
          // it must be set before this line.
          row.VisualPriceOnProduct = convertUnit.ConvertValueFromBaseToUnitSystem(row.VisualPriceOnProduct);
          rows.Add(row);
        }
      }
      else {
        // The trees and lots needed here are only loaded on the server. On a client the whole call
        // ends at this point, including rows already collected.
        if (BusinessServices.Context is not INorrorelServerContext serverContext)
          return response.WithString("Consolidating complex productions only works on server, since all trees and all lots etc are loaded on the server.");

        var projectMaterial = materials.GetValueForKey(requiredDomainOrProductionOrderTypedId);

        List<int> involvedLots = GetLotIdsForMaterialTypedId(requiredDomainOrProductionOrderTypedId, sharedState, projectMaterial);

        // With no involved lots an empty row is still emitted, so the required minimum and maximum
        // stay visible with an allocated quantity of 0.
        if (involvedLots.Any() is false) {
          var emptyRow = new ProductionOrderProjectConsolidatedMaterialsOverviewRow(-1, requiredDomainOrProductionOrderTypedId, visualAllocatedQuantity: 0, visualMinimum: convertUnit.ConvertValueFromBaseToUnitSystem(requiresMaterial.Minimum), visualMaximum: convertUnit.ConvertValueFromBaseToUnitSystem(requiresMaterial.Maximum), visualPriceOnProduct: null);
          rows.Add(emptyRow);
          continue;
        }

        // The price is the average visual price on product of the involved lots that have one.
        double? price = involvedLots.Select(lotId => sharedState.LotVisualPriceOnProductByLotId.GetValueForKey(lotId)).Average();
        // Here the number of involved lots is used as allocated quantity, minimum and maximum
        // alike, and none of these are unit-converted; the lot prices are visual already.
        var row = new ProductionOrderProjectConsolidatedMaterialsOverviewRow(-1, requiredDomainOrProductionOrderTypedId, visualAllocatedQuantity: involvedLots.Count, visualMinimum: involvedLots.Count, visualMaximum: involvedLots.Count, visualPriceOnProduct: price);
        rows.Add(row);
      }
    }

    return response.WithJsonObject(rows);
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
  /// LotIdsByLinkedMaterialTypedIdByProductionOrderId. When the material has no linked lots the
  /// result is an empty list.
  /// </summary>
  private static List<int> GetLotIdsForMaterial(ProductionOrdersRelatedData productionOrdersRelatedData, ProductionOrder parentProductionOrder, NorrorelTypedId materialTypedId) =>
    productionOrdersRelatedData
      .LotIdsByLinkedMaterialTypedIdByProductionOrderId
      .GetValueForKey(parentProductionOrder.Id)!
      .GetValueForKey(materialTypedId) ?? new List<int>();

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
