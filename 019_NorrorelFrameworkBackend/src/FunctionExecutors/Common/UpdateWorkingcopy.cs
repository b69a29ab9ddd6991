using System.Linq.Expressions;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Backend.Helpers;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.Backend.FunctionExecutors.Common
{
    /// <summary>
    /// This function executor just updates the status of a working copy to UPDATE.
    /// No other change is performed.
    /// </summary>
    [ExecutesFunction("UpdateWorkingCopy")]
    public class UpdateWorkingcopy : FunctionExecutor<IDomainObject>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // The method changes nothing itself. Calling it is what marks the working copy as
            // updated.
            await Task.FromResult(true);
           
            return FunctionResponse.Ok();
        }
    }
}
