using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Reflection;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Frontend.ViewModels.Overview.Mapping;

namespace Bestmix.Frontend.ViewModels.Overview;

/// <summary>
/// This class takes the responsibility for syncing the generic backing data of the ObservableCollectionViewModel with the overview object status of the control. 
/// The Overview/OverviewObjects should not have to worry about overview object states(new, modified, deleted) since they serve only as light weight representations of the underlying objects.
/// This also takes the responsibility from the OverviewRationGridContextBuilder to handle the data source, and also makes it possible to manipulate the overview objects without knowing about the implementation.
/// Ofc not fully(yet..), for example it still knows about the ListObject data source. If we only added a key/identity mechanism on these generic source objects(source objects could be both .net objects and UserControl adapters), we could potentially
/// make this class fully generic and not know about any .net class. This will make it possible to plug different source objects into any control, maybe not able to instantiate this as a control with binding paths(since the app redesign does not require this) but it would still be able to be instantiated as a simple binding behaviour.
/// </summary>
public class OverviewGridContextAdapter<TList, TOverview> : IOverviewGridContextAdapter<TList>
    where TList : class, IListObject
    where TOverview : OverviewObject
{
    private readonly IOverviewObjectMapper _mapper;
    private readonly NorrorelObservableCollection<TOverview> _overviewObjectCollection = new NorrorelObservableCollection<TOverview>();
    private Dictionary<int, TList> _listObjectsById;
    private NorrorelGridContext<TOverview> _ctx;

    public OverviewGridContextAdapter(IOverviewObjectMapper mapper)
    {
        _mapper = mapper;
    }

    /// <summary>
    /// Must be called before any update or query, since every other member dereferences _ctx
    /// (GetVisibleListObjects and GetItemsInOrderFromUI excepted).
    /// </summary>
    public void SetGridContext(INorrorelGridContext context,
        NorrorelGridSortEqualValueTieBreaker gridSortEqualValueTieBreaker = NorrorelGridSortEqualValueTieBreaker.None)
    {
        _ctx = (NorrorelGridContext<TOverview>)context;
        _ctx.GridSortEqualValueTieBreaker = gridSortEqualValueTieBreaker;
        _ctx.Items = _overviewObjectCollection;

        if (gridSortEqualValueTieBreaker == NorrorelGridSortEqualValueTieBreaker.None)
            return;

        // The Id column is added so the grid can use it to order rows whose sorted values are
        // equal; each call adds it again.
        if (gridSortEqualValueTieBreaker == NorrorelGridSortEqualValueTieBreaker.Id)
            _ctx.GridFields.Add(new NorrorelGridField(NorrorelGridFieldType.TextBox, NorrorelTranslateToken.NullToken, "Id", false)
                .WithName(nameof(OverviewObject.Id)));
        else
            throw new ArgumentOutOfRangeException(nameof(gridSortEqualValueTieBreaker), gridSortEqualValueTieBreaker, null);
    }

    public void UpdateListObjects(IReadOnlyCollection<TList> listObjects, bool fullRefresh)
    {
        this.UpdateItems(listObjects,
            x => x,
            this.MapToOverviewObject,
            this.MapToOverviewObject,
            fullRefresh);
    }

    public void UpdateSelectionValues(IReadOnlyCollection<SelectionValue<TList>> selectionValues)
    {
        this.UpdateItems(selectionValues,
            x => x.Value,
            this.MapToOverviewObject,
            this.MapToOverviewObject,
            fullRefresh: true);
    }

    private void UpdateItems<T>(IReadOnlyCollection<T> sourceItems,
        Func<T, TList> resolveListObject,
        Func<T, TOverview> mapToOverviewObject,
        Action<T, TOverview> toOverviewObject,
        bool fullRefresh)
    {
        // A full refresh replaces the lookup; duplicate Ids in sourceItems make ToDictionary
        // throw.
        if (fullRefresh)
            _listObjectsById =  sourceItems
                .Select(resolveListObject)
                .ToDictionary(x => x.Id);
        else
        {
            // A partial refresh before any full one starts from an empty lookup. Entries are only
            // added or overwritten, never removed.
            if(_listObjectsById == null)
                _listObjectsById =  new Dictionary<int, TList>();
            
            foreach (var listObject in sourceItems.Select(resolveListObject))
                _listObjectsById[listObject.Id] = listObject;
        }

        // Collection changes and selection cleanup run together in one DoDataUpdate call.
        _ctx.DoDataUpdate(() =>
        {
            if (fullRefresh)
                _overviewObjectCollection.UpdateEntireCollection(
                    sourceItems,
                    x => resolveListObject(x).Id,
                    overviewObject => overviewObject.Id,
                    mapToOverviewObject,
                    toOverviewObject);
            else
                _overviewObjectCollection.UpdatePartialCollection(
                    sourceItems,
                    x => resolveListObject(x).Id,
                    overviewObject => overviewObject.Id,
                    mapToOverviewObject,
                    toOverviewObject);

            // Selection is cleared for rows that are no longer in the collection, so later lookups
            // by selected Id don't hit rows dropped by the update.
            if (_ctx.SelectedItem != null && !_overviewObjectCollection.Contains(_ctx.SelectedItem))
                _ctx.SelectedItem = null;

            // ToList copies the selection before filtering, so removing items does not change the
            // collection being enumerated.
            var selectedOverviewObjectsToRemove = _ctx.SelectedItems.ToList()
                .Where(selectedOverviewObject => !_overviewObjectCollection.Contains(selectedOverviewObject))
                .ToList();

            foreach (var selectedOverviewObject in selectedOverviewObjectsToRemove)
                _ctx.SelectedItems.Remove(selectedOverviewObject);
        });

        // scroll to the top when we update the list
        _ctx.TopRowIndex = 0;
    }

    private TOverview MapToOverviewObject(TList listObject) => _mapper.Map<TList, TOverview>(listObject);
    private void MapToOverviewObject(TList listObject, TOverview overviewObject) => _mapper.Map(listObject, overviewObject);

    /// <summary>
    /// Selection-value rows keep their SelectionValue, which both the create and the update path
    /// must set again.
    /// </summary>
    private TOverview MapToOverviewObject(SelectionValue<TList> selectionValue)
    {
        var overviewObject = MapToOverviewObject(selectionValue.Value);
        overviewObject.SelectionValue = selectionValue;
        return overviewObject;
    }

    private void MapToOverviewObject(SelectionValue<TList> selectionValue, TOverview overviewObject)
    {
        MapToOverviewObject(selectionValue.Value, overviewObject);
        overviewObject.SelectionValue = selectionValue;
    }

    /// <summary>
    /// When singleSelectAllowed is false, exactly one selected row gives an empty list, not that
    /// row. Null is returned when SelectedItems is null.
    /// </summary>
    public List<TList>? GetSelectedListObjects(bool singleSelectAllowed = true)
    {
        if (!singleSelectAllowed)
        {
            if (_ctx.SelectedItems?.Count == 1)
                return new();
        }
            
        // Throws KeyNotFoundException if a selected Id is missing from _listObjectsById.
        return _ctx.SelectedItems
            ?.Select(x => _listObjectsById[x.Id])
            .ToList();
    }

    public TList? GetSelectedListObject()
    {
        if (_ctx.SelectedItem == null)
            return null;

        return _listObjectsById[_ctx.SelectedItem.Id];
    }

    /// <summary>
    /// Gives an empty list when the grid or its visible items are not set yet.
    /// </summary>
    public List<TList> GetVisibleListObjects()
    {
        if (_ctx == null || _ctx.VisibleItems == null)
            return new List<TList>();

        return _ctx.VisibleItems
            ()
            .ToDynamicList<TOverview>()
            .Select(x => _listObjectsById[x.Id])
            .ToList();
    }

    /// <summary>
    /// Sorts a copy of the rows with the grid's own sort string and returns only the Ids. It gives
    /// an empty list when nothing is sorted or when there are no rows, not the unsorted Ids.
    /// </summary>
    public List<int> GetItemsInOrderFromUI()
    {
        var sortedFields = _ctx?.SortedFields ?? new NorrorelSortedFields();

        if (sortedFields.IsNullOrEmpty() || _overviewObjectCollection.IsNullOrEmpty())
            return [];

        var sortedFieldsDynamicLinqSafeString = sortedFields.ToDynamicLinqString();

        var orderedCollection = _overviewObjectCollection
            .AsQueryable()
            .OrderBy(sortedFieldsDynamicLinqSafeString);

        // The Id projection is built as an expression tree so the Select stays on IQueryable after
        // the Dynamic LINQ OrderBy.
        var param = Expression.Parameter(typeof(TOverview), "i");
        var nameExpression = Expression.Property(param, typeof(OverviewObject).GetProperty(nameof(OverviewObject.Id))!.GetGetMethod()!);

        return orderedCollection.Select(
            Expression.Lambda<Func<TOverview, int>>(
                nameExpression,
                param)).ToList();
    }

    public List<IHierarchical> GetItemsHierarchy()
    {
        // This is a runtime check because TOverview is not constrained to IHierarchical.
        if (!typeof(IHierarchical).IsAssignableFrom(typeof(TOverview)))
        {
            throw new InvalidOperationException(
                $"{nameof(GetItemsHierarchy)} can only be used when {typeof(TOverview).Name} implements {nameof(IHierarchical)}");
        }

        return _overviewObjectCollection.Cast<IHierarchical>().ToList();
    }

    /// <summary>
    /// An unknown id clears the selection, since FirstOrDefault yields null.
    /// </summary>
    public void SelectItem(int id)
    {
        _ctx.SelectedItem = _overviewObjectCollection.FirstOrDefault(x => x.Id == id);
    }
}
