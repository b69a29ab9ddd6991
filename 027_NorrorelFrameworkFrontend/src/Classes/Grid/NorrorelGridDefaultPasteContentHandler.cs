using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using System.Collections;
using System.Diagnostics.CodeAnalysis;

namespace Norrorel.Framework.Frontend.Classes.Grid
{
    /// <param name="keyColumnHeaders">the keycolumn headers which are used to find the associated pasted row</param>
    /// <param name="pasteableColumnHeaders">the optional columnheaders that are allowed to be filled with content. Is the intersection of headers provided and grid fields . When null (or missing) all modifieable grid columns will be used</param>
    public class NorrorelGridDefaultPasteContentHandler(IDialogProvider dialogProvider, IEnumerable<NorrorelTranslateToken> keyColumnHeaders, IEnumerable<NorrorelTranslateToken>? pasteableColumnHeaders = null) : INorrorelGridPasteContentHandler
    {
        private readonly IDialogProvider _dialogProvider = dialogProvider;
        private readonly HashSet<string> _keyColumnHeaderNames = keyColumnHeaders?.Select(x => x.Name).ToHashSet() ?? [];
        private HashSet<string>? _pasteableColumnHeaderNames = pasteableColumnHeaders is null ? null : pasteableColumnHeaders.Select(x => x.Name).ToHashSet();

        public async Task HandlePasteContent(INorrorelGridContext ctx, string pasteContent, IList visibleRows, IEnumerable<string> visibleGridColumns)
        {
            // The first matrix row holds the headers, so an upper bound of 0 means headers only
            // and nothing to paste.
            var xcells = pasteContent.ConvertToMatrix();
            if(xcells == null || xcells.GetUpperBound(0) == 0)
                return;
            if(visibleRows is null || visibleRows.Count == 0)
                return;

            var visibleGridColumnHeaders = visibleGridColumns.Select(x => x.Trim()).ToHashSet(StringComparer.OrdinalIgnoreCase);

            Dictionary<string, NorrorelGridField> fieldsByHeaderValue = [];
            // Header texts are trimmed before comparison; a duplicate header stops the paste only
            // when the duplicate field is editable.
            foreach(var defField in ctx.GridFields)
                if (!fieldsByHeaderValue.TryAdd(defField.ActualHeaderDisplayValue.Trim(), defField))
                    if (defField.IsEditable)// if it is non-editable we may be lucky and it is not used
                    {
                        _dialogProvider.ShowMessageBox(null, NorrorelTranslateToken.MsgBox_CannotPasteDuplicateColumnHeader.WithParams(defField.ActualHeaderDisplayValue.Trim()), NorrorelTranslateToken.MsgBox_CannotPasteContent, MsgBoxButton.Ok, MsgBoxImage.Warning);
                        return;
                    }

            //set index
            string[] firstRowOfCells = xcells.GetRow(0); // grabs the row with columnheaders
            var headerNameDict = new CaseInsensitiveDictionary<int>(); // header name => index
            for(int i = 0; i < firstRowOfCells.Length; ++i)
            {
                string headerToken = firstRowOfCells[i].Trim();
                // For a repeated pasted header the first column index is kept.
                if (!headerNameDict.TryAdd(headerToken, i))
                    if (fieldsByHeaderValue.GetValueForKey(headerToken)?.IsEditable ?? false) // if it is non-editable we may be lucky and it is not used
                    {
                        _dialogProvider.ShowMessageBox(null, NorrorelTranslateToken.MsgBox_CannotPasteDuplicateColumnHeader.WithParams(headerToken), NorrorelTranslateToken.MsgBox_CannotPasteContent, MsgBoxButton.Ok, MsgBoxImage.Warning);
                        return;
                    }
            }

            // keyColumns must be both contained in the visible fields in the window and in the key column headers
            var actualKeyColumns = fieldsByHeaderValue.Values.Where(x => visibleGridColumnHeaders.Contains(x.ActualHeaderDisplayValue) && _keyColumnHeaderNames.Contains(x.HeaderTokenName)).ToHashSet();
            // Key fields must be visible and named in the key headers; without any, rows cannot be
            // matched, which is treated as a setup error and thrown rather than shown.
            if (!actualKeyColumns.Any())
                throw new ArgumentException("No identifying key columns in GridFields to match pasting content");

            // Filled once on first paste and kept for later pastes on this handler, even if the
            // grid's editable fields change.
            _pasteableColumnHeaderNames ??= ctx.GridFields.Where(x => x.IsEditable).Select(x => x.HeaderTokenName).ToHashSet();
            // is there any pasted headertokennames which isn't found in griddef
            foreach(var kcHeaderNames in headerNameDict.Keys)
                if (fieldsByHeaderValue.GetValueForKey(kcHeaderNames.Trim()) == null)
                {
                    // Every pasted header must map to a grid field; this also guarantees the
                    // non-null lookup further down.
                    _dialogProvider.ShowMessageBox(null, NorrorelTranslateToken.MsgBox_CannotPasteColumnHeaderNotFound.WithParams(kcHeaderNames), NorrorelTranslateToken.MsgBox_CannotPasteContent, MsgBoxButton.Ok, MsgBoxImage.Warning);
                    return;
                }
            foreach(var kc in actualKeyColumns)
                if (!headerNameDict.ContainsKey(kc.ActualHeaderDisplayValue.Trim()))
                {
                    _dialogProvider.ShowMessageBox(null, NorrorelTranslateToken.MsgBox_CannotPasteColumnHeaderNotFound.WithParams(kc.ActualHeaderDisplayValue.Trim()), NorrorelTranslateToken.MsgBox_CannotPasteContent, MsgBoxButton.Ok, MsgBoxImage.Warning);
                    return;
                }

            //grabbing grid data
            CaseInsensitiveDictionary<object> dictOriginalRowKeyColumns = [];
            foreach(var row in visibleRows)
            {
                // Row key is the key values joined with '|', e.g. "A12|7"; a null key value counts
                // as empty here. When two rows share a key the first one wins.
                var keyColumnRowValueToCompare = string.Join('|', actualKeyColumns.Select(kc => row.GetNestedPropValue(kc.FieldBindingPath)?.ToString() ?? string.Empty));
                dictOriginalRowKeyColumns.TryAdd(keyColumnRowValueToCompare, row);
            }

            Dictionary<NorrorelGridField, List<RowCellValue>> valuesByGridFields = [];
            // Starts at 0, so the header row is matched too; it only takes effect if some grid
            // row's key values equal the header texts.
            for(int i = 0; i <= xcells.GetUpperBound(0); ++i)
            {
                var pastedContentRow = xcells.GetRow(i);
                //compare
                var keyColumnRowValueToCompare = string.Join('|', actualKeyColumns.Select(kc => pastedContentRow[headerNameDict[kc.ActualHeaderDisplayValue.Trim()]]));
                if (dictOriginalRowKeyColumns.GetValueForKey(keyColumnRowValueToCompare) is var origRow && origRow != null)
                    for(int j = 0; j < pastedContentRow.Length; ++j)
                    {
                        var fieldDef = fieldsByHeaderValue.GetValueForKey(firstRowOfCells[j].Trim());
                        // Key columns are never written, and neither are columns outside the
                        // pasteable set.
                        if (!_keyColumnHeaderNames.Contains(fieldDef!.HeaderTokenName)) // don't edit keycolumnvalues in pasting
                            if (_pasteableColumnHeaderNames.Contains(fieldDef.HeaderTokenName)) // and not any not pasteable column on either write or view
                                valuesByGridFields.GetOrAddValueForKey(fieldDef, () => []).Add(new(origRow, pastedContentRow[j]));
                    }
            }

            foreach (var (gridField, rowCellValues) in valuesByGridFields)
            {
                // The editing callback sees the raw pasted strings before any conversion or write.
                if (gridField.OnGridCellsUserEditing is not null)
                    await gridField.OnGridCellsUserEditing(rowCellValues);

                List<RowCellValue> actuallyModifedRows = [];
                foreach(var change in rowCellValues)
                {
                    var orgValue = change.CurrentRow.GetNestedPropValue(gridField.FieldBindingPath);
                    // convert the pasted string value to appropriate datatype
                    var newValue = gridField.IsNumericFieldType ? change.CellValue.ToNullableDouble() as object
                        : gridField.FieldType == NorrorelGridFieldType.Checkbox ? change.CellValue.ToNullableBool() : gridField.FieldType == NorrorelGridFieldType.Date ? change.CellValue.ToNullableDateTime() : change.CellValue;
                    
                    //skip same value
                    if (Equals(orgValue, newValue))
                    {
                        // Unchanged values are left out of the edited callback as well as the
                        // write.
                        continue;
                    }
                    
                    IfDebug.WriteLine((string?)$"PasteContent.SetValue({gridField.FieldBindingPath}:{newValue})");
                    change.CurrentRow.SetNestedPropValue(gridField.FieldBindingPath, newValue!);
                    actuallyModifedRows.Add(new RowCellValue(change.CurrentRow, newValue));
                }

                if (gridField.OnGridCellsUserEdited is not null)
                    await gridField.OnGridCellsUserEdited(actuallyModifedRows);
            }
        }
    }
}
