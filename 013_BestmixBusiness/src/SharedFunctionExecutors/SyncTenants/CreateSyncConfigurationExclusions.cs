/*
 * Turns the field-selection rows edited by the user into the sync configuration's exclusions. The
 * old exclusions are replaced completely.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Helpers.SyncTenants;
using Bestmix.Domain.Blobs.SyncTenants;
using Bestmix.Domain.DomainObjects.SyncTenants;
using Bestmix.Domain.Dtos.SyncTenants;

namespace Bestmix.Business.SharedFunctionExecutors.SyncTenants;

[ExecutesSharedFunction(nameof(CreateSyncConfigurationExclusions))]
public class CreateSyncConfigurationExclusions : BestmixSharedFunctionExecutor<SyncConfiguration>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.NotNull(args.PassThroughObject, "The sync configuration rows cannot be null");

        // The pass-through object must be a List<SyncConfigurationFieldSelectionRow>; any other
        // type makes this cast throw.
        var exclusions = SyncConfigurationExclusionsMapper.CreateExclusionsFromSelectionRows((List<SyncConfigurationFieldSelectionRow>)args.PassThroughObject);

        Entity.Exclusions.ReplaceAll(exclusions);

        return FunctionResponse.Ok();
    }
}
