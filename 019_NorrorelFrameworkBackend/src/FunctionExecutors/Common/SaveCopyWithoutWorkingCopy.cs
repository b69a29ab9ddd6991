/*
 * Runs CopyService.SaveCopy for the source id in the Int argument, but onto an object rebuilt from
 * the entity text inside the Json argument rather than onto the current Entity, then answers with
 * an empty success response.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Backend.Helpers;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using System.Threading.Tasks;

namespace Norrorel.Framework.Backend.FunctionExecutors.Common
{

    [ExecutesFunction(nameof(SaveCopyWithoutWorkingCopy))]
    public class SaveCopyWithoutWorkingCopy : FunctionExecutor<IDomainObject>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var sourceEntityId = args.Int.Value;
            var copyArgument = args?.Json?.FromJson<CopyArgumentWithEntity>();
            var copyHelper = new CopyService(BackendServices);

            // The embedded text is parsed as Entity's runtime type, so it must describe that type;
            // copyArgument is read without a null check here.
            IDomainObject entity = copyArgument.Entity.FromJson(Entity.GetType()) as IDomainObject;

            await copyHelper.SaveCopy(sourceEntityId, entity, copyArgument?.CopyArgument, true);
            return FunctionResponse.Ok();
        }
    }
}
