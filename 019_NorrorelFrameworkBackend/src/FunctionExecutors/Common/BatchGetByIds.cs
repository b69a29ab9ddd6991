/*
 * Fetches objects of the executor's domain type by integer ids, or all of them when no id list is
 * sent, and keeps those that pass the Read check.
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
    [ExecutesFunction(nameof(BatchGetByIds))]
    public class BatchGetByIds: FunctionExecutor<IDomainObject>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // A missing Bool counts as false; its value reaches the filter as allowPermissionNone.
            bool allowPermissionNone = args.Bool ?? false;

            var targetIds = args.IntListNonNullable;
            var repo = GetRepository(DomainType);


            // A null id list means no restriction and loads the whole list, while an empty list
            // still goes to GetByIds.
            List<IDomainObject> entities = targetIds == null 
                                                    ? await repo.GetList()
                                                    : await repo.GetByIds(targetIds);

            entities = Permissions.FilterAllowedDomainObjects(entities, EntityPermission.Read, allowPermissionNone);

            return FunctionResponse.Ok(entities);
        }
    }
}
