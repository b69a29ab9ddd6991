/*
 * Edits the filter part of a sync configuration. On initialization it rebuilds filters from the
 * entity, loads per-table rules and the table list through shared functions, and wraps each kept
 * filter in a row that holds a query-definition view model. Rows raise QueryChanged back into this
 * class, which sets a dirty flag and re-raises CanDeleteSelectedTables. The add, delete and
 * table-change commands refresh table-group availability, and deleting every row brings back one
 * empty row for the first table. SetupFiltersForSave validates the rows and writes them back into
 * the entity's Filters.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.Blobs.SyncTenants;
using Bestmix.Domain.DomainObjects.SyncTenants;
using Bestmix.Domain.Dtos.SyncTenants;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers.SyncTenants;

namespace Bestmix.Frontend.ViewModels.Management.SyncTenants;

public class SyncConfigurationFilterSelectionViewModel : ViewModelBase, ISyncConfigurationFilterSelectionViewModel
{
    private readonly SyncConfiguration _entity;

    /// <summary>
    /// Set by query changes and by the add, delete and table-change commands. HasChanges also reads
    /// each row's own flag, so clearing this field alone does not make the view clean.
    /// </summary>
    private bool _hasChanges;

    /// <summary>
    /// Rules keyed by table name. ToDictionary throws if two rules name the same table. The field
    /// is null until OnInitialized fills it, so GetRuleForTable only works after that.
    /// </summary>
    private Dictionary<String, SyncConfigurationFilterRuleDto> _filterRulesByTable;

    public SyncConfigurationFilterSelectionViewModel(SyncConfiguration entity)
    {
        _entity = entity;
    }

    public override NorrorelTranslateToken DisplayToken => NorrorelTranslateToken.UILabel_Selection;

    public bool HasChanges
    {
        get
        {
            if (_hasChanges)
            {
                return true;
            }
            // Rows without a query view model count as unchanged.
            return TableFilters.Any(x => x.FilterQueryDefinitionViewModel?.HasChanges ?? false);
        }
    }

    public NorrorelObservableCollection<Filter> Filters { get; private set; }

    public NorrorelObservableCollection<string> Tables { get; private set; }

    public NorrorelObservableCollection<SyncConfigurationFilterTableViewModel> TableFilters { get; private set; }

    /// <summary>
    /// True when a whole row is ticked or any row has ticked clauses, which are the two kinds of
    /// removal DeleteSelectedTables carries out.
    /// </summary>
    public bool CanDeleteSelectedTables => TableFilters.Any(x => x.IsSelected) || TableFilters.Any(x => x.FilterQueryDefinitionViewModel?.HasSelectedClauses ?? false);

    public void OnViewClosed()
    {
        // Mirrors the subscription made in CreateTableFilterViewModel, for the rows currently
        // listed.
        TableFilters.ForEach(x => x.FilterQueryDefinitionViewModel.QueryChanged -= OnFilterQueryChanged);
    }

    /// <summary>
    /// Sets up the filters for saving and returns true if the filter is valid. Otherwise it returns false.
    /// </summary>
    public bool SetupFiltersForSave()
    {
        // On failed validation the entity's filters stay as they were.
        if (!SyncConfigurationFilterSelectionViewModelHelper.ValidateFilters(TableFilters))
        {
            return false;
        }

        var filtersForSave = SyncConfigurationFilterSelectionViewModelHelper.PrepareFiltersForSave(TableFilters);
        // Replaces the whole list, so rows the user removed, and filters dropped at load because
        // their table was not offered, disappear from the entity.
        _entity.Filters.ReplaceAll(filtersForSave);
        return true;
    }

    public void ResetChanges()
    {
        _hasChanges = false;
        // Both the local flag and each row's state are cleared, because HasChanges reads both.
        foreach (var tableFilter in TableFilters)
        {
            tableFilter.FilterQueryDefinitionViewModel?.ResetChanges();
            tableFilter.FilterQueryDefinitionViewModel?.SetStateToNoChanges();
        }
    }

    public override async Task OnInitialized()
    {
        // Filters must exist before InitializeTableFilters, which iterates them.
        Filters =
            SyncConfigurationFilterSelectionViewModelHelper.CreateFiltersForQueryDefinitions(_entity.Filters);
        var filterRules = await LoadFilterRules();
        // The dictionary must be ready before rows are built, since CreateTableFilterViewModel
        // looks up each table's rule.
        _filterRulesByTable = filterRules.ToDictionary(x => x.Table);
        var tables = await LoadTables();
        tables = ApplyVisibleTableRules(tables, filterRules);
        TableFilters = new NorrorelObservableCollection<SyncConfigurationFilterTableViewModel>();
        await InitializeTableFilters(tables);
        // Tables is set only after the rows exist, because RefreshAvailableTableGroups reads both
        // collections.
        Tables = new NorrorelObservableCollection<string>(tables);
        RefreshAvailableTableGroups();
        NotifyOfPropertyChange(()=> CanDeleteSelectedTables);
        
        await base.OnInitialized();
    }

    private async Task<List<SyncConfigurationFilterRuleDto>> LoadFilterRules()
    {
        var response = await ExecuteSharedFunction<SyncConfiguration>(SharedFunction.GetSyncConfigurationFilterRules,
            _entity, null);
        return response.Result.Json.FromJson<List<SyncConfigurationFilterRuleDto>>();
    }

    private async Task<List<string>> LoadTables()
    {
        var response = await ExecuteSharedFunction<SyncConfiguration>(SharedFunction.CreateSyncConfigurationSelectionRows,
            _entity, null);
        // Only entries flagged as table rows count. They are sorted by name, so the first entry
        // acts as the default table elsewhere.
        return response.Result.Json.FromJson<List<SyncConfigurationFieldSelectionRow>>()
            .Where(x => x.IsTableRow).Select(x => x.Table).OrderBy(x => x).ToList();
    }

    /// <summary>
    /// Narrows tables to those with a rule marked VisibleInFilter, without ever returning an empty
    /// list from a non-empty one. Example: tables [A,B,C] with visible rules for B and D gives [B].
    /// With visible rules only for D the intersection is empty, so [A,B,C] is returned unchanged,
    /// as it is when no rule is visible.
    /// </summary>
    private static List<string> ApplyVisibleTableRules(List<string> tables,
        List<SyncConfigurationFilterRuleDto> filterRules)
    {
        var visibleTables = filterRules.Where(x => x.VisibleInFilter).Select(x => x.Table).ToHashSet();
        if (!visibleTables.Any())
        {
            return tables;
        }

        var filteredTables = tables.Where(visibleTables.Contains).ToList();
        return filteredTables.Any() ? filteredTables : tables;
    }

    /// <summary>
    /// Filters whose table is not in the list get no row. If no row survives, one row with an empty
    /// filter is made for the first table. An empty table list leaves TableFilters empty.
    /// </summary>
    private async Task InitializeTableFilters(List<string> tables)
    {
        foreach (var filter in Filters)
        {
            if (!tables.Contains(filter.Table))
            {
                continue;
            }

            var tableFilter = await CreateTableFilterViewModel(filter.Table, filter);
            TableFilters.Add(tableFilter);
        }

        if (TableFilters.Any())
        {
            return;
        }

        var defaultTable = tables.FirstOrDefault();
        if (defaultTable == null)
        {
            return;
        }

        var defaultTableFilter = await CreateTableFilterViewModel(defaultTable, new Filter());
        TableFilters.Add(defaultTableFilter);
    }

    /// <summary>
    /// Wires the change handler and sets the table context before loading the filter and applying
    /// that table's rule, which is null when the table has none. It then marks the query unchanged
    /// so a freshly built row does not count as an edit.
    /// </summary>
    private async Task<SyncConfigurationFilterTableViewModel> CreateTableFilterViewModel(string table, Filter filter)
    {
        var queryViewModel = new SyncConfigurationFilterQueryDefinitionViewModel(this);
        queryViewModel.QueryChanged += OnFilterQueryChanged;
        await queryViewModel.InitializePreview();
        queryViewModel.SetTableContext(table);
        await queryViewModel.LoadFilter(filter);
        await queryViewModel.ApplyRule(GetRuleForTable(table));
        queryViewModel.SetStateToNoChanges();

        return new SyncConfigurationFilterTableViewModel(table, queryViewModel);
    }

    public void OnTableSelectionChanged()
    {
        NotifyOfPropertyChange(()=> CanDeleteSelectedTables);
    }

    private void OnFilterQueryChanged()
    {
        _hasChanges = true;
        NotifyOfPropertyChange(()=> CanDeleteSelectedTables);
    }

    private void RefreshAvailableTableGroups()
    {
        SyncConfigurationTableGroupAvailabilityHelper.Refresh(Tables, TableFilters);
    }

    /// <summary>
    /// Returns the first table, in Tables order, that no row has selected, or null when all are
    /// used. Example: Tables [A,B,C] with rows on A and C gives B.
    /// </summary>
    private string GetNextUnconfiguredTableGroup()
    {
        var configuredTableGroups = new HashSet<string>(TableFilters
            .Select(x => x.SelectedTable)
            .Where(x => !string.IsNullOrWhiteSpace(x)));

        return Tables.FirstOrDefault(tableGroup => !configuredTableGroups.Contains(tableGroup));
    }

    /// <summary>
    /// Clause deletion runs on every row, including rows about to be removed. If removing rows
    /// empties the list, an empty row for the first table takes their place.
    /// </summary>
    public async Task DeleteSelectedTables()
    {
        var selectedTables = TableFilters.Where(x => x.IsSelected).ToList();
        var deletedClauses = false;
        foreach (var tableFilter in TableFilters)
        {
            if (tableFilter.FilterQueryDefinitionViewModel.DeleteSelectedClauses())
            {
                deletedClauses = true;
            }
        }

        if (selectedTables.Any())
        {
            foreach (var tableToDelete in selectedTables)
            {
                TableFilters.Remove(tableToDelete);
            }

            if (!TableFilters.Any())
            {
                var defaultTable = Tables.FirstOrDefault();
                if (!string.IsNullOrWhiteSpace(defaultTable))
                {
                    var tableFilter = await CreateTableFilterViewModel(defaultTable, new Filter());
                    TableFilters.Add(tableFilter);
                }
            }
        }

        // Nothing removed means no refresh and no dirty flag.
        if (!selectedTables.Any() && !deletedClauses)
        {
            return;
        }

        RefreshAvailableTableGroups();
        NotifyOfPropertyChange(()=> CanDeleteSelectedTables);
        _hasChanges = true;
    }

    public async Task AddNewTable()
    {
        // No new row is added while any existing row has an incomplete query. The user gets a
        // warning instead.
        if (HasIncompleteSelection())
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_QueryNotCompleteCompleteIt,
                BestmixToken.MsgBox_TitleWarning, MsgBoxButton.OK, MsgBoxImage.Information);
            return;
        }
        
        var nextTableGroup = GetNextUnconfiguredTableGroup();
        if (string.IsNullOrWhiteSpace(nextTableGroup))
        {
            return;
        }

        var tableFilter = await CreateTableFilterViewModel(nextTableGroup, new Filter());
        // A new row starts with exactly one empty clause.
        await tableFilter.FilterQueryDefinitionViewModel.ResetToSingleEmptyClause();
        TableFilters.Add(tableFilter);
        _hasChanges = true;
        RefreshAvailableTableGroups();
        NotifyOfPropertyChange(()=> CanDeleteSelectedTables);
    }

    private bool HasIncompleteSelection()
    {
        return TableFilters.Any(tableFilter => !tableFilter.FilterQueryDefinitionViewModel.IsSelectionComplete());
    }

    /// <summary>
    /// A null value just clears the row's selection, and a blank string is ignored. When the row
    /// has additional clauses, switching tables discards them only after the user confirms.
    /// </summary>
    public async Task OnTableChanged(SyncConfigurationFilterTableViewModel tableFilter, object selectedTableValue)
    {
        if (selectedTableValue == null)
        {
            tableFilter.SelectedTable = null;
            return;
        }

        var selectedTable = (string)selectedTableValue;
        if (string.IsNullOrWhiteSpace(selectedTable))
        {
            return;
        }

        if (tableFilter.FilterQueryDefinitionViewModel.HasAdditionalClauses)
        {
            var answer = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ChangeTableSelection_ClearClauses,
                BestmixToken.MsgBox_ChangeTableSelectionTitle, MsgBoxButton.OKCancel, MsgBoxImage.Information);
            // Any answer other than an explicit OK restores the last accepted table.
            if (answer != true)
            {
                tableFilter.SelectedTable = tableFilter.ConfirmedTable;
                return;
            }
        }

        var rule = GetRuleForTable(selectedTable);
        // A table without a rule is ignored, leaving SelectedTable as the binding set it.
        if (rule == null)
        {
            return;
        }

        tableFilter.SelectedTable = selectedTable;
        tableFilter.FilterQueryDefinitionViewModel.SetTableContext(selectedTable);
        await tableFilter.FilterQueryDefinitionViewModel.ApplyRule(rule);
        await tableFilter.FilterQueryDefinitionViewModel.ResetToSingleEmptyClause();
        // ConfirmedTable is updated last, so if applying the rule or resetting the clauses throws,
        // the previous confirmed table remains.
        tableFilter.ConfirmedTable = selectedTable;
        RefreshAvailableTableGroups();
        _hasChanges = true;
    }

    private SyncConfigurationFilterRuleDto GetRuleForTable(string table)
    {
        // Returns null for tables without a rule.
        return _filterRulesByTable.TryGetValue(table, out var rule)
            ? rule
            : null;
    }
}
