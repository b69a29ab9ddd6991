/*
 * A selection-list view model that shows rows of type TRow in a grid and keys the selection by
 * each row's string DomainKey, while folders, saved selections and queries work on list entities
 * of type TList reached through rowToEntity. Populate rebuilds the lookups that link the two
 * levels: domain key to row, and entity id to that entity's rows. Folder, selection and query
 * changes each turn entity ids into a domain-key filter and store it in RowFilter, which the grid
 * reads through DynamicFixedFilter. Checking rows updates the owning entities and the folder
 * navigation, and checking entities updates all their rows, so Populate must run before any of
 * these methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.ListObjects;

namespace Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity
{
    [UseViewFromAttribute(typeof(SelectEntityFromListControlViewModel<>))]
    public class SelectCustomFromListControlViewModel<TList, TRow> : SelectFromListControlViewModelBase<TList, TRow, string>
        where TList : class, IListObject
        where TRow : class, IHasDomainKey, IHasDisplayValue
    {
        private readonly SelectFromListContext<TRow> _selectContext;
        /// <summary>
        /// Rebuilt by Populate from all rows; ToDictionary throws if two rows share a DomainKey.
        /// </summary>
        private Dictionary<string, SelectionValue<TRow>> _rowSelectionValueByDomainKey;
        /// <summary>
        /// One entity can own several rows, so each entity id maps to the list of its rows, grouped
        /// by RowToEntity(row).Id.
        /// </summary>
        private Dictionary<int, List<SelectionValue<TRow>>> _rowSelectionValuesByEntityId;
        private INorrorelFilter _rowFilter;
        /// <summary>
        /// Worked out once in the constructor from TRow's type; when false, NoPermissionForItems
        /// never reports the grid as blocked.
        /// </summary>
        private bool HasCanBeBlockedBySecurity { get; }

        /// <summary>
        /// The key selector handed to base is the row's DomainKey, which matches the string key
        /// type. A null selectContext leaves both pane flags false, but OnInitialized later reads
        /// _selectContext.CustomContext.
        /// </summary>
        public SelectCustomFromListControlViewModel(
            bool multiSelectMode,
            Func<TRow, TList> rowToEntity,
            SelectFromListContext<TRow> selectContext,
            IEnumerable<ISelection> selections = null,
            IEnumerable<IQueryDefinition> queryDefinitions = null,
            Func<int, Task<IEnumerable<int>>> queryExecutor = null,
            INorrorelFilter filter = null)
            : base(multiSelectMode, rowToEntity, row => row.DomainKey, selections, queryDefinitions, queryExecutor, filter,
                selectContext?.HideFolderNavigationPane ?? false, selectContext?.HideSelectedItemsPane ?? false, true)
        {
            _selectContext = selectContext;
            HasCanBeBlockedBySecurity = typeof(TRow).Is<ICanBeBlockedBySecurity>();
        }
        

        /// <summary>
        /// Runs under a busy indicator. Base initialisation comes first, then RowFilter starts as
        /// the fixed filter alone. The grid is given a lambda, not the filter itself, so each later
        /// RowFilter assignment reaches the grid without rebuilding the context.
        /// </summary>
        public async override Task OnInitialized()
        {
            using (new BusyIndicator(this, ItemsContext))
            {
                await base.OnInitialized();
                RowFilter = FixedSelectionValueFilter;

                var gridContext = GridContextBuilder.CreateRowSelectionContext<SelectionValue<TRow>, TRow>(
                    _selectContext.CustomContext,
                    null,
                    null);
                // The grid reads the current RowFilter each time it evaluates this lambda.
                gridContext.DynamicFixedFilter = () => RowFilter;

                gridContext.HideEntitiesBlockedBySecurity = HideEntitiesBlockedBySecurity;
                HydrateGridContext(gridContext, _selectContext);

                ItemsContext = gridContext.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager
                    .WithAllDefaultStatesConfigured(
                        DetermineCurrentEmptyStateCallback,
                        EEmptyStatesViewSize.Large
                        )
                    );
                

                // Folder navigation is set up only when its pane is shown; the other
                // folder-navigation calls in this class are guarded by the same flag.
                if (IsFolderNavigationShown)
                {
                    InitializeFolderNavigation();
                }
            }
        }

        /// <summary>
        /// Picks the empty-state view by priority: a held state is kept, then Blocked, then
        /// NoResults for grid filters or custom filters, else Empty. For example, an empty grid
        /// with a grid filter active whose remaining items are all blocked shows Blocked, not
        /// NoResults.
        /// </summary>
        private void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
        {
            if (ctx.EmptyStatesManager.HoldCurrentState) return;
            if (NoPermissionForItems(ctx))
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Blocked);
                return;
            }
            if (gridFiltersActive)
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
                return;
            }
            if (CustomFiltersActive())
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
                return;
            }
            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
        }

        /// <summary>
        /// Hook for subclasses with their own filters; with the default false, an empty grid
        /// without grid filters shows Empty.
        /// </summary>
        protected virtual bool CustomFiltersActive()
        {
            return false;
        }

        /// <summary>
        /// Reports blocked only when TRow can be blocked, the context hides blocked entities, and
        /// either every ISecurityItem lacks read permission or every ICanBeBlockedBySecurity item
        /// is blocked.
        /// </summary>
        private bool NoPermissionForItems(INorrorelGridContext ctx)
        {
            if (!HasCanBeBlockedBySecurity || !ctx.HideEntitiesBlockedBySecurity)
                return false;

            // When Items is null, the DynamicItems expression is compiled on every call. An
            // empty result does not count as blocked here.
            var items = (ctx.Items ?? ctx.DynamicItems.Compile().Invoke()).Cast<object>().ToList();
            if (items.OfType<ISecurityItem>().Any() && items.OfType<ISecurityItem>().All(i => !i.HasReadPermission)) return true;
            if (items.OfType<ICanBeBlockedBySecurity>().Any() && items.OfType<ICanBeBlockedBySecurity>().All(i => i.BlockedBySecurity)) return true;

            return false;
        }

        public INorrorelFilter RowFilter
        {
            get => _rowFilter;
            // Change notification fires only when the new filter differs by Equals, so setting an
            // equal filter again does not make the grid re-query.
            protected set
            {
                if (Equals(_rowFilter, value)) return;
                _rowFilter = value;
                this.OnPropertyChanged(x => x.RowFilter);
            }
        }

        /// <summary>
        /// The root folder gets an empty entity filter, so only the fixed filter restricts rows.
        /// Any other folder selects the entities whose FolderId equals the folder's Id. This cast
        /// requires TList values to implement IHasFolderId, or it throws.
        /// </summary>
        protected override void CurrentFolderChanged(NorrorelTranslateToken token, IFolder selectedFolder, IEnumerable<int> subFolderIds)
        {
            INorrorelFilter entityFilter;
            if (selectedFolder is RootFolder)
            {
                entityFilter = new NorrorelFilter<SelectionValue<TRow>>();
            }
            else
            {
                var filteredEntityIds = EntitySelectionValues.Where(sv => ((IHasFolderId)sv.Value).FolderId == selectedFolder.Id)
                    .Select(sv => sv.Value.Id)
                    .ToList();

                entityFilter = CreateRowFilterForEntityIds(filteredEntityIds);
            }

            RowFilter = new NorrorelFilter<SelectionValue<TRow>>(
                NorrorelBooleanOperator.All,
                FixedSelectionValueFilter,
                entityFilter
            );
        }


        /// <summary>
        /// A null selection or one without entity ids gives an empty entity filter, the same as the
        /// root folder.
        /// </summary>
        protected override void CurrentSelectionChanged(ISelection selection)
        {
            var filteredEntityIds = selection?.EntityIds;
            INorrorelFilter entityFilter;
            if (filteredEntityIds.IsNullOrEmpty())
            {
                entityFilter = new NorrorelFilter<SelectionValue<TRow>>();
            }
            else
            {
                entityFilter = CreateRowFilterForEntityIds(filteredEntityIds);
            }

            RowFilter = new NorrorelFilter<SelectionValue<TRow>>(
                NorrorelBooleanOperator.All,
                FixedSelectionValueFilter,
                entityFilter
            );
        }

        /// <summary>
        /// Non-empty cachedIds skip running the query again. The ids are returned so the caller can
        /// reuse them, and an empty result gives an empty entity filter.
        /// </summary>
        protected override async Task<IEnumerable<int>> CurrentQueryDefinitionChanged(IQueryDefinition queryDefinition, List<int> cachedIds = null)
        {
            var filteredEntityIds = cachedIds.IsNotNullOrEmpty()
                ? cachedIds
                : (await QueryExecutor(queryDefinition.Id)).ToList();

            INorrorelFilter entityFilter;
            if (filteredEntityIds.IsNullOrEmpty())
            {
                entityFilter = new NorrorelFilter<SelectionValue<TRow>>();
            }
            else
            {
                entityFilter = CreateRowFilterForEntityIds(filteredEntityIds);
            }

            RowFilter = new NorrorelFilter<SelectionValue<TRow>>(
                NorrorelBooleanOperator.All,
                FixedSelectionValueFilter,
                entityFilter
            );
            
            return filteredEntityIds;
        }

        /// <summary>
        /// Turns entity ids into row domain keys through _rowSelectionValuesByEntityId. For
        /// example, if entity 7 owns rows "A" and "B" and entity 9 owns "C", ids {7, 9} give a
        /// filter on DomainKey over {"A", "B", "C"}, combined with the fixed filter.
        /// </summary>
        private NorrorelFilter<SelectionValue<TRow>> CreateRowFilterForEntityIds(IEnumerable<int> filteredEntityIds)
        {
            var filterByDomainKeys = new NorrorelFilter<SelectionValue<TRow>>(
                (SelectionValue<TRow> x) => x.Value.DomainKey,
                filteredEntityIds.SelectMany(
                    entityId => _rowSelectionValuesByEntityId.GetValueForKey(entityId),
                    (entityId, row) => row.Value.DomainKey
                ),
                true
            );

            return new NorrorelFilter<SelectionValue<TRow>>(
                NorrorelBooleanOperator.All,
                FixedSelectionValueFilter,
                filterByDomainKeys
            );
        }

        /// <summary>
        /// Rebuilds the entity and row lists and all three lookups from scratch; clearing first
        /// keeps repeated calls from adding duplicates. Entities come from ApplyFilter, but the row
        /// lookups use every row, so ToDictionary throws on duplicate entity ids or duplicate
        /// domain keys.
        /// </summary>
        protected override void Populate(List<TRow> rows)
        {
            if (rows == null) throw new ArgumentNullException(nameof(rows));

            Entities = ApplyFilter(rows);
            EntitySelectionValues.Clear();
            EntitySelectionValues.AddRange(Entities.Select(i => new SelectionValue<TList>(i)));
            EntitySelectionValuesById = EntitySelectionValues.ToDictionary(x => x.Value.Id, x => x);

            SelectionValues.Clear();
            SelectionValues.AddRange(rows.Select(i => new SelectionValue<TRow>(i)));
            _rowSelectionValueByDomainKey = SelectionValues.ToDictionary(x => x.Value.DomainKey, x => x);
            _rowSelectionValuesByEntityId = SelectionValues
                .GroupBy(sv => RowToEntity(sv.Value).Id)
                .ToDictionary(x => x.Key, x => x.ToList());
        }

        /// <summary>
        /// Only checks rows: keys not found in the lookup are skipped, and rows not in the
        /// selection keep their current state. The grid is refreshed before the folder navigation
        /// is told which entities became checked.
        /// </summary>
        public async override Task ApplyCheckedStateForSelection(IReadOnlyCollection<string> selection)
        {
            if (selection?.Any() == true)
            {
                var rowsToCheck = selection.Where(domainKey => _rowSelectionValueByDomainKey.ContainsKey(domainKey))
                    .Select(domainKey => _rowSelectionValueByDomainKey[domainKey])
                    .ToList();
                rowsToCheck.ForEach(sv => sv.IsSelected = true);
                Refresh();

                if (IsFolderNavigationShown)
                {
                    var affectedEntityIds = UpdatedRowSelectionToAffectedEntityIds(rowsToCheck);
                    if (affectedEntityIds.Any())
                    {
                        await FolderNavigation.UpdateNavigationCheckStates(affectedEntityIds, true);
                    }
                }
            }
        }

        /// <summary>
        /// Acts only in multi-select mode and only on rows the grid currently shows whose state
        /// differs from the target. If VisibleItems is missing or nothing needs to change, the
        /// method returns before any refresh or event.
        /// </summary>
        public async override Task SetSelectAll(bool select)
        {
            if (MultiSelectMode)
            {
                var visibleItems = ItemsContext.VisibleItems?.Invoke();
                var rowSelectionValuesToSelectAll = visibleItems == null
                    ? null
                    : _rowSelectionValueByDomainKey.Values.Where(v => v.IsSelected != select && visibleItems.Contains(v)).ToList();

                if (rowSelectionValuesToSelectAll.IsNullOrEmpty()) return;
                rowSelectionValuesToSelectAll.ForEach(sv => sv.IsSelected = select);
                RefreshWithGridSortingApplied(select);
                if (IsFolderNavigationShown)
                {
                    var affectedEntityIds = UpdatedRowSelectionToAffectedEntityIds(rowSelectionValuesToSelectAll);
                    if (affectedEntityIds.Any())
                    {
                        await FolderNavigation.UpdateNavigationCheckStates(affectedEntityIds, true);
                    }
                }

                if (EntitySelectionUpdated != null)
                    await EntitySelectionUpdated();
                OnSelectedItemsChanged(SelectionValues);
            }
        }

        /// <summary>
        /// Entity id -1 is skipped. Each remaining entity and every row it owns get the same state,
        /// then the grid is refreshed and listeners are notified.
        /// </summary>
        protected override async Task EntityCheckStateChanged(List<int> changedEntityIds, bool selected)
        {
            using (WaitCursor.CreateWaitCursor(false))
            {
                if (changedEntityIds.IsNullOrEmpty()) return;

                var entityIds = changedEntityIds.Where(id => id != -1);
                // The indexer throws if an id is not in EntitySelectionValuesById, so the ids must
                // come from the last Populate.
                foreach (var entity in entityIds.Select(id => EntitySelectionValuesById[id]).ToList())
                {
                    entity.IsSelected = selected;
                    _rowSelectionValuesByEntityId[entity.Value.Id].ForEach(esv => esv.IsSelected = selected);
                }

                RefreshWithGridSortingApplied(selected);

                await EntitySelectionUpdated();
                OnSelectedItemsChanged(SelectionValues);
            }

            await Task.CompletedTask;
        }

        /// <summary>
        /// Takes the new state from the first row, so all rows passed in must share it. Checking a
        /// row checks its entity at once. Unchecking clears the entity only when all its rows are
        /// unchecked: for entity 5 with rows A and B, unchecking only A leaves B checked, so entity
        /// 5 stays checked and is not returned.
        /// </summary>
        protected override List<int> UpdatedRowSelectionToAffectedEntityIds(List<SelectionValue<TRow>> rowSelection)
        {
            var affectedEntityIds = new HashSet<int>();
            if (rowSelection.IsNotNullOrEmpty())
            {
                var rowEntitiesToUpdate = rowSelection
                    .Select(row => RowToEntity(row.Value).Id)
                    .Distinct()
                    .ToList();

                var state = rowSelection.First().IsSelected;
                if (state)
                {
                    rowEntitiesToUpdate.ForEach(entityId =>
                    {
                        ProcessEntity(entityId, state, affectedEntityIds);
                    });
                }
                else
                {
                    foreach (var entityId in rowEntitiesToUpdate)
                    {
                        var rowsAssociatedWithEntity = _rowSelectionValuesByEntityId.GetValueForKey(entityId);
                        if (rowsAssociatedWithEntity.IsNotNullOrEmpty() &&
                            rowsAssociatedWithEntity.All(esv => esv.IsSelected == state))
                        {
                            ProcessEntity(entityId, state, affectedEntityIds);
                        }
                    }
                }
            }
            return affectedEntityIds.ToList();
        }

        /// <summary>
        /// Sets the entity's check state and records its id; the HashSet keeps each id once.
        /// </summary>
        private void ProcessEntity(int entityId, bool selected, HashSet<int> affectedEntityIds)
        {
            EntitySelectionValuesById[entityId].IsSelected = selected;
            affectedEntityIds.Add(entityId);
        }
    }
}
