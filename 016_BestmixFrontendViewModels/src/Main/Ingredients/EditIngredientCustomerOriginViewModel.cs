/*
 * Lets the user view and edit the customer origin assignments of one ingredient, in one of two
 * modes fixed in the constructor by the ingredient's CustomerId. With a real customer id,
 * OnInitialized loads that customer's single row, and SingleEditViewmodel edits it. With -1, the
 * user checks customers in a multi-select list, and a folder navigation filters the grid by
 * customer folder. In that mode the server calculates rows for the checked customers when the data
 * tab is shown. Both modes share ValueRows, whose per-row snapshots let HasPendingChanges and Save
 * find edited rows. The customer selection is stored in user settings and restored when the view
 * loads.
 */
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using System.Windows.Threading;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ButtonBar;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Ingredients;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Ingredients;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients;

/// <summary>
/// CanSave and HasPendingChanges both depend on IsViewMode, so view mode blocks saving and
/// suppresses the pending-change prompt.
/// </summary>
public class EditIngredientCustomerOriginViewModel : ViewModelBase, ICanHaveMultipleViews, IHasEntity<Ingredient>, IHasButtonBar,
    IHasButtonBarAutomationID, ICanSaveAndClose, ICanSave, ICanClose, IHasWindowUserSetting
{
    /// <summary>
    /// Holds the name of an EIngredientCustomerOriginView member; it is set once in the constructor
    /// from the mode.
    /// </summary>
    private string? _currentView;
    public string? CurrentView
    {
        get => _currentView;
        set
        {
            if (string.Equals(_currentView, value, StringComparison.Ordinal)) return;
            _currentView = value;
            OnPropertyChanged();
        }
    }

    #region Implementation of ICanHaveMultipleViews

    IDictionary<object, object> ICanHaveMultipleViews.Views => Views;

    #endregion

    IDomainObject IHasEntity.Entity => Entity;
    public Ingredient Entity { get; }

    #region Overrides of NorrorelBaseScreen

    private bool _isNewlyCreatedEntity;
    public bool IsNewlyCreatedEntity
    {
        get => _isNewlyCreatedEntity;
        set
        {
            if (_isNewlyCreatedEntity == value) return;
            _isNewlyCreatedEntity = value;
            OnPropertyChanged();
        }
    }

    private bool _isViewMode;
    public bool IsViewMode
    {
        get => _isViewMode;
        set
        {
            if (_isViewMode == value) return;
            _isViewMode = value;
            // CanSave is computed from IsViewMode, so its change is raised here as well.
            OnPropertyChanged(nameof(CanSave));
            OnPropertyChanged();
        }
    }

    #endregion

    #region IHasButtonBar

    private NorrorelMenuItemCollection _buttons;
    public NorrorelMenuItemCollection Buttons
    {
        get => _buttons;
        set
        {
            if (Equals(_buttons, value)) return;
            _buttons = value;
            OnPropertyChanged();
        }
    }

    #endregion

    public string ButtonBarAutomationID => AutomationIdHelper.GetAutomationIdForToolBar(NorrorelTranslateToken.Navigation_Details);

    #region Implementation of ICanSaveAndClose

    #region Implementation of ICanSave

    /// <summary>
    /// Returns false only when the single-customer editor's confirmation is refused, and true on
    /// every other path, including when nothing changed. In customer-specific mode, the first row's
    /// origin is sent through SetIngredientCustomerOriginValues. Execution then continues into the
    /// general path below, which also saves the pending rows and recalculates them.
    /// </summary>
    public async Task<bool> Save()
    {
        if (IsCustomerSpecific)
        {
            if (SingleEditViewmodel != null && await SingleEditViewmodel.Confirm() == false)
            {
                return false;
            }

            // Nothing edited, so both server calls are skipped.
            if (!ValueRows.Any(x => x.HasPendingChanges))
            {
                return true;
            }

            var firstRow = ValueRows.FirstOrDefault();
            if (firstRow != null)
            {
                await ExecuteFunction(ApiFunction.SetIngredientCustomerOriginValues, Entity,
                    new FunctionArgument().WithJsonObject(new List<IngredientCustomerOrigin> { firstRow.IngredientOrigin }));
            }
        }

        // ValueRows is null in multi mode before the data tab first loads, and after a selection
        // change has settled or dropped edits.
        if (ValueRows == null || !ValueRows.Any(x => x.HasPendingChanges))
        {
            return true;
        }

        // Only rows that differ from their snapshot are sent.
        await ExecuteFunction(ApiFunction.SaveIngredientCustomerOriginValues, Entity, new FunctionArgument().WithJsonObject(ValueRows.Where(x => x.HasPendingChanges)));

        // Recalculates for the single customer id in customer-specific mode, otherwise for the
        // current selection. The new rows are snapshotted, so HasPendingChanges stays false until
        // the next edit.
        var result = await ExecuteFunction(ApiFunction.CalculateIngredientCustomerOriginRows, Entity, new FunctionArgument().WithIntList(IsCustomerSpecific ? [Entity.CustomerId] : SelectedCustomers.ToList()));
        ValueRows = result.Result.Json.FromJson<List<IngredientCustomerOriginAssignmentRow>>();
        ValueRows.ForEach(r => r.SetSnapshot());

        return true;
    }

    public bool CanSave => !IsViewMode;

    public async Task SaveAndClose()
    {
        if (await Save()) await TryCloseAsync();
    }

    #endregion

    /// <summary>
    /// True only when rows are loaded, at least one differs from its snapshot, and the screen is
    /// editable. An empty or null list never reports changes.
    /// </summary>
    public override Task<bool> HasPendingChanges()
    {
        var result = ValueRows != null && !ValueRows.IsNullOrEmpty() && ValueRows.Any(r => r.HasPendingChanges) && !IsViewMode;
        return Task.FromResult(result);
    }

    /// <summary>
    /// Save is always passed to the base as the confirm action; the caller's confirmAction and
    /// denyAction are not forwarded. Afterwards the checked customer ids are written to user
    /// settings as a JSON int list, whatever the result.
    /// </summary>
    public override async Task<bool> HandlePendingChanges(Func<Task>? confirmAction = null, Func<Task>? denyAction = null)
    {
        var result = await base.HandlePendingChanges(Save);

        UserSettingsService.Data.SetValueForKey(SelectionUserSettingsKey, SelectedCustomers.ToList().ToJson());

        return result;
    }

    #endregion

    public ControlUserSetting GridLayoutUserSetting { get; }
    public WindowUserSetting WindowUserSetting { get; }

    private string? _selectionUserSettingsKey;
    protected string? SelectionUserSettingsKey
    {
        get => _selectionUserSettingsKey;
        set
        {
            if (string.Equals(_selectionUserSettingsKey, value, StringComparison.Ordinal)) return;
            _selectionUserSettingsKey = value;
            OnPropertyChanged();
        }
    }

    public override NorrorelTranslateToken DisplayToken { get; }
    public override NorrorelImage Image => BestmixImage.CustomerOrigin;

    public NorrorelTranslateToken CustomersToken => BestmixDomainType.Customer.TranslateTokenPlural;
    public NorrorelImage CustomerImage => BestmixDomainType.Customer.Image;
    public NorrorelTranslateToken OriginsToken => BestmixDomainType.Origin.TranslateTokenPlural;
    public NorrorelImage OriginImage => BestmixDomainType.Origin.Image;

    public EditIngredientCustomerOriginViewModel(Ingredient ingredient)
    {
        Entity = ingredient;
        // CustomerId -1 selects the multi-customer view, and any other id selects the single view
        // for that customer. IsCustomerSpecific is fixed here and decides every later branch.
        CurrentView = ingredient.CustomerId == -1 ? nameof(EIngredientCustomerOriginView.MultiView) : nameof(EIngredientCustomerOriginView.SingleView);
        IsCustomerSpecific = ingredient.CustomerId != -1;
        Entity = ingredient;
        // Multi mode titles the window with the ingredient's code and description;
        // customer-specific mode uses the customer's.
        DisplayToken = !IsCustomerSpecific
            ? BestmixToken.UILabel_CustomerOriginAssignment.WithParams($"{Entity.Code} - {Entity.DescriptionOrNoDescription}")
            : BestmixToken.UILabel_AssignCustomerOriginValues.WithParams($"{Entity.Customer.Code} - {Entity.Customer.DescriptionOrNoDescription}");
        // 800 by 600 are the sizes passed for when the window setting does not exist yet.
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Ingredient_CustomerOriginEdit_Window, 800, 600);
        GridLayoutUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Ingredient_CustomerOriginEdit_GridLayout);
    }

    /// <summary>
    /// Ids of the customers checked in multi mode; a HashSet, so repeated ids collapse into one.
    /// </summary>
    private HashSet<int> _selectedCustomers = new();
    public async override Task OnInitialized()
    {
        await base.OnInitialized();

        // The key must be set before ApplyUserSetting reads it and HandlePendingChanges writes it.
        SelectionUserSettingsKey = UserSettingKey.UserSettingsIngredient_OriginCustomerSelection.Name;

        CreateButtonBar();

        if (IsCustomerSpecific)
        {
            // Asks for rows of exactly one customer. The snapshot taken right after makes later
            // edits count as pending.
            var result = await ExecuteFunction(ApiFunction.CalculateIngredientCustomerOriginRows, Entity, new FunctionArgument().WithIntList([Entity?.CustomerId ?? -1]));
            ValueRows = result.Result.Json.FromJson<List<IngredientCustomerOriginAssignmentRow>>();
            ValueRows.ForEach(r => r.SetSnapshot());

            // The single editor is built from the first returned row, using its customer for the
            // title and its read-only flag.
            var single = ValueRows.FirstOrDefault();
            // SingleEditViewmodel stays null when the server returns no row; Save then skips
            // the confirmation in customer-specific mode.
            if (single != null) SingleEditViewmodel = new OriginValuesEditControlViewModel(BestmixToken.UILabel_AssignOriginValues.WithParams($"{single.IngredientOrigin.Customer.Code} - {single.IngredientOrigin.Customer.DescriptionOrNoDescription}"), single.IngredientOrigin.OriginValues, single.IsReadOnly);
        }
        else
        {
            // Customers must be loaded before CreateCustomerSelection filters them. The selection
            // view model must exist before the folder navigation reads its SelectedItems.
            var customers = await ApiClient.GetListObjects<ListCustomer>();
            Customers = customers.ToList();

            CreateCustomerSelection();
            CreateCustomerFolderNavigation();
            CreateGridContext();
        }
    }

    public override async Task OnViewLoaded()
    {
        await base.OnViewLoaded();

        // Only multi mode has a stored selection to restore.
        if (!IsCustomerSpecific)
        {
            await ApplyUserSetting();
        }
    }

    private List<int> _selectionUserSettings;
    /// <summary>
    /// Restores the saved customer ids, falling back to an empty list when parsing yields null.
    /// Example: stored [12, 40] checks both customers, repopulates the folders, switches to the
    /// data tab and calculates rows for 12 and 40. An empty list opens the selection tab with no
    /// server call.
    /// </summary>
    private async Task ApplyUserSetting()
    {
        _selectionUserSettings = UserSettingsService.Data.GetValueForKey(SelectionUserSettingsKey).FromJson<List<int>>() ?? [];
        SelectedCustomers.Clear();
        SelectedCustomers.AddRange(_selectionUserSettings);

        await CustomerSelectionViewModel.ApplyCheckedStateForSelection(SelectedCustomers.ToList());
        await CustomerFolderNavigationViewModel.Repopulate(CustomerSelectionViewModel.SelectedItems);

        SelectedTabIndex = _selectionUserSettings.Any() ? TabIndexData : TabIndexSelection;
        await SelectedTabChanged();
    }

    private int _selectedTabIndex;
    /// <summary>
    /// Only the data tab (index 1, the value of TabIndexData) loads rows; moving to the selection
    /// tab does nothing.
    /// </summary>
    public async Task SelectedTabChanged()
    {
        if (SelectedTabIndex == 1)
        {
            await RefreshData();
        }
    }

    /// <summary>
    /// Recalculates only when no rows are loaded or the selection changed since the last load, so
    /// switching tabs without changing customers keeps unsaved edits. The flag is cleared before
    /// the server call. SelectFolders runs in every case.
    /// </summary>
    private async Task RefreshData()
    {
        if (ValueRows == null || _customerSelectionChanged)
        {
            _customerSelectionChanged = false;

            var result = await ExecuteFunction(ApiFunction.CalculateIngredientCustomerOriginRows, Entity,
                new FunctionArgument().WithIntList(SelectedCustomers));
            ValueRows = result.Result.Json.FromJson<List<IngredientCustomerOriginAssignmentRow>>();
            ValueRows.ForEach(r => r.SetSnapshot());
        }

        CustomerFolderNavigationViewModel!.SelectFolders();
    }

    /// <summary>
    /// Save-and-close, save and close buttons, with order values 10, 20 and 50; each one's enable
    /// lambda always returns true.
    /// </summary>
    private void CreateButtonBar()
    {
        var buttons = new NorrorelMenuItemCollection();

        // Save
        var btnSave = ButtonBuilder.CreateSaveCloseButton(this, () => true, 10);
        var btnSaveOnly = ButtonBuilder.CreateSaveButton(this, () => true, 20);
        var btnClose = ButtonBuilder.CreateCloseButton(this, () => true, 50);

        buttons.Add(btnSave);
        buttons.Add(btnSaveOnly);
        buttons.Add(btnClose);

        Buttons = buttons;
    }

    /// <summary>
    /// Called when the checked customers change. Pending edits are settled first, because the next
    /// RefreshData would replace them. Yes saves the pending rows under a wait cursor and busy
    /// indicator; No drops them. Either answer nulls ValueRows to force a reload.
    /// </summary>
    private async Task OnEntitySelectionUpdated()
    {
        await Task.CompletedTask;
        if (ValueRows != null)
        {
            if (ValueRows.Any(x => x.HasPendingChanges))
            {
                var result = DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.MsgBox_SavePendingChanges_Default, NorrorelTranslateToken.MsgBox_SavePendingChangesTitle,
                    MsgBoxButton.YesNoCancel, MsgBoxImage.Question);

                if (result == true)
                {
                    using (WaitCursor.CreateWaitCursor(false))
                    {
                        using (new BusyIndicator(this))
                        {
                            await ExecuteFunction(ApiFunction.SaveIngredientCustomerOriginValues, Entity,
                                new FunctionArgument().WithJsonObject(ValueRows.Where(x =>
                                    x.HasPendingChanges)));
                        }
                    }

                    ValueRows = null!;
                }
                else if (result == false)
                {
                    ValueRows = null!;
                }
                else
                {
                    CustomerSelectionViewModel.ClearSelection();
                    await CustomerSelectionViewModel.ApplyCheckedStateForSelection(SelectedCustomers.ToList());
                    return;
                }
            }
        }

        // Marks the rows stale, so the next visit to the data tab recalculates them for the new
        // set.
        _customerSelectionChanged = true;
        if (CustomerSelectionViewModel.SelectedItems != null)
        {
            // SelectedCustomers is replaced by the currently checked ids, not merged with the old
            // ones.
            SelectedCustomers.Clear();
            SelectedCustomers.AddRange(CustomerSelectionViewModel.SelectedItems.Select(entity => entity.Id));

            await CustomerFolderNavigationViewModel.Repopulate(CustomerSelectionViewModel.SelectedItems);
        }
    }

    #region Selectable customers

    /// <summary>
    /// Set by a selection change and cleared by RefreshData; it decides whether rows are
    /// recalculated.
    /// </summary>
    private bool _customerSelectionChanged;

    private List<ListCustomer> _customers;
    private List<ListCustomer> Customers
    {
        get => _customers;
        set
        {
            if (Equals(_customers, value)) return;
            _customers = value;
            OnPropertyChanged();
        }
    }

    private void CreateCustomerSelection()
    {
        // Drops the -1 entry and customers without read permission. It then keeps only customers
        // whose IngredientCustomerOrigin rows the user may update, judged on the CustomerId
        // property.
        var customers = Customers.Where(s => s.Id != -1 && s.HasReadPermission).ToList();
        customers = Permissions.FilterForGivenDomainTypeSecurityProperty(customers, BestmixDomainType.IngredientCustomerOrigin, "CustomerId", EntityPermission.Update, null, true);

        var context = new SelectFromListContext<ListCustomer>
        {
            CustomItems = customers,
        };
        context.GridOptions = new SelectGridOptions().WithOnlyCodeAndDescriptionHeaders();

        // Multi-select list over the filtered customers. Every change of its checked items goes
        // through OnEntitySelectionUpdated.
        var selectionViewModel = SelectEntityViewModelFactory.CreateInstance(isMultiSelect: true, selectContext: context);

        selectionViewModel.EntitySelectionUpdated = OnEntitySelectionUpdated;
        CustomerSelectionViewModel = selectionViewModel;
    }

    private HashSet<int> SelectedCustomers
    {
        get => _selectedCustomers;
        set
        {
            if (Equals(_selectedCustomers, value)) return;
            _selectedCustomers = value;
            OnPropertyChanged();
        }
    }
    #endregion

    private ISelectEntityViewModel<ListCustomer> _customerSelectionViewModel;
    public ISelectEntityViewModel<ListCustomer> CustomerSelectionViewModel
    {
        get => _customerSelectionViewModel;
        set
        {
            if (Equals(_customerSelectionViewModel, value)) return;
            _customerSelectionViewModel = value;
            OnPropertyChanged();
        }
    }

    private FolderNavigationViewModel<ListCustomer> _customerFolderNavigationViewModel;
    public FolderNavigationViewModel<ListCustomer> CustomerFolderNavigationViewModel
    {
        get => _customerFolderNavigationViewModel;
        set
        {
            if (Equals(_customerFolderNavigationViewModel, value)) return;
            _customerFolderNavigationViewModel = value;
            OnPropertyChanged();
        }
    }

    private void CreateCustomerFolderNavigation()
    {
        // Built from the selection's current items; each change of folder calls
        // CurrentFolderChanged.
        CustomerFolderNavigationViewModel = new FolderNavigationViewModel<ListCustomer>(CustomerSelectionViewModel.SelectedItems, CurrentFolderChanged);
    }

    private NorrorelGridContext<IngredientCustomerOriginAssignmentRow>? _gridContext;
    public NorrorelGridContext<IngredientCustomerOriginAssignmentRow>? GridContext
    {
        get => _gridContext;
        set
        {
            if (Equals(_gridContext, value)) return;
            _gridContext = value;
            OnPropertyChanged();
        }
    }

    private OriginValuesEditControlViewModel _singleEditViewmodel;
    public OriginValuesEditControlViewModel SingleEditViewmodel
    {
        get => _singleEditViewmodel;
        set
        {
            if (Equals(_singleEditViewmodel, value)) return;
            _singleEditViewmodel = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// GridContext is dereferenced with !, so it must exist before any folder change is reported. A
    /// folder whose HierarchicalId is not -1 filters rows to customers with FolderId equal to that
    /// folder's Id. Otherwise the filter is built from the passed ids.
    /// </summary>
    private void CurrentFolderChanged(NorrorelTranslateToken token, IFolder folder, IEnumerable<int> ids)
    {
        GridContext!.FixedFilter = folder != null && folder.HierarchicalId != -1
            ? new NorrorelFilter<IngredientCustomerOriginAssignmentRow>(x => x.IngredientOrigin.Customer.FolderId, folder.Id)
            : new NorrorelFilter<IngredientCustomerOriginAssignmentRow>(x => x.IngredientOrigin.Customer.FolderId, ids, false);
    }

    public int SelectedTabIndex
    {
        get => _selectedTabIndex;
        set
        {
            if (_selectedTabIndex == value) return;
            _selectedTabIndex = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Tab indices: 0 is the customer selection, 1 is the data grid.
    /// </summary>
    private const int TabIndexSelection = 0;
    private const int TabIndexData = 1;
    private void CreateGridContext()
    {
        var context = new NorrorelGridContext<IngredientCustomerOriginAssignmentRow>();

        context.AddSubEntityLookupEditFields(x => x.IngredientOrigin.Customer);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.IngredientOrigin.Customer.Folder.DisplayValue);
        // The origin column is one-way bound and read-only per row through IsReadOnly. Its button
        // runs AssignOriginValues, guarded by CanExecute on the grid's selected row.
        context.AddFieldCommandEdit(BestmixToken.Field_Origin, x => x.IngredientOrigin.DisplayValue, CommandBuilder.CreateAsync(AssignOriginValues, CanExecute), false).WithIsOneWayBinding(true).WithDynamicIsReadonly<IngredientCustomerOriginAssignmentRow>(x => x.IsReadOnly).WithCommandButtonTooltip(BestmixToken.Button_AssignOriginValues);

        // ContextMenu
        context.DynamicItems = () => ValueRows;
        // Grid items come from a delegate over ValueRows rather than a fixed list. The single
        // context-menu entry copies the selected row's origin values to the other rows.
        context.ContextMenuItems = new NorrorelMenuItemCollection
        {
            new NorrorelMenuButton(NorrorelTranslateToken.Button_SetAll, NorrorelImage.Copy, CommandBuilder.CreateAsync(CopyOriginAssignments), () => true),
        };

        // The grid's layout setting uses its own key, separate from GridLayoutUserSetting.
        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Ingredient_CustomerOriginEdit_ItemsGrid);
        GridContext = context;
    }

    /// <summary>
    /// Without a grid or a selected row, the chain yields null and the result is false. A read-only
    /// selected row gives false; any other row gives true.
    /// </summary>
    private bool CanExecute(object arg) => !GridContext?.SelectedItem?.IsReadOnly ?? false;

    /// <summary>
    /// Needs a selected row and an OK answer. Origin values are overwritten in every other row that
    /// is not read-only; DomainKey comparison skips the source row. Example: with A selected, B
    /// editable and C read-only, only B is overwritten and sent. All rows then refresh their
    /// display text.
    /// </summary>
    private async Task CopyOriginAssignments()
    {
        if (GridContext?.SelectedItem is { } selectedValue)
        {
            var result = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_SetAllCustomerSelectedOrigins.WithParams($"{selectedValue.IngredientOrigin.Customer.Code} - {selectedValue.IngredientOrigin.Customer.DescriptionOrNoDescription}"), BestmixToken.MsgBox_SetAllSelections,
                MsgBoxButton.OkCancel);

            if (result == true)
            {
                var rows = ValueRows.Where(r => !r.IsReadOnly && r.IngredientOrigin.DomainKey != selectedValue.IngredientOrigin.DomainKey).ToList();
                rows.ForEach(r => r.IngredientOrigin.OriginValues.OverwriteFrom(selectedValue.IngredientOrigin.OriginValues));
                await ExecuteFunction(ApiFunction.SetIngredientCustomerOriginValues, Entity, new FunctionArgument().WithJsonObject(rows.Select(r => r.IngredientOrigin)));
                ValueRows.ForEach(r => r.UpdateDisplayValue());
            }
        }
    }

    /// <summary>
    /// The dialog receives the row's own OriginValues object and is shown through the current
    /// thread's dispatcher queue. When it closes with true, the row's display text is refreshed and
    /// only that origin is sent to the server.
    /// </summary>
    private async Task AssignOriginValues(object parameter)
    {
        if (parameter is IngredientCustomerOriginAssignmentRow row)
        {
            var dlg = new OriginValuesEditControlViewModel(BestmixToken.UILabel_AssignCustomerOriginValues.WithParams($"{row.IngredientOrigin.Customer.Code} - {row.IngredientOrigin.Customer.DescriptionOrNoDescription}"), row.IngredientOrigin.OriginValues);
            await Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
            {
                if (await DialogProvider.ShowDialog(dlg, this))
                {
                    row.UpdateDisplayValue();
                    await ExecuteFunction(ApiFunction.SetIngredientCustomerOriginValues, Entity,
                        new FunctionArgument().WithJsonObject(new List<IngredientCustomerOrigin> { row.IngredientOrigin }));
                }
            });
        }
    }

    /// <summary>
    /// Set only in the constructor: true when the ingredient has a CustomerId other than -1.
    /// </summary>
    public bool IsCustomerSpecific { get; }

    /// <summary>
    /// Null until the first load, and again after a selection change settles or drops edits. Save,
    /// HasPendingChanges and RefreshData all check for that null.
    /// </summary>
    private List<IngredientCustomerOriginAssignmentRow> _valueRows;
    public List<IngredientCustomerOriginAssignmentRow> ValueRows
    {
        get => _valueRows;
        set
        {
            if (Equals(_valueRows, value)) return;
            _valueRows = value;
            OnPropertyChanged();
        }
    }
}
