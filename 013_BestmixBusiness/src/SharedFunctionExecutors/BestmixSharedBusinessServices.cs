/*
 * Wraps an existing shared-business-services object and adds two helper objects, WorkingDataSet
 * and ApplicationSettings, both built once from the wrapped object's context when the wrapper is
 * created. Every other property and every execute method forwards straight to the wrapped
 * instance, so state such as the script-executor factory and the domain object cache lives only
 * there. The execute methods reach the wrapped object through capability interfaces, so which
 * calls work depends on what that instance implements.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Queue;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.Security;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors
{
    /// <summary>
    /// Wrapper for the ISharedBusinessServices which implements also the IBestmixSharedBusinessServices
    /// </summary>
    public class BestmixSharedBusinessServices : IBestmixSharedBusinessServices
    {
        /// <summary>
        /// Single source of all delegated behaviour; nothing here caches its values.
        /// </summary>
        private readonly ISharedBusinessServices _businessServices;

        public BestmixSharedBusinessServices(ISharedBusinessServices businessServices)
        {
            _businessServices = businessServices;
            // A null argument fails on this line with a NullReferenceException, because Context is
            // read right after the assignment.
            WorkingDataSet = new WorkingDataSet(_businessServices.Context);
            ApplicationSettings = new ApplicationSettings(_businessServices.Context);
        }

        public IListObjectCache ListObjectCache => _businessServices.ListObjectCache;

        public INorrorelContext Context => _businessServices.Context;

        public ISecurityManager SecurityManager => _businessServices.SecurityManager;

        /// <summary>
        /// Both accessors go straight to the wrapped instance, so a factory set here is the one any
        /// other holder of that instance sees too.
        /// </summary>
        public Func<INorrorelScriptExecutor> CreateScriptExecutor
        {
            get
            {
                return _businessServices.CreateScriptExecutor;
            }
            set
            {
                _businessServices.CreateScriptExecutor = value;
            }
        }

        public ISharedDomainObjectCache DomainObjectCache
        {
            get
            {
                return _businessServices.DomainObjectCache;
            }
            set
            {
                _businessServices.DomainObjectCache = value;
            }
        }

        /// <summary>
        /// Assigned only in the constructor, so both objects stay the same for the wrapper's
        /// lifetime.
        /// </summary>
        public WorkingDataSet WorkingDataSet { get; private set; }
        public ApplicationSettings ApplicationSettings { get; private set; }

        public Task<FunctionResponse> ExecuteSharedFunction<T>(Norrorel.Framework.NorrorelEnums.NorrorelSharedFunction sharedFunction, T domainObject, FunctionArgument? arg = null)
        {
            // The cast throws InvalidCastException when the wrapped instance lacks the interface,
            // so a missing capability shows up at call time and not at construction.
            return ((ICanExecuteSharedFunction)_businessServices).ExecuteSharedFunction<T>(sharedFunction, domainObject, arg);
        }

        public Task<FunctionResponse> ExecuteFunction(Norrorel.Framework.NorrorelEnums.NorrorelApiFunction apifunction, IDomainObject domainObject, FunctionArgument? argument = null, IProgressNotificationHandler? progressHandler = null)
        {
            return ((ICanExecuteApiFunction)_businessServices).ExecuteFunction(apifunction, domainObject, argument, progressHandler);
        }

        /// <summary>
        /// Leaves the job id to the wrapped service; the overload below lets the caller supply it.
        /// </summary>
        public Task<Guid> ExecuteQueuedFunction(Norrorel.Framework.NorrorelEnums.NorrorelDomainType domainType, int entityId, int workingCopyId, Norrorel.Framework.NorrorelEnums.NorrorelApiFunction apiFunction, FunctionArgument functionArgument)
        {
            return ((ICanExecuteQueuedFunction)_businessServices).ExecuteQueuedFunction(domainType, entityId, workingCopyId, apiFunction, functionArgument);
        }

        public Task<Guid> ExecuteQueuedFunction(Guid jobId, Norrorel.Framework.NorrorelEnums.NorrorelDomainType domainType, int entityId, int workingCopyId, Norrorel.Framework.NorrorelEnums.NorrorelApiFunction apiFunction, FunctionArgument functionArgument)
        {
            return ((ICanExecuteQueuedFunction)_businessServices).ExecuteQueuedFunction(jobId, domainType, entityId, workingCopyId, apiFunction, functionArgument);
        }

        public Task ExecuteTypedFunction<TArgs>(Norrorel.Framework.NorrorelEnums.NorrorelApiFunction apiFunction, IDomainObject? domainObject, TArgs functionArgument)
        {
            return ((ICanExecuteTypedApiFunction)_businessServices).ExecuteTypedFunction<TArgs>(apiFunction, domainObject, functionArgument);
        }

        /// <summary>
        /// Same forwarding as the overload above, but the result from the wrapped service is handed
        /// back to the caller.
        /// </summary>
        public Task<TResult> ExecuteTypedFunction<TArgs, TResult>(Norrorel.Framework.NorrorelEnums.NorrorelApiFunction apiFunction, IDomainObject? domainObject, TArgs functionArgument)
        {
            return ((ICanExecuteTypedApiFunction)_businessServices).ExecuteTypedFunction<TArgs, TResult>(apiFunction, domainObject, functionArgument);
        }
    }
}
