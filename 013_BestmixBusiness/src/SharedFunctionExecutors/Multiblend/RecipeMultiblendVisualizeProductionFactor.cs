/*
 * Shows ProductionFactor as a percentage rounded to 8 decimals, for example 0.123456789 becomes
 * 12.3456789.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Multiblend;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(RecipeMultiblendVisualizeProductionFactor))]
public sealed class RecipeMultiblendVisualizeProductionFactor : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
  public override Task<FunctionResponse> Execute(FunctionArgument args)
  {
    // Math.Round without a mode rounds midpoints to the nearest even digit.
    Entity.VisualProductionFactor = System.Math.Round(Entity.ProductionFactor * 100, 8);

    return FunctionResponse.OkTask();
  }
}
