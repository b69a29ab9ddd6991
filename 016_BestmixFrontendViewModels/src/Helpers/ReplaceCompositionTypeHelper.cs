/*
 * Updates the constraint type on rows picked by a replace dialog's input fields. It takes either
 * the selected rows or the visible rows not already of the new type, and narrows them to rows
 * holding the old type when replacing a specific value. It then awaits a callback for each row and
 * sets the row's new type.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Frontend.ViewModels.Helpers;

public static class ReplaceCompositionTypeHelper
{
    public static async Task DoReplace<TRow, TEnum>(ReplaceInputFields inputFields, IEnumerable<TRow> visibleRows,
        IEnumerable<TRow> selectedRows, Func<TRow, TEnum, Task> applyConstraintTypeChange)
        where TRow : IHasTranslatedConstraintType<TEnum>
        where TEnum : NorrorelEnum
    {
        var newConstraintType = inputFields.NewValue as TEnum;

        IEnumerable<TRow> rowsToReplaceConstraintType =
            inputFields.NorrorelReplaceRowSelection == NorrorelReplaceRowSelection.SelectedRows
                ? selectedRows
                : visibleRows.Where(r => r.TranslatedConstraintType.Name != newConstraintType!.Name);

        if (inputFields.SelectedReplaceOptionName == NorrorelReplaceDialogOption.ReplaceValueWith.Name)
        {
            var oldConstraintType = inputFields.OldValue as TEnum;
            rowsToReplaceConstraintType =
                rowsToReplaceConstraintType.Where(r => r.TranslatedConstraintType.Name == oldConstraintType!.Name);
        }

        // The filters read TranslatedConstraintType, which the loop changes, so the row set is
        // fixed before any update.
        var rows = rowsToReplaceConstraintType.ToList();
        foreach (var row in rows)
        {
            await applyConstraintTypeChange(row, newConstraintType!);
            // The callback sees the row while it still holds its old type.
            row.TranslatedConstraintType = newConstraintType;
        }
    }
}
