/*
 * Sets a foreign key on a serving entity. The argument's integer is the key value and its string
 * is the name of the id property to set. The base class SetBlobForeignKey does the write.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.SharedFunctionExecutors.Serving;

[ExecutesSharedFunction("SetServingsBlobForeignKey")]
public class SetServingsBlobForeignKey : BestmixSharedFunctionExecutor<Domain.DomainObjects.Serving>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var foreignKeyId = args.Int;
        var entityIdName = args.String;
        // A missing property name fails here, before anything on the entity changes.
        RequireCondition(entityIdName != null, "Foreign key property cannot be null");

        await SetBlobForeignKey(Entity, entityIdName, foreignKeyId);

        return FunctionResponse.Ok();
    }
}
