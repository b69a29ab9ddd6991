/*
 * Marks selection entries as selected when their code matches a value pasted as tab-separated
 * text, such as cells copied from a spreadsheet. The text is turned into a matrix. With several
 * columns, the header row must contain the translated code field label; otherwise a message box is
 * shown and nothing is selected. Matching ignores case, and entries whose selection is blocked are
 * skipped. The ids of all matched entries are returned.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.ViewModels.Base;
using System.Reflection;

namespace Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;

internal static class PasteHelper
{
    #region SelectFromPastedClipboard

    /// <summary>
    /// Select from pasted clipboard
    /// </summary>
    /// <typeparam name="T">The type of the domain object</typeparam>
    /// <param name="pastedTxt">The pasted text</param>
    /// <param name="selectionValues">The existing selection values</param>
    /// <param name="dialogProvider">The dialog provider</param>
    /// <param name="ownerViewModel">The owner view model</param>
    /// <param name="norrorelDomainType">The domain object type norrorel</param>
    /// <returns>A collection of identifiers that matched the pasted text values</returns>
    public static List<int> SelectFromPastedClipboard<T>(string pastedTxt, IEnumerable<SelectionValue<T>> selectionValues, IDialogProvider dialogProvider, ViewModelBase ownerViewModel, NorrorelDomainType norrorelDomainType) where T : class, IHasDisplayValue
    {
        if (string.IsNullOrEmpty(pastedTxt))
        {
            return [];
        }

        string[,] excelMatrix = pastedTxt.ConvertToMatrix('\t');
        string? columnHeader = NorrorelTranslateToken.Field_Code.TokenTranslatedValue;
        int columnIndex = 0;

        // With a single column there is no header lookup, so that column is read from the first
        // row on.
        if (excelMatrix.GetLength(1) > 1)
        {
            int? columnIndexFromHops = null;

            for (int i = 0; i < excelMatrix.GetLength(1); i++)
            {
                // If the label appears in several columns, the last one wins: for headers
                // "Name\tCode\tCode", column 2 is used.
                if (excelMatrix[0, i]?.ToLowerInvariant().TrimEnd() == columnHeader.ToLowerInvariant())
                {
                    columnIndexFromHops = i;
                }
            }

            if (columnIndexFromHops == null)
            {
                dialogProvider.ShowMessageBox(ownerViewModel, NorrorelTranslateToken.MsgBox_CannotPasteColumnHeaderNotFound.WithParams(columnHeader), NorrorelTranslateToken.UILabel_EntitySelection.WithParamsToLower(norrorelDomainType.TranslateTokenPlural), MsgBoxButton.OK, MsgBoxImage.Information);
                return [];
            }

            columnIndex = columnIndexFromHops.Value;
        }

        // The set holds each pasted code once, after lowercasing and trimming trailing whitespace,
        // so duplicates collapse. In the multi-column case it also holds the header cell.
        HashSet<string?> valuesFromClipboard = [];
        for (int i = 0; i < excelMatrix.GetLength(0); i++)
        {
            valuesFromClipboard.Add(excelMatrix[i, columnIndex]?.ToLowerInvariant()?.TrimEnd());
        }

        Func<T, string?> getCodeValue;

        // Types implementing IHasCode are read directly. Other types fall back to a Code property
        // found by reflection, or to an empty string if there is none.
        if (typeof(T).Is<IHasCode>())
        {
            getCodeValue = o => ((IHasCode)o).Code;
        }
        else
        {
            PropertyInfo? prop = typeof(T).GetProperty(nameof(IHasCode.Code));
            getCodeValue = prop != null ? o => prop.GetValue(o) as string : _ => string.Empty;
        }

        List<int> result = [];

        foreach (SelectionValue<T> value in selectionValues)
        {
            if (value.IsSelectionNotBlocked)
            {
                if (valuesFromClipboard.Contains(getCodeValue(value.Value)?.ToLowerInvariant()))
                {
                    // Matching only ever sets IsSelected to true, so entries already selected but
                    // not pasted stay selected.
                    value.IsSelected = true;
                    result.Add(value.Id);
                }
            }
        }

        return result;
    }

    #endregion
}
