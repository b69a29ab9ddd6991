/*
 * Sets one foreign key on the configuration's settings blob, using the property name and the value
 * taken from the function argument.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.SharedFunctionExecutors.Configurations;

[ExecutesSharedFunction("SetConfigurationSettingsBlobForeignKey")]
public class SetConfigurationSettingsBlobForeignKey : BestmixSharedFunctionExecutor<Configuration>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var foreignKeyValue = args.Int;
        var foreignKeyPropertyName = args.String;

        // Only the property name is required; the integer value is passed on unchecked.
        RequireCondition(foreignKeyPropertyName is not null, "Foreign key property cannot be null");

        await SetBlobForeignKey(Entity.Settings, foreignKeyPropertyName, foreignKeyValue);

        return FunctionResponse.Ok();
    }
}
