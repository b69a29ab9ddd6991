/*
 * Returns every object of the executor's domain type that passes the Read permission check, and
 * reads no arguments. The repository's full list is loaded first, then filtered through
 * Permissions, and what remains goes back in an Ok response.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Backend.Repositories;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace Norrorel.Framework.Backend.FunctionExecutors.Common
{
    [ExecutesFunction(nameof(BatchGetAll))]
    public class BatchGetAll : FunctionExecutor<IDomainObject>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var repo = GetRepository(DomainType);

            List<IDomainObject> entities = await repo.GetList();

            entities = Permissions.FilterAllowedDomainObjects(entities, EntityPermission.Read);

            return FunctionResponse.Ok(entities);
        }
    }
}
