/*
 * Bundles what a shared function executor is initialised with: the ability to run shared, typed
 * API and queued functions, plus the list object cache, context, security manager and domain
 * object cache.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Queue;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.Security;

namespace Norrorel.Framework.SharedFunctions;

public interface ISharedBusinessServices :
    ICanExecuteSharedFunction,
    ICanExecuteTypedApiFunction,
    ICanExecuteQueuedFunction

{
    IListObjectCache ListObjectCache { get; }

    INorrorelContext Context { get; }

    Func<INorrorelScriptExecutor> CreateScriptExecutor { get; set; }

    ISharedDomainObjectCache DomainObjectCache { get; set; }

    ISecurityManager SecurityManager { get; }
}
