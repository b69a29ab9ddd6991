/*
 * Edits a table-valued parameter in a grid dialog by mirroring the table's rows into a grid-bound
 * collection of visual rows, which pair each cell with a reference cell. On initialization, and
 * whenever the user edits a cell in the last row, the table is sent to an API function that
 * appends a row, and the visual rows are rebuilt from the result. Cell edits flow back by
 * rebuilding the table's rows from the visual rows. Row removal asks for confirmation and then
 * goes through a second API function. Confirm cleans the table, prunes the reference rows, writes
 * both back to the parameter value, recomputes their values through a shared function, and runs
 * the edit callback only when the persisted value changed.
 */
using NorrorelEnums = Bestmix.Domain.NorrorelEnums;
namespace Bestmix.Frontend.ViewModels.Common.TableParameter
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Norrorel.Framework.Cloning;
  using Norrorel.Framework.Core;
  using Norrorel.Framework.DomainObjectInterfaces;
  using Norrorel.Framework.Extensions;
  using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
  using Norrorel.Framework.Frontend.ViewModels.Base;
  using Bestmix.Domain;
  using Bestmix.Domain.Blobs;
  using Bestmix.Domain.DomainObjects;
  using Bestmix.Domain.TranslateTokens;

  public class TableEditDialogViewModel : DialogViewModelBase, ICanCancel, ICanConfirm
  {
    private readonly bool _showReferenceColumns;
    private readonly Action _onTableParameterEdited;
    /// <summary>
    /// Grid-bound visual rows. The instance is never replaced, only refilled through OverwriteFrom,
    /// so the grid context built in OnInitialized keeps showing the current rows.
    /// </summary>
    private readonly OverwritableCollection<TableParameterVisualValuesRow> _tableParameterVisualValuesRows = new OverwritableCollection<TableParameterVisualValuesRow>();

    /// <summary>
    /// Null only with the second constructor, which makes the dialog read-only through
    /// IsReadonlyView.
    /// </summary>
    private readonly ParameterValue _parameterValueToEdit;

    /// <summary>
    /// Works on the results of Clone of the visual and reference values, which are assigned back to
    /// the parameter value only in Confirm. With no visual value, an empty table for the
    /// parameter's id is used.
    /// </summary>
    public TableEditDialogViewModel(ParameterValue parameterValueToEdit, bool showReferenceColumns, Action onTableParameterEdited)
    {
      UseModernStyle = false;
      this._showReferenceColumns = showReferenceColumns;
      this._onTableParameterEdited = onTableParameterEdited;
      this.DisplayToken = BestmixToken.UiLabel_EditTableValuesForParameter.WithParams(parameterValueToEdit.Parameter.DisplayValue);
      this.WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(NorrorelEnums.UserSettingKey.Parameter_TableEdit_Dialog);
      this._parameterValueToEdit = parameterValueToEdit;
      this.TableParameterValue = (TableParameterValue)this._parameterValueToEdit.VisualValue?.Clone() ?? new TableParameterValue(parameterValueToEdit.ParameterId);
      this.ReferenceTableParameterValue = (TableParameterValue)this._parameterValueToEdit?.ReferenceVisualValue?.Clone();
    }

    /// <summary>
    /// Read-only variant: the given table is used directly and there is no parameter value to write
    /// to, so CanConfirm is false and reference columns are hidden.
    /// </summary>
    public TableEditDialogViewModel(TableParameterValue tableParameterValue)
    {
      UseModernStyle = false;
      this._showReferenceColumns = false;
      this.DisplayToken = BestmixToken.UiLabel_EditTableValuesForParameter.WithParams(tableParameterValue.Parameter.DisplayValue);
      this.WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(NorrorelEnums.UserSettingKey.Parameter_TableEdit_Dialog);
      this._parameterValueToEdit = null;
      this.TableParameterValue = tableParameterValue;
      this.ReferenceTableParameterValue = null;
    }

    private bool IsReadonlyView => this._parameterValueToEdit == null;

    public override Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken DisplayToken { get; }

    public override Norrorel.Framework.NorrorelEnums.NorrorelImage Image => Norrorel.Framework.NorrorelEnums.NorrorelImage.LookupTable;

    public TableParameterValue TableParameterValue
    {
      get => field;
      set
      {
        if (Equals(field, value))
        {
          return;
        }

        field = value;
        this.OnPropertyChanged(nameof(this.TableParameterValue));
      }
    }

    public TableParameterValue ReferenceTableParameterValue
    {
      get => field;
      set
      {
        if (Equals(field, value))
        {
          return;
        }

        field = value;
        this.OnPropertyChanged(nameof(this.ReferenceTableParameterValue));
      }
    }

    public Norrorel.Framework.UserSettings.Controls.IControlUserSetting SettingForParameterListValuesLookup
    {
      get => field;
      set
      {
        if (Equals(field, value))
        {
          return;
        }

        field = value;
        this.OnPropertyChanged(nameof(this.SettingForParameterListValuesLookup));
      }
    }

    public Norrorel.Framework.UserSettings.Controls.IControlUserSetting SettingForParameterListValuesGrid
    {
      get => field;
      set
      {
        if (Equals(field, value))
        {
          return;
        }

        field = value;
        this.OnPropertyChanged(nameof(this.SettingForParameterListValuesGrid));
      }
    }

    public Norrorel.Framework.Frontend.Classes.Grid.INorrorelGridContext GridContext
    {
      get => field;
      set
      {
        if (Equals(field, value))
        {
          return;
        }

        field = value;
        this.OnPropertyChanged(nameof(this.GridContext));
      }
    }

    /// <summary>
    /// Confirm dereferences _parameterValueToEdit, so it is offered only when a parameter value was
    /// supplied.
    /// </summary>
    public override bool CanConfirm => !this.IsReadonlyView;

    public override async System.Threading.Tasks.Task OnInitialized()
    {
      // A null cell forces a row to be appended before the grid is built, so the grid opens with
      // an extra row for input.
      await this.AddParameterValueNewLineAndRefreshViewModelRows(null);

      this.SettingForParameterListValuesGrid = this.UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelEnums.UserSettingKey.ParameterListValueSelection_GridLayout);
      this.SettingForParameterListValuesLookup = this.UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelEnums.UserSettingKey.ParameterListValueSelection_Lookup);

      // False for parameters with a fixed number of rows; the grid context decides what this flag
      // allows.
      var isEditableTable = !this.TableParameterValue.Parameter.HasFixedNumberOfRows;

      // The grid gets the shared visual row collection, the table's column parameter ids, and the
      // cell-edit and row-removal callbacks that feed changes back into this view model.
      this.GridContext = await Bestmix.Frontend.ViewModels.Builders.CommonGridContexts.CreateEditTableParameterGridContext(
        this._tableParameterVisualValuesRows,
        this.TableParameterValue.TableData.ParameterIds,
        this.OnGridCellUserEdited,
        this.RemoveDataRows,
        this.SettingForParameterListValuesGrid,
        this.SettingForParameterListValuesLookup,
        isEditableTable,
        this._showReferenceColumns,
        this.IsReadonlyView);
    }

    /// <summary>
    /// Pairs each table row with the reference row of the same Index, and each cell with the
    /// reference cell of the same ParameterId, keying visual values by the parameter's DomainKey.
    /// Example: row 3 with cells for parameters 7 and 9, and reference row 3 holding only parameter
    /// 7, gives a visual row whose parameter-9 entry has no reference cell. Duplicate indexes or
    /// parameter ids make ToDictionary throw.
    /// </summary>
    private void MapTableParameterValueToVisualValuesRows()
    {
      var tableParameterRowCollection = this.TableParameterValue.TableParameterRowCollection;
      var referenceTableParameterRowCollection = this.ReferenceTableParameterValue?.TableParameterRowCollection ?? new TableParameterRowCollection();

      var referenceValueRowsByIndex = referenceTableParameterRowCollection?.ToDictionary(x => x.Index);

      var visualValuesRows = tableParameterRowCollection.Select(rowValue =>
      {
        // A row with no reference counterpart falls back to an empty cell collection, so each of
        // its cells gets no reference value.
        var referenceCellValues = referenceValueRowsByIndex.GetValueForKey(rowValue.Index)?.ParameterValues ?? new TableParameterCellValueCollection();
        var referenceValuesByParameterId = referenceCellValues.ToDictionary(x=>x.ParameterId);
        var visualValuesByParameter = rowValue.ParameterValues.Select(cellValue =>
          {
            var referenceCellValue = referenceValuesByParameterId.GetValueForKey(cellValue.ParameterId);
            return TableParameterVisualValues.Create(cellValue, referenceCellValue);
          }
        ).ToDictionary(cellValue => cellValue.Parameter.DomainKey);
        return new TableParameterVisualValuesRow
        {
          Index = rowValue.Index,
          VisualValuesByParameter = visualValuesByParameter
        };
      });

      var visualValuesCollection = new OverwritableCollection<TableParameterVisualValuesRow>();
      visualValuesCollection.AddRange(visualValuesRows);
      // Overwrites in place instead of assigning a new collection, keeping the reference the grid
      // holds.
      this._tableParameterVisualValuesRows.OverwriteFrom(visualValuesCollection, false);
    }

    public override async System.Threading.Tasks.Task<bool> Confirm()
    {
      // Empty values go first, so the kept indexes used to prune the reference table reflect the
      // cleaned rows.
      this.TableParameterValue.TableParameterRowCollection.RemoveEmptyValues();
      var rowIndexesToKeep = this.TableParameterValue.TableParameterRowCollection.Select(x => x.Index).ToList();
      // Reference rows whose Index is not among the remaining table rows are removed, so the
      // reference holds no row index the table lacks.
      var referenceRowsToRemove = this.ReferenceTableParameterValue?.TableParameterRowCollection.Where(x => rowIndexesToKeep.Contains(x.Index) == false).ToList();

      this.ReferenceTableParameterValue?.TableParameterRowCollection.RemoveRange(referenceRowsToRemove);

      // Captured before the writes below, so the persisted value can be compared afterwards.
      var persistedValueBeforeModification = this._parameterValueToEdit.PersistedValue;

      this._parameterValueToEdit.VisualValue = this.TableParameterValue;
      this._parameterValueToEdit.ReferenceVisualValue = this.ReferenceTableParameterValue;
      // Both values are recomputed from the new visual values; a null reference visual value gives
      // a null ReferenceValue without calling the shared function.
      this._parameterValueToEdit.Value = await this.GetValueFromVisualValue(this._parameterValueToEdit.VisualValue);
      this._parameterValueToEdit.ReferenceValue = await this.GetValueFromVisualValue(this._parameterValueToEdit.ReferenceVisualValue);
      
      // Only a real change to the persisted value marks a push/pull-linked value as overwritten
      // and runs the edit callback. Confirming without changes does neither.
      if (!Equals(persistedValueBeforeModification, this._parameterValueToEdit.PersistedValue))
      {
        if (this._parameterValueToEdit.PushPullCommandId.HasValue)
        {
          this._parameterValueToEdit.IsFrameworkValueOverwritten = true;
        }
        
        this._onTableParameterEdited?.Invoke();
      }

      return true;
    }

    /// <summary>
    /// Sends the parameter's id, its data type and the visual value as JSON to a shared function,
    /// then reads a TableParameterValue back from the result's JSON.
    /// </summary>
    private async System.Threading.Tasks.Task<TableParameterValue> GetValueFromVisualValue(object visualValue)
    {
      if (visualValue == null)
      {
        return null;
      }

      var parameterId = this._parameterValueToEdit.ParameterId;
      var dataType = this._parameterValueToEdit.DataType;

      var getValueFromVisualValueResult = await this.ExecuteSharedFunction<object>(Bestmix.Domain.SharedFunctions.SharedFunction.GetParameterValueFromVisualValue, new object(), new Norrorel.Framework.Core.FunctionArgument()
        .WithInt(parameterId)
        .WithEnum(dataType)
        .WithJsonObject(visualValue));

      return getValueFromVisualValueResult.Result.Json.FromJson<TableParameterValue>();
    }

    /// <summary>
    /// Rebuilds the table's rows from the visual rows first, so the edited cell is already in the
    /// table when it is sent for a possible row append.
    /// </summary>
    private async System.Threading.Tasks.Task OnGridCellUserEdited(Norrorel.Framework.Frontend.Classes.Grid.RowCellValue rowCell)
    {
      this.TableParameterValue.TableParameterRowCollection = this.MapVisualValuesRowsToTableParameterValue();
      await this.AddParameterValueNewLineAndRefreshViewModelRows(rowCell);
    }

    private async System.Threading.Tasks.Task AddParameterValueNewLineAndRefreshViewModelRows(Norrorel.Framework.Frontend.Classes.Grid.RowCellValue rowcell)
    {
      // Rows are appended only on initialization (null cell) or when the edited row's Index equals
      // the last table row's Index. Example: with rows 0 to 2, an edit in row 2 adds a row, while
      // an edit in row 1 changes nothing here.
      var shouldAddNewLine = rowcell == null || ((TableParameterVisualValuesRow)rowcell.CurrentRow).Index == this.TableParameterValue.TableParameterRowCollection.Last().Index;
      if (shouldAddNewLine)
      {
        var parameterValueResult = await this.ExecuteFunction(
          Bestmix.Domain.ApiFunctions.ApiFunction.AddNewTableParameterRowWithoutWorkingCopy,
          new Parameter(), // Empty. Workaround
          new Norrorel.Framework.Core.FunctionArgument().WithJsonObject(this.TableParameterValue));

        var withNewParameterRow = parameterValueResult.Result.Json.FromJson<TableParameterValue>().TableParameterRowCollection;
        // Copies the returned rows into the existing collection instead of replacing
        // TableParameterValue, then rebuilds the visual rows from them.
        this.TableParameterValue.TableParameterRowCollection.OverwriteFrom(withNewParameterRow, false);

        this.MapTableParameterValueToVisualValuesRows();
      }
    }

    /// <summary>
    /// Inverse of MapTableParameterValueToVisualValuesRows. Each visual row becomes a row with the
    /// same Index and one cell per parameter holding its current visual value. Reference values are
    /// not carried over.
    /// </summary>
    private TableParameterRowCollection MapVisualValuesRowsToTableParameterValue()
    {
      var rows = this._tableParameterVisualValuesRows.Select(x =>
      {
        var cellValues = x.VisualValuesByParameter.Values.Select(visualValues => new TableParameterCellValue
        {
          ParameterId = visualValues.Parameter.Id,
          Value = visualValues.VisualValue,
        });

        return new TableParameterRow(x.Index)
        {
          ParameterValues = new TableParameterCellValueCollection(cellValues),
        };
      });

      return new TableParameterRowCollection(rows);
    }

    private async System.Threading.Tasks.Task RemoveDataRows(IEnumerable<int> indexesOfRowsToRemove)
    {
      var removeRowIndexes = this.DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectedRows, BestmixToken.MsgBox_RemoveSelectedRowsTitle, Norrorel.Framework.Frontend.Enums.MsgBoxButton.OkCancel, Norrorel.Framework.Frontend.Enums.MsgBoxImage.Warning);
      // Only an explicit true result (OK) removes rows; Cancel or a closed box leaves the table
      // and grid unchanged.
      if (removeRowIndexes == true)
      {
        var indexesToRemove = indexesOfRowsToRemove.ToList();
        await this.RemoveRows(indexesToRemove, this.TableParameterValue);

        this.MapTableParameterValueToVisualValuesRows();
      }
    }

    /// <summary>
    /// Sends the table and row indexes to an API function and copies the returned rows into the
    /// passed table in place. The reference table is left alone here; Confirm prunes it later.
    /// </summary>
    private async System.Threading.Tasks.Task RemoveRows(IEnumerable<int> indexesOfRowsToRemove, TableParameterValue tableParameterValue)
    {
      var editRowCollectionApiResult = await this.ExecuteFunction(
        Bestmix.Domain.ApiFunctions.ApiFunction.RemoveTableParameterRowsWithoutWorkingCopy,
        new Parameter(), // Empty. Workaround
        new Norrorel.Framework.Core.FunctionArgument().WithJsonObject(tableParameterValue).WithIntList(indexesOfRowsToRemove));

      var newTableParameterRows = editRowCollectionApiResult.Result.Json.FromJson<TableParameterValue>().TableParameterRowCollection;
      tableParameterValue.TableParameterRowCollection.OverwriteFrom(newTableParameterRows, false);
    }
  }
}
