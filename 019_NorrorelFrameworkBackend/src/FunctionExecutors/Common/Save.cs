/*
 * Answers the Save function with an empty success response, without reading the argument or
 * calling any repository or service.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Threading.Tasks;

namespace Norrorel.Framework.Backend.FunctionExecutors.Common
{
    [ExecutesFunction(nameof(Save))]
    public class Save : FunctionExecutor<IDomainObject>
    {
        /// <summary>
        /// Executes the function.
        /// </summary>
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            await Task.FromResult(true);  //Save IS NOT IMPLMENTED
            return FunctionResponse.Ok();
        }
    }
}
