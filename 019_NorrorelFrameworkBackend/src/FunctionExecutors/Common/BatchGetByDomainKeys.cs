/*
 * Loads objects of the executor's domain type from a JSON list of domain keys and returns those
 * that pass the Read check. Json and Int are both required: Int picks the field mode, and
 * StringList names the fields handed to the repository.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Backend.Repositories;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace Norrorel.Framework.Backend.FunctionExecutors.Common
{
    [ExecutesFunction(nameof(BatchGetByDomainKeys))]
    public class BatchGetByDomainKeys : FunctionExecutor<IDomainObject>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            RequireCondition(args.Json != null, $"{nameof(args.Json)} should not be null!");
            RequireCondition(args.Int.HasValue, $"{nameof(args.Int)} should not be null!");

            List<NorrorelDomainKey> domainKeys = args.Json.FromJson<List<NorrorelDomainKey>>();

            // An empty key list returns before any repository call and answers Ok with no payload,
            // not with an empty list.
            if (!domainKeys.Any()) return FunctionResponse.Ok();

            EntityFieldMode entityFetchMode = (EntityFieldMode)args.Int.Value;

            var fields = args.StringList;

            var repo = GetRepository(DomainType);

            List<IDomainObject> domainObjects = await repo.GetByDomainKey(domainKeys, entityFetchMode, fields.ToArray());

            // Filtering happens after the fetch, so the response may hold fewer objects than keys
            // sent.
            domainObjects = Permissions.FilterAllowedDomainObjects(domainObjects, EntityPermission.Read);

            return FunctionResponse.Ok(domainObjects);
        }
    }
}
