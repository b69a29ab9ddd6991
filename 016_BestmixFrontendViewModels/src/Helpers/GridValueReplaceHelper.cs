/*
 * Applies one bulk replace to a single grid column across the given rows. ExecuteReplace picks a
 * dialog by the field's type, and each Replace method builds a dialog view model around a callback
 * and awaits showing it. The callback receives the dialog's input fields, skips read-only rows,
 * computes each new value with GridValueReplaceLogicHelper.Replace and collects new and old values
 * as RowCellValue items. SetValue then runs the editing hook, writes the values through the
 * binding path and runs the edited hook, in that order.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Enums.Dialog;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Helpers;
using Bestmix.Frontend.ViewModels.Common.Replace;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Helpers;

public static class GridValueReplaceHelper
{
    /// <summary>
    /// A null or empty row list returns before any dialog opens; field types other than the six
    /// handled here throw ArgumentOutOfRangeException.
    /// </summary>
    public static async Task ExecuteReplace(IList rows, NorrorelGridField gridField)
    {
        if (rows == null || rows.Count == 0) return;

        switch (gridField.FieldType)
        {
            case NorrorelGridFieldType.Boolean:
                await ReplaceBool(rows, gridField);
                return;
            case NorrorelGridFieldType.Text:
                await ReplaceText(rows, gridField);
                return;
            case NorrorelGridFieldType.Date:
                await ReplaceDate(rows, gridField);
                return;
            case NorrorelGridFieldType.Numerical:
                await ReplaceNumerical(rows, gridField);
                return;
            case NorrorelGridFieldType.FieldList:
                await ReplaceFieldList(rows, gridField);
                return;
            case NorrorelGridFieldType.MultiLanguageText:
                await ReplaceMultiLanguageText(rows, gridField);
                return;
            default:
                throw new ArgumentOutOfRangeException(
                    $"The generic gridvalue replace does not support {nameof(NorrorelGridFieldType)} {gridField.FieldType}.");
        }
    }
    private static async Task ReplaceNumerical(IList rows, NorrorelGridField gridField)
    {
        // Integer fields take the Int branch inside the callback and all other numerical fields
        // take the Double branch.
        var replaceInputType = gridField.IsInteger ? ReplaceInputType.Int : ReplaceInputType.Double;
        // Nothing is replaced while the dialog is being built; rows are read and changed only when
        // the dialog invokes this callback with its input fields.
        var dialog = new ReplaceNumericalDialogViewModel(gridField.Token, replaceInputType, async inputFields =>
        {
            var editableRowCellValues = new List<RowCellValue>();
            foreach (var row in rows)
            {
                // A row whose read-only path reads true is left out of the list, so it is neither
                // written nor passed to the hooks; a null read-only value casts to a null bool?
                // and counts as editable.
                if (gridField.IsReadOnlyBindingPath.IsNotNullOrEmpty() && (bool?)row.GetNestedPropValue(gridField.IsReadOnlyBindingPath) == true) continue;

                if (replaceInputType == ReplaceInputType.Decimal)
                {
                    int value = (int)row.GetNestedPropValue(gridField.FieldBindingPath);
                    int replacedValue = GridValueReplaceLogicHelper.Replace(value, inputFields.SelectedReplaceOptionName, inputFields.NumericIntInput, inputFields.NumericIntOldValue);
                    editableRowCellValues.Add(new RowCellValue(row, replacedValue, value));
                }
                else if (replaceInputType == ReplaceInputType.Int)
                {
                    // The nested lookup fills propInfos along the binding path, and the type of
                    // its last entry tells whether the bound property is a double even though the
                    // field is flagged as integer.
                    var propInfos = new List<PropertyInfo>();
                    var value = row.GetNestedPropValue(gridField.FieldBindingPath, ref propInfos);
                    bool valueUsesDouble = propInfos.IsNotNullOrEmpty() ? propInfos.Last().PropertyType.UnderlyingSystemType.FullName.Contains("Double") : false;
                    int? convertedValue = null;

                    if (value != null)
                    {
                        // Convert.ChangeType rounds a double to the nearest integer, ties to even,
                        // so 3.7 becomes 4 and 2.5 becomes 2; a null cell stays null and reaches
                        // Replace as null.
                        convertedValue = Convert.ChangeType(value, typeof(int)) as int?;
                    }

                    object intValue;
                    // For a double property the current value and both integer inputs are widened
                    // to double, so the stored result is a double rather than an int.
                    if (valueUsesDouble)
                    {
                        intValue = GridValueReplaceLogicHelper.Replace(convertedValue?.ToDouble(), inputFields.SelectedReplaceOptionName, inputFields.NumericIntInput?.ToDouble(), inputFields.NumericIntOldValue?.ToDouble());
                    }
                    else
                    {
                        intValue = GridValueReplaceLogicHelper.Replace(convertedValue, inputFields.SelectedReplaceOptionName, inputFields.NumericIntInput, inputFields.NumericIntOldValue);
                    }

                    // A uint property gets the result back as uint through Convert.ToUInt32, which
                    // throws OverflowException if the replaced value is negative.
                    if (value is uint)
                    {
                        editableRowCellValues.Add(new RowCellValue(row, Convert.ToUInt32(intValue), value));
                    }
                    else
                    {
                        editableRowCellValues.Add(new RowCellValue(row, intValue, value));
                    }
                }
                else if (replaceInputType == ReplaceInputType.Precision)
                {
                    var value = row.GetNestedPropValue(gridField.FieldBindingPath).ToDouble();
                    var replacedValue = GridValueReplaceLogicHelper.Replace(value, inputFields.SelectedReplaceOptionName, inputFields.NumericIntInput?.ToDouble(), inputFields.NumericIntOldValue?.ToDouble());
                    editableRowCellValues.Add(new RowCellValue(row, replacedValue, value));
                }
                else if (replaceInputType == ReplaceInputType.Double)
                {
                    // ToNullableDouble keeps an empty cell as null, and this branch uses the
                    // double inputs rather than the integer ones.
                    var value = row.GetNestedPropValue(gridField.FieldBindingPath).ToNullableDouble();
                    var replacedValue = GridValueReplaceLogicHelper.Replace(value, inputFields.SelectedReplaceOptionName, inputFields.NumericDoubleInput, inputFields.NumericDoubleOldValue);
                    editableRowCellValues.Add(new RowCellValue(row, replacedValue, value));
                }
            }

            await SetValue(gridField, editableRowCellValues);
        });

        await ViewModelBase.ApplicationServices.DialogProvider.ShowDialog(dialog, null);
    }

    private static async Task ReplaceBool(IList rows, NorrorelGridField gridField)
    {
        var dialog = new ReplaceBoolDialogViewModel(gridField.Token, async inputFields =>
        {
            var editableRowCellValues = new List<RowCellValue>();
            foreach (var row in rows)
            {
                if (gridField.IsReadOnlyBindingPath.IsNotNullOrEmpty() && (bool?)row.GetNestedPropValue(gridField.IsReadOnlyBindingPath) == true) continue;

                var value = row.GetNestedPropValue(gridField.FieldBindingPath);
                // The new value is cast to object so Replace is called on object values, and null
                // is passed as the old value.
                var replacedValue = GridValueReplaceLogicHelper.Replace(value, inputFields.SelectedReplaceOptionName,
                    (object)inputFields.NewValue, null);
                editableRowCellValues.Add(new RowCellValue(row, replacedValue, value));
            }

            await SetValue(gridField, editableRowCellValues);
        });
        await ViewModelBase.ApplicationServices.DialogProvider.ShowDialog(dialog, null);
    }

    private static async Task ReplaceFieldList(IList rows, NorrorelGridField gridField)
    {
        // Lookup items and the fixed filter are resolved once, before the dialog exists: set
        // values are used as they are, otherwise the dynamic expressions are compiled and invoked.
        var items = gridField.GridContext.Items ?? gridField.GridContext.DynamicItems.Compile().Invoke();
        var filter = gridField.GridContext.FixedFilter ?? gridField.GridContext.DynamicFixedFilter.Compile().Invoke();
        var dialog = new ReplaceFieldListDialogViewModel(gridField.Token, async inputFields =>
        {
            var editableRowCellValues = new List<RowCellValue>();
            foreach (var row in rows)
            {
                if (gridField.IsReadOnlyBindingPath.IsNotNullOrEmpty() && (bool?)row.GetNestedPropValue(gridField.IsReadOnlyBindingPath) == true) continue;

                var value = row.GetNestedPropValue(gridField.FieldBindingPath);
                var replacedValue = GridValueReplaceLogicHelper.Replace(value, inputFields.SelectedReplaceOptionName,
                    inputFields.NewValue, inputFields.OldValue);
                editableRowCellValues.Add(new RowCellValue(row, replacedValue, value));
            }

            await SetValue(gridField, editableRowCellValues);
        }, items, gridField.LookupType, filter, gridField.AllowNullInput, false, 0, true);
        await ViewModelBase.ApplicationServices.DialogProvider.ShowDialog(dialog, null);
    }

    private static async Task ReplaceDate(IList rows, NorrorelGridField gridField)
    {
        var dialog = new ReplaceDateDialogViewModel(gridField.Token, async inputFields =>
        {
            var editableRowCellValues = new List<RowCellValue>();
            foreach (var row in rows)
            {
                if (gridField.IsReadOnlyBindingPath.IsNotNullOrEmpty() && (bool?)row.GetNestedPropValue(gridField.IsReadOnlyBindingPath) == true) continue;

                // The cell and both dialog inputs are cast to DateTime?, so empty dates reach
                // Replace as null.
                var value = (DateTime?)row.GetNestedPropValue(gridField.FieldBindingPath);
                var replacedValue = GridValueReplaceLogicHelper.Replace(value, inputFields.SelectedReplaceOptionName,
                    (DateTime?)inputFields.NewValue, (DateTime?)inputFields.OldValue);
                editableRowCellValues.Add(new RowCellValue(row, replacedValue, value));
            }

            await SetValue(gridField, editableRowCellValues);
        }, true);
        await ViewModelBase.ApplicationServices.DialogProvider.ShowDialog(dialog, null);
    }

    private static async Task ReplaceText(IList rows, NorrorelGridField gridField)
    {
        var dialog = new ReplaceTextDialogViewModel(gridField.Token, async inputFields =>
        {
            var editableRowCellValues = new List<RowCellValue>();
            foreach (var row in rows)
            {
                if (gridField.IsReadOnlyBindingPath.IsNotNullOrEmpty() && (bool?)row.GetNestedPropValue(gridField.IsReadOnlyBindingPath) == true) continue;

                // The cell is read as text through ToString, so a non-string property is compared
                // by its string form and a null cell stays null.
                var value = row.GetNestedPropValue(gridField.FieldBindingPath)?.ToString();

                string replacedValue;
                // With the expression option the dialog supplies per-row results keyed by row
                // object instead of Replace being called.
                if (inputFields.SelectedReplaceOptionName == NorrorelReplaceDialogOption.Expression.Name)
                {
                    // An empty result set leaves the whole callback before SetValue, so no row is
                    // written and no hook runs; a row missing from the results is just skipped.
                    if (inputFields.ExpressionResults.IsNullOrEmpty()) return;
                    if (!inputFields.ExpressionResults.TryGetValue(row, out replacedValue)) continue;
                }
                else
                {
                    replacedValue = GridValueReplaceLogicHelper.Replace(value,
                    inputFields.SelectedReplaceOptionName,
                    inputFields.NewValue?.ToString(), inputFields.OldValue?.ToString());
                }

                editableRowCellValues.Add(new RowCellValue(row, replacedValue, value));
            }

            await SetValue(gridField, editableRowCellValues);
        }, rows, gridField);
        await ViewModelBase.ApplicationServices.DialogProvider.ShowDialog(dialog, null);
    }
    private static async Task ReplaceMultiLanguageText(IList rows, NorrorelGridField gridField)
    {
        var dialog = new ReplaceMultiLanguageTextDialogViewModel(gridField.Token, async inputFields =>
        {
            var editableRowCellValues = new List<RowCellValue>();
            // The current data language is read once per callback, so every row in the run gets
            // its text set for the same language.
            var currentDataLangauageId = MultiLanguageTextExtensions.GetCurrentDataLanguageId();
            foreach (var row in rows)
            {
                if (gridField.IsReadOnlyBindingPath.IsNotNullOrEmpty() && (bool?)row.GetNestedPropValue(gridField.IsReadOnlyBindingPath) == true) continue;

                var value = (MultiLanguageText)row.GetNestedPropValue(gridField.FieldBindingPath);
                // SetText and Replace work on the object returned by Clone, while the original
                // value is kept as the old value in RowCellValue.
                var replacedValue = value?.Clone();
                if (inputFields.SelectedReplaceOptionName == NorrorelReplaceDialogOption.Expression.Name)
                {
                    if (inputFields.ExpressionResults.IsNullOrEmpty()) return;
                    if (!inputFields.ExpressionResults.TryGetValue(row, out string replacementText)) continue;
                    // A null cell gets a fresh MultiLanguageText so the expression text can be
                    // set; only the current data language text changes, and other languages carry
                    // over from the clone.
                    replacedValue ??= new MultiLanguageText();
                    replacedValue.SetText(currentDataLangauageId, replacementText);
                }
                else
                {
                    replacedValue = GridValueReplaceLogicHelper.Replace(replacedValue, inputFields.SelectedReplaceOptionName, (MultiLanguageText)inputFields.NewValue, (MultiLanguageText)inputFields.OldValue);
                }

                editableRowCellValues.Add(new RowCellValue(row, replacedValue, value));
            }

            await SetValue(gridField, editableRowCellValues);
        }, rows, gridField);
        await ViewModelBase.ApplicationServices.DialogProvider.ShowDialog(dialog, null);
    }

    /// <summary>
    /// Both hooks receive the same list, including rows that end up not written because their path
    /// has no setter.
    /// </summary>
    private static async Task SetValue(NorrorelGridField gridField, List<RowCellValue> editableRowCellValues)
    {
        if (gridField.OnGridCellsUserEditing != null)
        {
            // The editing hook is awaited with the full list before any cell is written.
            await gridField.OnGridCellsUserEditing.Invoke(editableRowCellValues);
        }

        foreach (var cellValue in editableRowCellValues)
        {
            // Rows whose binding path has no setter are skipped silently here but stay in the list
            // given to the edited hook.
            if (cellValue.CurrentRow.NestedPropHasSetter(gridField.FieldBindingPath))
            {
                cellValue.CurrentRow.SetNestedPropValue(gridField.FieldBindingPath, cellValue.CellValue);
            }
        }

        if (gridField.OnGridCellsUserEdited != null)
        {
            // The edited hook runs only after every writable row has been set.
            await gridField.OnGridCellsUserEdited.Invoke(editableRowCellValues);
        }
    }
}
