/*
 * Publishes notifications to a SignalR hub and receives requests from it to cancel long-running
 * tasks. The constructor builds one hub connection with identifying headers and automatic
 * reconnect; ConnectAsync starts it with retries, and DisposeAsync shuts it down once. Every
 * public send goes through SendAsync, which drops the message when disconnected, bounds it with
 * SendTimeout, records a success or failure metric and never rethrows; most callers start it
 * without awaiting. Cancel requests pushed by the hub are kept in a locked set, and the progress
 * methods consume them by returning false so the running task can stop.
 */
using System.Diagnostics;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Session;
using Norrorel.Framework.Tracking;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Options;

namespace Norrorel.Framework.Backend.Notifications;

public class NotificationApiProxy : INotificationApiProxy, IAsyncDisposable
{
	/// <summary>
	/// Metric name, dimension keys and reason values for TrackMetric and the trace properties; each
	/// send is counted once under one result, method and reason.
	/// </summary>
	private const string PublishedMetricId = "notification.published";

	private const string SuccessResult = "success";

	private const string FailedResult = "failed";

	private const string ResultDimension = "result";

	private const string MethodDimension = "method";

	private const string ReasonDimension = "reason";

	private const string NoReason = "None";

	private const string NotConnectedReason = "NotConnected";

	private const string TimeoutReason = "Timeout";

	private const string ErrorReason = "Error";

	private readonly NotificationApiProxyOptions _options;

	/// <summary>
	/// Random GUID fixed for the lifetime of the proxy and sent as the SessionToken header, so the
	/// hub sees the same value on every reconnect.
	/// </summary>
	private readonly string _sessionToken;

	private readonly HubConnection _hubConnection;

	/// <summary>
	/// Ids of long-running tasks the hub asked to cancel. Access is guarded by locking the set
	/// itself, because hub callbacks and senders may run on different threads.
	/// </summary>
	private readonly HashSet<string> _longRunningTasksToCancel;

	/// <summary>
	/// Subscriptions returned by On, kept so that DisposeAsync can remove them.
	/// </summary>
	private readonly List<IDisposable> _handlers;

	private readonly CancellationTokenSource _shutdownTokenSource;

	/// <summary>
	/// An int so that Interlocked.Exchange can flip it atomically; 1 means disposal has started.
	/// </summary>
	private int _disposed;

	public string NotificationServiceUrl => _options.ServiceUrl;

	/// <summary>
	/// Only the Connected state counts; Connecting and Reconnecting report false.
	/// </summary>
	public bool IsConnected => _hubConnection.State == HubConnectionState.Connected;

	public NotificationApiProxy(IOptions<NotificationApiProxyOptions> options)
	{
		_options = options.Value;
		_sessionToken = Guid.NewGuid().ToString();
		_longRunningTasksToCancel = new HashSet<string>();
		_handlers = new List<IDisposable>();
		_shutdownTokenSource = new CancellationTokenSource();
		// Built last because BuildHubConnection reads _options and _sessionToken and adds to
		// _handlers.
		_hubConnection = BuildHubConnection();
	}

	private HubConnection BuildHubConnection()
	{
		// The delegate adds identifying headers: SessionToken, Tenant as "APISERVER-" plus
		// ApiServerName, either a legacy environment name or an environment code depending on the
		// application, the machine name as Username, and the API key.
		HubConnection hubConnection = new HubConnectionBuilder().WithUrl(_options.ServiceUrl, delegate(Microsoft.AspNetCore.Http.Connections.Client.HttpConnectionOptions config)
		{
			config.Headers.Add("SessionToken", _sessionToken);
			config.Headers.Add("Tenant", $"APISERVER-{_options.ApiServerName}");
			if (NorrorelApplication.CurrentApplication.IsLegacyEnvironment)
			{
				config.Headers.Add("Environment", NorrorelApplication.CurrentApplication.BestmixEnvironmentConfiguration.LegacyEnvironmentName);
			}
			else
			{
				config.Headers.Add("EnvironmentCode", NorrorelApplication.CurrentApplication.BestmixEnvironment.Code);
			}
			config.Headers.Add("Username", Environment.MachineName);
			config.Headers.Add("x-api-key", _options.ApiKey);
		}).WithAutomaticReconnect(new RetryForeverPolicy())
			.Build();
		// These handlers only log and track. Reconnecting itself is driven by RetryForeverPolicy,
		// which never gives up.
		hubConnection.Closed += HubConnectionOnClosed;
		hubConnection.Reconnecting += HubConnectionOnReconnecting;
		hubConnection.Reconnected += HubConnectionOnReconnected;
		// The hub's CancelLongRunningTask call only records the id; nothing stops until a progress
		// method checks for it.
		_handlers.Add(hubConnection.On<string>("CancelLongRunningTask", OnCancelLongRunningTaskReceived));
		return hubConnection;
	}

	/// <summary>
	/// Returns without throwing whether it connected or was cancelled; check IsConnected to tell
	/// which.
	/// </summary>
	public async Task ConnectAsync(CancellationToken cancellationToken)
	{
		using CancellationTokenSource connectTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _shutdownTokenSource.Token);
		// Either the caller's token or disposal, through _shutdownTokenSource, ends the loop.
		int attempt = 0;
		while (!connectTokenSource.IsCancellationRequested)
		{
			try
			{
				using CancellationTokenSource startTokenSource = CancellationTokenSource.CreateLinkedTokenSource(connectTokenSource.Token);
				// StartTimeout cancels only this attempt's source, so a slow start counts as a
				// failure and is retried rather than ending the loop.
				startTokenSource.CancelAfter(_options.StartTimeout);
				await _hubConnection.StartAsync(startTokenSource.Token);
				Log("Connected to " + NotificationServiceUrl);
				return;
			}
			catch (Exception ex)
			{
				// Once cancellation is requested, any failure ends the method quietly, without
				// tracking the exception.
				if (connectTokenSource.IsCancellationRequested)
				{
					return;
				}
				NorrorelTracker.TrackException(ex);
				int previousAttempt = attempt;
				attempt = previousAttempt + 1;
				// The delay grows with the failure count: the first failure waits 1 s, then 2, 4,
				// 8 and 16 s, and 30 s from the sixth failure on.
				TimeSpan delay = RetryForeverPolicy.GetDelay(previousAttempt);
				Log($"Connect to {NotificationServiceUrl} failed ({ex.Message}), retrying in {delay.TotalSeconds:0}s");
				try
				{
					// Cancelling during the wait stops the retries.
					await Task.Delay(delay, connectTokenSource.Token);
				}
				catch (OperationCanceledException)
				{
					return;
				}
			}
		}
	}

	public async ValueTask DisposeAsync()
	{
		// Only the first call proceeds; later or concurrent calls return at once.
		if (Interlocked.Exchange(ref _disposed, 1) != 0)
		{
			return;
		}
		Log("Disposing NotificationApiProxy");
		// Cancelling first stops a running ConnectAsync loop and lets in-flight sends end as a
		// shutdown rather than a timeout.
		_shutdownTokenSource.Cancel();
		// Events are detached before the connection is disposed, so its closing does not reach
		// HubConnectionOnClosed.
		_hubConnection.Closed -= HubConnectionOnClosed;
		_hubConnection.Reconnecting -= HubConnectionOnReconnecting;
		_hubConnection.Reconnected -= HubConnectionOnReconnected;
		foreach (IDisposable handler in _handlers)
		{
			handler.Dispose();
		}
		_handlers.Clear();
		try
		{
			// Errors from disposing the connection are tracked but not thrown.
			await _hubConnection.DisposeAsync();
		}
		catch (Exception exception)
		{
			NorrorelTracker.TrackException(exception);
		}
	}

	private Task HubConnectionOnReconnecting(Exception exception)
	{
		Log("Reconnecting to the notification service");
		if (exception != null)
		{
			NorrorelTracker.TrackException(exception);
		}
		return Task.CompletedTask;
	}

	private Task HubConnectionOnReconnected(string connectionId)
	{
		Log("Reconnected to the notification service with connection '" + connectionId + "'");
		return Task.CompletedTask;
	}

	private Task HubConnectionOnClosed(Exception exception)
	{
		Log("Connection to the notification service closed");
		if (exception != null)
		{
			NorrorelTracker.TrackException(exception);
		}
		return Task.CompletedTask;
	}

	private static void Log(string logLine)
	{
		NorrorelTracker.TrackTrace(NorrorelTrackCategory.Notification, logLine);
	}

	/// <summary>
	/// Fire-and-forget form: it uses SendCoreAsync, which does not wait for a hub result.
	/// </summary>
	private Task SendAsync(string hubMethod, params object[] args)
	{
		return SendAsync(hubMethod, invoke: false, args);
	}

	private async Task SendAsync(string hubMethod, bool invoke, params object[] args)
	{
		// A message sent while disconnected or reconnecting is dropped, not queued; it is traced
		// as a warning and counted with reason NotConnected.
		if (_hubConnection.State != HubConnectionState.Connected)
		{
			TrackMetric("failed", hubMethod, "NotConnected");
			NorrorelTracker.TrackTrace(NorrorelTrackCategory.Notification, "Send of " + hubMethod + " failed: NotConnected", NorrorelTrackSeverity.Warning, GetProperties(hubMethod, "NotConnected"));
			return;
		}
		Stopwatch stopwatch = Stopwatch.StartNew();
		using CancellationTokenSource sendTokenSource = CancellationTokenSource.CreateLinkedTokenSource(_shutdownTokenSource.Token);
		try
		{
			// SendTimeout covers the whole call; for an invoke this includes waiting for the hub
			// to complete it.
			sendTokenSource.CancelAfter(_options.SendTimeout);
			if (invoke)
			{
				await _hubConnection.InvokeCoreAsync(hubMethod, typeof(object), args, sendTokenSource.Token);
			}
			else
			{
				await _hubConnection.SendCoreAsync(hubMethod, args, sendTokenSource.Token);
			}
			TrackMetric("success", hubMethod, "None");
			// A send that succeeds but takes longer than SlowSendThreshold (2 s by default) is
			// also traced as a warning with diagnostics.
			if (stopwatch.Elapsed > _options.SlowSendThreshold)
			{
				NorrorelTracker.TrackTrace(NorrorelTrackCategory.Notification, $"Slow send of {hubMethod}: {stopwatch.ElapsedMilliseconds} ms", NorrorelTrackSeverity.Warning, GetDiagnosticProperties(hubMethod, "None", invoke, stopwatch.Elapsed, args));
			}
		}
		catch (OperationCanceledException) when (_shutdownTokenSource.IsCancellationRequested)
		{
		}
		catch (OperationCanceledException ex) when (sendTokenSource.IsCancellationRequested)
		{
			// The shutdown filter above must come first, because sendTokenSource is linked to the
			// shutdown token and a dispose would otherwise be reported as a timeout. Reaching here
			// means SendTimeout expired.
			TrackMetric("failed", hubMethod, "Timeout");
			NorrorelTracker.TrackException(ex, GetDiagnosticProperties(hubMethod, "Timeout", invoke, stopwatch.Elapsed, args));
		}
		catch (Exception exception)
		{
			// Any other failure, including hub errors from an invoke, is counted as Error; nothing
			// propagates to the caller.
			TrackMetric("failed", hubMethod, "Error");
			NorrorelTracker.TrackException(exception, GetDiagnosticProperties(hubMethod, "Error", invoke, stopwatch.Elapsed, args));
		}
	}

	private static NorrorelTrackProperties GetProperties(string hubMethod, string reason)
	{
		return new NorrorelTrackProperties
		{
			{ "method", hubMethod },
			{ "reason", reason }
		};
	}

	private NorrorelTrackProperties GetDiagnosticProperties(string hubMethod, string reason, bool invoke, TimeSpan elapsed, object[] args)
	{
		NorrorelTrackProperties result = GetProperties(hubMethod, reason);
		// Truncated to whole milliseconds: 1234.9 ms becomes "1234".
		result.Add("ElapsedMs", ((long)elapsed.TotalMilliseconds).ToString());
		result.Add("Invoke", invoke.ToString());
		// Batch sends pass a list as the first argument, so a 25-item batch adds BatchSize "25".
		if (args.Length != 0 && args[0] is System.Collections.ICollection collection)
		{
			result.Add("BatchSize", collection.Count.ToString());
		}
		result.Add("ConnectionState", _hubConnection.State.ToString());
		result.Add("ConnectionId", _hubConnection.ConnectionId ?? "<null>");
		// Thread pool counts are recorded so that a slow or timed-out send can be read against
		// local thread pool load.
		result.Add("ThreadPoolThreads", ThreadPool.ThreadCount.ToString());
		result.Add("ThreadPoolPending", ThreadPool.PendingWorkItemCount.ToString());
		return result;
	}

	private static void TrackMetric(string result, string hubMethod, string reason)
	{
		// Skipped when no telemetry client is set; otherwise it adds 1 to the
		// notification.published metric under the given result, method and reason.
		NorrorelTracker.TelemetryClient?.GetMetric("notification.published", "result", "method", "reason").TrackValue(1.0, result, hubMethod, reason);
	}

	private void OnCancelLongRunningTaskReceived(string longRunningTaskId)
	{
		lock (_longRunningTasksToCancel)
		{
			// A set, so repeated cancel requests for one id collapse into one entry.
			_longRunningTasksToCancel.Add(longRunningTaskId);
		}
	}

	public void SendEntityNotification(INorrorelServerContext context, EntityAction action, IListObject entity)
	{
		EntityNotification entityNotification = new EntityNotification(action, entity, context.Session.Username, context.Session.SessionToken, context.Session.Tenant);
		// Notifications for types marked INeverCache are neither sent nor added to the context.
		if (!entityNotification.GetListObjectType().Is<INeverCache>())
		{
			// Not awaited; the notification is added to the context right away, whatever the
			// send's outcome.
			SendAsync("SendEntityNotification", entityNotification, NotificationTargetType.Tenant, context.Session.TenantNotificationTarget);
			context.EntityNotifications.Add(entityNotification);
		}
	}

	public void SendEntityNotificationBatch(INorrorelServerContext context, IEnumerable<EntityNotification> notifications)
	{
		if (notifications.IsNullOrEmpty())
		{
			return;
		}
		List<EntityNotification> notificationList = notifications.ToList();
		// Never-cache entries are removed from a copy, so the caller's sequence is not changed.
		EntityNotification[] neverCached = notificationList.Where((EntityNotification x) => x.GetListObjectType().Is<INeverCache>()).ToArray();
		foreach (EntityNotification item in neverCached)
		{
			notificationList.Remove(item);
		}
		// One hub call carries the whole remaining list.
		SendAsync("SendEntityNotificationBatch", notificationList, NotificationTargetType.Tenant, context.Session.TenantNotificationTarget);
		context.EntityNotifications.AddRange(notificationList);
	}

	public void SendCollaborationNotification(INorrorelServerContext context, string message, NotificationTargetType targetType, string targetName = null)
	{
		CollaborationNotification notification = new CollaborationNotification(CollaborationNotification.CollaborationAction.Send, context.Session.Username, context.Session.SessionToken, targetType, targetName, message);
		SendAsync("SendCollaborationNotification", notification, targetType, targetName);
	}

	public void SendSystemNotification(string message, NotificationTargetType targetType, string targetName = null)
	{
		SystemNotification notification = new SystemNotification(message, null, null, null);
		SendAsync("SendSystemNotification", notification, targetType, targetName);
	}

	public void SendMaintenanceModeNotification(bool maintenanceModeEnabled, string tenantGuid)
	{
		MaintenanceModeNotification notification = new MaintenanceModeNotification(maintenanceModeEnabled);
		SendAsync("SendMaintenanceModeNotification", notification, tenantGuid);
	}

	public bool SendProgressNotification(INorrorelServerContext context, int progressAmount, int progressTotal, double elapsedSeconds)
	{
		ProgressNotification notification = new ProgressNotification(context.LongRunningTaskId, progressAmount, progressTotal, elapsedSeconds, context.Session.SessionToken);
		SendAsync("SendProgressNotification", notification);
		// Returns false once after the hub has asked to cancel this task. The id is consumed, so a
		// later call returns true again unless a new request arrives.
		return !ShouldAbortLongRunningTask(context.LongRunningTaskId);
	}

	public bool SendProgressNotification(INorrorelServerContext context, string message, int progressPercentage, double elapsedSeconds)
	{
		ProgressNotification notification = new ProgressNotification(context.LongRunningTaskId, message, progressPercentage, elapsedSeconds, context.Session.SessionToken);
		SendAsync("SendProgressNotification", notification);
		return !ShouldAbortLongRunningTask(context.LongRunningTaskId);
	}

	public bool SendQueuedFunctionProgress(string queuedFunction, INorrorelServerContext context, object message, int progressPercentage, double elapsedSeconds)
	{
		string messageJson = message?.ToJson();
		// Capped at 99, so 100 or 150 is sent as 99 while lower values pass unchanged; a null
		// message is sent as null JSON text.
		int cappedPercentage = Math.Min(99, progressPercentage);
		QueuedBackendProgressNotification notification = new QueuedBackendProgressNotification(queuedFunction, context.LongRunningTaskId, messageJson, cappedPercentage, 0.0, context.Session.SessionToken);
		SendAsync("SendQueuedFunctionProgress", notification);
		return !ShouldAbortLongRunningTask(context.LongRunningTaskId);
	}

	public async Task<bool> SendQueuedFunctionCompleted(string queuedFunction, INorrorelServerContext context, object message, double elapsedSeconds)
	{
		string messageJson = message.ToJson();
		QueuedBackendCompletedNotification notification = new QueuedBackendCompletedNotification(queuedFunction, context.LongRunningTaskId, messageJson, elapsedSeconds, context.Session.SessionToken);
		// Invoked and awaited, so the caller waits until the hub completes the call or SendTimeout
		// expires before the abort check.
		await SendAsync("SendQueuedFunctionCompleted", invoke: true, notification);
		return !ShouldAbortLongRunningTask(context.LongRunningTaskId);
	}

	public async Task OnUserLoggedOnOff(NorrorelSession session, bool logon)
	{
		CollaborationNotification notification = new CollaborationNotification(logon ? CollaborationNotification.CollaborationAction.LoggedOn : CollaborationNotification.CollaborationAction.LoggedOff, session.Username, session.SessionToken, NotificationTargetType.Tenant, null, null);
		// Awaited, but SendAsync handles its own failures, so a send error does not throw here.
		await SendAsync("SendCollaborationNotification", notification, NotificationTargetType.Tenant, null);
	}

	private bool ShouldAbortLongRunningTask(string longRunningTaskId)
	{
		lock (_longRunningTasksToCancel)
		{
			// Check and removal happen under one lock, so concurrent progress calls for the same
			// id see the cancel only once.
			if (_longRunningTasksToCancel.Contains(longRunningTaskId))
			{
				_ = _longRunningTasksToCancel.Remove(longRunningTaskId);
				return true;
			}
		}
		return false;
	}
}
