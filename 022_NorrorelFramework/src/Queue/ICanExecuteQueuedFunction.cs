/*
 * Queues an API function call for an entity and working copy, and returns a Guid.
 */
using System;
using System.Threading.Tasks;

namespace Norrorel.Framework.Queue;
public interface ICanExecuteQueuedFunction
{
    Task<Guid> ExecuteQueuedFunction(NorrorelEnums.NorrorelDomainType domainType, int entityId, int workingCopyId, NorrorelEnums.NorrorelApiFunction apiFunction, Core.FunctionArgument functionArgument);
    /// <summary>
    /// This overload also takes a jobId Guid supplied by the caller.
    /// </summary>
    Task<Guid> ExecuteQueuedFunction(Guid jobId, NorrorelEnums.NorrorelDomainType domainType, int entityId, int workingCopyId, NorrorelEnums.NorrorelApiFunction apiFunction, Core.FunctionArgument functionArgument);
}
