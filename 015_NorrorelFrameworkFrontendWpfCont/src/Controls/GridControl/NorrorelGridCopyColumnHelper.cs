/*
 * Copies one column's values into another for a set of rows. CopyColumn shows a wait cursor while
 * GetValues pairs each writable row with the source value and the target's current value.
 * SetValues then awaits the field's editing callback, writes every value and awaits the edited
 * callback. When no row is writable, nothing is written and neither callback runs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.WpfControls.Helpers;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.GridControl;

public class NorrorelGridCopyColumnHelper
{
    public async Task CopyColumn(NorrorelGridField copyFromField, NorrorelGridField pasteToField, IEnumerable rows)
    {
        // The using declaration keeps the wait cursor until the awaited SetValues has finished.
        using var wc = new WaitCursor().CreateWaitCursor();

        var rowCellValues = GetValues(copyFromField, pasteToField, rows);
        if (rowCellValues.Any())
        {
            await SetValues(pasteToField, rowCellValues);
        }
    }

    private static List<RowCellValue> GetValues(NorrorelGridField copyFromField, NorrorelGridField pasteToField, IEnumerable rows)
    {
        List<RowCellValue> result = new List<RowCellValue>();
        foreach (var row in rows)
        {
            // A row is skipped only when the target names a read-only path and that value is true
            // on the row; null or false keeps the row.
            if (string.IsNullOrEmpty(pasteToField.IsReadOnlyBindingPath) == false
                && (bool?)row.GetNestedPropValue(pasteToField.IsReadOnlyBindingPath) == true)
            {
                continue;
            }

            result.Add(new RowCellValue(row, row.GetNestedPropValue(copyFromField.FieldBindingPath), row.GetNestedPropValue(pasteToField.FieldBindingPath)));
        }

        return result;
    }

    private static async Task SetValues(NorrorelGridField pasteToField, List<RowCellValue> rowCellValues)
    {
        // The editing callback is awaited before any value is written, and the edited callback
        // only after all rows are written.
        if (pasteToField.OnGridCellsUserEditing != null)
        {
            await pasteToField.OnGridCellsUserEditing(rowCellValues);
        }

        foreach (var rowCellValue in rowCellValues)
        {
            // Values are written through the target's nested binding path on each collected row,
            // in the same order as rows.
            rowCellValue.CurrentRow.SetNestedPropValue(pasteToField.FieldBindingPath, rowCellValue.CellValue);
        }

        if (pasteToField.OnGridCellsUserEdited != null)
        {
            await pasteToField.OnGridCellsUserEdited(rowCellValues);
        }
    }
}
