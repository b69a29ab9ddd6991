/*
 * Adds the argument's list of ids to the recipe's servings collection through the shared entity-id
 * collection helper, then returns a completed Ok task.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Serving;

/// <summary>
/// Callers use the plural name AddServings, which differs from the class name.
/// </summary>
[ExecutesSharedFunction("AddServings")]
public class AddServing : BestmixSharedFunctionExecutor<Recipe>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var arg = args.IntListNonNullable;
        Helpers.EntityIdBlobCollectionHelper.AddIdsToEntityIdBlobCollection(Entity.Servings.ServingsValues, arg);

        return FunctionResponse.OkTask();
    }
}
