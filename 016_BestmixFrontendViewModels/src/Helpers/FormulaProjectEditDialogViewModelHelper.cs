/*
 * Runs an edit-in-project dialog for a formula: on load it has the server clone the initial
 * formula, turns the returned JSON into a TFormula and opens that in the edit view model. Confirm
 * checks validation, then sends the edited entity's JSON back alongside the initial formula. A
 * flag blocks a second confirm while an apply call is still awaiting.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas;

namespace Bestmix.Frontend.ViewModels.Helpers;

public class FormulaProjectEditDialogViewModelHelper<TFormula> where TFormula: Formula, new()
{
    private readonly Formula _initialFormula;
    /// <summary>
    /// True only while the apply call awaits, so an overlapping Confirm returns false without
    /// sending twice.
    /// </summary>
    private bool _alreadyConfirmed;

    public FormulaProjectEditDialogViewModelHelper(FormulaEditViewModel<TFormula> vmb, Formula initialFormula)
    {
        EditViewModel = vmb;
        _initialFormula = initialFormula;
    }

    private FormulaEditViewModel<TFormula> EditViewModel { get; }

    public async Task OnViewLoaded()
    {
        var result = await EditViewModel.ExecuteFunction(ApiFunction.FormulaCloneForEditInProject, _initialFormula);
        var clonedFormula = result.Result.Json.FromJson<TFormula>();
        await EditViewModel.OpenEntity(clonedFormula);
    }

    public async Task<bool> Confirm()
    {
        // This check runs before the flag is touched, so a failed validation leaves the flag
        // clear.
        if (EditViewModel.HasValidationErrors)
        {
            EditViewModel.DialogProvider.ShowMessageBox(
                EditViewModel,
                Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken.MsgBox_SaveFailedNoValidState,
                Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken.MsgBox_SaveFailedTitle,
                Norrorel.Framework.Frontend.Enums.MsgBoxButton.Ok,
                Norrorel.Framework.Frontend.Enums.MsgBoxImage.Warning);
            return false;
        }

        if (_alreadyConfirmed)
            return false;

        _alreadyConfirmed = true;
        try
        {
            // send edited data back to server
            var editedJson = EditViewModel.Entity.ToJsonWithoutRelatedData();
            await EditViewModel.ExecuteFunction(ApiFunction.ApplyEditedFormula, _initialFormula, new() { Json = editedJson });
        }
        finally
        {
            // Reset only after the apply call completes or fails, so a later confirm can run again.
            _alreadyConfirmed = false;
        }
        // Reached only when the apply call completes; an exception from it propagates after the
        // finally clears the flag.
        return true;
    }
}
