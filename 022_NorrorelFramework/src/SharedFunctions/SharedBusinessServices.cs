/*
 * Gathers the services a shared function needs and forwards calls to the right executor. Shared
 * functions go through the executor factory, with this object passed in as the services. API
 * functions and typed functions go to the typed API executor, and queued functions go to the
 * queued executor. The context, caches and security manager are held for executors to read.
 * Because the factory receives this same instance, a shared function that runs another shared
 * function comes back through this object.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Queue;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.Security;
using Norrorel.Framework.Tracking;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.SharedFunctions
{
    public class SharedBusinessServices : ISharedBusinessServices
    {
        private readonly ISharedFunctionExecutorFactory _sharedFunctionExecutorFactory;
        private readonly ICanExecuteTypedApiFunction _canExecuteApiFunction;
        private readonly ICanExecuteQueuedFunction _canExecuteQueuedFunction;

        public SharedBusinessServices(ISharedFunctionExecutorFactory sharedFunctionExecutorFactory, ICanExecuteTypedApiFunction canExecuteApiFunction, IListObjectCache listObjectCache, INorrorelContext context, ISharedDomainObjectCache cache, ISecurityManager securityManager, ICanExecuteQueuedFunction canExecuteQueuedFunction)
        {
            _sharedFunctionExecutorFactory = sharedFunctionExecutorFactory;
            _canExecuteApiFunction = canExecuteApiFunction;
            _canExecuteQueuedFunction = canExecuteQueuedFunction;
            ListObjectCache = listObjectCache;
            Context = context;
            DomainObjectCache = cache;
            SecurityManager = securityManager;
        }

        public IListObjectCache ListObjectCache { get; }

        public INorrorelContext Context { get; }

        public ISecurityManager SecurityManager { get; }

        /// <summary>
        /// Not set by the constructor, so it stays null until a caller assigns it.
        /// </summary>
        public Func<INorrorelScriptExecutor> CreateScriptExecutor { get; set; }

        /// <summary>
        /// Unlike the other services, this one has a setter, so the cache can be replaced after
        /// construction.
        /// </summary>
        public ISharedDomainObjectCache DomainObjectCache { get; set; }

        public async Task<FunctionResponse> ExecuteSharedFunction<T>(NorrorelSharedFunction sharedFunction, T domainObject, FunctionArgument? arg = null)
        {
            // The timer label is built through a lambda, and nameof(T) puts the literal "T" in it.
            // The tracker request name uses typeof(T).Name, such as "<Customer>".
            using (var sw = new StopWatchTimer(() => $"{nameof(SharedBusinessServices)}.{nameof(ExecuteSharedFunction)}<{nameof(T)}>({sharedFunction.Name})", NorrorelTrackCategory.Timing, new NorrorelTrackProperties { { "SharedFunction", sharedFunction.Name } }))
            using (NorrorelTracker.StartRequest($"{nameof(SharedBusinessServices)}.{nameof(ExecuteSharedFunction)}<{typeof(T).Name}>({sharedFunction.Name})"))
            {
                // Both using blocks stay open until the awaited Execute completes, so the timing
                // and the request cover the whole run, including any nested calls made back
                // through this object.
                var executor = _sharedFunctionExecutorFactory.GetSharedFunctionExecutor(sharedFunction, this);
                executor.Entity = domainObject;

                return await executor.Execute(arg);
            }
        }

        public Task<FunctionResponse> ExecuteFunction(NorrorelApiFunction apiFunction, IDomainObject domainObject, FunctionArgument? functionArgument = null, IProgressNotificationHandler progressHandler = null)
        {
            return _canExecuteApiFunction.ExecuteFunction(apiFunction, domainObject, functionArgument, progressHandler);
        }

        /// <summary>
        /// Returns the Guid that the queued executor reports for the queued job.
        /// </summary>
        public Task<Guid> ExecuteQueuedFunction(NorrorelDomainType domainType, int entityId, int workingCopyId, NorrorelApiFunction apiFunction, FunctionArgument functionArgument)
        {
            return _canExecuteQueuedFunction.ExecuteQueuedFunction(domainType, entityId, workingCopyId, apiFunction, functionArgument);
        }

        /// <summary>
        /// Same as the overload above, except the caller supplies the job id.
        /// </summary>
        public Task<Guid> ExecuteQueuedFunction(Guid jobId, NorrorelDomainType domainType, int entityId, int workingCopyId, NorrorelApiFunction apiFunction, FunctionArgument functionArgument)
        {
            return _canExecuteQueuedFunction.ExecuteQueuedFunction(jobId, domainType, entityId, workingCopyId, apiFunction, functionArgument);
        }

        public Task ExecuteTypedFunction<TArgs>(NorrorelApiFunction apiFunction, IDomainObject domainObject, TArgs functionArgument)
        {
            return _canExecuteApiFunction.ExecuteTypedFunction(apiFunction, domainObject, functionArgument);
        }

        public Task<TResult> ExecuteTypedFunction<TArgs, TResult>(NorrorelApiFunction apiFunction, IDomainObject domainObject, TArgs functionArgument)
        {
            return _canExecuteApiFunction.ExecuteTypedFunction<TArgs, TResult>(apiFunction, domainObject, functionArgument);
        }
    }
}
