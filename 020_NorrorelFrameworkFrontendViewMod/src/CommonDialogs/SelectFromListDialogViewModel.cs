/*
 * Wraps a select-entity view model in a confirmable dialog for picking one or many TList items.
 * The three public constructors adapt their arguments and pass them to the private constructor.
 * That constructor builds a default SelectFromListContext when none is given and creates the inner
 * selector through CreateSelectViewModel. In single-select mode it also makes the dialog close as
 * soon as an item is picked. Selection state is not stored here: SelectedItems, SelectedItem and
 * CanConfirm read through to SelectViewModel, so replacing that property raises change
 * notifications for them. Confirm saves the selector's selection to user settings before the base
 * confirmation runs.
 */
using System.Linq;
using System.Linq.Expressions;
using Caliburn.Micro;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.ViewModels.Factories;
using Norrorel.Framework.ListObjects;

namespace Norrorel.Framework.Frontend.ViewModels.CommonDialogs;

public class SelectFromListDialogViewModel<TList> : DialogViewModelBase, IViewModelWithSelectedItem, IHasSelectedItems<TList>
    where TList : class, IListObject
{
    private ISelectEntityViewModel<TList> _selectViewModel;
    private bool _alwaysCanConfirm;

    /// <summary>
    /// The filter expression is compiled and invoked once, here, so the dialog keeps the filter as
    /// it was at construction; a null expression gives a null filter. No dynamic filter values,
    /// focused cell or read-only ids are passed on.
    /// </summary>
    public SelectFromListDialogViewModel(
            bool multiSelectMode,
            Expression<Func<INorrorelFilter>>? dynamicFilter = null,
            NorrorelGridContextItemsInvalidator<TList>? invalidator = null,
            IList<TList>? itemsOverride = null,
            IEnumerable<ISelection>? selections = null,
            IEnumerable<IQueryDefinition>? queryDefinitions = null,
            Func<int, Task<IEnumerable<int>>>? queryExecutor = null,
            IEnumerable<int>? preselectedIds = null,
            bool hideSystemEntities = false,
            bool alwaysCanConfirm = false,
            SelectFromListContext<TList>? selectContext = null,
            params string[] excludedHeaderTokenNames) :
        this(multiSelectMode,dynamicFilter?.Compile().Invoke(), null, invalidator, itemsOverride, selections, queryDefinitions, queryExecutor, preselectedIds, null, hideSystemEntities, alwaysCanConfirm, null, selectContext, false, excludedHeaderTokenNames)
    {
    }

    /// <summary>
    /// Forwards the typed filter and the dynamic filter values. It passes no invalidator, items
    /// override, preselection, focused cell, read-only ids or context, so the private constructor
    /// builds the default context.
    /// </summary>
    public SelectFromListDialogViewModel(
        bool multiSelectMode,
        NorrorelFilter<TList> filter,
        Expression<Func<List<object>>> dynamicFilterValues,
        IEnumerable<ISelection>? selections,
        IEnumerable<IQueryDefinition>? queryDefinitions,
        Func<int, Task<IEnumerable<int>>>? queryExecutor,
        bool hideSystemEntities = false,
        bool alwaysCanConfirm = false) :
        this(multiSelectMode,filter, dynamicFilterValues, null, null, selections, queryDefinitions, queryExecutor, null, null, hideSystemEntities, alwaysCanConfirm, null)
    {
    }

    /// <summary>
    /// Overload for a typed filter with items override, invalidator, preselection and read-only
    /// ids; given grid options replace the default context's options.
    /// </summary>
    public SelectFromListDialogViewModel(
            bool multiSelectMode,
            NorrorelFilter<TList> filter,
            NorrorelGridContextItemsInvalidator<TList>? invalidator = null,
            IList<TList>? itemsOverride = null,
            IEnumerable<ISelection>? selections = null,
            IEnumerable<IQueryDefinition>? queryDefinitions = null,
            Func<int, Task<IEnumerable<int>>>? queryExecutor = null,
            IEnumerable<int>? preselectedIds = null,
            string? focusedAutoFilterCell = null,
            bool hideSystemEntities = false,
            bool alwaysCanConfirm = false,
            IEnumerable<int>? readonlySelectionIds = null,
            SelectGridOptions? selectGridOptions = null,
            bool singleSelectWithLists = false) :
        this(multiSelectMode, filter, null, invalidator, itemsOverride, selections, queryDefinitions, queryExecutor, preselectedIds, focusedAutoFilterCell, hideSystemEntities, alwaysCanConfirm, readonlySelectionIds,
            selectGridOptions == null ? null : new SelectFromListContext<TList> { CustomItems = itemsOverride, ItemsInvalidator = invalidator, GridOptions = selectGridOptions },
            singleSelectWithLists)
    {
    }

    /// <summary>
    /// All public constructors end here, and this is the only place SelectViewModel,
    /// AlwaysCanConfirm and IsMultiSelectMode are set.
    /// </summary>
    private SelectFromListDialogViewModel(
            bool multiSelectMode,
            INorrorelFilter? filter,
            Expression<Func<List<object?>>>? dynamicFilterValues,
            NorrorelGridContextItemsInvalidator<TList>? invalidator,
            IList<TList>? itemsOverride,
            IEnumerable<ISelection>? selections,
            IEnumerable<IQueryDefinition>? queryDefinitions,
            Func<int, Task<IEnumerable<int>>>? queryExecutor,
            IEnumerable<int>? preselectedIds,
            string? focusedAutoFilterCell,
            bool hideSystemEntities,
            bool alwaysCanConfirm = false,
            IEnumerable<int>? readonlySelectionIds = null,
            SelectFromListContext<TList>? selectContext = null,
            bool singleSelectWithLists = false,
            params string[] excludedHeaderTokenNames)
    {
        // These options, holding only the excluded header names, are used only when no
        // selectContext is supplied.
        var options = new SelectGridOptions();
        options.WithExcludeHeaderNames(excludedHeaderTokenNames);

        // When a caller supplies a context, itemsOverride and invalidator are not reapplied; the
        // context's own CustomItems and ItemsInvalidator are used.
        selectContext ??= new SelectFromListContext<TList>
        {
            CustomItems = itemsOverride,
            ItemsInvalidator = invalidator,
            GridOptions = options
        };
        
        // Assigned through the property so that the derived properties raise their change
        // notifications.
        SelectViewModel = CreateSelectViewModel(
            multiSelectMode,
            filter,
            dynamicFilterValues,
            selections,
            queryDefinitions,
            queryExecutor,
            preselectedIds,
            focusedAutoFilterCell,
            hideSystemEntities,
            readonlySelectionIds,
            selectContext,
            singleSelectWithLists);

        if (multiSelectMode == false)
        {
            // In single-select mode, picking an item calls CloseDialog(true) at once and the
            // picked item argument is ignored. In multi-select mode, the user closes the dialog
            // through confirm.
            SelectViewModel.OnItemSelected = _ => CloseDialog(true);
        }

        // Set through the property so that CanConfirm is re-announced.
        AlwaysCanConfirm = alwaysCanConfirm;
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(NorrorelUserSettingKey.SelectFromList_Dialog, 800, 600);
        UseModernStyle = false;
        IsMultiSelectMode = multiSelectMode;
    }

    private ISelectEntityViewModel<TList> CreateSelectViewModel(
            bool multiSelectMode,
            INorrorelFilter? filter,
            Expression<Func<List<object?>>>? dynamicFilterValues,
            IEnumerable<ISelection>? selections,
            IEnumerable<IQueryDefinition>? queryDefinitions,
            Func<int, Task<IEnumerable<int>>>? queryExecutor,
            IEnumerable<int>? preselectedIds,
            string? focusedAutoFilterCell,
            bool hideSystemEntities,
            IEnumerable<int>? readonlySelectionIds,
            SelectFromListContext<TList> selectContext,
            bool singleSelectWithLists) 
    {
        // When a typed view model type is registered for TList, it is created by reflection with
        // seven arguments in this order. That path does not receive preselectedIds,
        // focusedAutoFilterCell, hideSystemEntities, readonlySelectionIds or
        // singleSelectWithLists. Activator.CreateInstance throws MissingMethodException if the
        // type has no matching constructor.
        var typedViewModelType = SelectEntityFromListViewModelFactory.GetTypedSelectFromListViewModelType<TList>();
        
        return typedViewModelType != null ? 
            (SelectEntityFromListControlViewModel<TList>)Activator.CreateInstance(typedViewModelType, multiSelectMode, filter, selections, queryDefinitions, queryExecutor, dynamicFilterValues, selectContext) :
            SelectEntityViewModelFactory.CreateInstance(
                multiSelectMode,
                filter,
                selections,
                queryDefinitions,
                queryExecutor,
                dynamicFilterValues,
                selectContext,
                preselectedIds: preselectedIds,
                focusedAutoFilterCell: focusedAutoFilterCell,
                hideSystemEntities: hideSystemEntities,
                readonlySelectionIds: readonlySelectionIds,
                singleSelectWithLists: singleSelectWithLists);
    }

    /// <summary>
    /// Read by DisplayToken to choose between the plural and singular title.
    /// </summary>
    public bool IsMultiSelectMode { get; }

    public ISelectEntityViewModel<TList> SelectViewModel
    {
        get => _selectViewModel;
        set
        {
            // SelectedItems, SelectedItem and CanConfirm are computed from this selector, so they
            // are re-announced whenever it is replaced.
            _selectViewModel = value;
            OnPropertyChanged(nameof(SelectedItems));
            OnPropertyChanged(nameof(CanConfirm));
            OnPropertyChanged(nameof(SelectedItem));
            OnPropertyChanged(nameof(IHasSelectedItem.SelectedItem));
            OnPropertyChanged(nameof(SelectViewModel));
        }
    }

    protected NorrorelDomainType DomainType => NorrorelDomainType.GetByType<TList>();
    /// <summary>
    /// DialogTitle takes precedence. Otherwise the title uses the domain type's plural token in
    /// multi-select mode and its singular token in single-select mode, lowered as a parameter.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => DialogTitle ?? (IsMultiSelectMode ? NorrorelTranslateToken.UILabel_EntitySelection.WithParamsToLower(DomainType.TranslateTokenPlural) : NorrorelTranslateToken.UILabel_EntitySelection.WithParamsToLower(DomainType.TranslateToken));
    public override NorrorelImage Image => DomainType.Image;

    /// <summary>
    /// Returns a value indicating if the OK/Confirm-button on the dialog can be triggered.
    /// </summary>
    public override bool CanConfirm => AlwaysCanConfirm || SelectedItems == null || SelectedItems.Any();

    /// <summary>
    /// When true, CanConfirm is true even with an empty selection. Otherwise a null SelectedItems
    /// gives true, an empty one gives false, and one or more items give true. The setter notifies
    /// CanConfirm because it is derived from this value.
    /// </summary>
    public bool AlwaysCanConfirm
    {
        get => _alwaysCanConfirm;
        set
        {
            _alwaysCanConfirm = value;
            OnPropertyChanged(nameof(CanConfirm));
            OnPropertyChanged(nameof(AlwaysCanConfirm));
        }
    }
    
    /// <summary>
    /// The first selected item, or null when the selector reports no items or a null collection.
    /// </summary>
    public TList? SelectedItem => SelectedItems?.FirstOrDefault();
    object? IHasSelectedItem.SelectedItem => SelectedItem;
    /// <summary>
    /// Read live from the selector each time; no copy is kept in this dialog.
    /// </summary>
    public IEnumerable<TList>? SelectedItems => SelectViewModel.SelectedItems;

    /// <summary>
    /// Defaults to a no-op so that invoking it never meets a null delegate.
    /// </summary>
    private Action<TList?> _onItemSelected = _ => { };
    public Action<TList?> OnItemSelected
    {
        get => _onItemSelected;
        set
        {
            _onItemSelected = value;
            OnPropertyChanged(nameof(OnItemSelected));
        }
    }

    /// <summary>
    /// The getter wraps the current typed handler and converts the argument with as, so a non-TList
    /// argument arrives as null. The setter stores the object-typed action directly, which is
    /// allowed because Action&lt;T&gt; is contravariant.
    /// </summary>
    Action<object?> IHasSelectedItem.OnItemSelected { get => o => OnItemSelected?.Invoke(o as TList); set { OnItemSelected = value; OnPropertyChanged(nameof(IHasSelectedItem.OnItemSelected)); } }

    public override Task<bool> Confirm()
    {
        // The selection is written to user settings first; the base Confirm result is then
        // returned unchanged.
        SelectViewModel.SaveSelectionInUserSettings();
        
        return base.Confirm();
    }

    /// <summary>
    /// Explicit implementation that exposes the base Items collection to INorrorelViewModel
    /// callers.
    /// </summary>
    IObservableCollection<IScreen> INorrorelViewModel.Items => base.Items;
}
