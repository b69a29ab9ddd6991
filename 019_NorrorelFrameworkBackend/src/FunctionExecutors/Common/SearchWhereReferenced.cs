/*
 * Looks up references to one object of the current Entity's domain type through RefMapService,
 * passing the String argument on as the source type name, and returns the found reference maps in
 * a success response.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Backend.Helpers;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.Backend.FunctionExecutors.Common
{
    [ExecutesFunction(nameof(SearchWhereReferenced))]
    public class SearchWhereReferenced : FunctionExecutor<IDomainObject>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var targetEntityType = NorrorelDomainType.GetByType(Entity.GetType());
            // An Int argument overrides the target id; without it, the current Entity's own Id is
            // used.
            var targetEntityId = args.Int ?? Entity.Id;
            var sourceEntityTypeName = args.String;
            var helper = new RefMapService(BackendServices);
             var refmaps = await helper.FindAllReferences(targetEntityType, targetEntityId, sourceEntityTypeName);
             return FunctionResponse.Ok(refmaps);
        }
    }
}
