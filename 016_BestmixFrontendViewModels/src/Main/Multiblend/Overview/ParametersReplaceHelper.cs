/*
 * Applies one bulk replace edit to a single parameter column across the selected grid rows.
 * ReplaceParameterValues picks a dialog by the column's data type name. Each private method builds
 * a replace dialog view model and gives it a callback. The callback works out a new value for each
 * row from that row's current VisualValue, keeps only the rows whose value would change, and hands
 * them in one batch to the SetParameterValues delegate supplied to the constructor. The helper
 * writes nothing back to the rows itself, and every element of rows must be a
 * FormulaProjectParametersRow or the cast in the callbacks throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Projects;
using Bestmix.Frontend.ViewModels.Common.Replace;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Overview;

public class ParametersReplaceHelper
{
    /// <summary>
    /// Batch sink for changed values; each tuple holds the row's formula id, the new value, the
    /// ParameterValue being replaced and the grid row. The callbacks below call it only with a
    /// non-empty list.
    /// </summary>
    private Func<List<(NorrorelTypedId id, object? value, ParameterValue parameterValue, FormulaProjectParametersRow viewRow)>, Task> SetParameterValues { get; set; }

    public ParametersReplaceHelper(Func<List<(NorrorelTypedId id, object? value, ParameterValue parameterValue, FormulaProjectParametersRow viewRow)>, Task> setParameterValues)
    {
        this.SetParameterValues = setParameterValues;
    }

    /// <summary>
    /// A null or empty rows list returns at once, so no dialog opens. Numeric and Price share the
    /// numerical dialog, and only the four field-list types receive listValues. Only Text and
    /// MultiLanguageText receive gridField, and any other type name throws NorrorelException.
    /// </summary>
    public async Task ReplaceParameterValues(IList rows,
                                             NorrorelGridField gridField,
                                             NorrorelDataType DataType,
                                             NorrorelTranslateToken displayToken,
                                             ParameterListValueCollection? listValues,
                                             string parameterIndex)
    {
        if (rows != null && rows.Count > 0)
        {
            switch (DataType.Name)
            {
                case "Numeric":
                    await ReplaceNumerical(rows, displayToken, parameterIndex);
                    break;
                case "Price":
                    await ReplaceNumerical(rows, displayToken, parameterIndex);
                    break;
                case "Bool":
                    await ReplaceBool(rows, displayToken, parameterIndex);
                    break;
                case "Date":
                    await ReplaceDate(rows, displayToken, parameterIndex);
                    break;
                case "NumericFieldList":
                    await ReplaceFieldList(rows, displayToken, parameterIndex, listValues);
                    break;
                case "PriceFieldList":
                    await ReplaceFieldList(rows, displayToken, parameterIndex, listValues);
                    break;
                case "TextFieldList":
                    await ReplaceFieldList(rows, displayToken, parameterIndex, listValues);
                    break;
                case "MultiLanguageTextFieldList":
                    await ReplaceFieldList(rows, displayToken, parameterIndex, listValues);
                    break;
                case "Text":
                    await ReplaceText(rows, gridField, displayToken, parameterIndex);
                    break;
                case "MultiLanguageText":
                    await ReplaceMultiLanguageText(rows, gridField, displayToken, parameterIndex);
                    break;
                default:
                    throw new NorrorelException(NorrorelExceptionCode.Enums, "NorrorelDataType does not exist");
            }
        }
    }

    private async Task ReplaceNumerical(IList rows, NorrorelTranslateToken displayToken, string index)
    {
        // The callback reads rows when it runs, not when the dialog is built, so the IList
        // contents at that moment decide which rows are processed.
        var viewModel = new ReplaceNumericalDialogViewModel(displayToken, Norrorel.Framework.Frontend.Enums.Dialog.ReplaceInputType.CheckBoxAndTextBox, async inputFields =>
        {
            var _rows = rows.Cast<FormulaProjectParametersRow>().Select(x => x).ToList();
            var list = new List<(NorrorelTypedId id, object? value, ParameterValue parameterValue, FormulaProjectParametersRow viewRow)>();
            foreach (var row in _rows)
            {
                // The index string selects this column's ParameterValue from the row; its
                // VisualValue is the current cell content used as the replace source.
                var value = row.ParameterValues[index];
                var id = row.FormulaTypedId;
                var newValue = Norrorel.Framework.Helpers.GridValueReplaceLogicHelper.Replace(value.VisualValue, inputFields.SelectedReplaceOptionName, inputFields.NumericDoubleInput, inputFields.NumericDoubleOldValue);
                // Rows whose computed value matches the current one are dropped, so replacing 5
                // with 5 yields an empty list and no update call.
                if (newValue != value.VisualValue)
                {
                    list.Add((id, newValue, value, row));
                }
            }

            // Skipping the empty case means SetParameterValues is never invoked when nothing
            // changed.
            if (list.Any())
            {
                await SetParameterValues(list);
            }
        });
        // The work happens in the callback above; this only shows the dialog and awaits it.
        await ViewModelBase.ApplicationServices.DialogProvider.ShowDialog(viewModel);
    }

    private async Task ReplaceBool(IList rows, NorrorelTranslateToken displayToken, string index)
    {
        var viewModel = new ReplaceBoolDialogViewModel(displayToken, async inputFields =>
        {
            var _rows = rows.Cast<FormulaProjectParametersRow>().Select(x => x).ToList();
            var list = new List<(NorrorelTypedId id, object? value, ParameterValue parameterValue, FormulaProjectParametersRow viewRow)>();
            foreach (var row in _rows)
            {
                var value = row.ParameterValues[index];
                var id = row.FormulaTypedId;
                // Every row gets the same boolean from the dialog, so there is no per-row replace
                // logic here.
                var newValue = inputFields.NewValue;
                // VisualValue is converted with ToBool for the comparison, so choosing true leaves
                // out rows that are already true.
                if (newValue != value.VisualValue.ToBool())
                {
                    list.Add((id, newValue, value, row));
                }
            }

            if (list.Any())
            {
                await SetParameterValues(list);
            }
        });
        await ViewModelBase.ApplicationServices.DialogProvider.ShowDialog(viewModel);
    }

    private async Task ReplaceFieldList(IList rows, NorrorelTranslateToken displayToken, string index, ParameterListValueCollection? listValues)
    {
        var viewModel = new ReplaceFieldListDialogViewModel(displayToken, async inputFields =>
        {
            var _rows = rows.Cast<FormulaProjectParametersRow>().Select(x => x).ToList();
            var list = new List<(NorrorelTypedId id, object? value, ParameterValue parameterValue, FormulaProjectParametersRow viewRow)>();
            foreach (var row in _rows)
            {
                var value = row.ParameterValues[index];
                var id = row.FormulaTypedId;
                // Casting to object selects the object-typed Replace overload, so the dialog's old
                // and new list entries are matched against the raw visual value.
                var newValue = Norrorel.Framework.Helpers.GridValueReplaceLogicHelper.Replace((object)value.VisualValue, inputFields.SelectedReplaceOptionName, inputFields.NewValue, inputFields.OldValue);
                if (newValue != (object)value.VisualValue)
                {
                    list.Add((id, newValue, value, row));
                }
            }

            if (list.Any())
            {
                await SetParameterValues(list);
            }
        }, listValues, Norrorel.Framework.Enums.LookupType.None, null, false, false, 0, true);
        await ViewModelBase.ApplicationServices.DialogProvider.ShowDialog(viewModel);
    }

    private async Task ReplaceDate(IList rows, NorrorelTranslateToken displayToken, string index)
    {
        var viewModel = new ReplaceDateDialogViewModel(displayToken, async inputFields =>
        {
            var _rows = rows.Cast<FormulaProjectParametersRow>().Select(x => x).ToList();
            var list = new List<(NorrorelTypedId id, object? value, ParameterValue parameterValue, FormulaProjectParametersRow viewRow)>();
            foreach (var row in _rows)
            {
                var value = row.ParameterValues[index];
                var id = row.FormulaTypedId;
                // Dates travel as nullable DateTime, so empty cells take part; in the comparison
                // below a null cell that gets a date counts as changed, and two equal dates do
                // not.
                var newValue = Norrorel.Framework.Helpers.GridValueReplaceLogicHelper.Replace((DateTime?)value.VisualValue, inputFields.SelectedReplaceOptionName, (DateTime?)inputFields.NewValue, (DateTime?)inputFields.OldValue);
                if (newValue != (DateTime?)value.VisualValue)
                {
                    list.Add((id, newValue, value, row));
                }
            }

            if (list.Any())
            {
                await SetParameterValues(list);
            }
        }, false);
        await ViewModelBase.ApplicationServices.DialogProvider.ShowDialog(viewModel);
    }

    private async Task ReplaceText(IList rows, NorrorelGridField gridField, NorrorelTranslateToken displayToken, string index)
    {
        var viewModel = new ReplaceTextDialogViewModel(displayToken, async inputFields =>
        {
            var _rows = rows.Cast<FormulaProjectParametersRow>().Select(x => x).ToList();
            var list = new List<(NorrorelTypedId id, object? value, ParameterValue parameterValue, FormulaProjectParametersRow viewRow)>();
            foreach (var row in _rows)
            {
                var value = row.ParameterValues[index];
                var id = row.FormulaTypedId;
                // A null VisualValue stays null instead of becoming an empty string, so null and
                // "" are treated as different values in the comparison below.
                var currentValue = value.VisualValue == null ? null : value.VisualValue.ToString();
                string? newValue;
                // With the Expression option, values are not computed here; they are looked up per
                // row in the dialog's ExpressionResults keyed by the row object.
                if (inputFields.SelectedReplaceOptionName == NorrorelReplaceDialogOption.Expression.Name)
                {
                    if (inputFields.ExpressionResults.IsNullOrEmpty())
                    {
                        // This leaves the whole callback, not just the loop, so no row is updated
                        // and SetParameterValues is not called.
                        return;
                    }

                    if (!inputFields.ExpressionResults.TryGetValue(row, out var expressionValue))
                    {
                        // A row with no expression result is skipped and keeps its current text.
                        continue;
                    }

                    newValue = expressionValue;
                }
                else
                {
                    // Dialog inputs are turned into strings with null kept as null, matching how
                    // currentValue is built.
                    var oldValue = inputFields.OldValue == null ? null : inputFields.OldValue.ToString();
                    var newValueString = inputFields.NewValue == null ? null : inputFields.NewValue.ToString();
                    newValue = Norrorel.Framework.Helpers.GridValueReplaceLogicHelper.Replace(currentValue, inputFields.SelectedReplaceOptionName, newValueString, oldValue);
                }

                // String inequality compares content, so replacing "abc" with "abc" does not reach
                // the batch.
                if (newValue != currentValue)
                {
                    list.Add((id, newValue, value, row));
                }
            }

            if (list.Any())
            {
                await SetParameterValues(list);
            }
        }, rows, gridField);
        await ViewModelBase.ApplicationServices.DialogProvider.ShowDialog(viewModel);
    }

    private async Task ReplaceMultiLanguageText(IList rows, NorrorelGridField gridField, NorrorelTranslateToken displayToken, string index)
    {
        var viewModel = new ReplaceMultiLanguageTextDialogViewModel(displayToken, async inputFields =>
        {
            var _rows = rows.Cast<FormulaProjectParametersRow>().Select(x => x).ToList();
            var list = new List<(NorrorelTypedId id, object? value, ParameterValue parameterValue, FormulaProjectParametersRow viewRow)>();
            foreach (var row in _rows)
            {
                var value = row.ParameterValues[index];
                var id = row.FormulaTypedId;
                // The cast requires VisualValue to be a MultiLanguageText or null; a null stays
                // null and is handled by the clone fallback in the expression branch.
                var currentValue = (MultiLanguageText)value.VisualValue;
                MultiLanguageText newValue;
                if (inputFields.SelectedReplaceOptionName == NorrorelReplaceDialogOption.Expression.Name)
                {
                    if (inputFields.ExpressionResults.IsNullOrEmpty())
                    {
                        // As in the plain text case, an empty result set aborts the whole replace
                        // rather than skipping a row.
                        return;
                    }

                    if (!inputFields.ExpressionResults.TryGetValue(row, out var expressionValue))
                    {
                        continue;
                    }

                    // Only the text for the current data language is written. This is done on a
                    // clone of the row's VisualValue, so the row stays untouched and the check
                    // below sees the change.
                    currentValue = currentValue?.Clone() ?? new MultiLanguageText();
                    // Other languages copied by the clone keep their text. For a row with two
                    // languages, only the current data language's entry takes the expression
                    // result.
                    currentValue.SetText(MultiLanguageTextExtensions.GetCurrentDataLanguageId(), expressionValue);
                    newValue = currentValue;
                }
                else
                {
                    // The non-expression path passes the row's original object to Replace, with
                    // the dialog inputs cast to MultiLanguageText.
                    newValue = Norrorel.Framework.Helpers.GridValueReplaceLogicHelper.Replace((MultiLanguageText)value.VisualValue, inputFields.SelectedReplaceOptionName, (MultiLanguageText?)inputFields.NewValue, (MultiLanguageText?)inputFields.OldValue);
                }

                // The comparison is against the row's uncloned VisualValue, and the row's
                // ParameterValue is not modified here; any write is left to SetParameterValues.
                if (newValue != (MultiLanguageText)value.VisualValue)
                {
                    list.Add((id, newValue, value, row));
                }
            }

            // As in the other callbacks, only a non-empty batch is passed on, in one call covering
            // every changed row.
            if (list.Any())
            {
                await SetParameterValues(list);
            }
        }, rows, gridField);
        // The dialog also receives rows and gridField here, matching the text variant.
        await ViewModelBase.ApplicationServices.DialogProvider.ShowDialog(viewModel);
    }
}
