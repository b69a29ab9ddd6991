/*
 * Opens a find-and-replace dialog for one column of a product parameter grid and passes the
 * changed cells to a callback given by the owner. When the user confirms, the dialog calls the
 * replace lambda with the user's input. The lambda computes a new text for every row, keeps only
 * the rows whose value changed, and hands them to the callback with a field name taken from the
 * column's token. Nothing here writes to the rows; that is left to the callback.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Products.ParameterValues
{
    public class ReplaceParametersHelper
    {
        /// <summary>
        /// Set once in the constructor. It receives the changed cells and either "Field_Value",
        /// "Field_Target" or an empty string.
        /// </summary>
        private Func<List<RowCellValue>, string, Task> SetParameterValues { get; set; }

        public ReplaceParametersHelper(
            Func<List<RowCellValue>, string, Task> setParameterValues)
        {
            SetParameterValues = setParameterValues;
        }

        public async Task ReplaceFieldListParameterValues(
          List<BatchProcessingProductParameterRow> rows,
          NorrorelTranslateToken displayToken,
          ParameterListValueCollection listValues)
        {
            var dialog = new ReplaceFieldListDialogViewModel(
                columnDisplayToken: displayToken,
                replaceMethod: async inputFields =>
                {
                    var newRowValues = new List<RowCellValue>();

                    foreach (var row in rows)
                    {
                        var newValue = GridValueReplaceLogicHelper.Replace(
                            originalValue: row.VisualValue,
                            selectedReplaceOptionName: inputFields.SelectedReplaceOptionName,
                            newValue: inputFields.NewValue,
                            oldValue: inputFields.OldValue);

                        // This compares instances, not text. A row counts as unchanged only when
                        // Replace hands back the very same string object it was given.
                        if (!ReferenceEquals(newValue, row.VisualValue))
                        {
                            newRowValues.Add(new RowCellValue(row, newValue));
                        }
                    }

                    // Any column token other than the two checked below leaves the field name
                    // empty.
                    var field = string.Empty;
                    if (displayToken == NorrorelTranslateToken.Field_Value)
                    {
                        field = "Field_Value";
                    }
                    if (displayToken == BestmixToken.Field_Target)
                    {
                        field = "Field_Target";
                    }

                    // When no row changed, the callback is not called at all.
                    if (newRowValues.Any())
                    {
                        await SetParameterValues.Invoke(newRowValues, field);
                    }
                }
                , listValues: listValues, lookupType: Norrorel.Framework.Enums.LookupType.DomainObject);

            // Replacement only happens if the dialog calls replaceMethod. This awaits the dialog's
            // task, not the replacement itself.
            await ViewModelBase.ApplicationServices.DialogProvider.ShowDialog(wrappableViewModel: dialog);
        }
    }
}
