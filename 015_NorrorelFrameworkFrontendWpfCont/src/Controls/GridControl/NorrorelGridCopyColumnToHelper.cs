/*
 * Lists the grid fields that a column can be copied into, returning an empty list when the grid
 * context disallows copying. A target must differ from the source, share its field type and
 * integer flag, and be editable. It must be of type Memo, Number, Text or LookUp. A LookUp target
 * needs the same item list as the source. Finally, it either has no read-only path or has some row
 * or item where that read-only value is false.
 */
using System.Collections;
using System.Collections.Generic;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Column;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.GridControl;

public static class NorrorelGridCopyColumnToHelper
{
    public static List<NorrorelGridField> IsCopyColumnShown(NorrorelGridControlBase gridControl, NorrorelGridColumn column, NorrorelGridField copyFromField)
    {
        if (gridControl.GridContext.AllowCopyColumnTo == false)
        {
            return [];
        }

        var compatibleFieldTypes = GetCompatibleFieldTypes();

        var fields = new List<NorrorelGridField>();
        foreach (var gridField in gridControl.GridContext.GridFields)
        {
            // Matching the IsInteger flag as well as the type keeps, for example, integer and
            // decimal Number fields apart.
            if (gridField == copyFromField || gridField.FieldType != copyFromField.FieldType || gridField.IsInteger != copyFromField.IsInteger)
            {
                continue;
            }

            // DynamicIsEditable is compiled and run only when IsEditable is false, because of the
            // short-circuit.
            var editable = gridField.IsEditable || gridField.DynamicIsEditable.Compile()();
            if (editable == false)
            {
                continue;
            }

            if (compatibleFieldTypes.Contains(gridField.FieldType))
            {
                if (gridField.FieldType == NorrorelGridFieldType.LookUp)
                {
                    // Both lists come from each field's own GridContext; a missing list on either
                    // side, or lists that IsNotEqualTo reports as different, excludes the field.
                    var itemsSource = gridField.GridContext.DynamicItems?.Compile()() as IEnumerable<object>;
                    if (itemsSource == null)
                    {
                        continue;
                    }

                    var fromItemsSource = copyFromField.GridContext.DynamicItems?.Compile()() as IEnumerable<object>;
                    if (fromItemsSource == null || itemsSource.IsNotEqualTo(fromItemsSource))
                    {
                        continue;
                    }
                }

                // FindRowByValue returns int.MinValue when no row has false at the read-only path;
                // any other result means an editable row exists, and HasEditableRows covers nested
                // paths.
                if (gridField.IsReadOnlyBindingPath.IsNotNullOrEmpty() == false || gridControl.FindRowByValue(gridField.IsReadOnlyBindingPath, false) != int.MinValue ||
                    HasEditableRows(gridField, gridControl.GridContext))
                {
                    fields.Add(gridField);
                }
            }
        }

        return fields;
    }

    private static HashSet<NorrorelGridFieldType> GetCompatibleFieldTypes()
    {
        return
        [
            NorrorelGridFieldType.Memo,
            NorrorelGridFieldType.Number,
            NorrorelGridFieldType.Text,
            NorrorelGridFieldType.LookUp
        ];
    }

    private static bool HasEditableRows(NorrorelGridField gridField, INorrorelGridContext gridContext)
    {
        // Only dotted, nested paths are checked item by item; a plain path yields false here after
        // FindRowByValue already found no match.
        if (gridField.IsReadOnlyBindingPath.Contains('.') == false)
        {
            return false;
        }

        var gridItems = gridContext.DynamicItems?.Compile()();
        if (gridItems == null)
        {
            return false;
        }

        foreach (var item in gridItems)
        {
            // Stops at the first item whose read-only value is false; if every item is read-only
            // the field is left out.
            if ((bool)item.GetNestedPropValue(gridField.IsReadOnlyBindingPath) == false)
            {
                return true;
            }
        }

        return false;
    }
}
