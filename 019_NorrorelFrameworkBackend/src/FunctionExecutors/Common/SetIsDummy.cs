/*
 * Sets the entity's IsDummy flag from the boolean argument.
 */
using System.Linq.Expressions;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Backend.Helpers;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.Backend.FunctionExecutors.Common
{
    /// <summary>
    /// This function executor sets the IsDummy flag of an entity
    /// </summary>
    [ExecutesFunction("SetIsDummy")]
    public class SetIsDummy: FunctionExecutor<IDomainObject>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // A missing boolean counts as false, so a call without a value clears the flag instead
            // of leaving it unchanged.
            bool dummy = args.Bool.GetValueOrDefault();
            Entity.IsDummy = dummy;

            // Nothing real is awaited here; it only gives the async method something to await.
            await Task.CompletedTask;

            return FunctionResponse.Ok();
        }
    }
}
