/*
 * Copies a description and an extended description from a JSON argument onto an entity that holds
 * multi-language descriptions, refusing to run without an argument.
 */
using System.Linq.Expressions;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Backend.Helpers;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.Backend.FunctionExecutors.Common
{
    /// <summary>
    /// This function executor sets the Descriptions of an entity
    /// </summary>
    [ExecutesFunction("SetDescriptions")]
    public class SetDescriptions : FunctionExecutor<IHasMultiLanguageDescriptions>
    {
        public override Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // When args is null the whole chain yields null, so the check below rejects it before
            // Entity is touched.
            SetDescriptionsArg data = args?.Json.FromJson<SetDescriptionsArg>();
            RequireCondition(data != null, "You should provide SetDescriptions argument.");

            // Both values are assigned as received, so a null in the argument overwrites whatever
            // the entity held.
            Entity.Description = data.Description;
            Entity.ExtendedDescription = data.ExtendedDescription;

            return FunctionResponse.OkTask();
        }
    }
}
