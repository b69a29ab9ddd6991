/*
 * Builds the replace dialog for a formula composition grid's constraint types and carries out the
 * chosen replacement. Each public method collects the distinct types found on the visible rows. It
 * then narrows them to two candidate lists: types whose filter matches every visible row, and
 * types whose filter matches every selected row. Both lists, the selected-row count and a replace
 * callback go to the dialog. Plain constraint types are replaced through
 * ReplaceCompositionTypeHelper.DoReplace, while consolidated types use the private method below.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Frontend.ViewModels.Common.Replace;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Helpers.BatchProcessingPerf.ChangeComposition;

public static class FormulaProcessingReplaceCompositionTypeHelper
{
    /// <summary>
    /// If visibleRows is empty, both candidate lists are empty; if selectedRows is empty, All
    /// returns true, so every collected type is offered for the selected-rows option.
    /// </summary>
    public static async Task ConstraintTypeReplace<TRow>(List<TRow> visibleRows, NorrorelObservableCollection<TRow> selectedRows, Func<TRow, BestmixFormulaMaterialConstraintType, Task> materialConstraintTypeChanged) where TRow : IHasConstraintTypes
    {
        var all = visibleRows.SelectMany(x => x.ConstraintTypes).Distinct().ToList();
        // A type is offered for replace-all only if its FilterCharacters contain the filter value
        // of each visible row, so the new type fits every row it may be written to.
        var replaceAllTypes = all
            .Where(constraintType =>
                visibleRows.All(row => constraintType.FilterCharacters
                    .Contains(row.PossibleConstraintTypesFilterValue)))
            .ToList();
        var replaceSelectedTypes = all
            .Where(constraintType =>
                selectedRows.All(row => constraintType.FilterCharacters
                    .Contains(row.PossibleConstraintTypesFilterValue)))
            .ToList();

        // The callback runs from inside the dialog and closes over these same row collections.
        var dialog = new ReplaceCompositionTypeDialogViewModel<BestmixFormulaMaterialConstraintType>(
            GridFieldKeys.FormulaCompositionGridFieldKey.Type.TranslateToken,
            (x) => ReplaceCompositionTypeHelper.DoReplace(x, visibleRows, selectedRows, materialConstraintTypeChanged),
            replaceAllTypes, replaceSelectedTypes, false, selectedRows.Count, true);

        await ViewModelBase.ApplicationServices.DialogProvider.ShowDialog(dialog);
    }

    public static async Task ConsolidatedConstraintTypeReplace<TRow>(List<TRow> visibleRows, NorrorelObservableCollection<TRow> selectedRows, Func<TRow, BestmixFormulaConsolidatedMaterialConstraintType, Task> consolidatedConstraintTypeChanged) where TRow : IHasConstraintTypes
    {
        // Same flow as ConstraintTypeReplace, but it reads ConsolidatedConstraintTypes and matches
        // against the singular FilterCharacter.
        var all = visibleRows.SelectMany(x => x.ConsolidatedConstraintTypes).Distinct().ToList();
        var replaceAllTypes = all
            .Where(constraintType =>
                visibleRows.All(row => constraintType.FilterCharacter
                    .Contains(row.PossibleConstraintTypesFilterValue)))
            .ToList();
        var replaceSelectedTypes = all
            .Where(constraintType =>
                selectedRows.All(row => constraintType.FilterCharacter
                    .Contains(row.PossibleConstraintTypesFilterValue)))
            .ToList();

        var dialog = new ReplaceCompositionTypeDialogViewModel<BestmixFormulaConsolidatedMaterialConstraintType>(
            GridFieldKeys.FormulaCompositionGridFieldKey.Type.TranslateToken,
            (x) => ReplaceConsolidatedConstraintType(x, visibleRows, selectedRows, consolidatedConstraintTypeChanged),
            replaceAllTypes, replaceSelectedTypes, false, selectedRows.Count, true);

        await ViewModelBase.ApplicationServices.DialogProvider.ShowDialog(dialog);
    }

    /// <summary>
    /// Matches types by Name, not by reference, both to find rows to skip and to find rows holding
    /// the old value.
    /// </summary>
    private static async Task ReplaceConsolidatedConstraintType<TRow, TEnum>(ReplaceInputFields inputFields, IEnumerable<TRow> visibleRows, IEnumerable<TRow> selectedRows, Func<TRow, TEnum, Task> applyConstraintTypeChange) where TRow : IHasTranslatedConsolidatedConstraintType<TEnum> where TEnum : NorrorelEnum
    {
        // The as cast gives null when NewValue is not a TEnum; the Name lookups below would then
        // throw.
        var newConstraintType = inputFields.NewValue as TEnum;

        // Selected rows are all taken, even those already holding the new type; for visible rows,
        // rows whose type name already equals the new one are skipped.
        var rowsToChange = inputFields.NorrorelReplaceRowSelection == NorrorelReplaceRowSelection.SelectedRows
            ? selectedRows
            : visibleRows.Where(r => r.TranslatedConsolidatedConstraintType.Name != newConstraintType.Name);

        // With ReplaceValueWith, only rows whose current type name equals the old value are kept;
        // for example, old A and new B leave rows with C untouched.
        if (inputFields.SelectedReplaceOptionName == NorrorelReplaceDialogOption.ReplaceValueWith.Name)
        {
            var oldConstraintType = inputFields.OldValue as TEnum;
            rowsToChange = rowsToChange.Where(r => r.TranslatedConsolidatedConstraintType.Name == oldConstraintType.Name);
        }

        // Fixes the row set before any row is updated, so the loop's own changes cannot alter
        // which rows the deferred Where clauses select.
        var rowsToChangeList = rowsToChange.ToList();

        foreach (var row in rowsToChangeList)
        {
            // The callback is awaited before the property is set; if it throws, this row keeps its
            // old type and later rows are not processed.
            await applyConstraintTypeChange.Invoke(row, newConstraintType);
            row.TranslatedConsolidatedConstraintType = newConstraintType;
        }
    }
}
