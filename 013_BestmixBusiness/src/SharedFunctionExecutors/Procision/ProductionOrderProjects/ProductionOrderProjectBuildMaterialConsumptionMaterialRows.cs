/*
 * Builds one row per material constraint of the project, on the client only, from the shared state
 * passed in with the call. Lot compositions of all participating production orders are grouped
 * first by lot and then by the material each lot is linked to. This gives, per material, the
 * consumed amount, the summed available quantity of its lots and their count. A constraint row
 * takes those figures, converted to the unit system, when its material appears in any composition,
 * plus its converted minimum and maximum; allocated quantity and lot count stay null unless
 * synced.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business;
using Bestmix.Business.Calculation;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Exceptions;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain.Blobs;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects;

[ExecutesSharedFunction("ProductionOrderProjectBuildMaterialConsumptionMaterialRows")]
public class ProductionOrderProjectBuildMaterialConsumptionMaterialRows : BestmixSharedFunctionExecutor<ProductionOrderProject> {
  public override async Task<FunctionResponse> Execute(FunctionArgument args) {
    // The shared state lives only in client memory and is not serialized, so any other context is
    // rejected before the state is used.
    Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderProjectSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
    Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderProjectBuildMaterialConsumptionMaterialRows requires ProductionOrderProjectSharedState");

    var sharedState = (ProductionOrderProjectSharedState)args.PassThroughObject;

    ProductionOrderProjectBuildMaterialConsumptionMaterialRowsArg arg = args.Json.FromJson<ProductionOrderProjectBuildMaterialConsumptionMaterialRowsArg>();
    Ensure.NotNull(arg, "SharedFunction ProductionOrderProjectBuildMaterialConsumptionMaterialRows requires ProductionOrderProjectBuildMaterialConsumptionMaterialRowsArg");
    bool synced = arg.Synced;
    ProductionOrderProjectMaterialConsumptionMaterialRowCollection result = new();
    UnitConverterComposition convertUnit = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);

    //  Actual consumption results
    var productionOrderConsumptionResults = CalculateMaterialConsumption(productionOrders: sharedState.ProductionOrderProjectRelatedData.ParticiptatingProductionOrderIds.Select(id =>
    sharedState.ProductionOrdersById.GetValueForKey(id)).ToList(), sharedState.LotsById);

    foreach (MaterialConstraint productionOrderMaterialConstraint in base.Entity.ProductionOrderMaterialConstraints) {
      NorrorelTypedId productionOrderMaterialTypedId = productionOrderMaterialConstraint.MaterialTypedId;
      // Production order Material row
      var row = new ProductionOrderProjectProductionOrderMaterialRow(productionOrderMaterialTypedId.Id, productionOrderMaterialTypedId.DomainTypeName);


      // A material whose lots appear in no participating composition gets no quantities, only its
      // limits.
      if (productionOrderConsumptionResults.TryGetValue(productionOrderMaterialTypedId, out var optimizationResult)) {
        row.AvailableQuantity = convertUnit.ConvertValueFromBaseToUnitSystem(optimizationResult.AvailableQuantity);
        // Available quantity is filled whether or not synced; allocated amount and lot count are
        // computed in both cases but are left null when not synced.
        row.AllocatedQuantity = synced == false ? null : convertUnit.ConvertValueFromBaseToUnitSystem(optimizationResult.Amount);
        row.NumberOfLots = synced == false ? (int?)null : optimizationResult.NumberOfLots;
      }
      row.VisualMinimum = convertUnit.ConvertValueFromBaseToUnitSystem(productionOrderMaterialConstraint?.Minimum);
      row.VisualMaximum = convertUnit.ConvertValueFromBaseToUnitSystem(productionOrderMaterialConstraint?.Maximum);

      result.Add(row);
    }

    return FunctionResponse.Ok().WithJsonObject(result);
  }

  /// <summary>
  /// The first grouping collects composition values per lot id; the second groups those lot groups
  /// by each lot's linked material typed id, so several lots of one material end up in a single
  /// entry keyed by that material.
  /// </summary>
  private static Dictionary<NorrorelTypedId, ProductionOrderMaterialOptimizationResult> CalculateMaterialConsumption(
      List<ProductionOrder> productionOrders,
      Dictionary<int, Lot> allLotsById
  ) => productionOrders
      .SelectMany(po => po.ProductionOrderLotComposition)
      .GroupBy(lot => lot.Id)
      .ToList()
      .GroupBy(lotGroup => allLotsById.GetValueForKey(lotGroup.Key).LinkedMaterialTypedId)
      .ToDictionary(
        group => group.Key,
        group => ConvertMaterialGroupToMaterialResult(group, allLotsById)
      );

  private static ProductionOrderMaterialOptimizationResult ConvertMaterialGroupToMaterialResult(
      IGrouping<NorrorelTypedId, IGrouping<int, Bestmix.Domain.Blobs.CompositionValue>> materialGroup,
      Dictionary<int, Lot> allLotsById
  ) {
    var result = new ProductionOrderMaterialOptimizationResult(materialGroup.Key.Id, materialGroup.Key.DomainTypeName);
    // Example: lots 1 and 2 are both linked to material M, lot 1 has values 2 and 3, and lot 2 has
    // 4 and null; the amount is 9, because missing amounts count as 0.
    result.Amount = materialGroup.Sum(lotGroup => lotGroup.Sum(cv => cv.AmountAbsolute ?? 0));

    // Each lot group holds a distinct lot id, so every lot adds its available quantity once and
    // NumberOfLots counts distinct lots; in the example above that count is 2.
    foreach (Lot lot in materialGroup.Select(lotGroup => allLotsById.GetValueForKey(lotGroup.Key))) {
      result.AvailableQuantity += lot.AvailableQuantity ?? 0;
      result.NumberOfLots++;
    }

    return result;
  }
}
