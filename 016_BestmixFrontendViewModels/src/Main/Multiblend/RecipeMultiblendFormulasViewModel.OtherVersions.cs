// EditIncludedRecipe of another generation of RecipeMultiblendFormulasViewModel: it edits an included recipe of the selected
// main formula through RecipeMultiblendViewModelHelper.PrepareForEdit/RecipeCache, an editable-rows dialog
// (IDialogProvider.GetView/ShowDialogEditableRows, EditableRowsAndDimensionFilters), RecipeMultiblendChangeManagement.PerformEdits
// and FormulaChangesTracker.AreIncludedRecipesModified/IsModified/NeedToBeSaved/Save, none of which exist. The included-recipe
// edit request (OnEditIncludedRecipeRequested) is handled by EditSubRecipe in RecipeMultiblendFormulasViewModel.EditSubRecipe, the version
// built on declared members, and nothing else calls EditIncludedRecipe, so it was moved here unchanged from
// RecipeMultiblendFormulasViewModel.OptimizationParametricsWizard.cs and this file is left out of the build.
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dialogs;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Bestmix.Frontend.ViewModels.Wizard.ParametricsPages.Multiblend.Optimization;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend;

public sealed partial class RecipeMultiblendFormulasViewModel
    : EditViewModelPartBase<RecipeMultiblend>
{
    /// <summary>
    /// Runs the whole included-recipe edit for one main formula row. It first asks the change
    /// tracker whether included recipes of that formula are modified, and if not it shows an
    /// information box and returns. Otherwise it loads the edit data and shows the editable rows in
    /// an OK/Cancel dialog. On OK it saves, applies each row's edits, saves again, drops emptied
    /// recipes from the lists and refreshes the selected formula. Cancel changes nothing.
    /// </summary>
    private async Task EditIncludedRecipe(RecipeMultiblendRecipeOverviewRow mainRecipeRow, int includedRecipeId)
    {
        // The busy indicator covers every awaited step. It is disposed on the early return, on the
        // Cancel path and when a step throws.
        using (new BusyIndicator(this, FormulasContext))
        {
            // Only the typed id's Id goes to this check; the typed id itself is later the key into
            // RecipeCache.Recipes and the argument to NeedToBeSaved.
            var mainRecipeTypedId = NorrorelTypedId.Create<RecipeMultiblend>(mainRecipeRow.Id);
            var areIncludedRecipesModified = _viewModelHelper.ChangeManagement.RecipeChanges.AreIncludedRecipesModified(mainRecipeTypedId.Id);

            if (areIncludedRecipesModified == false)
            {
                // Message choice, traced: an Entity with Use set gives the optimize-before-editing
                // text, while a null Entity or Use false gives the save-before-editing text. If
                // the tracker then reports IsModified false, the list-not-available text replaces
                // either one.
                NorrorelTranslateToken tokenToDisplay = Entity is { Use: true } ? BestmixToken.MsgBox_Recipe_OptimizeBeforeEditingRecipe : BestmixToken.MsgBox_Recipe_SaveBeforeEditingRecipe;

                if (_viewModelHelper.ChangeManagement.RecipeChanges.IsModified == false)
                {
                    tokenToDisplay = BestmixToken.MsgBox_Recipe_ListNotAvailableForEditing;
                }

                DialogProvider.ShowMessageBox(
                    this,
                    tokenToDisplay,
                    BestmixToken.MsgBox_EditRecipe,
                    MsgBoxButton.OK,
                    MsgBoxImage.Information);

                return;
            }

            var dataForEdit = await _viewModelHelper.PrepareForEdit(mainRecipeRow.Id, includedRecipeId);
            // FindResource on the owner window looks the template key up through the WPF resource
            // lookup and throws if no resource has that key; the as-cast yields null if the
            // resource found is not a DataTemplate.
            var ownerWindow = Window.GetWindow(DialogProvider.GetView(this));
            var editableRowsAndDimensionFilters = new EditableRowsAndDimensionFilters(dataForEdit.EditableRows, dataForEdit.Dimensions);
            // The interpolated message is the token's string form followed by an empty bold tag,
            // and the dialog gets the editable rows and dimension filters as its context.
            MsgBoxResult result = DialogProvider.ShowDialogEditableRows(this, $"{BestmixToken.MsgBox_Recipe_IncludedRecipeInfo}<bold></bold>", BestmixToken.MsgBox_EditRecipe, MsgBoxButton.OKCancel, MsgBoxImage.Warning, aboveButtonsContentTemplate: ownerWindow!.FindResource("MsgBoxTemplateCloseListWithNewTab") as DataTemplate, context: editableRowsAndDimensionFilters);

            if (result == MsgBoxResult.OK)
            {
                var includedRecipeTypedId = NorrorelTypedId.Create<Recipe>(includedRecipeId);
                // Set when the pre-edit Save(true) ran, so that the closing Save(true) below runs
                // once rather than twice.
                bool wasMainAlreadySaved = false;

                // If unsaved, save first
                if (_viewModelHelper.ChangeManagement.RecipeChanges.NeedToBeSaved(mainRecipeTypedId))
                {
                    await _viewModelHelper.ChangeManagement.RecipeChanges.Save(true);
                    wasMainAlreadySaved = true;
                }

                // Recipe ids are only collected inside the loop and removed after both saves, so
                // the lists are not changed while edits are still being applied.
                var idsToRemove = new List<int>();

                // ReSharper disable once PossibleMultipleEnumeration
                foreach (var edits in dataForEdit.EditableRows)
                {
                    // Each editable row is applied to the cached composition of the main recipe,
                    // together with the main row's role; the returned flag tells whether anything
                    // changed.
                    var wasModified = _viewModelHelper.ChangeManagement.PerformEdits(_viewModelHelper.RecipeCache.Recipes[mainRecipeTypedId].Composition, mainRecipeRow.RecipeRole, edits.EditableRow, edits.RecipeCompositionRowToShowTypedId, edits.MultiblendFormulaCompositionRowsToEdit);
                    if (wasModified)
                    {
                        // Only a changed row adds the included recipe's typed id to the main row
                        // and marks the selected formula Modified; FormulasContext.SelectedItem is
                        // used here without a null check.
                        mainRecipeRow.AddToRecipeTypeIds(includedRecipeTypedId);
                        FormulasContext.SelectedItem.SetVisualOptimizationStatus(MultiblendFormulaVisualOptimizationStatus.Modified);

                        if (edits.EditableRow.Editable.RemoveEmptyRecipeFromList)
                        {
                            // ReSharper disable once PossibleMultipleEnumeration
                            idsToRemove.Add(edits.EditableRow.Editable.IncludedRecipeFormulaTypedId.Id);
                        }
                    }
                }

                // Save
                await _viewModelHelper.ChangeManagement.RecipeChanges.Save();
                // When no Save(true) ran before the edits, it runs here after the plain Save, so
                // every OK path ends with both kinds of save.
                if (wasMainAlreadySaved == false)
                {
                    await _viewModelHelper.ChangeManagement.RecipeChanges.Save(true);
                }

                // Remove empty recipes from list
                if (idsToRemove.Any())
                {
                    await RemoveIdsFromCollections(idsToRemove);
                }

                // The row's optimization status is updated first, and then SelectedFormulaChanged
                // reloads the same main row.
                SetModifiedRowOptimizationStatus(mainRecipeTypedId);
                await SelectedFormulaChanged(mainRecipeRow);
            }
        }
    }
}
