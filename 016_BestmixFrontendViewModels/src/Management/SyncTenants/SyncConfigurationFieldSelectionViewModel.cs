/*
 * Builds an editable grid of table rows and field rows where the user picks which columns of a
 * sync configuration are synced. On initialization the rows come as JSON from a shared function,
 * then the grid columns are defined, and then the rows are grouped by table into a lookup that the
 * checkbox handlers use. Ticking a table row copies its value to every row of that table. Ticking
 * a field row also updates its linked column and keeps the table row in step. The header checkbox
 * sets the visible rows. Each user edit sets HasChanges, which the owner clears with ResetChanges.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.DomainObjects.SyncTenants;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.SyncTenants;
using Bestmix.Domain.TranslateTokens;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections;

namespace Bestmix.Frontend.ViewModels.Management.SyncTenants;

public class SyncConfigurationFieldSelectionViewModel : ViewModelBase, ISyncConfigurationFieldSelectionViewModel
{
    private readonly SyncConfiguration _entity;

    /// <summary>
    /// Maps each table name to all of its rows, including the table row itself; it is built once in
    /// OnInitialized, so rows added to the collection later are not in it.
    /// </summary>
    private Dictionary<string, List<SyncConfigurationFieldSelectionRow>> _rowsSelectionByTable;

    public override NorrorelTranslateToken DisplayToken => NorrorelTranslateToken.UILabel_Selection;
    
    private bool _hasChanges;
    public bool HasChanges
    {
        get => _hasChanges;
        private set
        {
            if (_hasChanges == value)
            {
                return;
            }

            _hasChanges = value;
            OnPropertyChanged(nameof(HasChanges));
        }
    }

    /// <summary>
    /// Read by HeaderCheckboxChanged; nothing in this class assigns it, so while it is null the
    /// header checkbox changes no row.
    /// </summary>
    private IList _visibleSyncConfigurationSelectionRows;
    public IList VisibleSyncConfigurationSelectionRows
    {
        get => _visibleSyncConfigurationSelectionRows;
        set
        {
            if (Equals(_visibleSyncConfigurationSelectionRows, value))
            {
                return;
            }

            _visibleSyncConfigurationSelectionRows = value;
            OnPropertyChanged(nameof(VisibleSyncConfigurationSelectionRows));
        }
    }

    private NorrorelGridContext<SyncConfigurationFieldSelectionRow> _syncConfigurationFieldSelectionContext;
    public NorrorelGridContext<SyncConfigurationFieldSelectionRow> SyncConfigurationFieldSelectionContext
    {
        get => _syncConfigurationFieldSelectionContext;
        private set
        {
            if (Equals(_syncConfigurationFieldSelectionContext, value))
            {
                return;
            }

            _syncConfigurationFieldSelectionContext = value;
            OnPropertyChanged(nameof(SyncConfigurationFieldSelectionContext));
        }
    }

    private NorrorelObservableCollection<SyncConfigurationFieldSelectionRow> _syncConfigurationSelectionRows;
    public NorrorelObservableCollection<SyncConfigurationFieldSelectionRow> SyncConfigurationSelectionRows
    {
        get => _syncConfigurationSelectionRows;
        private set
        {
            if (Equals(_syncConfigurationSelectionRows, value))
            {
                return;
            }

            _syncConfigurationSelectionRows = value;
            OnPropertyChanged(nameof(SyncConfigurationSelectionRows));
        }
    }

    /// <summary>
    /// Only stores the entity; the rows and the grid are built in OnInitialized.
    /// </summary>
    public SyncConfigurationFieldSelectionViewModel(SyncConfiguration entity)
    {
        _entity = entity;

    }

    public override async Task OnInitialized()
    {
        // Awaited first because the grouping two lines below needs the rows; the grid setup does
        // not, since its DynamicItems reads the property lazily.
        await BuildSelectionRows();
        CreateSyncConfigurationSelectionRows();

        // Example: rows for table A (table row, columns X and Y) and table B give two keys, with A
        // mapping to three rows.
        _rowsSelectionByTable = SyncConfigurationSelectionRows.GroupBy(x => x.Table).ToDictionary(x => x.Key, x => x.ToList());

        await base.OnInitialized();
    }

    public void ResetChanges()
    {
        HasChanges = false;
    }

    private void CreateSyncConfigurationSelectionRows()
    {
        var fieldSelectionContext = new NorrorelGridContext<SyncConfigurationFieldSelectionRow>();

        fieldSelectionContext.AddFieldLabel(BestmixToken.Field_Table, x => x.Table);
        fieldSelectionContext.AddFieldLabel(BestmixToken.Field_Field, x => x.Column);
        // Sync is the only editable column; a cell edit goes to OnIsSyncChanged and the header
        // checkbox goes to HeaderCheckboxChanged.
        fieldSelectionContext.AddFieldCheckBox(BestmixToken.Field_Sync, x => x.IsSync, isEditable: true, onGridCellUserEdited: OnIsSyncChanged)
                             .WithShowHeaderCheckBox()
                             .WithHeaderCheckboxChanged(HeaderCheckboxChanged);

        // A lambda rather than the collection itself, so the grid reads whatever collection the
        // property holds at the time.
        fieldSelectionContext.DynamicItems = () => SyncConfigurationSelectionRows;
        fieldSelectionContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.SyncConfiguration_Selection);

        SyncConfigurationFieldSelectionContext = fieldSelectionContext;
    }

    private async Task BuildSelectionRows()
    {
        var syncConfigurationRowsResponse = await ExecuteSharedFunction(SharedFunction.CreateSyncConfigurationSelectionRows, _entity);
        // The response JSON is deserialized straight into row objects without checking Success.
        var syncConfigurationRows = syncConfigurationRowsResponse.Result.Json.FromJson<List<SyncConfigurationFieldSelectionRow>>();

        SyncConfigurationSelectionRows = new (syncConfigurationRows);
    }

    /// <summary>
    /// Rows of any other type are ignored; the work is synchronous, so a completed task is
    /// returned.
    /// </summary>
    private Task OnIsSyncChanged(RowCellValue value)
    {
        if (value.CurrentRow is SyncConfigurationFieldSelectionRow currentRow)
        {
            if (currentRow.IsTableRow)
            {
                UpdateTableAndFieldRows(currentRow);
            }
            else
            {
                UpdateFieldRow(currentRow);
            }
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Example: unticking the table row of A unticks X and Y as well; the table row is in its own
    /// group, so it is set to its own value.
    /// </summary>
    private void UpdateTableAndFieldRows(SyncConfigurationFieldSelectionRow currentRow)
    {
        _rowsSelectionByTable[currentRow.Table].ForEach(x => x.IsSync = currentRow.IsSync);

        HasChanges = true;
    }

    /// <summary>
    /// Example with X ticked and Y unticked: unticking X leaves no field ticked, so the table row
    /// is unticked; ticking Y ticks the table row; unticking one field while another stays ticked
    /// leaves the table row as it is. The linked row is updated first, so it counts in the
    /// all-unticked test.
    /// </summary>
    private void UpdateFieldRow(SyncConfigurationFieldSelectionRow currentRow)
    {
        var rowSelections = _rowsSelectionByTable[currentRow.Table];

        UpdateLinkedRows(currentRow, rowSelections);

        // If all fields are unselected, the tableRow also needs to be unselected.
        // If one field is selected, the tableRow also needs to be selected.
        if (currentRow.IsSync || rowSelections.Where(x => !x.IsTableRow).All(x => !x.IsSync))
        {
            // First throws if the table has no table row.
            rowSelections.First(x => x.IsTableRow).IsSync = currentRow.IsSync;
        }

        HasChanges = true;
    }

    /// <summary>
    /// The linked column is searched only within the same table, and First throws if it is absent;
    /// the link is followed one step only, so the linked row's own link is not applied.
    /// </summary>
    private static void UpdateLinkedRows(SyncConfigurationFieldSelectionRow currentRow, List<SyncConfigurationFieldSelectionRow> rowSelections)
    {
        if (!string.IsNullOrEmpty(currentRow.LinkedColumn))
        {
            var linkedSelectionRow = rowSelections.First(x => x.Column == currentRow.LinkedColumn);

            linkedSelectionRow.IsSync = currentRow.IsSync;
        }
    }

    private void HeaderCheckboxChanged(bool value)
    {
        // Visible table rows get the value directly with no propagation to their groups, so hidden
        // rows of the same table keep their values; HasChanges is set even when the list is null.
        VisibleSyncConfigurationSelectionRows?.ConvertTo<IList<SyncConfigurationFieldSelectionRow>, List<SyncConfigurationFieldSelectionRow>, SyncConfigurationFieldSelectionRow>().ForEach(r => r.IsSync = value);

        HasChanges = true;
    }
}
