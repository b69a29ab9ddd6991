/*
 * Collects, for every production order taking part in a project, the sequence ids of its nutrient
 * constraints whose HasConstraintWithoutApplyUse is true, and returns them without duplicates in a
 * ProductionOrderProjectRefreshNutrientsResult. The orders come from the shared state passed as
 * PassThroughObject, which is why the executor insists on a client context.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects;

[ExecutesSharedFunction("ProductionOrderProjectRefreshNutrients")]
public class ProductionOrderProjectRefreshNutrients : BestmixSharedFunctionExecutor<ProductionOrderProject> {
  public override Task<FunctionResponse> Execute(FunctionArgument args) {
    Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderProjectSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
    Ensure.NotNull(args.PassThroughObject, $"SharedFunction ProductionOrderProjectRefreshNutrients requires {nameof(ProductionOrderProjectSharedState)}");
    var sharedState = (ProductionOrderProjectSharedState)args.PassThroughObject;
    // Each id in ParticiptatingProductionOrderIds is resolved through ProductionOrdersById with
    // GetValueForKey before the constraints are scanned.
    return FunctionResponse.OkTask(new ProductionOrderProjectRefreshNutrientsResult(DetermineNutrientSequenceFromConstraints(sharedState.ProductionOrderProjectRelatedData.ParticiptatingProductionOrderIds
      .Select(id => sharedState.ProductionOrdersById.GetValueForKey(id)).ToList())));
  }

  private static List<int> DetermineNutrientSequenceFromConstraints(List<ProductionOrder> productionOrders) {
    // The HashSet keeps a sequence id once even when several orders have it; orders yielding {3,
    // 5} and {5, 7} give three ids. An empty order list gives an empty result.
    var result = new HashSet<int>();
    foreach (var productionOrder in productionOrders) {
      result.AddRange(productionOrder.ProductionOrderNutrientConstraints.Where(x => x.HasConstraintWithoutApplyUse).Select(x => x.SequenceId));
    }
    return result.ToList();
  }
}
