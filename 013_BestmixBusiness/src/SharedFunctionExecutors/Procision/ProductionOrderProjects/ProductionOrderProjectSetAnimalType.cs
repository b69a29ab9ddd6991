/*
 * Sets the project's AnimalTypeId to the integer argument; Execute awaits an already completed
 * task, so it runs synchronously and always returns Ok.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects;

[ExecutesSharedFunction("ProductionOrderProjectSetAnimalType")]
public class ProductionOrderProjectSetAnimalType : BestmixSharedFunctionExecutor<Domain.DomainObjects.Procision.ProductionOrderProject> {

  public override async Task<FunctionResponse> Execute(FunctionArgument args) {
    await Task.CompletedTask;
    var id = args.Int;
    Entity.AnimalTypeId = id;
    return FunctionResponse.Ok();
  }
}
