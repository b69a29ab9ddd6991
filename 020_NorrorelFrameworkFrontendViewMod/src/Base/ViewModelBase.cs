/*
 * Provides the common base for screens in a Caliburn.Micro conductor hierarchy. It reaches shared
 * services and builders through two static holders, which must be assigned before any instance
 * uses members that read them with `!`. It runs backend and shared functions under a wait cursor
 * and busy indicator, and shows a message box when a call fails. Sealed overrides of Caliburn's
 * lifecycle hooks wrap the virtual OnInitialized, OnActivated, OnDeactivated and OnViewLoaded in
 * tracking requests. Closing runs TryCloseAsync, then CanCloseAsync and HandlePendingChanges; a
 * deactivation with close then unsubscribes, disposes contexts and registered disposables,
 * notifies the tab manager, calls OnCleanup and marks the instance disposed.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.ViewModelFunctions;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Builders;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Security;
using Norrorel.Framework.SharedFunctions;
using Norrorel.Framework.Tracking;
using Norrorel.Framework.UserSettings;
using Caliburn.Micro;
using Newtonsoft.Json;

namespace Norrorel.Framework.Frontend.ViewModels.Base;

/// <summary>
/// Conducts child screens with one active at a time, receives UI language changes through the event
/// aggregator, and routes progress notifications to handlers registered by long-running task id.
/// </summary>
public abstract class ViewModelBase : Conductor<IScreen>.Collection.OneActive, INorrorelViewModel, IHandle<UiLanguageChanged>, ICanExecuteApiFunction, IHasProgressNotification, ICanExecuteSharedFunction
{
    /// <summary>
    /// Shared by all instances: each constructor takes the current value and then increments it, so
    /// ids start at 0 in creation order.
    /// </summary>
    private static int _counter = 0;
    /// <summary>
    /// Every view model reads the same static holder, so it must be set before a property that
    /// dereferences it with `!` is used, or that property throws NullReferenceException.
    /// </summary>
    private static IApplicationServices? _applicationServices;
    private static IBuilderServices? _builders;
    private IList<NorrorelMenuItem>? _tabContextMenuItems;
    private ITabManager? _tabManager;
    private BusyStatus _busyStatus;
    private bool _isPoppedOut;
    private bool _isClosed;
    private bool _isDisposed;
    /// <summary>
    /// True only while the busy-item ExecuteFunction overload is awaiting the API;
    /// HasPendingChanges polls it.
    /// </summary>
    private bool _isFunctionExecuting;

    /// <summary>
    /// Comes from the current application object rather than from ApplicationServices, so it works
    /// even when the static services are unset.
    /// </summary>
    public INorrorelApiClient ApiClient => NorrorelApplication.CurrentApplication.ApiClient;

    public static IApplicationServices? ApplicationServices
    {
        get => _applicationServices;
        set => _applicationServices = value;
    }

    public static IBuilderServices? Builders
    {
        get => _builders;
        set => _builders = value;
    }

    public INotificationApiClient? NotificationApiClient => ApplicationServices?.NotificationApiClient;
    public IWaitCursor? WaitCursor => ApplicationServices?.WaitCursor;

    public IDialogProvider? DialogProvider => ApplicationServices?.DialogProvider;

    public IViewModelFactory? ViewModelFactory => ApplicationServices?.ViewModelFactory;

    public ISharedFunctionExecutorFactory? SharedFunctionExecutorFactory =>
        ApplicationServices?.SharedFunctionExecutorFactory;

    public INorrorelClientContext? ClientContext => ApplicationServices?.ClientContext;

    /// <summary>
    /// Casts to INorrorelContext to reach Permissions and falls back to PermissionSet.Unauthorized
    /// when there is no client context.
    /// </summary>
    public PermissionSet Permissions => ((INorrorelContext?)ClientContext)?.Permissions ?? PermissionSet.Unauthorized;

    public IUiThreadInvoker? UiThreadInvoker => ApplicationServices?.UiThreadInvoker;

    public IClipboardProvider? ClipboardProvider => ApplicationServices?.ClipboardProvider;
    public IEventAggregator? EventAggregator => ApplicationServices?.EventAggregator;

    public IUserSettingsService? UserSettingsService => ApplicationServices?.UserSettingsService;

    public IGridContextBuilder? GridContextBuilder => Builders?.GridContextBuilder;

    public IHeaderFormContextBuilder? HeaderFormContextBuilder => Builders?.HeaderFormContextBuilder;

    public IButtonBuilder? ButtonBuilder => Builders?.ButtonBuilder;

    public IDynamicQueryBuilder? DynamicQueryBuilder => Builders?.DynamicQueryBuilder;

    public ICommandBuilder? CommandBuilder => Builders?.CommandBuilder;

    public ISharedBusinessServices? SharedBusinessServices => ApplicationServices?.SharedBusinessServices;

    public IQueuedBackendClient? QueuedBackendClient => ApplicationServices?.QueuedBackendClient;

    /// <summary>
    /// Goes through the GetView override, so it yields null once the screen is closing or closed.
    /// </summary>
    public object? View => GetView(context: null);

    public virtual NorrorelTranslateToken DisplayToken { get; }

    /// <summary>
    /// The getter always reads DisplayToken's translated value, so a value assigned here is stored
    /// in the base but is not what this getter returns.
    /// </summary>
    public sealed override string? DisplayName
    {
        get => DisplayToken?.TokenTranslatedValue;
        set => base.DisplayName = value;
    }

    public IList<NorrorelMenuItem>? TabContextMenuItems
    {
        get => _tabContextMenuItems;
        set
        {
            _tabContextMenuItems = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(TabContextMenuItems)));
        }
    }

    public ITabManager? TabManager
    {
        get => _tabManager;
        set
        {
            _tabManager = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(TabManager)));
        }
    }

    public virtual bool IsDetailScreen => false;

    /// <summary>
    /// A fresh GetInstance call on every read; it needs UserSettingsService to be available.
    /// </summary>
    public NorrorelButtonBarSettings ButtonBarSettings => NorrorelButtonBarSettings.GetInstance(UserSettingsService!);

    public virtual bool IsPinned => false;

    public virtual bool IsVisible => true;

    /// <summary>
    /// Unlike Permissions, this dereferences ClientContext directly and has no Unauthorized
    /// fallback.
    /// </summary>
    public bool ShowPrices => ClientContext!.Permissions.ShowPrices;

    protected ClosingTracker ClosingTracker { get; }
    /// <summary>
    /// Reflects the ClosingTracker scope that TryCloseAsync holds for the whole of its run.
    /// </summary>
    public bool IsClosing => ClosingTracker.IsClosing;

    private readonly int _uniqueObjectId;
    /// <summary>
    /// Filled by DisposeOnClose and disposed in insertion order only when the screen is deactivated
    /// with close.
    /// </summary>
    private readonly IList<IDisposable> _toDisposeOnClose;
    /// <summary>
    /// Keyed by LongRunningTaskId, so only one handler can be registered per task id.
    /// </summary>
    private readonly Dictionary<String, IProgressNotificationHandler> _progressNotificationHandlers;

    /// <summary>
    /// Gives each screen a placeholder DisplayToken made of the missing-token text and the type
    /// name, which is shown until a subclass overrides DisplayToken. It also picks a one-by-one
    /// close strategy, so children are asked in turn whether they may close.
    /// </summary>
    protected ViewModelBase()
    {
        _uniqueObjectId = _counter++;
        _toDisposeOnClose = new List<IDisposable>();
        ClosingTracker = new ClosingTracker();
        _progressNotificationHandlers = new Dictionary<String, IProgressNotificationHandler>();

        BusyStatus = new BusyStatus(this);
        DisplayToken = NorrorelTranslateToken.FromText(
            $"{NorrorelTranslateToken.MissingToken.TokenTranslatedValue}-{GetType().NameWithGeneric()}");
        CloseStrategy = (ICloseStrategy<IScreen>)Strategies.CloseChildrenStrategy.OneByOne;
    }

    /// <summary>
    /// Passing the screen itself is ignored. Null clears Parent without wiring anything. Any other
    /// parent is conducted with via ConductWith, so this screen activates, deactivates and closes
    /// along with it.
    /// </summary>
    public void SetParentConductor(INorrorelViewModel? parentvm)
    {
        if (parentvm == (object)this)
            return;
        Parent = parentvm;
        if (parentvm == null)
            return;
        this.ConductWith(parentvm);
    }

    /// <summary>
    /// Raises IsFunctionExecuting and keeps the wait cursor and a busy indicator over the given
    /// items only while the API call is awaited. On failure it shows the reason in a message box
    /// and still returns the response. The finally block clears the flag even when the API call
    /// throws.
    /// </summary>
    public async Task<FunctionResponse> ExecuteFunction(
        NorrorelApiFunction function,
        IDomainObject? entity,
        FunctionArgument? arg = null,
        IProgressNotificationHandler? progressHandler = null,
        params ICanBeBusy[] busyItems)
    {
        try
        {
            IsFunctionExecuting = true;
            FunctionResponse response;
            using (WaitCursor!.CreateWaitCursor())
            using (_ = new BusyIndicator(this, busyItems))
                response = await ApiClient!.ExecuteFunction(function, entity, arg, progressHandler);

            // Runs after the cursor and busy scopes have ended, so the dialog is not shown under a
            // wait cursor.
            if (!response.Success)
                DialogProvider!.ShowMessageBox(this, response.ReasonFailure!, response.ReasonFailureTitle!,
                    image: GetMessageBoxImage(response.Image));
            return response;
        }
        finally
        {
            IsFunctionExecuting = false;
        }
    }

    /// <summary>
    /// A plain pass-through to the API client: no wait cursor, busy indicator, executing flag or
    /// failure dialog.
    /// </summary>
    public Task ExecuteTypedFunction<TArgs>(
        NorrorelApiFunction apiFunction,
        IDomainObject domainObject,
        TArgs functionArgument)
    {
        return ApiClient!.ExecuteTypedFunction(apiFunction, domainObject, functionArgument);
    }

    /// <summary>
    /// Same pass-through as above, returning the typed result from the API client.
    /// </summary>
    public Task<TResult> ExecuteTypedFunction<TArgs, TResult>(NorrorelApiFunction apiFunction,
        IDomainObject domainObject, TArgs functionArgument)
    {
        return ApiClient!.ExecuteTypedFunction<TArgs, TResult>(apiFunction, domainObject, functionArgument);
    }

    /// <summary>
    /// Builds an executor for the shared function from the factory, with the shared business
    /// services, and hands it to the protected overload that adds tracking and UI feedback.
    /// </summary>
    public Task<FunctionResponse> ExecuteSharedFunction<T>(
        NorrorelSharedFunction function,
        T entity,
        FunctionArgument? arg = null)
    {
        return ExecuteSharedFunction(SharedFunctionExecutorFactory!.GetSharedFunctionExecutor(function, SharedBusinessServices!), entity,
            arg);
    }

    /// <summary>
    /// Accepts only functions flagged NoWorkingCopy and throws ArgumentException otherwise. A fresh
    /// instance of the function's domain type serves as the entity. On failure it returns null
    /// after ExecuteFunction has shown the message box; on success it deserializes Result.Json into
    /// TResult.
    /// </summary>
    public async Task<TResult?> ExecuteNoWorkingCopyFunction<TResult>(
        NorrorelApiFunction function, CustomFunctionArgument? arg = null) where TResult : class
    {
        if (function.NoWorkingCopy == false)
            throw new ArgumentException();
        // ForDomainType needs a public parameterless constructor and must implement IDomainObject,
        // or Activator or the cast throws.
        var dummy = (IDomainObject)Activator.CreateInstance(function.ForDomainType)!;
        FunctionResponse response = await ExecuteFunction(function, dummy, arg);
        if (!response.Success)
            return null;
        return response.Result.Json.FromJson<TResult>();
    }

    protected async Task<FunctionResponse> ExecuteSharedFunction<T>(
        ISharedFunctionExecutor executor,
        T entity,
        FunctionArgument? arg = null)
    {
        // Times the whole call and tags it with the executor's type name. In the label, nameof(T)
        // produces the literal text "T", whereas the StartRequest name below uses typeof(T).Name.
        using var sw =
            new StopWatchTimer(
                () => $"{nameof(ViewModelBase)}.{nameof(ExecuteSharedFunction)}<{nameof(T)}>({executor.GetType().Name})",
                NorrorelTrackCategory.ExecuteSharedFunction,
                new NorrorelTrackProperties
                {
                    { "SharedFunction", executor.GetType().Name }
                });
        // The entity has to be on the executor before Execute runs, because Execute only receives
        // the argument.
        executor.Entity = entity;
        FunctionResponse response;
        // The wait cursor, a busy indicator with no extra items and a tracking request all span
        // just the awaited Execute call.
        using (WaitCursor!.CreateWaitCursor())
        using (_ = new BusyIndicator(this))
        using (StartRequest(
                   $"{GetType().Name}.{nameof(ExecuteSharedFunction)}<{typeof(T).Name}>({executor.GetType().Name})"))
            response = await executor.Execute(arg);

        if (!response.Success)
            ShowFailMessageBox(response);
        return response;
    }

    protected void ShowFailMessageBox(FunctionResponse response)
    {
        DialogProvider!.ShowMessageBox(this, response.ReasonFailure!, response.ReasonFailureTitle!,
            image: GetMessageBoxImage(response.Image));
    }

    /// <summary>
    /// A call with four or fewer arguments binds to this non-params overload, which forwards an
    /// empty busy-item array to the full version.
    /// </summary>
    public Task<FunctionResponse> ExecuteFunction(
        NorrorelApiFunction apiFunction,
        IDomainObject? domainObject,
        FunctionArgument? functionArgument = null,
        IProgressNotificationHandler? progressHandler = null)
    {
        return ExecuteFunction(apiFunction, domainObject, functionArgument, progressHandler, Array.Empty<ICanBeBusy>());
    }

    /// <summary>
    /// Compares names with static Equals, so a null name falls through without throwing. Cancel and
    /// any unrecognized name, including null, both map to Error; for example, "Warning" yields
    /// Warning, while "Foo" yields Error.
    /// </summary>
    public MsgBoxImage GetMessageBoxImage(string image)
    {
        return image switch
        {
            _ when Equals(image, NorrorelImage.Cancel.Name) => MsgBoxImage.Error,
            _ when Equals(image, NorrorelImage.Information.Name) => MsgBoxImage.Information,
            _ when Equals(image, NorrorelImage.None.Name) => MsgBoxImage.None,
            _ when Equals(image, NorrorelImage.Warning.Name) => MsgBoxImage.Warning,
            _ => MsgBoxImage.Error
        };
    }

    /// <summary>
    /// Shows the dialog synchronously and then returns an already completed task.
    /// </summary>
    public Task NotYetImplementedAsync()
    {
        NotYetImplemented();
        return Task.FromResult(false);
    }

    public void NotYetImplemented()
    {
        DialogProvider!.ShowMessageBox(this, NorrorelTranslateToken.FromText("This is not yet implemented"),
            NorrorelTranslateToken.FromText("Sorry..."),
            image: MsgBoxImage.Hand);
    }

    public virtual NorrorelImage Image => NorrorelImage.NotSet;

    public virtual NorrorelTranslateToken ImageTooltip => NorrorelTranslateToken.NullToken;

    /// <summary>
    /// Created in the constructor with this screen as its owner; setting it raises change
    /// notification so bindings pick up a replacement.
    /// </summary>
    public BusyStatus BusyStatus
    {
        get => _busyStatus;
        set
        {
            _busyStatus = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(BusyStatus)));
        }
    }

    public bool IsPoppedOut
    {
        get => _isPoppedOut;
        protected set
        {
            _isPoppedOut = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsPoppedOut)));
        }
    }

    /// <summary>
    /// Needs TabManager. The tab manager moves this screen out first, then IsPoppedOut is raised,
    /// and a new container wrapping the same tab manager is returned.
    /// </summary>
    public IPoppedOutContainerViewModel PopOut()
    {
        TabManager!.PopOut(this);
        IsPoppedOut = true;

        return new PoppedOutTabControlContainerViewModel(TabManager);
    }

    /// <summary>
    /// Reverses PopOut through the same TabManager and clears IsPoppedOut.
    /// </summary>
    public void PopIn()
    {
        TabManager!.PopIn(this);
        IsPoppedOut = false;
    }

    /// <summary>
    /// Returning null while closing or after close stops Caliburn from binding a new view to a
    /// screen that is on its way out.
    /// </summary>
    public override object? GetView(object? context = null)
    {
        if (IsClosing || IsClosed) //disallow further use of this viewmodel
            return null;

        return base.GetView(context);
    }

    /// <summary>
    /// The pass-through hooks here and below are sealed only so subclasses cannot override them;
    /// subclasses use the virtual Task-returning hooks instead.
    /// </summary>
    protected sealed override void OnViewAttached(object view, object context)
    {
        base.OnViewAttached(view, context);
    }

    protected sealed override void OnViewReady(object view)
    {
        base.OnViewReady(view);
    }

    /// <summary>
    /// Being async void, this is not awaited by Caliburn: base handling finishes first, and then
    /// OnViewLoaded() runs inside a tracking request.
    /// </summary>
    protected sealed override async void OnViewLoaded(object view)
    {
        base.OnViewLoaded(view);
        await ExecuteWithLogging(OnViewLoaded, nameof(OnViewLoaded));
    }

    public virtual Task OnViewLoaded()
    {
        return Task.CompletedTask;
    }

    protected sealed override void OnActivationProcessed(IScreen item, bool success)
    {
        base.OnActivationProcessed(item, success);
    }

    /// <summary>
    /// Order matters: base initialization, then the default tab context menu (null when there is no
    /// TabManager), then subscription on the publishing thread so UiLanguageChanged messages
    /// arrive, and finally the subclass's OnInitialized.
    /// </summary>
    protected sealed override async Task OnInitializeAsync(CancellationToken cancellationToken)
    {
        await base.OnInitializeAsync(cancellationToken);
        TabContextMenuItems = TabManager?.CreateDefaultTabButtons(this, CommandBuilder!);
        EventAggregator!.SubscribeOnPublishedThread((object)this);
        await ExecuteWithLogging(OnInitialized, nameof(OnInitialized));
    }

    public virtual Task OnInitialized()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// The IsActive guard means a second activation of an already active screen neither
    /// re-activates the base nor runs OnActivated again.
    /// </summary>
    protected sealed override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        if (!IsActive)
        {
            await base.OnActivateAsync(cancellationToken);
            await ExecuteWithLogging(OnActivated, nameof(OnActivated));
        }
    }

    public virtual Task OnActivated()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Once disposed, further deactivations do nothing. OnDeactivated runs when the screen is
    /// active or is closing.
    /// </summary>
    protected sealed override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
    {
        if (IsDisposed)
            return;

        if (IsActive | close)
            await ExecuteWithLogging(() => OnDeactivated(close), nameof(OnDeactivated));

        // On close, it stops receiving aggregator messages first. It then disposes each public
        // property whose declared type is a grid context, form context or disposable list; values
        // that are null or not IDisposable are skipped. Next come the registered disposables, base
        // deactivation, tab-manager notification and OnCleanup, and only at the end is IsDisposed
        // set.
        if (close)
        {
            EventAggregator!.Unsubscribe((object)this);
            foreach (PropertyInfo property in GetType().GetProperties())
                if (typeof(INorrorelGridContext).IsAssignableFrom(property.PropertyType)
                    || typeof(INorrorelFormContext).IsAssignableFrom(property.PropertyType)
                    || typeof(INorrorelDisposableList).IsAssignableFrom(property.PropertyType))
                    (property.GetValue(this) as IDisposable)?.Dispose();

            foreach (IDisposable iDisposable in _toDisposeOnClose)
                iDisposable.Dispose();

            await base.OnDeactivateAsync(close, cancellationToken);
            await CloseFromTabManager();
            await OnCleanup();
            IsDisposed = true;
        }
        else
        {
            // On a plain deactivation, the base is called only when there is an active child to
            // deactivate.
            if (ActiveItem != null)
                await base.OnDeactivateAsync(close, cancellationToken);
        }
    }

    /// <summary>
    /// Registrations are kept until close with no duplicate check, so an object added twice is
    /// disposed twice.
    /// </summary>
    protected void DisposeOnClose(IDisposable disposable)
    {
        _toDisposeOnClose.Add(disposable);
    }

    public virtual Task OnDeactivated(bool close)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Set by CloseFromTabManager and reset at the start of TryCloseAsync; GetView and
    /// CanCloseAsync both consult it.
    /// </summary>
    public bool IsClosed
    {
        get => _isClosed;
        protected set
        {
            _isClosed = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsClosed)));
        }
    }

    public bool IsDisposed
    {
        get => _isDisposed;
        protected set
        {
            _isDisposed = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsDisposed)));
        }
    }

    /// <summary>
    /// Routes through the PropertyChangedEventArgs overload, using the caller's member name when
    /// none is given.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// The property name is taken from the member accessed in the lambda, for example () =&gt;
    /// ValidationErrors.
    /// </summary>
    protected void OnPropertyChanged<TProperty>(System.Linq.Expressions.Expression<Func<TProperty>> property)
    {
        NotifyOfPropertyChange(property);
    }

    /// <summary>
    /// Holds the closing scope for the whole method and resets IsClosed, so CanCloseAsync runs the
    /// real checks. A TargetInvocationException wrapping an InvalidOperationException from the base
    /// close is ignored. CloseFromTabManager then runs whether or not the base close went ahead.
    /// </summary>
    public override async Task TryCloseAsync(bool? dialogResult = null)
    {
        using IDisposable disposable = ClosingTracker.BeginClosing();
        IsClosed = false;
        try
        {
            await base.TryCloseAsync(dialogResult);
        }
        catch (Exception ex) when (ex is TargetInvocationException && ex.InnerException is InvalidOperationException)
        {
        }

        await CloseFromTabManager();
    }

    private async Task CloseFromTabManager()
    {
        // A screen counts as closed only when it is top-level (no parent) or sits in a popped-out
        // container. For example, a child conducted inside another view model keeps IsClosed
        // false, and the tab manager is not told.
        IsClosed = Parent == null || Parent is PoppedOutTabControlContainerViewModel;
        if (IsClosed)
            await (TabManager?.TabWasClosed(this) ?? Task.CompletedTask);
    }

    /// <summary>
    /// An already closed screen may close without asking. Otherwise its own CanClose must agree
    /// first, and the children are queried only after that.
    /// </summary>
    public sealed override async Task<bool> CanCloseAsync(CancellationToken cancellationToken)
    {
        bool flag = IsClosed;
        if (!flag)
        {
            flag = await CanClose();
            if (flag)
                flag = await CanCloseAllChildItems();
        }

        return flag;
    }

    /// <summary>
    /// Disposes the invoker's FocusCleaner as the method returns the pending-changes task.
    /// </summary>
    public virtual Task<bool> CanClose()
    {
        using IDisposable disposable = UiThreadInvoker!.FocusCleaner;
        return HandlePendingChanges();
    }

    protected async Task<bool> CanCloseAllChildItems()
    {
        // With the one-by-one strategy, each child is asked in turn, and CloseCanOccur reports
        // whether all of them agreed.
        return (await CloseStrategy.ExecuteAsync(Items)).CloseCanOccur;
    }

    /// <summary>
    /// Children are closed only after all of them agree. Items is copied with ToList because
    /// deactivating with close removes each item from the collection being iterated.
    /// </summary>
    protected async Task<bool> CloseAllChildItems()
    {
        bool flag = await CanCloseAllChildItems();
        if (flag)
            foreach (IScreen item in Items.ToList())
                await DeactivateItemAsync(item, true, CancellationToken.None);
        return flag;
    }

    /// <summary>
    /// After the base switches the active item, the new item can react if it implements
    /// IHandleTabActivated; a null item simply does not match.
    /// </summary>
    protected override async Task ChangeActiveItemAsync(IScreen newItem, bool closePrevious,
        CancellationToken cancellationToken)
    {
        await base.ChangeActiveItemAsync(newItem, closePrevious, cancellationToken);
        if (newItem is IHandleTabActivated handleTabActivated)
            await handleTabActivated.OnTabActivated();
    }

    /// <summary>
    /// Private, yet it raises change notification like the public flags.
    /// </summary>
    private bool IsFunctionExecuting
    {
        get => _isFunctionExecuting;
        set
        {
            _isFunctionExecuting = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsFunctionExecuting)));
        }
    }

    /// <summary>
    /// The default polls every 50 ms while a function is executing. The post-increment check allows
    /// 20 delays (about one second) before the loop ends, after which it reports false in every
    /// case; subclasses override it to detect real changes.
    /// </summary>
    public virtual async Task<bool> HasPendingChanges()
    {
        int retryTimeout = 0;
        while (IsFunctionExecuting && retryTimeout++ < 20)
            await Task.Delay(50);
        return await Task.FromResult(false);
    }

    /// <summary>
    /// Returns true at once when there is nothing pending. Otherwise the Yes/No/Cancel result
    /// decides: Cancel (null) returns false and blocks the close, No (false) runs denyAction, and
    /// Yes (true) runs confirmAction, both of those returning true.
    /// </summary>
    public virtual async Task<bool> HandlePendingChanges(
        Func<Task>? confirmAction = null,
        Func<Task>? denyAction = null)
    {
        if (!await HasPendingChanges())
            return true;
        bool? nullable = ShowKeepPendingChangesMessage();
        if (!nullable.HasValue)
            return false;
        bool? flag = nullable;
        bool flag2 = false;
        // Equivalent to testing flag == false: true only when the user answered No.
        if (flag.GetValueOrDefault() == flag2 && flag.HasValue)
        {
            if (denyAction != null)
                await denyAction();
            return true;
        }

        if (confirmAction != null)
            await confirmAction();
        return true;
    }

    /// <summary>
    /// Virtual so screens can supply their own wording; it must keep returning null for Cancel,
    /// because HandlePendingChanges treats null as "stay open".
    /// </summary>
    protected virtual bool? ShowKeepPendingChangesMessage()
    {
        return DialogProvider!.ShowMessageBox(
            this,
            NorrorelTranslateToken.MsgBox_KeepPendingChanges_Default,
            NorrorelTranslateToken.MsgBox_KeepPendingChangesTitle,
            MsgBoxButton.YesNoCancel,
            MsgBoxImage.None);
    }

    /// <summary>
    /// The last step of a close, run just before IsDisposed is set.
    /// </summary>
    protected virtual Task OnCleanup()
    {
        return Task.CompletedTask;
    }

    public void AddProgressNotificationHandler(IProgressNotificationHandler handler)
    {
        // Dictionary.Add throws if a handler with the same task id is already registered.
        _progressNotificationHandlers.Add(handler.LongRunningTaskId, handler);
    }

    public void RemoveProgressNotificationHandler(IProgressNotificationHandler handler)
    {
        // A null handler or an unknown id is ignored. After removal, the server is told the task
        // finished in a background Task.Run that is not awaited, so its errors are not observed
        // here.
        if (handler?.LongRunningTaskId != null &&
            _progressNotificationHandlers.ContainsKey(handler.LongRunningTaskId))
        {
            _progressNotificationHandlers.Remove(handler.LongRunningTaskId);
            Task.Run(async () => { await NotificationApiClient!.FinishLongRunningTask(handler.LongRunningTaskId); });
        }
    }

    public async Task HandleAsync(IProgressNotification notification, CancellationToken cancellationToken)
    {
        // Only notifications whose task id has a registered handler are forwarded; all others are
        // dropped.
        if (notification.LongRunningTaskId != null &&
            _progressNotificationHandlers.ContainsKey(notification.LongRunningTaskId))
            await _progressNotificationHandlers[notification.LongRunningTaskId].Handle(notification);
    }

    public virtual void NotifyValidation()
    {
        // Notifies both validation properties so bindings re-read whatever subclasses return.
        NotifyOfPropertyChange(() => HasValidationErrors);
        NotifyOfPropertyChange(() => ValidationErrors);
    }

    public virtual bool HasValidationErrors => false;

    public virtual NorrorelFieldErrors? ValidationErrors => null;

    /// <summary>
    /// A new empty set is built on every read, so changes made to the returned set are not kept.
    /// </summary>
    public virtual HashSet<string> ValidationFieldNamesToExclude => new HashSet<string>();

    protected virtual void ShowSaveFailedMessage(IDomainObject entity, FunctionResponse? response = null)
    {
        // Builds up to two lines: one when any unique-constraint error exists and one when any
        // other error exists. For example, errors {NotUnique, Required} give both lines. TrimEnd
        // removes the final "\n"; with no errors the message is empty.
        NorrorelFieldErrors uniqueErrors = entity.GetUniqueErrors();
        string message = string.Empty;
        if (HasUniqueErrorType(uniqueErrors))
            message = $"{message}{NorrorelTranslateToken.MsgBox_CombinationNotUnique.TokenTranslatedValue}\n";
        if (HasNonUniqueErrorType(uniqueErrors))
            message = $"{message}{NorrorelTranslateToken.MsgBox_StillRequiredFields.TokenTranslatedValue}\n";
        
        DialogProvider!.ShowMessageBox(this, message.TrimEnd().AsToken(), NorrorelTranslateToken.MsgBox_SaveFailedTitle,
            image: MsgBoxImage.Error);
    }

    protected bool HasUniqueErrorType(NorrorelFieldErrors uniqueErrors)
    {
        // Complements HasNonUniqueErrorType: this one matches errors whose token is
        // CombinationNotUnique or NotUnique.
        return uniqueErrors.Any(x =>
            x.ErrorTokenName == NorrorelTranslateToken.CombinationNotUnique.TokenName ||
            x.ErrorTokenName == NorrorelTranslateToken.NotUnique.TokenName);
    }

    protected bool HasNonUniqueErrorType(NorrorelFieldErrors uniqueErrors)
    {
        // True when at least one error has a token other than the two uniqueness tokens.
        return uniqueErrors.Any(x =>
            x.ErrorTokenName != NorrorelTranslateToken.CombinationNotUnique.TokenName &&
            x.ErrorTokenName != NorrorelTranslateToken.NotUnique.TokenName);
    }

    protected NorrorelTrackRequest? StartRequest([CallerMemberName] string memberName = "")
    {
        // The tracking name is the generic-aware type name plus the caller's member name; callers
        // dispose the request to end it.
        return NorrorelTracker.StartRequest(GetType().NameWithGeneric() + "." + memberName);
    }

    protected async Task ExecuteWithLogging(Func<Task> execute, [CallerMemberName] string memberName = "")
    {
        using NorrorelTrackRequest? trackRequest =
            NorrorelTracker.StartRequest(GetType().NameWithGeneric() + "." + memberName);
        Task task = execute();
        if (task.IsCompleted)
            trackRequest?.CancelTracking();
        await task;
    }

    protected async Task<T> ExecuteWithLogging<T>(Func<Task<T>> execute, [CallerMemberName] string memberName = "")
    {
        using NorrorelTrackRequest? trackRequest =
            NorrorelTracker.StartRequest(GetType().NameWithGeneric() + "." + memberName);
        Task<T> task = execute();
        if (task.IsCompleted)
            trackRequest?.CancelTracking();
        return await task;
    }

    /// <summary>
    /// Fetched through GetInstance on every read and needs UserSettingsService.
    /// </summary>
    public virtual Zoomer Zoomer => Zoomer.GetInstance(UserSettingsService!);

    /// <summary>
    /// Built from the plain runtime type name, without generic arguments.
    /// </summary>
    public virtual string AutomationId => AutomationIdHelper.GetAutomationIdForViewModel(GetType().Name);

    public static void ActivateChildWindow(ViewModelBase viewAware)
    {
        // The view can be a Window itself or an element hosted in one. GetWindow returns null for
        // an element that is not hosted, in which case nothing is activated.
        if (viewAware.GetView() is Window window)
        {
            window.Activate();
        }
        else if (viewAware.GetView() is DependencyObject dependencyObject)
        {
            Window? window1 = Window.GetWindow(dependencyObject);
            window1?.Activate();
        }
    }

    public virtual void OnUiLanguageChanged()
    {
    }

    /// <summary>
    /// Implemented explicitly so language changes reach subclasses only through
    /// OnUiLanguageChanged, which runs synchronously.
    /// </summary>
    Task IHandle<UiLanguageChanged>.HandleAsync(UiLanguageChanged message, CancellationToken cancellationToken)
    {
        OnUiLanguageChanged();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Exposes Caliburn's child collection through the INorrorelViewModel interface.
    /// </summary>
    IObservableCollection<IScreen> INorrorelViewModel.Items => Items;

    /// <summary>
    /// Stores the value and raises change notification for the property when the value differs;
    /// returns whether it changed. The screens call this under the names below as well.
    /// </summary>
    protected bool SetField<TValue>(ref TValue field, TValue value, [CallerMemberName] string propertyName = null)
    {
        // Uses the default equality comparer for TValue: an equal value leaves the field unchanged
        // and raises no notification.
        if (EqualityComparer<TValue>.Default.Equals(field, value))
        {
            return false;
        }

        field = value;
        NotifyOfPropertyChange(propertyName);
        return true;
    }

    protected bool SetProperty<TValue>(ref TValue field, TValue value, [CallerMemberName] string propertyName = null) => SetField(ref field, value, propertyName);

    protected bool SetAndNotify<TValue>(ref TValue field, TValue value, [CallerMemberName] string propertyName = null) => SetField(ref field, value, propertyName);

    protected bool SetPropertyValue<TValue>(ref TValue field, TValue value, [CallerMemberName] string propertyName = null) => SetField(ref field, value, propertyName);

    /// <summary>
    /// Raises a notification without storing anything; it defaults to the caller's member name.
    /// </summary>
    protected void NotifyChanged([CallerMemberName] string propertyName = null) => NotifyOfPropertyChange(propertyName);
}
