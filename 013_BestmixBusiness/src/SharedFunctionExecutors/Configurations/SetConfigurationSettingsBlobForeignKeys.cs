/*
 * Sets several foreign keys on the configuration's settings blob. Each tuple in the argument gives
 * a property name and a value.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.FunctionArguments.Configurations;

namespace Bestmix.Business.SharedFunctionExecutors.Configurations;

[ExecutesSharedFunction("SetConfigurationSettingsBlobForeignKeys")]
public class SetConfigurationSettingsBlobForeignKeys : BestmixSharedFunctionExecutor<Configuration>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var argObj = args.Json.FromJson<SetConfigurationSettingsBlobForeignKeysArg>();
        
        // Each tuple is awaited in turn, in list order; an empty list sets nothing and still
        // returns Ok.
        foreach (var foreignKeyTuple in argObj.ForeignKeys)
        {
            await SetBlobForeignKey(
                Entity.Settings, 
                foreignKeyTuple.Item1, 
                foreignKeyTuple.Item2);
        }

        return FunctionResponse.Ok();
    }
}
