/*
 * Recipe counterpart of the project ration dialog: same formula edit view, same helper delegation,
 * with prices applied at construction unless it is opened as a copy. SaveAndClose on a copy first
 * adds the formula to the project and applies the prices before the base close runs.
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

[UseViewFromAttribute(typeof(FormulaEditViewModel<>))]
public class FormulaProjectRecipeEditDialogViewModel : RecipeEditViewModel
{
    /// <summary>
    /// Created in the constructor around this view model and the initial formula; it drives
    /// OnViewLoaded and Save.
    /// </summary>
    private readonly FormulaProjectEditDialogViewModelHelper<Recipe> _formulaProjectEditDialogHelper;
    private FormulaProject _formulaProject;

    public FormulaProjectRecipeEditDialogViewModel(Formula initialFormula, FormulaOpenedFrom formulaOpenedFrom, FormulaProject formulaProject)
    : base(formulaOpenedFrom)
    {
        // Copies get their prices only in SaveAndClose, once they have been added to the project.
        if (formulaOpenedFrom != FormulaOpenedFrom.Copy)
        {
            new FormulaProjectFormulaEditDialogViewModelHelper().SetChangedPrices(initialFormula, formulaProject);
        }

        _formulaProject = formulaProject;
        _formulaProjectEditDialogHelper = new FormulaProjectEditDialogViewModelHelper<Recipe>(this, initialFormula);
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Project_Edit_IncludedRecipe, 800, 600);
    }

    public override async Task OnViewLoaded()
    {
        await _formulaProjectEditDialogHelper.OnViewLoaded();
    }

    public override Task<bool> HandlePendingChanges(Func<Task> confirmAction = null, Func<Task> denyAction = null)
    {
        // No pending-changes prompt; returning true lets the dialog continue straight away.
        return Task.FromResult(true);
    }

    public override async Task<bool> Save()
    {
        return await _formulaProjectEditDialogHelper.Confirm();
    }

    public override async Task SaveAndClose()
    {
        // The using block ends the closing scope even if adding the formula or the base close
        // throws.
        using (ClosingTracker.BeginClosing())
        {
            if (FormulaOpenedFrom == FormulaOpenedFrom.Copy)
            {
                // The add-to-project call completes before the project prices are applied.
                await this.ExecuteFunction(ApiFunction.ProjectAddFormulas, _formulaProject, new Norrorel.Framework.Core.FunctionArgument().WithIntList(new List<int> { Entity.Id }));
                new FormulaProjectFormulaEditDialogViewModelHelper().SetChangedPrices(Entity, _formulaProject);
            }

            // Runs for all opening modes once the Copy steps, if any, have finished.
            await base.SaveAndClose();
        }
    }
}
