// Execute of ProductionOrderProjectBuildConsolidatedMaterialOverviewRows as the first commit has it, kept here unchanged: built
// on members that exist nowhere in the tree (AssortmentsById, CalculateBasisDockPrice, Calculation* row members ...). The executor
// in ProductionOrderProjectBuildConsolidatedMaterialOverviewRows.cs builds. This file is left out of the build.
using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Framework;
using Bestmix.Business.Helpers.CalculationVisualPriceFunctions;
using Bestmix.Business.Helpers.DomainUsageInAssortments;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.Dtos.Procision.ProcisionValuation;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects;

public class ProductionOrderProjectBuildConsolidatedMaterialOverviewRows : BestmixSharedFunctionExecutor<ProductionOrderProject>
{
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

    // A null Entity also leaves synced null. The early return is taken only when synced is null
    // and the context is not a client context, and then the response from the precondition check
    // is returned.
    bool? synced = Entity?.Synced;
    if (synced is null && BusinessServices.Context is not INorrorelClientContext context)
      return response;

    Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderProjectBuildConsolidatedMaterialOverviewRows requires ProductionOrderProjectSharedState");
    ProductionOrderProjectSharedState sharedState = (ProductionOrderProjectSharedState)args.PassThroughObject;
    var rows = new ProductionOrderProjectConsolidatedMaterialsOverviewRowCollection();
    UnitConverterComposition convertUnit = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
    // With synced null or false the dictionary stays empty, so the server branch below finds no
    // project material for any key.
    var materials = synced is null or false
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
          // Before the project reaches ProductionOrdersValued, a draft value stored for the
          // material's typed id wins. Otherwise, or when no draft value exists, the node values of
          // every tree node carrying that typed id are summed, with missing values taken as 0. For
          // example, nodes holding 2, null and 5 give 7.
          var visualAllocatedQuantity = (double?)(base.Entity.StateIndex < ProductionOrderProjectState.ProductionOrdersValued ? base.Entity.DraftSettings.VisualAllocatedQuantityByLotTypedId?.TryGetValue(materialTypedId) : null) ?? parentProductionOrderMaterialTree.GetNodeIdsForTypedId(materialTypedId).Sum(nodeId => productionOrderDataByNodeId[nodeId].VisualAllocatedQuantity ?? 0);
          row.VisualAllocatedQuantity = visualAllocatedQuantity;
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
        if (BusinessServices.Context is not IServerContext serverContext)
          return response.WithJson("Consolidating complex productions only works on server, since all trees and all lots etc are loaded on the server.");

        var projectMaterial = materials.GetValueForKey(requiredDomainOrProductionOrderTypedId);

        List<int> involvedLots = GetLotIdsForMaterialTypedId(requiredDomainOrProductionOrderTypedId, sharedState, projectMaterial);

        // With no involved lots an empty row is still emitted, so the required minimum and maximum
        // stay visible with an allocated quantity of 0.
        if (involvedLots.Any() is false) {
          var emptyRow = new ProductionOrderProjectConsolidatedMaterialsOverviewRow(-1, requiredDomainOrProductionOrderTypedId, visualAllocatedQuantity: 0, visualMinimum: convertUnit.ConvertValueFromBaseToUnitSystem(requiresMaterial.Minimum), visualMaximum: convertUnit.ConvertValueFromBaseToUnitSystem(requiresMaterial.Maximum), visualPriceOnProduct: null);
          rows.Add(emptyRow);
          continue;
        }

        // An explicit assortment id is looked up first among the loaded assortments, then among
        // the paper assortments. Without an id, the first paper assortment is used, or null if
        // there is none.
        Assortment targetAssortment = requiresMaterial.AssortmentId.HasValue
          ? (sharedState.AssortmentsById.GetValueForKey(requiresMaterial.AssortmentId.Value) ?? sharedState.ProductionOrderProjectRelatedData.RelevantPaperAssortmentForMaterials.GetValueForKey(requiresMaterial.AssortmentId.Value))
          : sharedState.ProductionOrderProjectRelatedData.RelevantPaperAssortmentForMaterials.Values.FirstOrDefault();
        PropertyValueAtDateComposition targetAssortmentPropertyValue = sharedState.ProductionOrderProjectRelatedData.RelevantPropertyValueAtDateForAssortment.GetValueForKey(requiresMaterial.AssortmentId);

        CalculationWarningReporter calculationWarningReporter = new CalculationWarningReporter(BusinessServices, CalculationType.VisualMultiblendCalculation, (calculationTask, message) => SendMessage(serverContext, calculationTask, message));
        var priceFunctions = new VisualPriceFunctions(serverContext);

        decimal price = priceFunctions.CalculateBasisDockPrice(materialTypedId: requiredDomainOrProductionOrderTypedId, calculationWarningReporter.WarningAdder, null, targetAssortment, targetAssortmentPropertyValue, sharedState.LotsById).VisualPrice;
        // Here NumberOfLots is used as allocated quantity, minimum and maximum alike, and none of
        // these are unit-converted; only the price is.
        var row = new ProductionOrderProjectConsolidatedMaterialsOverviewRow(-1, requiredDomainOrProductionOrderTypedId, visualAllocatedQuantity: (double)projectMaterial.NumberOfLots, visualMinimum: projectMaterial.NumberOfLots, visualMaximum: projectMaterial.NumberOfLots, visualPriceOnProduct: convertUnit.ConvertValueFromBaseToUnitSystem(price));
        rows.Add(row);
      }
    }

    return response.WithJsonObject(rows);
  }
}
