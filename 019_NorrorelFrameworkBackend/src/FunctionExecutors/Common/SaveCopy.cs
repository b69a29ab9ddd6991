/*
 * Passes the source id from the Int argument, the current Entity and optional copy settings from
 * the Json argument to CopyService.SaveCopy, then answers with an empty success response.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Backend.Helpers;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using System.Threading.Tasks;

namespace Norrorel.Framework.Backend.FunctionExecutors.Common
{

    [ExecutesFunction(nameof(SaveCopy))]
    public class SaveCopy : FunctionExecutor<IDomainObject>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // Reading Value requires the Int argument to be present, so a source id must be
            // supplied.
            var sourceEntityId = args.Int.Value;
            // Without Json, null copy settings are passed on.
            var copyArgument = args?.Json?.FromJson<GenericCopyArgument>();
            var copyHelper = new CopyService(BackendServices);
            await copyHelper.SaveCopy(sourceEntityId, Entity, copyArgument?.CopyArgument, true);
            return FunctionResponse.Ok();
        }
    }
}
