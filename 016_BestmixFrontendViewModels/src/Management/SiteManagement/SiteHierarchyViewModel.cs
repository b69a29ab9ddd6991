/*
 * Shows all sites as a single-column hierarchical grid, lets the user rearrange them by drag and
 * drop, and sends the resulting structure to the backend as a queued function. OnInitialized loads
 * Sites, builds the grid context that reads Sites, and then adds the buttons. Drop handlers check
 * each move and then set HasStructureChanged. HasPendingChanges combines that flag with the base
 * class's changes. Save enqueues the full structure and clears the flag. Create or update
 * notifications for sites go through RefreshData, which may ask to save before reloading.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ButtonBar;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Management.SiteManagement;

public class SiteHierarchyViewModel : ViewModelBase, ICanSaveAndClose, ICanRefreshData, IDialogWrappable, IHasWindowUserSetting, IHasButtonBar, IHasButtonBarAutomationID, IHandle<EntityNotification>
{
    private IList<ListSite> _sites;
    public IList<ListSite> Sites
    {
        get => _sites;
        set
        {
            if (Equals(_sites, value))
            {
                return;
            }

            _sites = value;
            // Both access properties are computed from Sites, so bindings are told to re-evaluate
            // them whenever the list is replaced.
            OnPropertyChanged(nameof(HasAccessUpdate));
            OnPropertyChanged(nameof(HasAccessUpdateWithQueued));
            OnPropertyChanged(nameof(Sites));

        }
    }

    private NorrorelGridContext<ListSite> _hierarchyContext;

    public NorrorelGridContext<ListSite> HierarchyContext
    {
        get => _hierarchyContext;
        set
        {
            if (Equals(_hierarchyContext, value))
            {
                return;
            }
            _hierarchyContext = value;
            OnPropertyChanged(nameof(HierarchyContext));
        }
    }

    private NorrorelMenuItemCollection _buttons = new();
    public NorrorelMenuItemCollection Buttons
    {
        get => _buttons;
        set
        {
            if (Equals(_buttons, value))
            {
                return;
            }
            _buttons = value;
            OnPropertyChanged(nameof(Buttons));
        }
    }
    public string ButtonBarAutomationID => AutomationIdHelper.GetAutomationIdForToolBar(NorrorelTranslateToken.Navigation_Details);

    /// <summary>
    /// Set by ItemsDropped and cleared by LoadSites and Save; HasPendingChanges reads it alongside
    /// the base class's own tracking.
    /// </summary>
    private bool _hasStructureChanged;
    private bool HasStructureChanged
    {
        get => _hasStructureChanged;
        set
        {
            if (_hasStructureChanged == value)
            {
                return;
            }

            _hasStructureChanged = value;
            OnPropertyChanged(nameof(HasStructureChanged));
        }
    }


    /// <summary>
    /// Gates the save buttons and HasPendingChanges; the check is asked of Permissions for the
    /// whole Sites list at once.
    /// </summary>
    public bool HasAccessUpdate => Permissions.HasDataPermissionForAll(Sites, EntityPermission.Update);
    /// <summary>
    /// Same update check as HasAccessUpdate, additionally requiring the ShowHidden feature.
    /// </summary>
    public bool HasAccessUpdateWithQueued => Permissions.HasDataPermissionForAll(Sites, EntityPermission.Update) && Permissions.HasFeature(BestmixFeature.ShowHidden);

    /// <summary>
    /// Sites is loaded before the grid context is built and the buttons come last, so the button
    /// predicates find both in place.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        await LoadSites();
        HierarchyContext = await CreateHierarchyContext();
        CreateButtons();

    }

    private void CreateButtons()
    {
        // The predicates are passed as lambdas, so access is read again on each evaluation;
        // closing is allowed in every case.
        Buttons.Add(ButtonBuilder.CreateSaveCloseButton(this, () => HasAccessUpdate));
        Buttons.Add(ButtonBuilder.CreateSaveButton(this, () => HasAccessUpdate));
        Buttons.Add(ButtonBuilder.CreateCloseButton(this, () => true));
    }

    /// <summary>
    /// forceRefetch is handed straight to ApiClient; RefreshData passes true, initial loading uses
    /// the default.
    /// </summary>
    private async Task LoadSites(bool forceRefetch = false)
    {
        var data = await ApiClient.GetListObjects<ListSite>(forceRefetch: forceRefetch);

        Sites = data.ToJson().FromJson<List<ListSite>>();
        // Freshly loaded data matches the backend, so any recorded drops no longer apply.
        HasStructureChanged = false;
    }

    public override NorrorelImage Image => BestmixImage.Site;
    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_SiteHierarchy;

    /// <summary>
    /// Without update access this returns false even when the base reports changes, so no save
    /// prompt appears. With access, a single drop (flag true) is enough to return true.
    /// </summary>
    public override async Task<bool> HasPendingChanges()
    {
        bool hpc =  await base.HasPendingChanges();
        return HasAccessUpdate && (hpc || HasStructureChanged);
    }

    public override async Task<bool> HandlePendingChanges(Func<Task> confirmAction = null, Func<Task> denyAction = null)
    {
        // The base handler gets Save as its confirm action in place of the given confirmAction and
        // denyAction.
        return await base.HandlePendingChanges(async () => await Save());
    }

    protected override bool? ShowKeepPendingChangesMessage()
    {
        var message = BestmixToken.MsgBox_SavePendingChanges_SiteHierarchy;
        var title = NorrorelTranslateToken.MsgBox_SavePendingChangesTitle;

        return DialogProvider.ShowMessageBox(this, message, title, MsgBoxButton.YesNoCancel, MsgBoxImage.Question);
    }

    /// <summary>
    /// The lambda given to DynamicItems reads the Sites property each time it is called, so it
    /// follows a list reassigned by LoadSites rather than the one present at creation.
    /// </summary>
    public Task<NorrorelGridContext<ListSite>> CreateHierarchyContext()
    {
        var context = new NorrorelGridContext<ListSite>();

        context.AddFieldLabel(NorrorelTranslateToken.Field_Code, p => p.DisplayValue).WidthInStars = 1;

        context.DynamicItems = () => Sites;
        context.ShowGridLines = false;

        context.ShowIndicator = false;
        context.ShowAutoFilterRow = false;
        context.ShowColumnHeaders = false;
        context.AlternateRowColor = NorrorelColor.None;
        context.ShowSelectedOnFooter = true;
        context.ShowTotalOnFooter = true;

        // Moving rows is left to the grid itself; ItemsDropping only vetoes a move and
        // ItemsDropped only records it. Single mode limits dragging to one row.
        context.DragDropRelocationHandledByGridControl = true;
        context.DragDropMode = NorrorelGridDragDropMode.Single;
        context.ItemsDropping += ItemsDropping;
        context.ItemsDropped += ItemsDropped;

        context.IsHierarchical = true;
        return Task.FromResult(context);
    }


    public ListSite FindBaseSite()
    {
        // Single throws when no site or more than one site has Id -1, so Sites must contain
        // exactly one such entry wherever this is called.
        return Sites.Single(x=>x.Id == -1);
    }

    /// <summary>
    /// Returns false to refuse a drop. The base site may never be dragged and a drop needs a
    /// target. The base site accepts rows only as a child (OnItem). For example, a drop in any
    /// other target mode next to the base site is refused.
    /// </summary>
    private async Task<bool> ItemsDropping(IList<object> draggedRows, ListSite dropTarget, DragDropTargetMode dropTargetMode, object sourceDataContext, bool isSelfOriginated)
    {

        await Task.FromResult(false);

        var baseSite = FindBaseSite();
        if(draggedRows.Contains(baseSite))
        {
            return false;
        }

        if(dropTarget == null)
        {
            return false;
        }

        // ReferenceEquals works here because both values come from the same Sites list that
        // FindBaseSite searched.
        if (ReferenceEquals(dropTarget, baseSite) && dropTargetMode != DragDropTargetMode.OnItem)
        {
            return false;
        }

        return true;
    }

    private Task<bool> ItemsDropped(IList<object> draggedRows, ListSite dropTarget, DragDropTargetMode dropTargetMode, INorrorelGridContext src)
    {
        // The move has been allowed by ItemsDropping, so the structure now differs from what was
        // loaded.
        HasStructureChanged = true;

        return Task.FromResult(false);

    }

    /// <summary>
    /// Closes only when Save returns true.
    /// </summary>
    public async Task SaveAndClose()
    {
        if (await Save())
        {
            await TryCloseAsync(true);
        }
    }

    public async Task<bool> Save()
    {
        // Every site contributes one DTO with its HierarchicalId, ParentId and SiblingPosition, so
        // the whole structure is sent, not just the moved rows.
        var content = Sites.Select(x => new HierarchicalDto(x.HierarchicalId, x.ParentId, x.SiblingPosition)).ToList();
        var baseSite = FindBaseSite();

        // The function is enqueued and its task handed to the task manager instead of being
        // awaited. The flag below is therefore cleared, and true returned, once the job is queued.
        var job = await QueuedBackendClient.EnqueueFunction(BestmixDomainType.Site,ApiFunction.SetHierarchicalStructureForSiteQueued, new FunctionArgument().WithJsonObject(content));
        ApplicationServices.TaskManager.RegisterRunningTask("Change hierarchy".AsToken(), job.Task);


        HasStructureChanged = false;
        return true;


    }
    /// <summary>
    /// refreshMsg starts as false, so with no pending changes the reload happens without a prompt.
    /// With changes, a true answer saves first and then reloads, false reloads and drops the moves,
    /// and null skips the reload and keeps them.
    /// </summary>
    public async Task RefreshData(bool triggeredByNotification = false, bool showPendingChangesMessage = true)
    {
        bool? refreshMsg = false;
        if (await HasPendingChanges())
        {
            refreshMsg = ShowKeepPendingChangesMessage();

            if(refreshMsg == true)
            {
               await Save();
            }
        }

        if(refreshMsg != null)
        {
            // Reloads with forceRefetch so ApiClient is asked for data again, then expands the
            // tree if the context provides an ExpandAllNodes callback.
            await LoadSites(true);
            HierarchyContext?.ExpandAllNodes?.Invoke();
        }
    }

    public bool CanSave => true;
    public bool CanRefreshData => true;

    public WindowUserSetting WindowUserSetting { get; }
    public IList<DialogButton> CustomButtons { get; } = null;
    public string FooterText { get; } = null;


    private bool? _useModernStyle = null;
    public bool? UseModernStyle

    {
        get => _useModernStyle;
        set
        {
            if (Equals(_useModernStyle, value))
            {
                return;
            }

            _useModernStyle = value;
            OnPropertyChanged(nameof(UseModernStyle));
        }
    }

    private IDialog _wrapperParent = null;
    public IDialog WrapperParent
    {
        get => _wrapperParent;
        set
        {
            if (Equals(_wrapperParent, value))
            {
                return;
            }
            _wrapperParent = value;
            OnPropertyChanged(nameof(WrapperParent));
        }
    }
    public bool IsResizable { get; }

    private Func<bool, Task> _closeDialog;
    public Func<bool, Task> CloseDialog
    {
        get => _closeDialog;
        set
        {
            if (Equals(_closeDialog, value))
            {
                return;
            }
            _closeDialog = value;
            OnPropertyChanged(nameof(CloseDialog));
        }
    }

    public virtual async Task HandleAsync(EntityNotification entityNotification, CancellationToken cancellationToken)
    {
        // The notification's type name is resolved and its name compared with the Site type's
        // name; an unresolved name yields null and the notification is ignored.
        var wasSite = NorrorelDomainType.GetByName(entityNotification.DomainObjectType)?.Name == BestmixDomainType.Site.Name;
        if (!wasSite)
        {
            return;
        }
        // Any other action leaves the grid as it is.
        if (entityNotification.Action == EntityAction.Create || entityNotification.Action == EntityAction.Update)
        {
            // A create or update elsewhere reloads Sites, asking first when there are unsaved moves.
            await RefreshData(true);
        }
    }


    private bool _reserveSpaceForBottomButtons = true;
    public bool ReserveSpaceForBottomButtons
    {
        get => _reserveSpaceForBottomButtons;
        set
        {
            if (_reserveSpaceForBottomButtons == value)
            {
                return;
            }
            _reserveSpaceForBottomButtons = value;
            OnPropertyChanged(nameof(ReserveSpaceForBottomButtons));
        }
    }
}
