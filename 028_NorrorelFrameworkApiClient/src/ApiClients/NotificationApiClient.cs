/*
 * Connects a desktop client to a SignalR notification hub, receives typed notifications, and sends
 * entity notifications and task commands back to it. Connect builds the hub connection with
 * session headers and a refreshing access token, and registers one callback per remote method that
 * only queues the message onto a per-type NotificationMessageHandler. Each handler is built with
 * one of the Handle* methods, which take lists of notifications, mark the ones this session sent,
 * and publish them through the event aggregator. A 2-second timer, the hub's Closed event and the
 * entity notification handler all call ReconnectIfNeeded. That method rebuilds the connection
 * unless it is connected, reconnecting, already connecting or force-disconnected by the
 * notification manager.
 */
using System.ComponentModel;
using System.Diagnostics;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Authentication;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Tracking;
using Norrorel.Framework.Tracking.Monitor;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;
using Norrorel.Framework.Core;

namespace Norrorel.Framework.ApiClient.ApiClients
{
    /// <summary>
    /// Connection state is shared by Connect, Disconnect, ReconnectIfNeeded and the hub event
    /// handlers, and each change of it is pushed to the notification manager through
    /// SetNotificationState.
    /// </summary>
    public class NotificationApiClient : INotificationApiClient, INotifyPropertyChanged
    {
        private readonly INorrorelEventAggregator _eventAggregator;
        private readonly INotificationProvider _notificationProvider;
        /// <summary>
        /// Holds the disposables returned by each hub On registration so Disconnect can remove
        /// them; it is cleared even when stopping the connection fails.
        /// </summary>
        private readonly List<IDisposable> _actions = new List<IDisposable>();
        private Timer _reconnectTimer = new Timer(2000);
        /// <summary>
        /// Set for the whole of Connect so a timer tick or Closed event that arrives mid-connect
        /// does not start a second, overlapping Connect.
        /// </summary>
        private bool _isConnecting;
        private INorrorelClientContext _norrorelContext;
        private HubConnection _hubConnection;
        private IHandleEntityNotifications _notificationHandler;
        private INotificationManager _notificationManager;
        /// <summary>
        /// Remembers the last traced connection exception so repeated failures of the same type are
        /// logged once; it is reset whenever a connect, reconnect or disconnect succeeds.
        /// </summary>
        private Exception _lastLoggedDisconnectedException;
        /// <summary>
        /// One queue per incoming notification type, so a burst of one type is handled separately
        /// from the others.
        /// </summary>
        private readonly NotificationMessageHandler<EntityNotification> _entityNotificationHandler;
        private readonly NotificationMessageHandler<CollaborationNotification> _collaborationNotificationHandler;
        private readonly NotificationMessageHandler<ProgressNotification> _progressNotificationHandler;
        private readonly NotificationMessageHandler<QueuedBackendProgressNotification> _queuedBackendProgressNotificationHandler;
        private readonly NotificationMessageHandler<QueuedBackendCompletedNotification> _queuedBackendCompletedNotificationHandler;
        private readonly NotificationMessageHandler<SystemNotification> _systemNotificationHandler;
        private readonly NotificationMessageHandler<MaintenanceModeNotification> _maintenanceModeNotificationHandler;

        public event PropertyChangedEventHandler PropertyChanged;

        public string NotificationServiceUrl { get; private set; }

        public bool IsConnected
        {
            get
            {
                // Before the first Connect, and after Disconnect nulls the connection, the client
                // reports itself as not connected.
                if (_hubConnection == null) return false;
                return _hubConnection.State == HubConnectionState.Connected;
            }
        }

        public MonitorLogger Monitor { get; set; }

        public Func<Task> SystemNotificationHandler { get; set; }

        public NotificationApiClient(INorrorelEventAggregator eventAggregator, IUiThreadInvoker uiThreadInvoker, INotificationProvider notificationProvider)
        {
            _eventAggregator = eventAggregator;
            _notificationProvider = notificationProvider;
            // Each handler pairs the UI thread invoker with the Handle* method that processes its
            // batched messages.
            _entityNotificationHandler = new NotificationMessageHandler<EntityNotification>(uiThreadInvoker, HandleEntityNotifications);
            _collaborationNotificationHandler = new NotificationMessageHandler<CollaborationNotification>(uiThreadInvoker, HandleCollaborationNotifications);
            _progressNotificationHandler = new NotificationMessageHandler<ProgressNotification>(uiThreadInvoker, HandleProgressNotifications);
            _queuedBackendProgressNotificationHandler = new NotificationMessageHandler<QueuedBackendProgressNotification>(uiThreadInvoker, HandleQueuedBackendProgressNotifications);
            _queuedBackendCompletedNotificationHandler = new NotificationMessageHandler<QueuedBackendCompletedNotification>(uiThreadInvoker, HandleQueuedBackendCompletedNotifications);
            _systemNotificationHandler = new NotificationMessageHandler<SystemNotification>(uiThreadInvoker, HandleSystemNotifications);
            _maintenanceModeNotificationHandler = new NotificationMessageHandler<MaintenanceModeNotification>(uiThreadInvoker, HandleMaintenanceModeNotifications);
            // The timer starts disabled and is enabled by Connect; it polls every 2 seconds until
            // Disconnect stops it.
            _reconnectTimer.Elapsed += async (s, e) => await ReconnectIfNeeded();
            _reconnectTimer.Enabled = false;
        }

        /// <summary>
        /// Hands the handler the ReconnectIfNeeded delegate so it can ask for a reconnect itself.
        /// </summary>
        public void SetNotificationHandler(IHandleEntityNotifications handler)
        {
            _notificationHandler = handler;
            _notificationHandler.ReconnectIfNeeded = ReconnectIfNeeded;
        }

        public void SetNotificationManager(INotificationManager manager)
        {
            _notificationManager = manager;
            // Pushes the current state at once, so a manager attached after connecting still shows
            // the right status; a null manager is accepted and simply ignored here and elsewhere.
            _notificationManager?.SetNotificationState(IsConnected);
        }

        public async Task Connect(string notificationServerUrl, INorrorelClientContext context)
        {
            // Handlers are started before the connection is built so queued messages from the new
            // connection have a running consumer.
            EnsureNotificationMessageHandlersAreRunning();

            _isConnecting = true;

            try
            {
                // Disconnect disables the timer, so the timer is re-enabled only after this call;
                // swapping the two steps would leave it off after any reconnect.
                if (_hubConnection != null) await Disconnect();
                if (!_reconnectTimer.Enabled)
                {
                    _reconnectTimer.Enabled = true;
                }
                NotificationServiceUrl = notificationServerUrl;
                _norrorelContext = context;
                // The session token is checked before it is used as a header value below.
                Ensure.NotNull(context.Session.SessionToken, "context.Session.SessionToken != null");
                _hubConnection = new HubConnectionBuilder()
                    .WithUrl(NotificationServiceUrl, config =>
                    {
                        config.Headers.Add("SessionToken", context.Session.SessionToken);

                        // The environment is identified by name in legacy environments and by its
                        // code otherwise, so exactly one of the two headers is sent.
                        if (NorrorelApplication.CurrentApplication.IsLegacyEnvironment)
                        {
                            config.Headers.Add("Environment", NorrorelApplication.CurrentApplication.BestmixEnvironmentConfiguration.LegacyEnvironmentName);
                        }
                        else
                        {
                            config.Headers.Add("EnvironmentCode", NorrorelApplication.CurrentApplication.BestmixEnvironment.Code);
                        }

                        config.Headers.Add("Tenant", context.Session.TenantNotificationTarget);
                        config.Headers.Add("Username", context.Session.Username);
                        // The token provider runs whenever the hub needs a token, including on
                        // automatic reconnects, so an expired token is refreshed first through
                        // GetAccessToken.
                        config.AccessTokenProvider = () => GetAccessToken(context.AuthenticationClient);
                    })
                    .WithAutomaticReconnect()
                    .Build();

                _hubConnection.Closed += HubConnectionOnClosed;
                _hubConnection.Reconnecting += HubConnectionOnReconnecting;
                _hubConnection.Reconnected += HubConnectionOnReconnected;

                // Callbacks are registered before StartAsync so messages sent right after the
                // connection opens already find a handler.
                _actions.Add(_hubConnection.On<EntityNotification>("SendEntityNotification", _entityNotificationHandler.QueueMessage));
                // Batches go to the same entity queue as single notifications, so
                // HandleEntityNotifications sees both kinds alike.
                _actions.Add(_hubConnection.On<IEnumerable<EntityNotification>>("SendEntityNotificationBatch", x => { _entityNotificationHandler.QueueMessages(x); }));

                _actions.Add(_hubConnection.On<CollaborationNotification>("SendCollaborationNotification", _collaborationNotificationHandler.QueueMessage));
                _actions.Add(_hubConnection.On<SystemNotification>("SendSystemNotification", _systemNotificationHandler.QueueMessage));
                _actions.Add(_hubConnection.On<ProgressNotification>("SendProgressNotification", _progressNotificationHandler.QueueMessage));
                _actions.Add(_hubConnection.On<QueuedBackendProgressNotification>("SendQueuedFunctionProgress", _queuedBackendProgressNotificationHandler.QueueMessage));
                _actions.Add(_hubConnection.On<QueuedBackendCompletedNotification>("SendQueuedFunctionCompleted", _queuedBackendCompletedNotificationHandler.QueueMessage));
                _actions.Add(_hubConnection.On<MaintenanceModeNotification>("SendMaintenanceModeNotification", _maintenanceModeNotificationHandler.QueueMessage));

                await _hubConnection.StartAsync();

                NorrorelTracker.TrackTrace(NorrorelTrackCategory.HubConnection, $"NotificationApiClient Connected. Connection state: '{_hubConnection.State}'.");
                _lastLoggedDisconnectedException = null;
            }
            catch (Exception ex)
            {
                // A failed connect is traced but not rethrown; the still-enabled timer retries it
                // every 2 seconds through ReconnectIfNeeded.
                TraceException(ex);
            }
            finally
            {
                _isConnecting = false;
            }
        }

        /// <summary>
        /// Refreshes authentication only when the current token has expired, then returns whatever
        /// bearer token the client holds.
        /// </summary>
        private static async Task<string> GetAccessToken(IAuthenticationClient authenticationClient)
        {
            if (authenticationClient.IsTokenExpired())
            {
                await authenticationClient.RefreshAuthentication();
            }
            return authenticationClient.BearerToken;
        }

        /// <summary>
        /// Safe to call on every Connect: handlers that are already running are left alone.
        /// </summary>
        private void EnsureNotificationMessageHandlersAreRunning()
        {
            if (!_entityNotificationHandler.IsRunning) _entityNotificationHandler.StartHandlingMessages();
            if (!_collaborationNotificationHandler.IsRunning) _collaborationNotificationHandler.StartHandlingMessages();
            if (!_progressNotificationHandler.IsRunning) _progressNotificationHandler.StartHandlingMessages();
            if (!_queuedBackendProgressNotificationHandler.IsRunning) _queuedBackendProgressNotificationHandler.StartHandlingMessages();
            if (!_queuedBackendCompletedNotificationHandler.IsRunning) _queuedBackendCompletedNotificationHandler.StartHandlingMessages();
            if (!_systemNotificationHandler.IsRunning) _systemNotificationHandler.StartHandlingMessages();
            if (!_maintenanceModeNotificationHandler.IsRunning) _maintenanceModeNotificationHandler.StartHandlingMessages();
        }

        public async Task ReconnectIfNeeded()
        {
            // A force-disconnected client neither reconnects nor reports state, so it stays
            // offline until that flag changes.
            if (_notificationManager?.IsForceDisconnected == true) return;

            // The property patterns also match a null connection. With no connection, or a
            // Disconnected or Connecting state while no Connect is in progress, a new Connect
            // runs. A Reconnecting state is left to the hub's automatic reconnect.
            if (_hubConnection is not { State: HubConnectionState.Connected }
                && _hubConnection is not { State: HubConnectionState.Reconnecting }
                && !_isConnecting)
            {
                // The URL and context from the last Connect are reused.
                await Connect(NotificationServiceUrl, _norrorelContext);
            }

            // Runs whether or not a connect was attempted, so each timer tick refreshes the
            // manager's view of the state.
            _notificationManager?.SetNotificationState(IsConnected);
        }

        /// <summary>
        /// Duplicates are judged by exception type, not message. Two timeouts in a row log once,
        /// and a later socket error of another type is logged again.
        /// </summary>
        private void TraceException(Exception exception)
        {
            // Don't bother logging the same exception twice
            if (_lastLoggedDisconnectedException != null && _lastLoggedDisconnectedException.GetType() == exception.GetType()) return;

            NorrorelTracker.TrackTrace(NorrorelTrackCategory.HubConnection, $"NotificationApiClient exception: {exception.GetType()}: {exception.Message}", NorrorelTrackSeverity.Error);
            _lastLoggedDisconnectedException = exception;
        }

        public async Task Disconnect()
        {
            // Stopping the timer first keeps a tick from reconnecting while the connection is
            // being torn down.
            _reconnectTimer.Enabled = false;
            if (_hubConnection == null) return;
            try
            {
                // The events are detached before StopAsync so the intentional close does not run
                // HubConnectionOnClosed, which would reconnect.
                _hubConnection.Closed -= HubConnectionOnClosed;
                _hubConnection.Reconnecting -= HubConnectionOnReconnecting;
                _hubConnection.Reconnected -= HubConnectionOnReconnected;
                using CancellationTokenSource cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                await _hubConnection.StopAsync(cancellationTokenSource.Token);
                await _hubConnection.DisposeAsync();
                foreach (IDisposable action in _actions)
                {
                    action.Dispose();
                }
            }
            catch (Exception ex)
            {
                NorrorelTracker.TrackException(ex);
            }
            finally
            {
                _actions.Clear();
                _hubConnection = null;
                // The connection is null at this point, so the manager is always told the client
                // is disconnected.
                _notificationManager?.SetNotificationState(IsConnected);
                _lastLoggedDisconnectedException = null;
            }
        }

        private Task HubConnectionOnReconnected(string? connectionId)
        {
            NorrorelTracker.TrackTrace(NorrorelTrackCategory.HubConnection, $"NotificationApiClient HubConnectionOnReconnected to '{connectionId}'");
            _notificationManager?.SetNotificationState(IsConnected);
            _lastLoggedDisconnectedException = null;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Closed is raised when the connection ends, including after automatic reconnect gives up.
        /// After a 3-second pause ReconnectIfNeeded starts a fresh Connect because the state is no
        /// longer Connected.
        /// </summary>
        private async Task HubConnectionOnClosed(Exception? exception)
        {
            NorrorelTracker.TrackTrace(NorrorelTrackCategory.HubConnection, $"HubConnectionOnClosed.", NorrorelTrackSeverity.Error);

            if (exception != null) TraceException(exception);
            _notificationManager?.SetNotificationState(IsConnected);
            await Task.Delay(TimeSpan.FromSeconds(3));
            await ReconnectIfNeeded();
        }

        /// <summary>
        /// While reconnecting, IsConnected is false, so the manager shows the client as
        /// disconnected until Reconnected fires.
        /// </summary>
        private Task HubConnectionOnReconnecting(Exception? exception)
        {
            NorrorelTracker.TrackTrace(NorrorelTrackCategory.HubConnection, $"NotificationApiClient HubConnectionOnReconnecting.", NorrorelTrackSeverity.Error);

            if (exception != null) TraceException(exception);
            _notificationManager?.SetNotificationState(IsConnected);
            return Task.CompletedTask;
        }

        private async Task HandleProgressNotifications(List<ProgressNotification> notifications)
        {
            foreach (ProgressNotification notification in notifications)
            {
                // A notification counts as self-originated when its source session token equals
                // this client's session token, letting subscribers ignore echoes of their own
                // changes.
                notification.IsSelfOriginated = notification.SourceSessionToken == _norrorelContext.SessionToken;
                await PublishViaEventAggregator(notification);
            }
        }

        private async Task HandleQueuedBackendProgressNotifications(List<QueuedBackendProgressNotification> notifications)
        {
            foreach (QueuedBackendProgressNotification notification in notifications)
            {
                notification.IsSelfOriginated = notification.SourceSessionToken == _norrorelContext.SessionToken;
                await PublishViaEventAggregator(notification);
            }
        }

        private async Task HandleQueuedBackendCompletedNotifications(List<QueuedBackendCompletedNotification> notifications)
        {
            foreach (QueuedBackendCompletedNotification notification in notifications)
            {
                notification.IsSelfOriginated = notification.SourceSessionToken == _norrorelContext.SessionToken;
                await PublishViaEventAggregator(notification);
            }
        }

        /// <summary>
        /// Processing runs in a fixed order. The manager sees each notification, then the entity
        /// handler gets the whole batch, then the aggregator publishes it. Settings popups come
        /// last.
        /// </summary>
        private async Task HandleEntityNotifications(List<EntityNotification> notifications)
        {
            // Batches received while force-disconnected are dropped rather than processed.
            if (_notificationManager?.IsForceDisconnected == true) return;

            try
            {
                foreach (EntityNotification notification in notifications)
                {
                    notification.IsSelfOriginated = notification.SourceSessionToken == _norrorelContext.SessionToken;

                    _notificationManager?.NotificationReceived(notification);
                }

                if (_notificationHandler != null)
                {
                    await _notificationHandler.UpdateForNotification(notifications);
                }

                await PublishViaEventAggregator(notifications);

                foreach (EntityNotification notification in notifications)
                {
                    // One popup is shown per matching update, so a batch with three updated
                    // setting objects shows it three times.
                    if (notification.Action == EntityAction.Update && NorrorelDomainType.GetByName(notification.DomainObjectType).DomainObjectType.Is<IApplicationSetting>(false))
                    {
                        await _notificationProvider.ShowNotification("Application settings", $"The application settings have been updated", NorrorelImage.Information);
                    }
                }
            }
            catch (Exception exception)
            {
                // The error message lists the debug string of every notification in the batch, and
                // the original stack trace is kept as ServerStackTrace.
                string message = $"Error ('{exception.Message}') processing notifications :\n";
                message += string.Join("", notifications.Select(x => x.ToDebugString()));
                ExceptionHandler.Handle(new NorrorelException(NorrorelExceptionCode.Notification, message, null, exception) { ServerStackTrace = exception.StackTrace });
            }
        }

        /// <summary>
        /// Publishes the batch once as a list for batch subscribers, then each notification on its
        /// own for single-item subscribers.
        /// </summary>
        private async Task PublishViaEventAggregator(List<EntityNotification> notifications)
        {
            // The cast to object selects the general overload; without it this call would resolve
            // to this method and recurse forever.
            await PublishViaEventAggregator(notifications as object);
            foreach (EntityNotification notification in notifications)
            {
                await PublishViaEventAggregator(notification);
            }
        }

        private async Task HandleCollaborationNotifications(List<CollaborationNotification> notifications)
        {
            foreach (CollaborationNotification notification in notifications)
            {
                notification.IsSelfOriginated = notification.SourceSessionToken == _norrorelContext.SessionToken;
                await PublishViaEventAggregator(notification);
            }
        }

        private async Task HandleSystemNotifications(List<SystemNotification> notifications)
        {
            foreach (SystemNotification notification in notifications)
            {
                notification.IsSelfOriginated = notification.SourceSessionToken == _norrorelContext.SessionToken;
                await PublishViaEventAggregator(notification);
                // Each system notification is also shown as a popup, with
                // SystemNotificationHandler passed along to the notification provider.
                await _notificationProvider.ShowNotification(notification.Message, "Bestmix Notification API", NorrorelImage.BestmixLogo, SystemNotificationHandler);
            }
        }

        private async Task HandleMaintenanceModeNotifications(List<MaintenanceModeNotification> notifications)
        {
            foreach (MaintenanceModeNotification notification in notifications)
            {
                notification.IsSelfOriginated = notification.SourceSessionToken == _norrorelContext.SessionToken;
                await PublishViaEventAggregator(notification);
            }
        }

        #region INotificationApiClient implementation

        /// <summary>
        /// These calls pass straight through to Invoke with the task id as the only argument.
        /// </summary>
        public Task CancelLongRunningTask(string longRunningTaskId) => Invoke("CancelLongRunningTask", longRunningTaskId);

        public Task FinishLongRunningTask(string longRunningTaskId) => Invoke("FinishLongRunningTask", longRunningTaskId);

        public void SendEntityNotification(EntityNotification notification)
        {
            // The hub method receives the notification plus its target type and the tenant's
            // notification target, which Invoke packs into one argument array.
            Invoke("SendEntityNotification", notification, notification.TargetType, _norrorelContext.Session.TenantNotificationTarget);
        }

        public void SendEntityNotificationBatch(IEnumerable<EntityNotification> notifications)
        {
            // The first notification's target type is used for the whole batch.
            Invoke("SendEntityNotificationBatch", notifications, notifications.First().TargetType, _norrorelContext.Session.TenantNotificationTarget);
        }

        private Task Invoke(string remoteMethod, params object[] args)
        {
            // The arguments are sent as an array to the named hub method.
            return _hubConnection?.InvokeCoreAsync(remoteMethod, args);
        }

        #endregion

        #region EventAggregator

        private Task PublishViaEventAggregator(object notification)
        {
            // Each subscriber action is invoked directly, and publishing can't be cancelled
            // because CancellationToken.None is passed.
            return _eventAggregator.PublishAsync(notification, a => a.Invoke(), CancellationToken.None);
        }

        #endregion
    }
}
