/*
 * Refreshes the displayed values of a multiblend recipe: the batch weight through
 * BatchWeightHelper first, then every parameter value through a helper built by
 * ParameterValueHelperFactory.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers;
using Bestmix.Domain.DomainObjects.Multiblend;
using System.Threading.Tasks;
using static Norrorel.Framework.Extensions.EnumerableExtensions;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(RecipeMultiblendVisualizeMinimumData))]
public class RecipeMultiblendVisualizeMinimumData : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
  public override async Task<FunctionResponse> Execute(FunctionArgument args)
  {
    await new BatchWeightHelper(BusinessServices).VisualizeBatchWeight(Entity);

    var parameterValueHelper = await ParameterValueHelperFactory.Create(BusinessServices);
    // ForEach, from the statically imported EnumerableExtensions, calls
    // CalculateAndSetVisualValues once per parameter value.
    Entity.ParameterValues.ForEach(parameterValueHelper.CalculateAndSetVisualValues);
    
    return FunctionResponse.Ok();
  }
}
