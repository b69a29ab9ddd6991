/*
 * Ration edit dialog opened from a formula project; it reuses the general formula edit view and
 * hands loading and confirming to a shared project dialog helper. Unless it is opened as a copy,
 * the project's changed prices are applied to the incoming formula straight away. It never asks
 * about pending changes. When a copy is saved and closed, the formula is first added to the
 * project and then gets the project prices.
 */
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects;

/// <summary>
/// The view is resolved from the generic FormulaEditViewModel, so this dialog shares the formula
/// edit layout.
/// </summary>
[UseViewFromAttribute(typeof(FormulaEditViewModel<>))]
public class FormulaProjectRationEditDialogViewModel : RationEditViewModel
{
    private readonly FormulaProjectEditDialogViewModelHelper<Ration> _formulaProjectEditDialogHelper;

    private FormulaProject _formulaProject;

    /// <summary>
    /// For a Copy opening, prices are left alone here and applied to Entity in SaveAndClose, after
    /// it has been added to the project.
    /// </summary>
    public FormulaProjectRationEditDialogViewModel(Formula initialFormula, FormulaOpenedFrom formulaOpenedFrom, FormulaProject formulaProject)
        : base(formulaOpenedFrom)
    {
        if (formulaOpenedFrom != FormulaOpenedFrom.Copy)
        {
            new FormulaProjectFormulaEditDialogViewModelHelper().SetChangedPrices(initialFormula, formulaProject);
        }

        _formulaProject = formulaProject;
        _formulaProjectEditDialogHelper = new FormulaProjectEditDialogViewModelHelper<Ration>(this, initialFormula);
        // The same window setting key is used by the recipe dialog, with defaults of 800 and 600.
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Project_Edit_IncludedRecipe, 800, 600);
    }

    /// <summary>
    /// Same as the first constructor, except that onAfterEquationExecuted is passed on to the base
    /// class.
    /// </summary>
    public FormulaProjectRationEditDialogViewModel(
        Formula initialFormula,
        FormulaOpenedFrom formulaOpenedFrom,
        FormulaProject formulaProject,
        Func<Task> onAfterEquationExecuted = null)
        : base(formulaOpenedFrom, onAfterEquationExecuted)
    {
        if (formulaOpenedFrom != FormulaOpenedFrom.Copy)
        {
            new FormulaProjectFormulaEditDialogViewModelHelper().SetChangedPrices(initialFormula, formulaProject);
        }

        _formulaProject = formulaProject;
        _formulaProjectEditDialogHelper = new FormulaProjectEditDialogViewModelHelper<Ration>(this, initialFormula);
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Project_Edit_IncludedRecipe, 800, 600);
    }

    public override async Task OnViewLoaded()
    {
        await _formulaProjectEditDialogHelper.OnViewLoaded();
    }

    public override Task<bool> HandlePendingChanges(Func<Task> confirmAction = null, Func<Task> denyAction = null)
    {
        // Always true, so no confirm prompt appears and confirmAction and denyAction are never
        // invoked.
        return Task.FromResult(true);
    }

    public override async Task<bool> Save()
    {
        // The helper's Confirm decides the outcome that is returned.
        return await _formulaProjectEditDialogHelper.Confirm();
    }

    public override async Task SaveAndClose()
    {
        // The closing scope covers the whole sequence and ends when the using block exits,
        // including on an exception.
        using (ClosingTracker.BeginClosing())
        {
            if (FormulaOpenedFrom == FormulaOpenedFrom.Copy)
            {
                // This call is awaited, so the formula is added to the project before the
                // prices are copied and the dialog closes.
                await this.ExecuteFunction(ApiFunction.ProjectAddFormulas, _formulaProject, new Norrorel.Framework.Core.FunctionArgument().WithIntList(new List<int> { Entity.Id }));
                new FormulaProjectFormulaEditDialogViewModelHelper().SetChangedPrices(Entity, _formulaProject);
            }

            // Runs for every opening mode, after any Copy-specific steps.
            await base.SaveAndClose();
        }
    }
}
