/*
 * Aggregates what backend code reaches through one object: repository, processor, validator and
 * executor factories, session managers, caches, and notification, subscription and queue clients.
 * The base interfaces add the ability to run typed, shared and queued functions.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Backend.Factories;
using Norrorel.Framework.Backend.ManagerInterfaces;
using Norrorel.Framework.Backend.ServerCache;
using Norrorel.Framework.Core;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Queue;
using Norrorel.Framework.Security;
using Norrorel.Framework.Session;
using Norrorel.Framework.SharedFunctions;

namespace Norrorel.Framework.Backend.Interfaces
{
	public interface IBackendServices : ICanExecuteTypedApiFunction, ICanExecuteSharedFunction, ICanExecuteQueuedFunction
	{

		INorrorelServerContext ServerContext { get; }
		IEntityRepositoryFactory RepoFactory { get; }
		IEntityProcessorFactory ProcessorFactory { get; }
		IValidatorFacade ValidatorFacade { get; }
		IImportValidatorFactory ImportValidatorFactory { get; }
		IFunctionExecutorFactory ExecutorFactory { get; }
		ISharedFunctionExecutorFactory SharedFunctionExecutorFactory { get; }
		INotificationApiProxy NotificationApiProxy { get; }
		ISessionManager<NorrorelSession> SessionManager { get; }
		ISessionManager<NorrorelSsoSession> SsoManager { get; }
		IWorkingCopyManager WorkingCopyManager { get; }
		ISecurityManager SecurityManager { get; }
		IDomainObjectServerCache DomainObjectServerCache { get; }
		IListObjectServerCache ListObjectServerCache { get; }
		ISubscriptionManagerClient SubscriptionManagerClient { get; }
		IQueueService QueueService { get; }
		/// <summary>
		/// The BackendServices implementation builds a new SharedBusinessServices on every call, so
		/// two calls do not return the same instance.
		/// </summary>
		ISharedBusinessServices CreateSharedBusinessServices();


    }
}
