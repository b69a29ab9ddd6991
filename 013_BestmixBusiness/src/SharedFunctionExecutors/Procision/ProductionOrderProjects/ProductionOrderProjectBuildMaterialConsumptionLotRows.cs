/*
 * Builds one row per lot constraint of the project, on the client only, from the shared state
 * passed in with the call. The lot compositions of all participating production orders are first
 * grouped by lot id into one result per lot. Each constraint's row then takes its lot, the read
 * permission, that lot's result if the lot appears in any composition, and its converted minimum
 * and maximum. Amounts are summed only in the synced case; otherwise a lot result carries price
 * and packaging size but no amount.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain.Blobs;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects;

[ExecutesSharedFunction("ProductionOrderProjectBuildMaterialConsumptionLotRows")]
public class ProductionOrderProjectBuildMaterialConsumptionLotRows : BestmixSharedFunctionExecutor<ProductionOrderProject> {
  public override async Task<FunctionResponse> Execute(FunctionArgument args) {
    // The shared state is an in-memory object that is not serialized, so a call from any other
    // context is rejected here before the state is read.
    Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderProjectSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
    Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderProjectBuildMaterialConsumptionLotRows requires ProductionOrderProjectSharedState");

    ProductionOrderProjectSharedState sharedState = (ProductionOrderProjectSharedState)args.PassThroughObject;

    ProductionOrderProjectBuildMaterialConsumptionLotRowsArg arg = args.Json.FromJson<ProductionOrderProjectBuildMaterialConsumptionLotRowsArg>();
    // The argument is required because its synced flag decides whether lot amounts are computed.
    Ensure.NotNull(arg, "SharedFunction ProductionOrderProjectBuildMaterialConsumptionLotRows requires ProductionOrderProjectBuildMaterialConsumptionLotRowsArg");
    bool synced = arg.Synced;

    var result = new ProductionOrderProjectMaterialConsumptionLotRowCollection();

    UnitConverterComposition convertUnit = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);

    // Participating production order ids are resolved through the shared state, and the resulting
    // orders feed one grouped consumption map for the whole project.
    var lotConsumptionsById = CalculateLotConsumption(productionOrders: sharedState.ProductionOrderProjectRelatedData.ParticiptatingProductionOrderIds.Select(id =>
      sharedState.ProductionOrdersById.GetValueForKey(id)).ToList(), synced: synced, allLotsById: sharedState.LotsById, lotVisualPriceOnProductByLotId: sharedState.LotVisualPriceOnProductByLotId);

    foreach (MaterialConstraint productionOrderLotConstraint in base.Entity.ProductionOrderLotConstraints) {
      NorrorelTypedId lotTypedId = productionOrderLotConstraint.MaterialTypedId;
      Lot lot = sharedState.LotsById.GetValueForKey(lotTypedId.Id);
      bool hasAccess = Permissions.HasDataPermission(lot, Norrorel.Framework.Enums.EntityPermission.Read, false);
      // Production order Lot row
      var row = new ProductionOrderProjectProductionOrderLotRow(lotTypedId.Id).SetLot(lot, hasReadPermission: hasAccess);
      // A lot that appears in no participating order's composition gets no optimization result, so
      // its row holds only lot data and limits; the amount is converted from base units here, not
      // in the calculation.
      if (lotConsumptionsById.TryGetValue(lotTypedId.Id, out ProductionOrderLotOptimizationResult? optimizationResult))
        row.SetOptimizationResult(lot, optimizationResult, convertUnit.ConvertValueFromBaseToUnitSystem(optimizationResult.Amount));
      row.VisualMinimum = convertUnit.ConvertValueFromBaseToUnitSystem(productionOrderLotConstraint?.Minimum);
      row.VisualMaximum = convertUnit.ConvertValueFromBaseToUnitSystem(productionOrderLotConstraint?.Maximum);

      result.Add(row);
    }

    return FunctionResponse.Ok(result);
  }

  /// <summary>
  /// Composition values of all orders are flattened and grouped by lot id, so a lot used by several
  /// orders yields a single entry; for example, values for lot 7 in two orders become one entry for
  /// lot 7.
  /// </summary>
  private static Dictionary<int, ProductionOrderLotOptimizationResult> CalculateLotConsumption(
      List<ProductionOrder> productionOrders,
      bool synced,
      Dictionary<int, Lot> allLotsById,
      Dictionary<int, double?> lotVisualPriceOnProductByLotId
  ) => productionOrders
      .SelectMany(po => po.ProductionOrderLotComposition)
      .GroupBy(lot => lot.Id)
      .ToDictionary(
        group => group.Key,
        group => ConvertLotGroupToLotResult(group, synced, allLotsById, lotVisualPriceOnProductByLotId));

  private static ProductionOrderLotOptimizationResult ConvertLotGroupToLotResult(
      IGrouping<int, Bestmix.Domain.Blobs.CompositionValue> lotGroup,
      bool synced,
      Dictionary<int, Lot> allLotsById,
      Dictionary<int, double?> lotVisualPriceOnProductByLotId
  ) {
    // When not synced the amount stays null instead of 0; in the synced sum a missing absolute
    // amount counts as 0, so 3 and null give 3.
    var resultItem = new ProductionOrderLotOptimizationResult(lotGroup.Key) {
      Amount = synced ? lotGroup.Sum(cv => cv.AmountAbsolute ?? 0) : default(double?)
    };

    var lot = allLotsById.GetValueForKey(lotGroup.Key);
    resultItem.VisualPriceOnProduct = lotVisualPriceOnProductByLotId.GetValueForKey(lot.Id);
    resultItem.AveragePackagingSize = lot.AveragePackagingWeight;

    return resultItem;
  }
}
