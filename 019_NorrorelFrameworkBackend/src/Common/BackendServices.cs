/*
 * Bundles the backend's factories, managers, caches and clients into one object, and runs API,
 * typed, shared and queued functions through it. Every Execute method follows the same path. It
 * opens a StopWatchTimer tagged with the function name and asks the matching factory for an
 * executor, handing over this object. It then sets the executor's Entity and awaits Execute inside
 * the timer's scope. Queued functions take a different route: they go to the queue service, and
 * only a job id comes back. The constructor also hands this object to the repository factory.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Backend.Factories;
using Norrorel.Framework.Backend.FunctionExecutors;
using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.Backend.ManagerInterfaces;
using Norrorel.Framework.Backend.Managers;
using Norrorel.Framework.Backend.ServerCache;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Queue;
using Norrorel.Framework.Security;
using Norrorel.Framework.Session;
using Norrorel.Framework.SharedFunctions;
using Norrorel.Framework.Tracking;
using System;
using System.Threading.Tasks;
using Norrorel.Framework.Helpers;
using Autofac;

namespace Norrorel.Framework.Backend.Common
{
    public class BackendServices : IBackendServices
    {
        /// <summary>
        /// Stores the injected services, then builds the security manager around this instance, and
        /// registers with the repository factory last. No argument is checked for null except
        /// repoFactory.
        /// </summary>
        public BackendServices(
            INorrorelServerContext serverContext,
            IEntityRepositoryFactory repoFactory,
            IEntityProcessorFactory processorFactory,
            IValidatorFacade validatorFacade,
            IImportValidatorFactory importValidatorFactory,
            IFunctionExecutorFactory apiFunctionExecutorFactory,
            ISharedFunctionExecutorFactory sharedFunctionExecutorFactory,
            INotificationApiProxy notificationApiProxy,
            ISessionManager<NorrorelSession> sessionManager,
            ISessionManager<NorrorelSsoSession> ssoManager,
            IWorkingCopyManager workingCopyManager,
            IDomainObjectServerCache domainObjectServerCache,
            IListObjectServerCache listObjectServerCache,
            ISubscriptionManagerClient subscriptionManagerClient,
            IQueueService queueService)
        {
            ServerContext = serverContext;
            RepoFactory = repoFactory;
            ProcessorFactory = processorFactory;
            ValidatorFacade = validatorFacade;
            ImportValidatorFactory = importValidatorFactory;
            ExecutorFactory = apiFunctionExecutorFactory;
            SharedFunctionExecutorFactory = sharedFunctionExecutorFactory;
            NotificationApiProxy = notificationApiProxy;
            SessionManager = sessionManager;
            SsoManager = ssoManager;
            WorkingCopyManager = workingCopyManager;
            DomainObjectServerCache = domainObjectServerCache;
            ListObjectServerCache = listObjectServerCache;
            // ServerSecurityManager receives this instance while SubscriptionManagerClient and
            // QueueService are still null, because they are assigned on the following lines.
            SecurityManager = new ServerSecurityManager(this);
            SubscriptionManagerClient = subscriptionManagerClient;
            QueueService = queueService;

            // Runs last so the factory receives an object whose properties are all assigned. A
            // null factory is skipped, and RepoFactory then stays null.
            repoFactory?.RegisterBackendServices(this);
        }

        public INorrorelServerContext ServerContext { get; }
        public IEntityRepositoryFactory RepoFactory { get; }
        public IEntityProcessorFactory ProcessorFactory { get; }
        public IValidatorFacade ValidatorFacade { get; }
        public IImportValidatorFactory ImportValidatorFactory { get; }
        public IFunctionExecutorFactory ExecutorFactory { get; }
        public ISharedFunctionExecutorFactory SharedFunctionExecutorFactory { get; }
        public INotificationApiProxy NotificationApiProxy { get; }
        public ISessionManager<NorrorelSession> SessionManager { get; }
        public ISessionManager<NorrorelSsoSession> SsoManager { get; }
        public IWorkingCopyManager WorkingCopyManager { get; }
        public ISecurityManager SecurityManager { get; }
        public IDomainObjectServerCache DomainObjectServerCache { get; }
        public IListObjectServerCache ListObjectServerCache { get; }
        public ISubscriptionManagerClient SubscriptionManagerClient { get; }
        public IQueueService QueueService { get; }

        public async Task<FunctionResponse> ExecuteFunction(NorrorelApiFunction apiFunction, DomainObjectInterfaces.IDomainObject domainObject, FunctionArgument functionArgument = null, IProgressNotificationHandler progressHandler = null)
        {
            // The label is a lambda, so the string is built only if the timer asks for it. The
            // using scope covers the awaited Execute, so the timer is disposed only after the
            // function finishes or throws.
            using (var sw = new StopWatchTimer(() => $"{nameof(BackendServices)}.{nameof(ExecuteFunction)}({apiFunction.Name})", NorrorelTrackCategory.BackEndServiceCall, new NorrorelTrackProperties { { "ApiFunction", apiFunction.Name } }))
            {
                var executor = ExecutorFactory.GetFunctionExecutor(apiFunction, this);
                executor.Entity = domainObject;
                // A null argument becomes an empty FunctionArgument, so executors reached through
                // this method never receive null; ExecuteSharedFunction does not do this.
                return await executor.Execute(functionArgument ?? new FunctionArgument());
            }
        }

        public async Task ExecuteTypedFunction<TArgs>(NorrorelApiFunction apiFunction, DomainObjectInterfaces.IDomainObject domainObject, TArgs functionArgument)
        {
            // nameof on a type parameter yields the parameter's own name, so the label reads
            // ExecuteTypedFunction<TArgs>(name) whatever type is supplied.
            using (var sw = new StopWatchTimer(() => $"{nameof(BackendServices)}.{nameof(ExecuteTypedFunction)}<{nameof(TArgs)}>({apiFunction.Name})", NorrorelTrackCategory.BackEndServiceCall, new NorrorelTrackProperties { { "ApiFunction", apiFunction.Name } }))
            {
                var executor = ExecutorFactory.GetFunctionExecutor(apiFunction, this);
                executor.Entity = domainObject;
                // The factory returns a plain IFunctionExecutor. If that executor does not also
                // implement ITypedFunctionExecutor<TArgs>, this cast throws InvalidCastException
                // before anything runs.
                var typedExecutor = (ITypedFunctionExecutor<TArgs>)executor;
                await typedExecutor.Execute(functionArgument);
            }
        }

        public async Task<TResult> ExecuteTypedFunction<TArgs, TResult>(NorrorelApiFunction apiFunction, DomainObjectInterfaces.IDomainObject domainObject, TArgs functionArgument)
        {
            using (var sw = new StopWatchTimer(() => $"{nameof(BackendServices)}.{nameof(ExecuteTypedFunction)}<{nameof(TArgs)}, {nameof(TResult)}>({apiFunction.Name})", NorrorelTrackCategory.BackEndServiceCall, new NorrorelTrackProperties { { "ApiFunction", apiFunction.Name } }))
            {
                var executor = ExecutorFactory.GetFunctionExecutor(apiFunction, this);
                executor.Entity = domainObject;
                // Same cast rule as the one-argument overload, but the executor must implement the
                // two-parameter typed interface.
                var typedExecutor = (ITypedFunctionExecutor<TArgs, TResult>)executor;
                return await typedExecutor.Execute(functionArgument);
            }
        }

        public async Task<FunctionResponse> ExecuteSharedFunction<T>(NorrorelSharedFunction sharedFunction, T domainObject, FunctionArgument arg = null)
        {
            using (var sw = new StopWatchTimer(() => $"{nameof(BackendServices)}.{nameof(ExecuteSharedFunction)}<{nameof(T)}>({sharedFunction.Name})", NorrorelTrackCategory.BackEndServiceCall, new NorrorelTrackProperties { { "SharedFunction", sharedFunction.Name } }))
            {
                // Each call gets its own SharedBusinessServices instance, though the caches,
                // security manager and factory inside it are the same ones this object holds.
                var executor = SharedFunctionExecutorFactory.GetSharedFunctionExecutor(sharedFunction, CreateSharedBusinessServices());

                executor.Entity = domainObject;

                // arg is passed through unchanged, so the null default reaches the executor as
                // null.
                return await executor.Execute(arg);
            }
        }

        public Task<Guid> ExecuteQueuedFunction(NorrorelDomainType domainType, int entityId, int workingCopyId,
            NorrorelApiFunction apiFunction, FunctionArgument functionArgument)
        {
            // A fresh id lets callers that track no jobs of their own still get an id back to
            // follow the queued work.
            Guid jobId = Guid.NewGuid();
            return ExecuteQueuedFunction(jobId, domainType, entityId, workingCopyId, apiFunction, functionArgument);

        }

        public async Task<Guid> ExecuteQueuedFunction(Guid jobId, NorrorelDomainType domainType, int entityId, int workingCopyId,
            NorrorelApiFunction apiFunction, FunctionArgument functionArgument)
        {
            using (var sw = new StopWatchTimer(() => $"{nameof(BackendServices)}.{nameof(ExecuteQueuedFunction)}({apiFunction.Name})", NorrorelTrackCategory.BackEndServiceCall, new NorrorelTrackProperties { { "ApiFunction", apiFunction.Name } }))
            {
                // Only the names of the domain type and function are enqueued, together with the
                // ids, argument and server context; the function is not executed here.
                await QueueService.EnqueueFunction(jobId, domainType.Name, entityId, workingCopyId,
                    apiFunction.Name, functionArgument, ServerContext);
                // The id is returned once enqueueing completes, not when the queued function has
                // run.
                return jobId;
            }
        }

        /// <summary>
        /// The domain object cache is wrapped in a SharedDomainObjectCacheServer, and this instance
        /// is passed in two positions, the second for the queued-function role.
        /// </summary>
        public ISharedBusinessServices CreateSharedBusinessServices() => new SharedBusinessServices(
                SharedFunctionExecutorFactory, this, ListObjectServerCache, ServerContext, new SharedDomainObjectCacheServer(DomainObjectServerCache), SecurityManager, this // ICanExecuteQueuedFunction
        );
    }
}
