/*
 * A view model for picking one or many TList entities from a grid, built on a generic
 * select-from-list base that keys rows by int Id. Rows come from the API during initialization, or
 * start as an empty list. They are kept unfiltered and narrowed on the client by a dynamic LINQ
 * string, and each surviving entity is wrapped in a SelectionValue that carries its checked and
 * blocked state. Folder, selection and query-definition changes replace the base filter, and
 * MergeWithBaseFilter combines it with the custom filter into the SelectionValueFilter the grid
 * reads. Check changes update the wrappers, refresh the grid and raise selection notifications,
 * and an empty-state callback picks which message an empty grid shows.
 */
using System.Collections;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Interfaces.Builders;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.ListObjects;
using Caliburn.Micro;

namespace Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity
{
    public partial class SelectEntityFromListControlViewModel<TList> : SelectFromListControlViewModelBase<TList, TList, int>, ISelectEntityViewModel<TList> where TList : class, IListObject
    {
        /// <summary>
        /// Passed to the grid context builder as its dynamic fixed filter values during
        /// OnInitialized.
        /// </summary>
        protected readonly Expression<Func<List<object>>> DynamicFilterValues;

        /// <summary>
        /// May be null; every use goes through null-conditional access, so pane-hiding flags fall
        /// back to false and no custom grid context is passed.
        /// </summary>
        private readonly SelectFromListContext<TList> _selectContext;
        /// <summary>
        /// When true, initialization skips the API load, the change handlers do not re-merge
        /// filters, and MergeWithBaseFilter throws NotSupportedException.
        /// </summary>
        private readonly bool _initializeOnEmptyList;
        private readonly bool _defaultSelected;
        /// <summary>
        /// Defaults to an empty sequence so Populate can call Contains and Any without null checks;
        /// the same holds for the read-only ids below.
        /// </summary>
        private readonly IEnumerable<int> _preselectedIds;
        private readonly IEnumerable<int> _readonlySelectionIds;
        private readonly bool _hideSystemEntities;

        /// <summary>
        /// Computed once in the constructor and never refreshed; a null DomainType counts as having
        /// read rights.
        /// </summary>
        private readonly bool _hasReadRightsForDomainType;
        /// <summary>
        /// Starts false and becomes true only in a folder, selection or query-definition change.
        /// After a query executor returns null it stays false, and the empty-state callback then
        /// shows the query-clause blocked message.
        /// </summary>
        private bool _hasReadRightsOnSelectedQueryDefinitionClauses;
        /// <summary>
        /// The rows last passed to Populate, before filtering, so MergeWithBaseFilter can
        /// repopulate without fetching from the API again.
        /// </summary>
        private List<TList> _unfilteredRows;

       

        /// <summary>
        /// Effective filter for reloads (base filter / custom filter).
        /// We store the pieces so both folder/selection changes and popup filter changes can reload reliably.
        /// </summary>
        [SuppressMessage("ReSharper", "NotAccessedField.Local")]
        private NorrorelFilter<TList> _entityBaseFilter;

        /// <summary>
        /// The last custom filter passed to MergeWithBaseFilter; null means none. Each base-filter
        /// change merges it again, and the list-level ApplyFilter also combines it into its filter
        /// string.
        /// </summary>
        [SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local")]
        protected NorrorelFilter<TList> _customFilter;


        /// <summary>
        /// Internal filter object that is used for filtering the selection-values. This combines the user defined filter
        /// and also values that are defined field-filters.
        /// </summary>
        private NorrorelFilter<SelectionValue<TList>> _selectionValueFilter;

        /// <summary>
        /// Forwards every argument to the protected constructor, so the optional parameters carry
        /// the same defaults as the constructor's.
        /// </summary>
        public static SelectEntityFromListControlViewModel<TList> CreateInstance(
            bool multiSelectMode,
            INorrorelFilter? filter = null,
            IEnumerable<ISelection>? selections = null,
            IEnumerable<IQueryDefinition>? queryDefinitions = null,
            Func<int, Task<IEnumerable<int>>>? queryExecutor = null,
            Expression<Func<List<object>>>? dynamicFilterValues = null,
            SelectFromListContext<TList>? selectContext = null,
            bool initializeOnEmptyList = false,
            bool defaultSelected = false,
            IEnumerable<int>? preselectedIds = null,
            string? focusedAutoFilterCell = null,
            bool hideSystemEntities = false,
            IEnumerable<int>? readonlySelectionIds = null)
        {
            return new SelectEntityFromListControlViewModel<TList>(
                multiSelectMode,
                filter,
                selections,
                queryDefinitions,
                queryExecutor,
                dynamicFilterValues,
                selectContext,
                initializeOnEmptyList,
                defaultSelected,
                preselectedIds,
                focusedAutoFilterCell,
                hideSystemEntities,
                readonlySelectionIds);
        }

        /// <summary>
        /// The base receives an identity mapping from row to entity and Id as the key selector.
        /// Pane visibility comes from the select context and defaults to shown when the context is
        /// null.
        /// </summary>
        protected SelectEntityFromListControlViewModel(
            bool multiSelectMode,
            INorrorelFilter? filter,
            IEnumerable<ISelection>? selections,
            IEnumerable<IQueryDefinition>? queryDefinitions,
            Func<int, Task<IEnumerable<int>>>? queryExecutor,
            Expression<Func<List<object>>>? dynamicFilterValues,
            SelectFromListContext<TList>? selectContext,
            bool initializeOnEmptyList = false,
            bool defaultSelected = false,
            IEnumerable<int>? preselectedIds = null,
            string? focusedAutoFilterCell = null,
            bool hideSystemEntities = false,
            IEnumerable<int>? readonlySelectionIds = null)
            : base(multiSelectMode, entity => entity, entity => entity.Id, selections, queryDefinitions, queryExecutor, filter,
                selectContext?.HideFolderNavigationPane ?? false, selectContext?.HideSelectedItemsPane ?? false, true)
        {
            DynamicFilterValues = dynamicFilterValues;
            _selectContext = selectContext;
            _initializeOnEmptyList = initializeOnEmptyList;
            _defaultSelected = defaultSelected;
            _preselectedIds = preselectedIds ?? Enumerable.Empty<int>();
            _readonlySelectionIds = readonlySelectionIds ?? Enumerable.Empty<int>();
            _hideSystemEntities = hideSystemEntities;
            // An empty grid caused by missing read rights is shown as Blocked by the empty-state
            // callback.
            _hasReadRightsForDomainType = DomainType == null || Permissions.HasPermissionForGivenDomainType(DomainType, EntityPermission.Read);
            // The base filter starts as the fixed filter, so a merge before any folder, selection
            // or query change still keeps the fixed restriction.
            _entityBaseFilter = FixedFilter;
            FocusedAutoFilterCell = focusedAutoFilterCell;
        }



        /// <summary>
        /// Order matters here: base initialization first, then the grid builder, then row loading,
        /// and only then assignment of ItemsContext and folder navigation setup.
        /// </summary>
        public override async Task OnInitialized()
        {
            // The busy indicator stays active for the whole initialization, including the awaited
            // API load, and ends when the block is disposed.
            using (var busyIndicator = new BusyIndicator(this, ItemsContext))
            {
                //Ensure parent initialization completes first
                await base.OnInitialized();

                // Binds the base's SelectionValues to the same collection that Populate fills, so
                // rebuilding the wrappers also updates what the base exposes.
                SelectionValues = EntitySelectionValues;

                var gridContextBuilder = GridContextBuilder.CreateEntitySelectionContext<SelectionValue<TList>, TList>(
                    MetaModelGridFieldType.OverviewField,
                    null,
                    null,
                    _selectContext?.CustomContext);

                // A lambda rather than a value, so the grid reads whatever SelectionValueFilter
                // holds when it evaluates, including filters merged after initialization.
                gridContextBuilder.DynamicFixedFilter = () => SelectionValueFilter;
                gridContextBuilder.DynamicFixedFilterValues = DynamicFilterValues;
                gridContextBuilder.HideSystemEntities = _hideSystemEntities;
                gridContextBuilder.HideEntitiesBlockedBySecurity = HideEntitiesBlockedBySecurity;
                
                HydrateGridContext(gridContextBuilder, _selectContext);

                // Rows are loaded only when no entities exist yet.
                if (Entities == null)
                {
                    List<TList> displayCollection;
                    if (_initializeOnEmptyList)
                    {
                        displayCollection = new List<TList>();
                    }
                    else
                    {
                        var collection = await ApiClient.GetListObjects<TList>();
                        // Avoids a copy when the API already returns a List. A null result leaves
                        // displayCollection null, and Populate then throws ArgumentNullException.
                        displayCollection = collection as List<TList> ?? collection?.ToList();
                    }
                    Populate(displayCollection);
                }

                // The empty-states manager is wired to DetermineCurrentEmptyStateCallback, so
                // every empty grid asks this view model which state to show.
                ItemsContext = gridContextBuilder.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager
                    .WithAllDefaultStatesConfigured(DetermineCurrentEmptyStateCallback, EEmptyStatesViewSize.Large));

                // Folder navigation is set up after ItemsContext is assigned.
                if (IsFolderNavigationShown)
                {
                    InitializeFolderNavigation();
                }
            }
        }

        /// <summary>
        /// Picks an empty state in a fixed order of precedence: missing domain read rights, then
        /// missing query-clause rights (both Blocked, with different messages), then active grid
        /// filters or custom filters (NoResults), and otherwise Empty.
        /// </summary>
        private void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
        {
            void SetStateToNoResults()
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
            }

            // Leaves the state untouched while the manager is told to hold it.
            if (ctx.EmptyStatesManager.HoldCurrentState) return;

            if (NoPermissionForItems())
            {
                ctx.EmptyStatesManager.WithPropertiesForState(
                    NorrorelViewEmptyState.Blocked.Name,
                        NorrorelTranslateToken.ContentBlocked, NorrorelTranslateToken.NoPermissionForContent);
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Blocked);
            }
            else if (NoPermissionOnQueryDefinitionClause())
            {
                ctx.EmptyStatesManager.WithPropertiesForState(
                    NorrorelViewEmptyState.Blocked.Name,
                    NorrorelTranslateToken.ContentBlocked, NorrorelTranslateToken.NoPermissionForQueryDefinitionClauses);
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Blocked);
            }
            else if (gridFiltersActive)
            {
                SetStateToNoResults();
            }
            else if (CustomFiltersActive())
            {
                SetStateToNoResults();
            }
            else
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
            }
        }

        /// <summary>
        /// Hook for subclasses whose own filters should turn an empty grid into NoResults instead
        /// of Empty; by default it reports none.
        /// </summary>
        protected virtual bool CustomFiltersActive() => false;

        private bool NoPermissionForItems()
            => !_hasReadRightsForDomainType;

        private bool NoPermissionOnQueryDefinitionClause()
            => !_hasReadRightsOnSelectedQueryDefinitionClauses;

        /// <summary>
        /// The grid reads this through its dynamic fixed filter. The setter skips assigning an
        /// equal value and raising a change notification for it.
        /// </summary>
        public NorrorelFilter<SelectionValue<TList>> SelectionValueFilter
        {
            get => _selectionValueFilter;
            protected set
            {
                if (Equals(_selectionValueFilter, value))
                {
                    return;
                }

                _selectionValueFilter = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectionValueFilter)));
            }
        }

        /// <summary>
        /// Public entry for the custom filter. Unlike the change handlers it always repopulates
        /// from the stored unfiltered rows.
        /// </summary>
        public void ApplyFilter(NorrorelFilter<TList>? filter /* custom filter */)
        {
            //Merge the incoming filter with the current "base" filter and apply as an actual full filter
            MergeWithBaseFilter(filter, repopulate: true);
        }

        /// <summary>
        /// Build the effective filter from the base filter and the custom filter
        /// and update the selection value filter.
        /// </summary>
        protected void MergeWithBaseFilter(NorrorelFilter<TList>? customFilter, bool repopulate)
        {
            //Filtering is not supported when initializing on an empty list
            if (_initializeOnEmptyList) throw new NotSupportedException("Update filter when initializing on empty list.");

            // Stored before merging so later base-filter changes and the list-level ApplyFilter
            // pick up the same custom filter.
            _customFilter = customFilter;
            // With a folder base filter F and custom filter C the result is And(F, C); with a null
            // custom filter the base filter is used alone.
            NorrorelFilter<TList> mergedFilter = customFilter == null
                ? _entityBaseFilter
                : new NorrorelFilter<TList>(
                    NorrorelBooleanOperator.And,
                    _entityBaseFilter,
                    _customFilter);

            //update selection filter (keeps UI definition filters in sync)
            SelectionValueFilter = ToSelectionValueFilter(mergedFilter);

            // Only the public ApplyFilter passes true; folder, selection and query changes pass
            // false and rely on the grid re-reading SelectionValueFilter.
            if (repopulate)
            {
                //re-run population from the already (unfiltered) rows
                Repopulate(_unfilteredRows);
            }
        }

        /// <summary>
        /// Builds the list-level filter from the fixed filter and the domain-type filter, not from
        /// the base filter. Folder, selection and query restrictions reach the grid only through
        /// SelectionValueFilter.
        /// </summary>
        protected override List<TList> ApplyFilter(List<TList> allItems)
        {
            //Create filter expression
            var filter = new NorrorelFilter<TList>(
                   NorrorelBooleanOperator.And,
                   FixedFilter,
                   CreateDomainTypeFilter());

            // An empty filter string returns every row mapped and de-duplicated. Otherwise the
            // rows are filtered through System.Linq.Dynamic.Core's string Where, then mapped and
            // passed through Distinct, which removes rows that are equal as objects.
            var filterAsDynamicLinqString = _customFilter == null
                ? filter.ToDynamicLinqString()
                : new NorrorelFilter<TList>(NorrorelBooleanOperator.And, filter, _customFilter).ToDynamicLinqString();

            //Filter
            return string.IsNullOrEmpty(filterAsDynamicLinqString)
                ? allItems
                    .Select(row => RowToEntity(row))
                    .Distinct()
                    .ToList()
                : allItems
                    .AsQueryable()
                    //Using "DynamicLinq.Where"
                    .Where(filterAsDynamicLinqString)
                    .Select(row => RowToEntity(row))
                    .Distinct()
                    .ToList();
        }

        /// <summary>
        /// Creates Filter for Client Side Filtering with IHasDomainTypFields Sets only the base Filter.
        /// You have to set the fitting Filter (COntains or !should == or == with all the domaintypes you want to display) manually!.
        /// </summary>
        private NorrorelFilter<TList> CreateDomainTypeFilter()
        {
            // Returned with no fields when the conditions below fail, so the filter then adds no
            // domain-type condition.
            var filter = new NorrorelFilter<TList>();
            // Applies only to list types with a domain type that are not selections, folders or
            // query definitions. For example, with DomainType named X, only rows whose
            // DomainTypeName equals X remain.
            if (DomainType != null && typeof(TList).Is<IHasDomainType>(false) && 
                !typeof(TList).Is<ISelection>(false) && 
                !typeof(TList).Is<IFolder>(false) && 
                !typeof(TList).Is<IQueryDefinition>(false))
               { // Does not Apply to Selections and Folders.
               filter.AddFilterField(NorrorelBooleanOperator.And, x => ((IHasDomainType)x).DomainTypeName,
                    NorrorelFilterOperator.Equals, DomainType.Name);
               }
            return filter;
        }

        /// <summary>
        /// Rebuilds the base filter from the fixed filter, the domain-type filter and a folder-id
        /// filter, then merges it with the current custom filter.
        /// </summary>
        protected override void CurrentFolderChanged(NorrorelTranslateToken token, IFolder selectedFolder,
            IEnumerable<int> subFolderIds)
        {
            var filter = CreateDomainTypeFilter();

            //Build folder link filter
            var folderIdFilter = new NorrorelFilter<TList>();
            // With folder navigation hidden, no selected folder, or a folder whose HierarchicalId
            // is -1, no folder-id condition is added.
            if (IsFolderNavigationShown && selectedFolder != null && selectedFolder.HierarchicalId != -1)
            {
                // Conditions are joined with Or. For example, folder 5 with subfolders 7 and 9
                // yields FolderId equals 5, 7 or 9; rows must implement IHasFolderId for the cast
                // to succeed.
                folderIdFilter.AddFilterField(NorrorelBooleanOperator.Or, x => ((IHasFolderId)x).FolderId, NorrorelFilterOperator.Equals, selectedFolder.Id);

                //Subfolders if any
                if (!subFolderIds.IsNullOrEmpty())
                {
                    subFolderIds.ForEach((folderId) =>
                    {
                        folderIdFilter.AddFilterField(NorrorelBooleanOperator.Or, x => ((IHasFolderId)x).FolderId, NorrorelFilterOperator.Equals, folderId);
                    });
                }
            }

            //Set base filter and also merge with custom filter (or nothing)
            _entityBaseFilter = new NorrorelFilter<TList>(NorrorelBooleanOperator.And, FixedFilter, filter, folderIdFilter);

            //Reload
            if (!_initializeOnEmptyList)
            {
                
                // No repopulation; the new SelectionValueFilter is read by the grid through its
                // dynamic fixed filter.
                MergeWithBaseFilter(_customFilter, repopulate: false);
            }
            
            // Based on the base-filter we can access those clauses
            _hasReadRightsOnSelectedQueryDefinitionClauses = true;
        }

        /// <summary>
        /// Narrows the base filter to the entity ids stored in the chosen selection; a null
        /// selection passes null ids into the filter.
        /// </summary>
        protected override void CurrentSelectionChanged(ISelection selection)
        {
            var baseFilter = new NorrorelFilter<TList>(x => ((IHasId)x).Id, selection?.EntityIds, true);

            //Set base filter and also merge with custom filter (or nothing)
            _entityBaseFilter = new NorrorelFilter<TList>(NorrorelBooleanOperator.And, FixedFilter, baseFilter);

            //Reload
            if (!_initializeOnEmptyList)
            {
                //Now filter and show items by updated definition
                MergeWithBaseFilter(_customFilter, repopulate: false);
            }

            // Selections carry no query clauses, so the query-clause rights flag is reset to true.
            _hasReadRightsOnSelectedQueryDefinitionClauses = true;
        }

        /// <summary>
        /// Runs the query definition, or reuses cachedIds without running it. The ids narrow the
        /// base filter, and they are returned so the caller can cache them.
        /// </summary>
        protected override async Task<IEnumerable<int>?> CurrentQueryDefinitionChanged(IQueryDefinition queryDefinition,
            List<int>? cachedIds = null)
        {
            // Set to busy before the query runs. SetIdle in the finally block is always reached.
            ItemsContext.BusyStatus.SetBusy(NorrorelTranslateToken.UILabel_RunningQueryDefinition);

            IEnumerable<int>? filteredUnderlyingEntityIds;
            try
            {
                if (cachedIds is not null)
                {
                    filteredUnderlyingEntityIds = cachedIds;
                }
                else
                {
                    // ToList materializes the executor's result once; a null result passes through
                    // as null.
                    filteredUnderlyingEntityIds = (await QueryExecutor(queryDefinition.Id))?.ToList();
                }

                // A null id list is read as missing rights on the query's clauses, which the
                // empty-state callback shows as Blocked.
                _hasReadRightsOnSelectedQueryDefinitionClauses = filteredUnderlyingEntityIds != null;

                var baseFilter = new NorrorelFilter<TList>(
                    x => ((IHasId)x).Id,
                    filteredUnderlyingEntityIds, true);

                //Set base filter and also merge with custom filter (or nothing)
                _entityBaseFilter = new NorrorelFilter<TList>(NorrorelBooleanOperator.And, FixedFilter, baseFilter);

                //Reload
                if (!_initializeOnEmptyList)
                {
                    //Now filter and show items by updated definition
                    MergeWithBaseFilter(_customFilter, repopulate: false);
                }
            }
            finally
            {
                // Runs even when the query throws, so the grid never stays in the busy state.
                ItemsContext.BusyStatus.SetIdle();
            }
            return filteredUnderlyingEntityIds;
        }

        /// <summary>
        /// Applies a grid check or uncheck to the matching selection values, refreshes the grid
        /// with its sorting, then notifies listeners of the update.
        /// </summary>
        protected override async Task EntityCheckStateChanged(List<int> changedEntityIds, bool selected)
        {
            //Begin wait cursor
            using var _ = WaitCursor.CreateWaitCursor();

            //Check Empty
            if (changedEntityIds.IsNullOrEmpty())
            {
                return;
            }

            // Id -1 is skipped. The dictionary indexer throws KeyNotFoundException for any other
            // id not present, and values whose selection is blocked keep their state.
            changedEntityIds
                .Where(id => id != -1)
                .Select(id => EntitySelectionValuesById[id])
                .ToList()
                .Where(x => x.IsSelectionNotBlocked)
                .ForEach(se => se.IsSelected = selected);

            RefreshWithGridSortingApplied(selected);

            // Awaits the selection-updated delegate before raising the selected-items change.
            await EntitySelectionUpdated();
            OnSelectedItemsChanged(SelectionValues);
        }

        /// <summary>
        /// Stores the raw rows, filters them, and rebuilds both the SelectionValue list and its
        /// by-Id lookup, which every check-state method relies on.
        /// </summary>
        protected override void Populate(List<TList> rows)
        {
            if (rows == null)
            {
                throw new ArgumentNullException("rows");
            }

            // Stored before filtering so MergeWithBaseFilter can later repopulate from the full
            // set.
            _unfilteredRows = rows;
            Entities = ApplyFilter(rows);
            EntitySelectionValues.Clear();
            // A wrapper starts checked when default selection is on or its Id is preselected, and
            // is blocked when its Id is read-only; a value can be both.
            EntitySelectionValues.AddRange(
                Entities.Select(i =>
                    new SelectionValue<TList>(i)
                    {
                        IsSelected = _defaultSelected || _preselectedIds.Contains(i.Id),
                        IsSelectionBlocked = _readonlySelectionIds.Contains(i.Id)
                    })
            );

            // ToDictionary throws on duplicate keys, so two distinct entity objects sharing an Id
            // make Populate fail even after Distinct.
            EntitySelectionValuesById = EntitySelectionValues.ToDictionary(x => x.Value.Id, x => x);

            // The selected-items view needs refreshing only when something can start checked.
            if (_defaultSelected || _preselectedIds.Any())
            {
                RefreshSelectedItems();
            }
        }

        /// <summary>
        /// Checks each known id and ignores unknown ones; a null or empty selection does nothing,
        /// not even a refresh.
        /// </summary>
        public override async Task ApplyCheckedStateForSelection(IReadOnlyCollection<int> selection)
        {
            if (selection?.Any() == true)
            {
                foreach (var id in selection)
                {
                    if (EntitySelectionValuesById.ContainsKey(id))
                    {
                        EntitySelectionValuesById[id].IsSelected = true;
                    }
                }

                Refresh();

                if (IsFolderNavigationShown)
                {
                    await FolderNavigation.UpdateNavigationCheckStates(selection, true);
                }
            }
        }

        /// <summary>
        /// True for an empty input, because All holds vacuously; any unknown or unchecked id gives
        /// false.
        /// </summary>
        public bool VerifyCheckedStateForSelection(IEnumerable<int> idsToVerify)
            => idsToVerify.All(id => EntitySelectionValuesById.ContainsKey(id) && EntitySelectionValuesById[id].IsSelected);

        /// <summary>
        /// Only rows the grid currently shows, whose state differs and whose selection is not
        /// blocked, are changed; in single-select mode nothing happens.
        /// </summary>
        public override async Task SetSelectAll(bool select)
        {
            if (MultiSelectMode)
            {
                // A missing VisibleItems delegate, or one returning null, leaves changedItems
                // null, and the method returns early.
                IList visibleItems = ((INorrorelGridContext) ItemsContext).VisibleItems?.Invoke();
                var changedItems = visibleItems == null
                    ? null
                    : EntitySelectionValuesById
                        .Where(v => v.Value.IsSelected != select && v.Value.IsSelectionNotBlocked && visibleItems.Contains(v.Value))
                        .ToList();

                if (changedItems.IsNullOrEmpty())
                {
                    return;
                }

                //Now set selected state
                changedItems.ForEach(v => v.Value.IsSelected = select);

                RefreshWithGridSortingApplied(select);

                //Update
                if (IsFolderNavigationShown)
                {
                    // Passes the dictionary keys, which are entity Ids, so folder check marks
                    // match the rows that changed.
                    await FolderNavigation.UpdateNavigationCheckStates(changedItems.Select(v => v.Key).ToList(), select);
                }

                if (EntitySelectionUpdated != null)
                {
                    await EntitySelectionUpdated();
                }
                
                OnSelectedItemsChanged(SelectionValues);
            }
        }

        /// <summary>
        /// Maps grid rows to their entities' Ids; every value must implement IHasId for the cast.
        /// </summary>
        protected override List<int> UpdatedRowSelectionToAffectedEntityIds(List<SelectionValue<TList>> rowSelection)
        {
            return rowSelection.Select(row => ((IHasId)row.Value).Id).ToList();
        }
    }
}
