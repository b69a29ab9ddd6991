/*
 * Answers the GetDomainObjectsCount function with the number of stored objects, as counted by the
 * repository of the current entity's mapped domain type; the argument is not read.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Threading.Tasks;

namespace Norrorel.Framework.Backend.FunctionExecutors.Common
{
    [ExecutesFunction(nameof(GetDomainObjectsCount))]
    public class GetDomainObjectsCount : FunctionExecutor<IDomainObject>
    {
        /// <summary>
        /// Executes the function.
        /// </summary>
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // The repository is picked from Entity's mapped type, not from DomainType.
            var count = await GetRepository(Entity.GetMappedDomainType()).GetCount();
            return FunctionResponse.Ok(count);
        }
    }
}
