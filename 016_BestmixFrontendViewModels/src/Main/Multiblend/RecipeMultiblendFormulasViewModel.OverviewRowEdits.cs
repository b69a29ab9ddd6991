/*
 * Handles cell edits and bulk replacements in the multiblend recipe overview grid for the use
 * flag, forecast, display sequence, optimization type and composition state. Most handlers first
 * check for existing snapshots and ask the user to confirm deleting them. Declining puts the row
 * back from the project formula or from the server, and accepting removes the snapshots before the
 * change goes ahead. Changes go either into the per-dimension project formula from the dimension
 * helper or through shared functions run with the shared state. Use, forecast and
 * optimization-type changes then raise MainFormulaValueEdited. Forecast edits and replacements
 * share AfterForecastsSet, optimization-type edits share AfterRowOptimizationTypeSet, and flag
 * fields stop re-entry while a type or composition change is being reverted or set.
 */
using Bestmix.Domain.Helpers;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;

using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections;
using System.Collections.Generic;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Core;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Enums.Dialog;
using Newtonsoft.Json;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Bestmix.Frontend.ViewModels.Common.Replace;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Trackers.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Blobs;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Norrorel.Framework.Frontend.Classes.Dialog;

using static Bestmix.Domain.TranslateTokens.BestmixToken;
using Norrorel.Framework.Frontend.Interfaces.Dialog;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend
{
    public sealed partial class RecipeMultiblendFormulasViewModel : EditViewModelPartBase<RecipeMultiblend>
    {
        /// <summary>
        /// Handles an edit of a row's Use cell. The project formula is written only after the
        /// snapshot prompt, so when the user declines it still holds the previous Use value and can
        /// put the cell back.
        /// </summary>
        private Task OnUseFormulaChanged(RowCellValue arg)
        {
            var row = (RecipeMultiblendRecipeOverviewRow)arg.CurrentRow;

            bool snapshotsExist = _viewModelHelper.GetSnapshotContexts().Any();

            // The current dimension is mapped first, and the project formula looked up with it is
            // the model-side copy that receives the row edit.
            int? dimensionId = _dimensionHelper!.GetMappedDimensionId(_viewModelHelper.CurrentDimensionId);
            var projectFormula = _dimensionHelper!.GetProjectFormula(dimensionId, row.FormulaTypedId);

            if (snapshotsExist)
            {
                // Anything but a true result from the message box counts as declining.
                bool proceed = DialogProvider.ShowMessageBox(this, MsgBox_AllPreviousSnapshotsWillBeDeleted, MsgBox_DeleteSnapshotsTitle,
                    MsgBoxButton.YesNo, MsgBoxImage.Warning, defaultButton: MsgBoxResult.Yes) == true;

                if (!proceed)
                {
                    row.Use = projectFormula.Use;
                    return Task.CompletedTask;
                }

                // Accepting removes the snapshots before the new value is written.
                _viewModelHelper.OnRemoveSnapshots();
            }

            projectFormula.Use = row.Use;
            // A changed Use resets the formula's optimization status to Loaded.
            projectFormula.OptimizationStatusName = BestmixFormulaOptimizationStatus.Loaded.Name;

            // Listeners get the formula id, the field name and the new value.
            MainFormulaValueEdited?.Invoke(this, new MainFormulaValueChangedEventArgs(row.FormulaTypedId, nameof(row.Use), row.Use));

            return Task.CompletedTask;
        }

        /// <summary>
        /// Handles an edit of one row's Forecast cell. There is no local copy of the old value
        /// here, so declining the snapshot prompt reloads the forecast for the row id through a
        /// shared function and writes it back to the row.
        /// </summary>
        private async Task OnForecastEdited(RowCellValue arg)
        {
            var row = (RecipeMultiblendRecipeOverviewRow)arg.CurrentRow;

            if (_viewModelHelper.GetSnapshotContexts().Any())
            {
                bool proceed = DialogProvider.ShowMessageBox(this, MsgBox_AllPreviousSnapshotsWillBeDeleted, MsgBox_DeleteSnapshotsTitle,
                   MsgBoxButton.YesNo, MsgBoxImage.Warning, defaultButton: MsgBoxResult.Yes) == true;

                if (!proceed)
                {
                    var forecastResponse = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendGetRecipeForecast,
                        new FunctionArgument().WithInt(row.Id));
                    row.Forecast = forecastResponse.Result.Double;

                    return;
                }
                _viewModelHelper.OnRemoveSnapshots();
            }
            // A one-item list lets the single edit follow the bulk path: the set-forecasts
            // function takes the rows as JSON, and AfterForecastsSet does the follow-up.
            var changedRows = new List<RecipeMultiblendRecipeOverviewRow> { row };

            // The current solution is kept, tagged with the Forecast reason, before the forecasts
            // are sent.
            await _viewModelHelper.KeepPreviousSolution(PreviousSolutionReason.Forecast);

            await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendSetRecipeForecasts,
                new FunctionArgument().WithJsonObject(changedRows));

            await AfterForecastsSet(changedRows);
        }

        /// <summary>
        /// Opens the numeric replace dialog for the selected rows and does nothing for a null or
        /// empty selection. All changes happen in the replaceMethod callback passed to the dialog.
        /// </summary>
        private async Task ForecastReplace(IList rows)
        {
            if (rows is { Count: > 0 })
            {
                var dialog = new ReplaceNumericalDialogViewModel(
                    columnDisplayToken: NorrorelTranslateToken.Field_Value,
                    inputType: ReplaceInputType.Double,
                    replaceMethod: async (inputFields) =>
                    {
                        IEnumerable<RecipeMultiblendRecipeOverviewRow> rowsToChange = rows.Cast<RecipeMultiblendRecipeOverviewRow>();

                        // With ReplaceValueWith, only rows whose forecast equals the old value are
                        // kept: within _tol when an old value is given, or rows with no forecast
                        // when it is empty. For example, an old value of 10 keeps a row at exactly
                        // 10 and drops a row with no forecast.
                        if (inputFields.SelectedReplaceOptionName == NorrorelReplaceDialogOption.ReplaceValueWith.Name)
                        {
                            var oldValue = inputFields.NumericDoubleOldValue;
                            rowsToChange = rowsToChange.Where(r => oldValue.HasValue
                                ? r.Forecast.HasValue && (Math.Abs((r.Forecast.Value - oldValue.Value)) < _tol)
                                : r.Forecast is null);
                        }

                        // The filter is lazy and only runs at ToList below, so declining here
                        // returns before any row is touched.
                        if (_viewModelHelper.GetSnapshotContexts().Any())
                        {
                            var proceed = DialogProvider.ShowMessageBox(this, MsgBox_AllPreviousSnapshotsWillBeDeleted, MsgBox_DeleteSnapshotsTitle,
                                MsgBoxButton.YesNo, MsgBoxImage.Warning, defaultButton: MsgBoxResult.Yes) == true;

                            if (!proceed)
                            {
                                return;
                            }
                            _viewModelHelper.OnRemoveSnapshots();
                        }

                        // This step runs even when the filter matches no row; only the set call
                        // and follow-up below are skipped then.
                        await _viewModelHelper.KeepPreviousSolution(PreviousSolutionReason.Forecast);

                        var changedRows = rowsToChange.ToList();

                        if (changedRows.Any())
                        {
                            foreach (var row in changedRows)
                            {
                                // The replace helper derives each new forecast from the chosen
                                // option, the input value and the old value. Rows are changed in
                                // place and then sent as JSON.
                                row.Forecast = GridValueReplaceLogicHelper.Replace(row.Forecast,
                                    inputFields.SelectedReplaceOptionName,
                                    inputFields.NumericDoubleInput,
                                    inputFields.NumericDoubleOldValue);
                            }

                            await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendSetRecipeForecasts,
                                new FunctionArgument().WithJsonObject(changedRows));

                            await AfterForecastsSet(changedRows);
                        }
                    });

                await ApplicationServices.DialogProvider.ShowDialog(dialog);
            }
        }

        /// <summary>
        /// Follow-up shared by single edits and bulk replacements; it does nothing for a null or
        /// empty list. The last row stands for the whole batch: its id is passed on after loading,
        /// and it alone is reported in the change event.
        /// </summary>
        private async Task AfterForecastsSet(List<RecipeMultiblendRecipeOverviewRow> rows)
        {
            if (rows.IsNotNullOrEmpty())
            {
                var lastRow = rows.Last();
                // Rows qualify for adding when they are not yet loaded and have a positive
                // forecast; a null forecast compares false and is skipped. For example, rows A
                // (not loaded, 5), B (loaded, 3) and C (not loaded, null) give only A's id. The
                // set drops repeated ids.
                HashSet<int> rowIdsToAdd = new HashSet<int>(rows.Where(row => !row.IsLoaded && row.Forecast > 0).Select(row => row.Id));
                List<int>? formulaIdsAdded = null;

                if (rowIdsToAdd.Any())
                {
                    formulaIdsAdded = await AddRecipesToMultiblend(rowIdsToAdd.ToList());
                }

                // formulaIdsAdded stays null when there were no candidates, which also sends
                // control to the filter branch.
                if (formulaIdsAdded.IsNotNullOrEmpty())
                {
                    int? dimensionId = _dimensionHelper!.GetMappedDimensionId(_viewModelHelper.CurrentDimensionId);

                    // Only rows whose Id is among the returned ids are marked loaded. Their Loaded
                    // status, which keeps the row's optimization type, is copied to the project
                    // formula so both hold the same status name.
                    foreach (var row in rows.Where(r => formulaIdsAdded.Contains(r.Id)))
                    {
                        row.IsLoaded = true;
                        row.SetOptimizationStatus(BestmixFormulaOptimizationStatus.Loaded, row.OptimizationType);

                        var projectFormula = _dimensionHelper!.GetProjectFormula(dimensionId, row.FormulaTypedId);
                        projectFormula.OptimizationStatusName = row.OptimizationStatusName;
                    }

                    await OnAfterFormulaLoaded(lastRow.Id, true, null);
                }
                else
                {
                    // When no recipes were added, the overview filters are reapplied instead of
                    // running the formula-loaded path.
                    ApplyFormulaFilters();
                }

                // This and the two steps below run in both branches: a solver status rebuild is
                // requested, the project is marked dirty for Forecast, and the event is raised.
                _viewModelHelper.EnsureSolverStatusRebuild();

                _viewModelHelper.ChangeManagement.ProjectChanges.MakeDirty(FormulaProjectChanges.Forecast);

                MainFormulaValueEdited?.Invoke(this, new MainFormulaValueChangedEventArgs(lastRow.FormulaTypedId, nameof(lastRow.Forecast), lastRow.Forecast));
            }
        }

        /// <summary>
        /// Copies the edited display sequence to the project formula. Unlike the other edits, it
        /// neither checks snapshots nor raises MainFormulaValueEdited.
        /// </summary>
        private Task OnSequenceChanged(RowCellValue arg)
        {
            var row = (RecipeMultiblendRecipeOverviewRow)arg.CurrentRow;

            int? dimensionId = _dimensionHelper!.GetMappedDimensionId(_viewModelHelper.CurrentDimensionId);
            var projectFormula = _dimensionHelper!.GetProjectFormula(dimensionId, row.FormulaTypedId);

            projectFormula.DisplaySequence = row.DisplaySequence;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Handles a change of one row's optimization type. When the user declines,
        /// _revertingTypeChange is flipped to true and the row's name is put back. The next call
        /// while snapshots exist then skips the prompt, resets the name again and flips the flag
        /// back to false. The flag is only read when snapshots exist.
        /// </summary>
        private async Task OptimizationTypeChanged(RecipeMultiblendRecipeOverviewRow row, BestmixMultiblendOptimizationType optimizationType)
        {
            int? dimensionId = _dimensionHelper!.GetMappedDimensionId(_viewModelHelper.CurrentDimensionId);
            var projectFormula = _dimensionHelper!.GetProjectFormula(dimensionId, row.FormulaTypedId);

            if (_viewModelHelper.GetSnapshotContexts().Any())
            {
                if (!_revertingTypeChange)
                {
                    bool proceed = DialogProvider.ShowMessageBox(this, MsgBox_AllPreviousSnapshotsWillBeDeleted, MsgBox_DeleteSnapshotsTitle,
                        MsgBoxButton.YesNo, MsgBoxImage.Warning, defaultButton: MsgBoxResult.Yes) == true;

                    if (!proceed)
                    {
                        _revertingTypeChange = !_revertingTypeChange;
                        // The restored name comes from the project formula. If it has none, the
                        // name is Singleblend for batch projects and Multiblend otherwise.
                        row.OptimizationTypeName = projectFormula.OptimizationTypeName ??
                            (Entity.IsBatchProject ? BestmixMultiblendOptimizationType.Singleblend.Name : BestmixMultiblendOptimizationType.Multiblend.Name);
                        return;
                    }

                    _viewModelHelper.OnRemoveSnapshots();
                }
                else
                {
                    _revertingTypeChange = !_revertingTypeChange;
                    row.OptimizationTypeName = projectFormula.OptimizationTypeName ??
                            (Entity.IsBatchProject ? BestmixMultiblendOptimizationType.Singleblend.Name : BestmixMultiblendOptimizationType.Multiblend.Name);
                    return;
                }
            }

            // The row is marked as user-set only when the entity has a minimum forecast, and the
            // server call receives the same value.
            row.UserSetOptimizationType = Entity.HasMinimumForecast;

            await AfterRowOptimizationTypeSet([row.FormulaTypedId], optimizationType, row.UserSetOptimizationType);
        }

        /// <summary>
        /// Opens a list replace dialog that offers only the optimization types valid for the
        /// project's type. Nothing happens for an empty selection.
        /// </summary>
        private async Task OptimizationTypeReplace(IList rows)
        {
            if (rows is { Count: > 0 })
            {
                var types = BestmixMultiblendOptimizationType.GetForProjectType(Entity.ProjectTypeName);

                var dialog = new ReplaceFieldListDialogViewModel(
                    columnDisplayToken: Field_OptimizationType,
                    replaceMethod: async (inputFields) =>
                    {
                        var newOptimizationType = inputFields.NewValue as BestmixMultiblendOptimizationType;

                        // Rows already on the new type, or whose type is inherited, are never
                        // changed.
                        IEnumerable<RecipeMultiblendRecipeOverviewRow> rowsToChange = rows
                            .Cast<RecipeMultiblendRecipeOverviewRow>()
                            .Where(row => row.OptimizationTypeName != newOptimizationType.Name && !row.InheritedOptimizationType);

                        if (inputFields.SelectedReplaceOptionName == NorrorelReplaceDialogOption.ReplaceValueWith.Name)
                        {
                            var oldOptimizationType = inputFields.OldValue as BestmixMultiblendOptimizationType;
                            // ReplaceValueWith narrows the set further to rows currently on the
                            // old type.
                            rowsToChange = rowsToChange.Where(r => r.OptimizationTypeName == oldOptimizationType.Name);
                        }

                        if (_viewModelHelper.GetSnapshotContexts().Any())
                        {
                            bool proceed = DialogProvider.ShowMessageBox(this, MsgBox_AllPreviousSnapshotsWillBeDeleted, MsgBox_DeleteSnapshotsTitle,
                                MsgBoxButton.YesNo, MsgBoxImage.Warning, defaultButton: MsgBoxResult.Yes) == true;

                            // Declining returns before any row is changed, since the filter has
                            // not yet run.
                            if (!proceed)
                            {
                                return;
                            }
                            _viewModelHelper.OnRemoveSnapshots();
                        }

                        var changedRows = rowsToChange.ToList();
                        // One user-set value, taken from the entity, applies to every changed row.
                        var userSetOptimizationType = Entity.HasMinimumForecast;

                        foreach (var row in changedRows)
                        {
                            row.OptimizationTypeName = newOptimizationType.Name;
                            row.UserSetOptimizationType = userSetOptimizationType;
                        }

                        // When no row qualifies, the call still goes ahead with an empty id list.
                        await AfterRowOptimizationTypeSet(changedRows.Select(x => x.FormulaTypedId).ToList(),
                            newOptimizationType, userSetOptimizationType);
                    },
                    listValues: types,
                    lookupType: Norrorel.Framework.Enums.LookupType.Enum);

                await DialogProvider.ShowDialog(dialog);
            }
        }

        /// <summary>
        /// Sends the typed ids, the type name and the user-set flag in one shared-function call.
        /// After that call completes, it raises one MainFormulaValueEdited per id.
        /// </summary>
        private async Task AfterRowOptimizationTypeSet(List<NorrorelTypedId> recipeTypedIds,
            BestmixMultiblendOptimizationType newOptimizationType, bool userSetOptimizationType = false)
        {
            var arg = new RecipeMultiblendSetRecipeOptimizationTypeArg(
                mainRecipeTypedIds: recipeTypedIds,
                optimizationTypeName: newOptimizationType.Name,
                userSetOptimizationType: userSetOptimizationType);

            await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendSetRecipeOptimizationType,
                arg);

            foreach (var typedId in recipeTypedIds)
            {
                MainFormulaValueEdited?.Invoke(this, new MainFormulaValueChangedEventArgs(typedId,
                    nameof(RecipeMultiblendRecipeOverviewRow.OptimizationTypeName),
                    newOptimizationType.Name));
            }
        }

        /// <summary>
        /// Handles a composition state change in two phases: the server first validates it, and the
        /// state is applied only when at least one allowed recipe id comes back.
        /// </summary>
        private async Task CompositionStateChanged(RecipeMultiblendRecipeOverviewRow row,
            BestmixFormulaCompositionState compositionState)
        {
            // _settingCompositionState makes any call that arrives while a state is being set and
            // applied to the row return at once.
            if (_settingCompositionState)
            {
                return;
            }

            var canSetRecipeCompositionStateArg = new RecipeMultiblendValidateCanSetRecipeCompositionStateArg(row.FormulaTypedId, compositionState.Name);

            var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendValidateCanSetRecipeCompositionState,
                canSetRecipeCompositionStateArg);
            var canSet = response.Result.Json.FromJson<RecipeMultiblendValidateCanSetRecipeCompositionStateResult>().AllowedRecipesTypedIds.Any();

            // A refusal shows the message once, sets the row back to Free and flips
            // _revertingCompositionStateChange to true. The next call still runs the validation
            // but then takes the else branch silently, whatever the result, sets Free again and
            // flips the flag back.
            if (!_revertingCompositionStateChange && canSet)
            {
                _settingCompositionState = true;

                var setStateArg = new RecipeMultiblendSetRecipeCompositionStateArg(row.FormulaTypedId, compositionState.Name);
                await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendSetRecipeCompositionState,
                    setStateArg);
                // The flag is cleared only after the row has been updated, so nested calls from
                // that update are ignored.
                AfterRowCompositionStateSet(row, compositionState);

                _settingCompositionState = false;
            }
            else
            {
                if (!_revertingCompositionStateChange)
                {
                    DialogProvider.ShowMessageBox(this, MsgBox_Multiblend_CannotSelectManualIfRecipeContainsOptimizableSubRecipes,
                        MsgBox_Multiblend_RecipeComposition_Title, MsgBoxButton.OK, MsgBoxImage.Information);
                }
                _revertingCompositionStateChange = !_revertingCompositionStateChange;
                row.CompositionStateName = BestmixFormulaCompositionState.Free.Name;
            }
        }
    }
}
