/*
 * Runs the template arrangement helper on the current entity, whose parameter selection values
 * come from a template, and then returns a success response.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Business.SharedFunctionExecutors.HasTemplate;

[ExecutesSharedFunction("ArrangeParameterValuesByTemplate", false)]
public sealed class ArrangeParameterValuesByTemplate : BestmixSharedFunctionExecutor<IHasParameterSelectionValuesFromTemplate>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        ArrangeParameterValuesByTemplateHelper.ArrangeParameterValuesByTemplate(Entity);
        // No await is needed here, so the method is not async and returns the OK response task
        // directly.
        return FunctionResponse.OkTask();
    }
}
