/*
 * Base view model for batch-processing screens with two tabs: a selection tab where the user
 * checks entities, and a data tab that shows rows computed for those entities. OnInitialized loads
 * the sub entities and the allowed selection entities, then builds the selection view model.
 * OnViewLoaded restores the saved selection from user settings, picks the starting tab and calls
 * SelectedTabChanged. That call reloads data only while the _entitySelectionChanged flag is set.
 * InitializeData writes SelectedEntities into the configuration's object collections through API
 * functions, reloads entities and has the subclass compute rows, after which InitializeDataTab
 * builds the grid and folder navigation. HandlePendingChanges stores the selection back to user
 * settings.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.BatchProcessing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using NorrorelEnumsImage = Norrorel.Framework.NorrorelEnums.NorrorelImage;

namespace Bestmix.Frontend.ViewModels.EntityProcessing;

/// <summary>
/// TListSelection is the kind of entity offered on the selection tab, TListSubEntity is the kind
/// listed in folder navigation, and TBatchProcessingRow is the row type of the data grid built by
/// the subclass.
/// </summary>
public abstract class MultipleEntitiesBaseViewModel<TListSelection, TListSubEntity, TBatchProcessingBaseRow, TBatchProcessingRow>
    : EntityProcessingViewModel<TBatchProcessingBaseRow>
    where TListSelection : ListObject
    where TListSubEntity : ListObject
    where TBatchProcessingBaseRow : BatchProcessingRowBase
    where TBatchProcessingRow : BatchProcessingRowBase
{
    /// <summary>
    /// Values of SelectedTabIndex: 0 is the selection tab and 1 the data tab.
    /// </summary>
    private const int TabIndexSelection = 0;
    private const int TabIndexData = 1;
    /// <summary>
    /// Key under which the selected ids are stored as a JSON list in user data settings; subclasses
    /// set it.
    /// </summary>
    private string? _selectionUserSettingsKey;
    private Task<FunctionResponse>? _setValueTask;
    private NorrorelTranslateToken? _headerToken;
    private NorrorelTranslateToken? _dataTabToken;
    private NorrorelEnumsImage? _dataTabImage;
    private int _selectedTabIndex;

    /// <summary>
    /// Filled in OnInitialized from the API and used by default as the folder navigation source.
    /// </summary>
    public List<TListSubEntity> SubEntities;
    /// <summary>
    /// Ids restored at view load; these may include ids that are no longer in _allowedEntities.
    /// </summary>
    private List<int> _selectionUserSettings;
    /// <summary>
    /// Readable selection entities, without Id -1; restored ids are checked against this list.
    /// </summary>
    private List<TListSelection> _allowedEntities;

    protected string? SelectionUserSettingsKey
    {
        get
        {
            return _selectionUserSettingsKey;
        }

        set
        {
            // Ordinal comparison, so an equal key raises no notification.
            if (string.Equals(_selectionUserSettingsKey, value, StringComparison.Ordinal))
            {
                return;
            }

            _selectionUserSettingsKey = value;
            OnPropertyChanged(nameof(SelectionUserSettingsKey));
        }
    }

    protected Task<FunctionResponse>? SetValueTask
    {
        get
        {
            return _setValueTask;
        }

        set
        {
            if (object.Equals(_setValueTask, value))
            {
                return;
            }

            _setValueTask = value;
            OnPropertyChanged(nameof(SetValueTask));
        }
    }

    public NorrorelTranslateToken? HeaderToken
    {
        get
        {
            return _headerToken;
        }

        set
        {
            if (object.Equals(_headerToken, value))
            {
                return;
            }

            _headerToken = value;
            // DisplayToken returns HeaderToken, so both bindings are notified.
            OnPropertyChanged(nameof(DisplayToken));
            OnPropertyChanged(nameof(HeaderToken));
        }
    }

    public NorrorelTranslateToken? DataTabToken
    {
        get
        {
            return _dataTabToken;
        }

        set
        {
            if (object.Equals(_dataTabToken, value))
            {
                return;
            }

            _dataTabToken = value;
            OnPropertyChanged(nameof(DataTabToken));
        }
    }

    public NorrorelEnumsImage? DataTabImage
    {
        get
        {
            return _dataTabImage;
        }

        set
        {
            if (object.Equals(_dataTabImage, value))
            {
                return;
            }

            _dataTabImage = value;
            OnPropertyChanged(nameof(DataTabImage));
        }
    }

    public override NorrorelTranslateToken? DisplayToken
    {
        get
        {
            return HeaderToken;
        }
    }

    public NorrorelDomainType? SubDomainType
    {
        get
        {
            // DomainType2 of the configuration; null when Entity is null.
            return Entity?.DomainType2;
        }
    }

    public NorrorelDomainType? OverlayDomainType
    {
        get
        {
            return Entity?.DomainType3;
        }
    }

    public BestmixConfigurationCustomType? CustomType
    {
        get
        {
            // A non-null custom type makes InitializeData fill custom values and
            // ObjectCollection2.
            return Entity.CustomType;
        }
    }

    /// <summary>
    /// Ids of the checked entities, as a set so duplicates collapse; sent to the API as an id list
    /// and saved to user settings.
    /// </summary>
    protected HashSet<int> SelectedEntities { get; }

    public int SelectedTabIndex
    {
        get
        {
            return _selectedTabIndex;
        }
        
        set
        {
            if (_selectedTabIndex == value)
            {
                return;
            }

            _selectedTabIndex = value;
            // IsTabIndexDataSelected derives from this index, so it is notified as well.
            OnPropertyChanged(nameof(IsTabIndexDataSelected));
            OnPropertyChanged(nameof(SelectedTabIndex));
        }
    }

    protected bool IsTabIndexDataSelected => SelectedTabIndex == TabIndexData;

    /// <summary>
    /// Starts true so the first SelectedTabChanged loads data. Each selection edit sets it to true
    /// again, and a data load sets it to false.
    /// </summary>
    private bool _entitySelectionChanged = true;

    protected MultipleEntitiesBaseViewModel(Configuration entity, bool discardConfiguration = false) : base(entity, discardConfiguration)
    {
        SelectedEntities = [];
    }

    public override async Task OnInitialized()
    {
        // The overlay type wins when present: with DomainType3 set, the selection tab shows its
        // image and plural token, and otherwise those of DomainType2.
        SelectionTabImage = OverlayDomainType != null ? OverlayDomainType.Image : SubDomainType?.Image;
        SelectionTabToken = OverlayDomainType != null ? OverlayDomainType.TranslateTokenPlural : SubDomainType?.TranslateTokenPlural;

        // Subclass hook that runs before the base initialization.
        OnBeforeBaseInitialized();
        await base.OnInitialized();

        IList<TListSubEntity> allowed = await ApiClient.GetListObjects<TListSubEntity>();
        SubEntities = allowed.ToList();

        // Must be loaded before the selection view model is built and before OnViewLoaded, because
        // ApplyInitialEntitySelection filters against it.
        _allowedEntities = await GetAllowedSelectionEntities();

        EntitySelectionViewModel = await CreateEntitySelectionViewModel(_allowedEntities, OnEntityIsSelectedEdited);

        LayoutGridUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(LayoutGridUserSettingsKey);
    }

    protected virtual async Task<List<TListSelection>> GetAllowedSelectionEntities()
    {
        // Keeps only entries whose permission includes Read, then drops Id -1.
        return (await ApiClient.GetListObjects<TListSelection>()).Where(s => s.Permission.HasFlag(EntityPermission.Read)).Where(x => x.Id != -1).ToList();
    }

    protected abstract void CalculateDataRows(bool clearRowData = false);
    protected abstract NorrorelGridContext<TBatchProcessingRow> CreateDataGridContext();
    protected abstract void SubEntityFolderChanged(NorrorelTranslateToken token, IFolder folder, IEnumerable<int> allFoldersIds);
    protected abstract void OnBeforeBaseInitialized();
    protected abstract override NorrorelApiFunction CalculateBatchProcessingRows { get; }
    protected abstract override NorrorelApiFunction ExecuteBatchProcessing { get; }

    public override async Task OnViewLoaded()
    {
        // A null deserialization result falls back to an empty list, which leaves nothing
        // selected.
        _selectionUserSettings = UserSettingsService.Data.GetValueForKey(SelectionUserSettingsKey).FromJson<List<int>>() ?? [];

        await ApplyInitialEntitySelection(EntitySelectionViewModel, _selectionUserSettings);

        // Any saved id opens the data tab. The count uses the unfiltered list, so saved [5] with 5
        // no longer allowed still opens the data tab, with SelectedEntities empty.
        SelectedTabIndex = _selectionUserSettings.Any() ? TabIndexData : TabIndexSelection;

        // Because _entitySelectionChanged starts true, this first call loads the data.
        await SelectedTabChanged();
    }

    /// <summary>
    /// Runs the same stale-data check whichever tab is now selected.
    /// </summary>
    public async Task SelectedTabChanged()
    {
        await OnDataTabActivated();
    }

    private async Task OnDataTabActivated()
    {
        if (!_entitySelectionChanged)
        {
            return;
        }

        // Cleared before the awaits, so a second call during loading returns at once instead of
        // loading twice.
        _entitySelectionChanged = false;

        await InitializeData();

        // Runs only after InitializeData has reloaded entities and calculated rows.
        InitializeDataTab();
    }

    public abstract NorrorelUserSettingKey LayoutGridUserSettingsKey { get; }

    public ISelectEntityViewModel<TListSelection>? EntitySelectionViewModel
    {
        get
        {
            return _entitySelectionViewModel;
        }
        set
        {
            if (object.Equals(_entitySelectionViewModel, value))
            {
                return;
            }

            _entitySelectionViewModel = value;
            OnPropertyChanged(nameof(EntitySelectionViewModel));
        }
    }
    private ISelectEntityViewModel<TListSelection>? _entitySelectionViewModel;

    public NorrorelTranslateToken? SelectionTabToken
    {
        get
        {
            return _selectionTabToken;
        }
        set
        {
            if (object.Equals(_selectionTabToken, value))
            {
                return;
            }

            _selectionTabToken = value;
            OnPropertyChanged(nameof(SelectionTabToken));
        }
    }
    private NorrorelTranslateToken? _selectionTabToken;

    public NorrorelEnumsImage? SelectionTabImage
    {
        get
        {
            return _selectionTabImage;
        }

        set
        {
            if (object.Equals(_selectionTabImage, value))
            {
                return;
            }

            _selectionTabImage = value;
            OnPropertyChanged(nameof(SelectionTabImage));
        }
    }
    private NorrorelEnumsImage? _selectionTabImage;

    public FolderNavigationViewModel<TListSubEntity>? SubEntityFolderNavigation
    {
        get
        {
            return _subEntityFolderNavigation;
        }

        set
        {
            if (object.Equals(_subEntityFolderNavigation, value))
            {
                return;
            }

            _subEntityFolderNavigation = value;
            OnPropertyChanged(nameof(SubEntityFolderNavigation));
        }
    }
    private FolderNavigationViewModel<TListSubEntity>? _subEntityFolderNavigation;

    public NorrorelGridContext<TBatchProcessingRow>? DataGridContext
    {
        get
        {
            return _dataGridContext;
        }

        set
        {
            if (object.Equals(_dataGridContext, value))
            {
                return;
            }

            _dataGridContext = value;
            OnPropertyChanged(nameof(DataGridContext));
        }
    }
    private NorrorelGridContext<TBatchProcessingRow>? _dataGridContext;

    public IControlUserSetting? LayoutGridUserSetting
    {
        get
        {
            return _layoutGridUserSetting;
        }
        set
        {
            if (object.Equals(_layoutGridUserSetting, value))
            {
                return;
            }

            _layoutGridUserSetting = value;
            OnPropertyChanged(nameof(LayoutGridUserSetting));
        }
    }
    private IControlUserSetting? _layoutGridUserSetting;

    /// <summary>
    /// Nothing to prepare here; loading happens in InitializeData.
    /// </summary>
    protected override async Task InitializeBatchProcessing()
    {
        await Task.FromResult(true);
    }

    protected override async Task<INorrorelGridContext> CreateGridContext()
    {
        await Task.FromResult(true);

        // Returns an empty grid of the base row type. The visible data grid is DataGridContext,
        // built by the subclass.
        return new NorrorelGridContext<TBatchProcessingBaseRow>();
    }

    public override async Task<bool> HandlePendingChanges(Func<Task>? confirmAction = null, Func<Task>? denyAction = null)
    {
        // The selection is saved after the base handling, whatever that returns.
        bool handled = await base.HandlePendingChanges(confirmAction, denyAction);

        UserSettingsService.Data.SetValueForKey(SelectionUserSettingsKey, SelectedEntities.ToList().ToJson());

        return handled;
    }

    private async Task<ISelectEntityViewModel<TListSelection>> CreateEntitySelectionViewModel(List<TListSelection> allowedEntities, Func<Task>? onEntityIsSelectedEdited)
    {
        // The selection grid lists only the allowed entities and shows only code and description
        // columns.
        SelectFromListContext<TListSelection> selectionContext = new()
        {
            CustomItems = allowedEntities,
            GridOptions = new SelectGridOptions().WithOnlyCodeAndDescriptionHeaders()
        };

        ISelectEntityViewModel<TListSelection> selectionViewModel = SelectEntityViewModelFactory.CreateInstance<TListSelection>(true, selectContext: selectionContext);
        // Each checkbox change calls back into OnEntityIsSelectedEdited.
        selectionViewModel.EntitySelectionUpdated = onEntityIsSelectedEdited;

        selectionViewModel.SetParentConductor(this);

        await Task.CompletedTask;

        return selectionViewModel;
    }

    private async Task ApplyInitialEntitySelection(ISelectEntityViewModel<TListSelection> entitySelectionViewModel, List<int> selection)
    {
        // Only ids that are still allowed go into SelectedEntities: saved [3, 7] with only 3
        // allowed gives {3}. The unfiltered list is passed on for the checked state.
        List<int> allowedExistingIds = selection.Where(id => _allowedEntities.Any(y => y.Id == id)).ToList();

        SelectedEntities.Clear();
        SelectedEntities.AddRange(allowedExistingIds);

        await entitySelectionViewModel.ApplyCheckedStateForSelection(selection);
    }

    /// <summary>
    /// Accepts a checkbox change. In view mode, pending entities are dropped. With unsaved changes,
    /// the user chooses Yes to save, No to discard, or Cancel. On Cancel the checkboxes revert to
    /// SelectedEntities and the change is ignored, unless the selection is Customer or the sub
    /// entity is IngredientPricelist, in which case the new selection is still taken.
    /// </summary>
    private async Task OnEntityIsSelectedEdited()
    {
        if (IsViewMode)
        {
            ClearChanges();
        }
        else if (Entities != null && Entities.Any(x => x.HasChanges))
        {
            // A null result means the dialog was cancelled.
            bool? save = DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.MsgBox_SavePendingChanges_Default, NorrorelTranslateToken.MsgBox_SavePendingChangesTitle, MsgBoxButton.YesNoCancel,
                MsgBoxImage.Question);

            if (save.HasValue && save.Value)
            {
                await Save();
            }
            else if (save.HasValue && save.Value == false)
            {
                ClearChanges();
            }
            else
            {
                NorrorelDomainType selectDomainType = NorrorelDomainType.GetByType<TListSelection>();
                NorrorelDomainType subDomainType = NorrorelDomainType.GetByType<TListSubEntity>();

                //Juncterings loses changes when selection is canceled. So we need to reset the selection of the EntitySelectionViewModel
                // to the previously made changes of each user.
                if (selectDomainType != NorrorelDomainType.GetByType<Customer>()
                    && subDomainType != NorrorelDomainType.GetByType<IngredientPricelist>())
                {
                    EntitySelectionViewModel!.ClearSelection();
                    await EntitySelectionViewModel.ApplyCheckedStateForSelection(SelectedEntities.ToList());

                    return;
                }
            }
        }

        // Marks the data as stale, so the next SelectedTabChanged reloads it.
        _entitySelectionChanged = true;

        // When SelectedItems is null, the previous SelectedEntities is kept.
        if (EntitySelectionViewModel!.SelectedItems == null)
        {
            return;
        }

        SelectedEntities.Clear();
        SelectedEntities.AddRange(EntitySelectionViewModel.SelectedItems.Select(entity => entity.Id));

        // The folder navigation is created in InitializeDataTab; here it is refilled for the new
        // selection.
        await SubEntityFolderNavigation!.Repopulate(GetSubEntitiesForFolderNavigation());
    }

    private void ClearChanges()
    {
        Entities = null;
    }

    /// <summary>
    /// Pushes the current selection to the server configuration, then reloads. Under the busy
    /// indicator it replaces the ids in ObjectCollection3 when an overlay type exists, and in
    /// ObjectCollection2 when a custom type exists. It then calls LoadEntities and the subclass row
    /// calculation.
    /// </summary>
    public virtual async Task InitializeData()
    {
        using (WaitCursor.CreateWaitCursor())
        using (new BusyIndicator(this))
        {
            if (OverlayDomainType != null)
            {
                // Existing ids are removed and the selected ids added in one chained call on
                // Entity. When the collection is empty, only the add is run.
                if (Entity.Selections.ObjectCollection3.EntityIds.Any())
                {
                    await this.ChainFunction(ApiFunction.RemoveIdsFromObjectCollection3, new FunctionArgument().WithIntList(Entity.Selections.ObjectCollection3.EntityIds))
                        .ChainFunction(ApiFunction.AddIdsToObjectCollection3, new FunctionArgument().WithIntList(SelectedEntities))
                        .Execute(Entity);
                }
                else
                {
                    await ExecuteFunction(ApiFunction.AddIdsToObjectCollection3, Entity, new FunctionArgument().WithIntList(SelectedEntities));
                }
            }

            if (CustomType != null)
            {
                // Missing custom values are added before the collection is updated.
                await ExecuteFunction(ApiFunction.AddMissingConfigurationCustomValues, Entity, new FunctionArgument().WithBool(true));
                if (Entity.Selections.ObjectCollection2.EntityIds.Any())
                {
                    await this.ChainFunction(ApiFunction.RemoveIdsFromObjectCollection2, new FunctionArgument().WithIntList(Entity.Selections.ObjectCollection2.EntityIds))
                        .ChainFunction(ApiFunction.AddIdsToObjectCollection2, new FunctionArgument().WithIntList(SelectedEntities))
                        .Execute(Entity);
                }
                else
                {
                    await ExecuteFunction(ApiFunction.AddIdsToObjectCollection2, Entity, new FunctionArgument().WithIntList(SelectedEntities));
                }
            }

            // Entities are loaded after the collections are updated, so they match the new
            // selection; the argument true clears earlier row data.
            await LoadEntities();

            CalculateDataRows(true);
        }
    }

    private void InitializeDataTab()
    {
        // A new grid context is built on each data reload.
        DataGridContext = CreateDataGridContext();

        // Created once with the subclass folder callback; later reloads only call SelectFolders on
        // it.
        if (SubEntityFolderNavigation == null)
        {
            SubEntityFolderNavigation = new FolderNavigationViewModel<TListSubEntity>(GetSubEntitiesForFolderNavigation(), SubEntityFolderChanged);
        }
        else
        {
            SubEntityFolderNavigation.SelectFolders();
        }
    }

    /// <summary>
    /// Override to narrow which sub entities appear in folder navigation; by default all loaded sub
    /// entities appear.
    /// </summary>
    protected virtual IList<TListSubEntity> GetSubEntitiesForFolderNavigation()
    {
        return SubEntities;
    }
}
