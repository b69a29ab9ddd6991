/*
 * Decides whether a column offers a replace command, and runs it. IsReplaceShown shows the command
 * whenever the field has its own OnColumnReplaceValues handler. Otherwise the field must be
 * editable and of a replace-compatible type, must allow replacing, and must pass the lookup and
 * read-only checks. ReplaceClicked reads the column and grid from the menu item's GridMenuInfo. It
 * passes the grid's visible items to the field's handler or to
 * NorrorelGridColumn.OnColumnGenericReplaceValues.
 */
using System.Collections.Generic;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Column;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.GridControl;

public static class NorrorelGridReplaceButtonHelper
{
    public static bool IsReplaceShown(NorrorelGridControlBase gridControl, NorrorelGridColumn column)
    {
        var field = column.NorrorelGridField;
        var compatibleFieldTypes = GetReplaceCompatibleFieldTypes();

        // A custom handler overrides every later condition, including IsEditable and AllowReplace.
        if (field.OnColumnReplaceValues != null)
        {
            return true;
        }

        if (field.IsEditable == false)
        {
            return false;
        }

        if (compatibleFieldTypes.Contains(field.FieldType) == false)
        {
            return false;
        }

        // A lookup is replaceable only with a present item list and with neither dynamic filter
        // paths nor a list values binding path.
        if (field.FieldType == NorrorelGridFieldType.LookUp)
        {
            if (field.GridContext.DynamicItems?.Compile()() == null)
            {
                return false;
            }

            if (field.DynamicFilterValueBindingPaths != null)
            {
                return false;
            }

            if (field.ListValuesBindingPath != null)
            {
                return false;
            }
        }

        if (field.AllowReplace == false)
        {
            return false;
        }

        // With a read-only path and no row where it is false, the command shows only for a nested
        // path with some item false there. Example: a dotted path with items [true, false] shows
        // it, while a path without a dot returns false.
        if (field.IsReadOnlyBindingPath.IsNotNullOrEmpty() && gridControl.FindRowByValue(field.IsReadOnlyBindingPath, false) == int.MinValue)
        {
            if (field.IsReadOnlyBindingPath.Contains('.'))
            {
                var gridItems = gridControl.GridContext.DynamicItems?.Compile()();
                if (gridItems == null)
                {
                    return false;
                }

                foreach (var item in gridItems)
                {
                    if ((bool)item.GetNestedPropValue(field.IsReadOnlyBindingPath) == false)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        return true;
    }

    public static void ReplaceClicked(object sender, ItemClickEventArgs args)
    {
        // The menu item's DataContext supplies the column and grid the menu was opened on.
        var info = (GridMenuInfo)((BarButtonItem)sender).DataContext;
        var column = (NorrorelGridColumn)info.Column;
        var control = (NorrorelGridControl)info.DataControl;

        using (Helpers.RelayCommand.UiThreadInvoker.FocusCleaner)
        {
            if (column.NorrorelGridField.OnColumnReplaceValues != null)
            {
                // Only the grid's visible items are passed, so rows hidden by filtering are not
                // replaced.
                column.NorrorelGridField.OnColumnReplaceValues(control.VisibleItems);
            }
            else
            {
                NorrorelGridColumn.OnColumnGenericReplaceValues(control.VisibleItems, column.NorrorelGridField);
            }
        }
    }

    private static HashSet<NorrorelGridFieldType> GetReplaceCompatibleFieldTypes()
    {
        // Date and DateTimeWithSeconds are replaceable here, although the copy-to helper does not
        // accept them.
        return
        [
            NorrorelGridFieldType.Memo,
            NorrorelGridFieldType.Number,
            NorrorelGridFieldType.Text,
            NorrorelGridFieldType.Date,
            NorrorelGridFieldType.LookUp,
            NorrorelGridFieldType.DateTimeWithSeconds
        ];
    }
}
