/*
 * A base view model for a window that loads a list of processing rows from the backend, shows them
 * in a grid and sends the edited rows back. On initialization it builds a save/close button bar
 * and loads the window's size setting. It then gets a grid context from the subclass and loads the
 * rows by running the calculate function with an optional integer argument. Saving runs the
 * execute function with only the changed rows and the reason string, then reloads. When the window
 * closes and the discard flag is set, the configuration is closed through the API client.
 */
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ButtonBar;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.BatchProcessing;
using Caliburn.Micro;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.EntityProcessing;

/// <summary>
/// Rows must implement IBatchProcessingRow, which gives the Id, HasChanges and SetSnapshot members
/// used by the change tracking below. Working-dataset messages are accepted but ignored unless a
/// subclass overrides HandleAsync.
/// </summary>
public abstract class EntityProcessingViewModel<TBatchProcessingRow> : ViewModelBase, ICanSaveAndClose, IHasButtonBar, IHandle<NorrorelWorkingDatasetKey> where TBatchProcessingRow : IBatchProcessingRow
{
    private WindowUserSetting _windowUserSetting;
    private NorrorelMenuItemCollection _buttons;
    private int? _calculateBatchProcessingRowsIntArgument;
    private bool _isViewMode;
    private List<TBatchProcessingRow> _entities;
    private INorrorelGridContext _gridContext;
    private bool _discardConfigurationOnProcessFinish;
    private AuditTrailReasonForChange _reasonForChange;
    private string _reasonForChangeString;

    protected EntityProcessingViewModel(Configuration entity, bool discardConfigurationOnProcessFinish)
    {
        Entity = entity;
        DiscardConfigurationOnProcessFinish = discardConfigurationOnProcessFinish;
    }

    /// <summary>
    /// Subclasses supply the backend function that LoadEntities runs to produce the rows.
    /// </summary>
    protected abstract NorrorelApiFunction CalculateBatchProcessingRows { get; }

    /// <summary>
    /// Subclasses supply the backend function that Save runs with the changed rows.
    /// </summary>
    protected abstract NorrorelApiFunction ExecuteBatchProcessing { get; }

    /// <summary>
    /// With the discard flag set, the shortcut token is used with its translated value as text.
    /// Otherwise the batch-processing configuration token is used, and its tooltip becomes the
    /// displayed text.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => CustomizeToken(DiscardConfigurationOnProcessFinish ? ConfigurationButtonCreator.GetEntityProcessingShortcutToken(Entity.DomainType, Entity.DomainType2, Entity.DomainType3, Entity.CustomType) : ConfigurationButtonCreator.GetToken(BestmixConfigurationType.BatchProcessing, Entity.DomainType, Entity.DomainType2, Entity.DomainType3, Entity.CustomType));

    public WindowUserSetting WindowUserSetting
    {
        get => _windowUserSetting;
        set
        {
            if (Equals(_windowUserSetting, value))
            {
                return;
            }

            _windowUserSetting = value;
            OnPropertyChanged();
        }
    }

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
            OnPropertyChanged();
        }
    }

    public string ButtonBarAutomationID => AutomationIdHelper.GetAutomationIdForToolBar(NorrorelTranslateToken.Navigation_Details);

    private NorrorelTranslateToken CustomizeToken(NorrorelTranslateToken token)
    {
        // Works on a copy from WithParams, so the translated text can be swapped without changing
        // the token that was passed in.
        var result = token.WithParams();
        result.TokenTranslatedValue = DiscardConfigurationOnProcessFinish ? token.TokenTranslatedValue : token.TokenTranslatedTooltip;
        return result;
    }

    public override NorrorelImage Image => BestmixImage.Process;

    /// <summary>
    /// Passed to the calculate function on every load and may be null. Changing it does not reload
    /// anything; LoadEntities must be called afterwards.
    /// </summary>
    protected int? CalculateBatchProcessingRowsIntArgument
    {
        get => _calculateBatchProcessingRowsIntArgument;
        set
        {
            if (_calculateBatchProcessingRowsIntArgument == value)
            {
                return;
            }

            _calculateBatchProcessingRowsIntArgument = value;
            OnPropertyChanged();
        }
    }

    protected Configuration Entity { get; }

    public bool IsViewMode
    {
        get => _isViewMode;
        set
        {
            if (_isViewMode == value)
            {
                return;
            }

            _isViewMode = value;
            // CanSave and HasChanges both read IsViewMode, so bindings to them must be refreshed
            // as well.
            OnPropertyChanged(nameof(CanSave));
            OnPropertyChanged(nameof(HasChanges));
            OnPropertyChanged();
        }
    }

    public List<TBatchProcessingRow> Entities
    {
        get => _entities;
        set
        {
            if (Equals(_entities, value))
            {
                return;
            }

            _entities = value;
            // HasChanges is computed from this list, so it is notified when the list is replaced.
            OnPropertyChanged(nameof(HasChanges));
            OnPropertyChanged();
        }
    }

    public INorrorelGridContext GridContext
    {
        get => _gridContext;
        protected set
        {
            if (Equals(_gridContext, value))
            {
                return;
            }

            _gridContext = value;
            OnPropertyChanged();
        }
    }

    protected bool DiscardConfigurationOnProcessFinish
    {
        get => _discardConfigurationOnProcessFinish;
        set
        {
            if (_discardConfigurationOnProcessFinish == value)
            {
                return;
            }

            _discardConfigurationOnProcessFinish = value;
            // DisplayToken picks its token and text from this flag.
            OnPropertyChanged(nameof(DisplayToken));
            OnPropertyChanged();
        }
    }

    public AuditTrailReasonForChange ReasonForChange
    {
        get => _reasonForChange;
        set
        {
            if (Equals(_reasonForChange, value))
            {
                return;
            }

            _reasonForChange = value;
            OnPropertyChanged();
        }
    }

    public string ReasonForChangeString
    {
        get => _reasonForChangeString;
        set
        {
            if (string.Equals(_reasonForChangeString, value, StringComparison.Ordinal))
            {
                return;
            }

            _reasonForChangeString = value;
            OnPropertyChanged();
        }
    }

    public override async Task OnInitialized()
    {
        // The order matters: the button bar and window setting are set up before the rows load,
        // and the busy state covers the whole sequence.
        using (WaitCursor.CreateWaitCursor())
        {
            using (new BusyIndicator(this))
            {
                await base.OnInitialized();

                Buttons = new NorrorelMenuItemCollection();
                CreateButtonBar();

                // The key is built only from the two domain type names, so windows for the same
                // pair share a stored size. The default size is 800 by 600.
                var setting = UserSettingKey.GetOrCreateKeyForEntityProcessingGrid(Entity.DomainType.Name, Entity.DomainType2.Name);
                WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(setting, 800d, 600d);

                await InitializeBatchProcessing();
            }
        }
    }

    private void CreateButtonBar()
    {
        Buttons.AddRange(CreateGroupedButtons().GetJoinedGroupCollections());
    }

    protected virtual NorrorelMenuItemGroupCollection CreateGroupedButtons()
    {
        var buttonGroups = new NorrorelMenuItemGroupCollection();

        // All three buttons go in group 10, ordered by priority (10, 20, 50), and their enable
        // predicates always return true.
        buttonGroups.AddToSpecificGroup(10, ButtonBuilder.CreateSaveCloseButton(this, () => true, priority: 10));
        buttonGroups.AddToSpecificGroup(10, ButtonBuilder.CreateSaveButton(this, () => true, priority: 20));
        buttonGroups.AddToSpecificGroup(10, ButtonBuilder.CreateCloseButton(this, () => true, priority: 50));

        return buttonGroups;
    }

    protected virtual async Task InitializeBatchProcessing()
    {
        // The grid context has to be set first, because LoadEntities passes it to its busy
        // indicator.
        GridContext = await CreateGridContext();
        await LoadEntities();
    }

    protected abstract Task<INorrorelGridContext> CreateGridContext();

    protected async Task LoadEntities()
    {
        using (new BusyIndicator(this, GridContext))
        {
            var argument = new FunctionArgument().WithInt(CalculateBatchProcessingRowsIntArgument);

            // The function result's Json is deserialized straight into the row list, which then
            // replaces Entities.
            var result = (await ExecuteFunction(CalculateBatchProcessingRows, Entity, argument)).Result.Json.FromJson<List<TBatchProcessingRow>>();
            Entities = result;
            // Freshly loaded rows all get SetSnapshot(false). UpdateEntities passes true instead
            // for rows whose Id had changes before.
            Entities.ForEach(x => x.SetSnapshot(false));
        }
    }

    protected void UpdateEntities(List<TBatchProcessingRow> entities)
    {
        // Ids of edited rows are collected before the list is replaced, so the edit state carries
        // over by Id. For example, old rows A (changed) and B, followed by new rows A, B and C,
        // give true for A and false for B and C. Entities must not be null here, or Where throws.
        var changedIds = new HashSet<string>(Entities.Where(x => x.HasChanges).Select(x => x.Id));
        Entities = entities;
        Entities.ForEach(x => x.SetSnapshot(changedIds.Contains(x.Id)));
    }

    public virtual async Task<bool> Save()
    {
        // Returns true without calling the backend when nothing changed, or when the window is in
        // view mode.
        if (!HasChanges)
        {
            // No changes made.
            return true;
        }

        using (new BusyIndicator(this, GridContext))
        {
            // Only the changed rows are sent, together with the free-text reason.
            var argument = new FunctionArgument().WithJsonObject(Entities.Where(x => x.HasChanges)).WithString(ReasonForChangeString);

            await ExecuteFunction(ExecuteBatchProcessing, Entity, argument);
            // Reloading after execution replaces the rows with the backend's state and resets
            // every snapshot.
            await LoadEntities();
        }

        // The result is true on every path that returns, so SaveAndClose closes whenever Save does
        // not throw.
        return true;
    }

    public bool CanSave => !IsViewMode;

    public async Task SaveAndClose()
    {
        var result = await Save();
        if (result)
        {
            await TryCloseAsync();
        }
    }

    public override async Task OnDeactivated(bool close)
    {
        await base.OnDeactivated(close);

        // Runs only on a real close with the discard flag set, not on a plain deactivation.
        if (close && DiscardConfigurationOnProcessFinish)
        {
            await ApiClient.Close(Entity);
        }
    }

    /// <summary>
    /// False while no rows are loaded, and false in view mode even if rows report changes.
    /// </summary>
    public bool HasChanges
    {
        get
        {
            if (Entities != null)
            {
                if (Entities.Any(x => x.HasChanges))
                {
                    return !IsViewMode;
                }
            }

            return false;
        }
    }

    public override async Task<bool> HasPendingChanges()
    {
        return await base.HasPendingChanges() || HasChanges;
    }

    public override Task<bool> HandlePendingChanges(Func<Task> confirmAction = null, Func<Task> denyAction = null)
    {
        // Both passed actions are ignored; Save is always handed to the base class as the confirm
        // action.
        return base.HandlePendingChanges(Save);
    }

    public virtual Task HandleAsync(NorrorelWorkingDatasetKey key, CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }
}
