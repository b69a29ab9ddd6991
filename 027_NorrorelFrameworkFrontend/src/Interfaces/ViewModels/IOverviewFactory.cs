using System.Collections;
using System.Diagnostics.CodeAnalysis;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;

namespace Norrorel.Framework.Frontend.Interfaces.ViewModels;

/// <summary>
/// Builds the grid setup for an overview from its list object type, and an adapter that reads and
/// changes that grid.
/// </summary>
public interface IOverviewFactory
{
    IOverviewGridContextBuilder CreateOverviewGridContextBuilder(Type listObjectType);
    IOverviewGridContextAdapter<TList> CreateGidContextAdapter<TList>() where TList : class, IListObject;
}

/// <summary>
/// Typed access to one overview grid. SetGridContext must be called first, because every other
/// member works on the grid given there.
/// </summary>
public interface IOverviewGridContextAdapter<TList> where TList : class, IListObject
{
    /// <summary>
    /// The tie breaker decides the order of rows whose sort values are equal; by default none is
    /// applied.
    /// </summary>
    void SetGridContext(
        INorrorelGridContext overviewGridContext,
        NorrorelGridSortEqualValueTieBreaker gridSortEqualValueTieBreaker = NorrorelGridSortEqualValueTieBreaker.None);

    /// <summary>
    /// This function is called when navigating through search results or similar to select a item and even expand - 
    /// the foldern hierarchy and then show the folder that the listobject with the selection id is inside
    /// </summary>
    void SelectItem(int id);

    /// <summary>
    /// This function change the grid selection to match the values provided (Selected, indeterminate or deselected)
    /// </summary>
    /// <param name="fullRefresh">If set to true them this will refresh everything, else only the list objects that are included in the 
    /// list objects listed.</param>
    void UpdateListObjects(IReadOnlyCollection<TList> listObjects, bool fullRefresh);
    
    /// <summary>
    /// This function change the grid selection to match the values provided (Selected, indeterminate or deselected)
    /// </summary>
    void UpdateSelectionValues(IReadOnlyCollection<SelectionValue<TList>> selectionValues);
    /// <summary>
    /// When singleSelectAllowed is true, a single selected row also counts when nothing is ticked.
    /// </summary>
    List<TList> GetSelectedListObjects(bool singleSelectAllowed = true);

    /// <summary>
    /// Accessing visible list objects gives all item for which the folder they are in has been opened (respected folder hierarchy)
    /// </summary>
    List<TList> GetVisibleListObjects();

    /// <summary>
    /// The suppression keeps the UI acronym in the method name without a naming warning.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    List<int> GetItemsInOrderFromUI();

    /// <summary>
    /// Get the interface that contains information on the item that is selected in the UI in a overview grid
    /// </summary>
    TList GetSelectedListObject();

    /// <summary>
    /// Get the hierarchy of the items in the grid
    /// </summary>
    List<IHierarchical> GetItemsHierarchy();
}

/// <summary>
/// Sets up the context of an overview grid step by step; GetContext returns the finished result for
/// SetGridContext.
/// </summary>
public interface IOverviewGridContextBuilder
{
    void BuildContext();
    void AddFields();
    void AddFieldsForSingleSelectView();

    /// <summary>
    /// The first callback runs when a row's check box changes, the second when the header check box
    /// selects or deselects all.
    /// </summary>
    void AddFieldsForMultiSelectView(Func<RowCellValue, Task> selectCheckBoxChanged,
        Action<bool> selectHeaderCheckBoxChanged);

    void AddDebugField();
    void SetSelectedItemChanged(Func<object, Task> selectedItemChanged);
    void SetSelectedItemsChanged(Func<object, Task> selectedItemChanged);
    void SetRowDoubleClicked(Func<object, Task> rowDoubleClicked);

    void SetItemsDropped(Func<Task> itemsDropped);
    void SetContextMenuItems(NorrorelMenuItemCollection menuItemsCollection);
    /// <summary>
    /// canDragItems is asked before each drag, so dragging can be refused depending on the current
    /// state.
    /// </summary>
    void EnabledDragAndDrop(Func<Task<bool>> canDragItems);
    void SetUserSettings(IControlUserSetting userSettings);
    void SetItems(IEnumerable gridContextItems);
    /// <summary>
    /// Call after the needed Add and Set steps and BuildContext, so the context comes back
    /// complete.
    /// </summary>
    INorrorelGridContext GetContext();
}
