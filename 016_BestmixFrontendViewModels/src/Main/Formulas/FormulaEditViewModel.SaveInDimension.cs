/*
 * Saves the formula's dimension through the API in a fixed order. An optional backup of the entity
 * is taken first. Preparation, evaluation optimization and the dimension-change check can each end
 * the save with false. The entity is then serialized, sent, and the returned result is applied to
 * its dimensions. Afterwards the constraint dirty flags are either cleared or the constraints are
 * reset from a backup manager, depending on whether constraints stayed saved and changed. A second
 * method creates and initializes the composition view model once the composition becomes visible.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Tracking;
using Autofac;
using Bestmix.ApiClient;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Formulas.Dialogs;
using Bestmix.Domain.Enums;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using DevExpress.Mvvm;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public abstract partial class FormulaEditViewModel<TFormula> : EditViewModelBase<TFormula>,
    ISharedFormula,
    IFormulaCompositionViewModelConductor<TFormula>,
    IFormulaEditViewModel,
    Caliburn.Micro.IHandle<RecipeSwingHelper.SwingUseConstraintsChanged> where TFormula : Formula
{
    #region Methods

    public virtual async Task<bool> SaveInDimension()
    {
        using var saveInDimension = StartRequest("SaveInDimension");

        // The backup runs on a worker thread before any early return and is awaited at once, so it
        // completes before the steps below change the entity; its result is only used when
        // constraints stay saved and changed after the save.
        var backupTask = !IsProduct && !_isSaveAndClose && Entity.ChangeManagement.ConstraintsChanged &&
                         !IsSavedAsState && !AlwaysSaveConstraints
            ? Task.Run(() => BackupEntity(Entity))
            : null;
        if (backupTask is not null) await backupTask;
        // In view mode nothing is saved, even though the backup may already have run.
        if (IsViewMode) return false;
        var preparationResult = false;
        // The list is copied before the preparation steps so that SetSubRecipesToSave can write it
        // back on each of the three permission branches below.
        var subRecipesToSave = new List<NorrorelTypedId>(Entity.SubFormulaChanges.SubRecipesToSave);
        using (var trackRequest = NorrorelTracker.StartRequest($"{nameof(FormulaEditViewModel<TFormula>)} BeforeSavingDimension"))
        {
            preparationResult = await BeforeSavingDimension();
        }

        if (!preparationResult)
        {
            return false;
        }

        // The manager stays null for products and when saving-and-closing or closing, so the reset
        // branch at the end then does nothing.
        FormulaBackupConstraintsManager backupManager = null;

        if (!IsProduct && !_isSaveAndClose && !_isClose)
        {
            backupManager = new FormulaBackupConstraintsManager(Entity);
        }

        var evaluationOptimizationResult = await ApplyEvaluationOptimizationBeforeSave();
        if (!evaluationOptimizationResult) return false;

        FormulaSaveDialogArg fsda = null;
        // For products the check is skipped, so preparationResult keeps the true value from
        // preparation and fsda stays null.
        if (!IsProduct)
        {
            var ignorePermission = Entity is Recipe recipe && recipe.IgnoreStatusPermissions;
            var checkResults = await CheckDimensionChanges(true, true, !ignorePermission);
            preparationResult = checkResults.Item1;
            fsda = checkResults.Item2;
        }

        if (!preparationResult)
        {
            return false;
        }

        _inSave = true;
        bool result;

        // Without update permission nothing is sent, yet the result is still true and the
        // post-save restore still runs.
        if (Permissions.HasDataPermission(Entity.FormulaDimension, EntityPermission.Update))
        {
            if (await ExecuteWithLogging<bool>(OnBeforeEntitySave, nameof(OnBeforeEntitySave)))
            {
                using var focusReset = UiThreadInvoker.FocusCleaner;
                using var busyIndicator = new BusyIndicator(this);

                string json;
                using(var request = NorrorelTracker.StartRequest($"{nameof(FormulaEditViewModel<TFormula>)} Entity.ToJsonWithoutRelatedData"))
                {
                    json = Entity.ToJsonWithoutRelatedData();
                }
                // The entity is serialized without related data, and the response's Json is
                // deserialized into the dimension save result applied below.
                var response = await ExecuteFunction(ApiFunction.FormulaSaveInDimension, Entity,
                    new FunctionArgument() { Json = json });
                var saveResult = response.Result.Json.FromJson<SaveFormulaDimensionResult>();
                Entity.SubFormulaChanges.SetSubRecipesToSave(subRecipesToSave);
                await FormulaViewModelHelper<TFormula>.UpdateFormulaDimensionsAfterSuccessfulSave(
                    Entity, _pendingChangesCheckpoint, saveResult);
                // A formula from the copy wizard returns here, skipping the checkpoint, the remark
                // sync and the whole constraint restore.
                if (FormulaOpenedFrom == FormulaOpenedFrom.CopyWizardWithoutSaving)
                {
                    _inSave = false;
                    return true;
                }

                // The checkpoint is cloned only after the dimensions were updated from the save
                // result, so it reflects the saved state.
                _dimensionPendingChangesCheckpoint = Entity.FormulaDimension.CloneWithoutRelatedData();
                result = true;
            }
            else
            {
                Entity.SubFormulaChanges.SetSubRecipesToSave(subRecipesToSave);
                result = false;
            }
        }
        else
        {
            Entity.SubFormulaChanges.SetSubRecipesToSave(subRecipesToSave);
            result = true;
        }

        SyncRemainingRelatedDimensionsRemarkValues();

        using (var request = NorrorelTracker.StartRequest($"{nameof(FormulaEditViewModel<TFormula>)} Restore after SaveInDimension"))
        {
            // When constraints stay saved and changed, parameter values are always marked clean.
            // Material constraints and swing deviations are marked clean only with dimension
            // material constraints, and nutrient constraints only with dimension nutrient
            // constraints.
            if (_constraintsAreSaved &&
                Entity.ChangeManagement.ConstraintsChanged)
            {
                if (backupTask is not null)
                {
                    using var requestBackup = NorrorelTracker.StartRequest($"{nameof(FormulaEditViewModel<TFormula>)} BackupEntity");
                    // The task was already awaited at the start, so this only reads its result.
                    var result1 = await backupTask;
                    SyncBackup(result1);
                }

                Entity.ChangeManagement.FormulaChanges.ClearDirty(SingleFormulaChanges.ParameterValues);
                if (Entity.UseDimensionMaterialConstraints)
                {
                    Entity.ChangeManagement.FormulaChanges.ClearDirty(SingleFormulaChanges.MaterialConstraints);
                    Entity.ChangeManagement.FormulaChanges.ClearDirty(SingleFormulaChanges.SwingDeviations);
                }

                if (Entity.UseDimensionNutrientConstraints)
                {
                    Entity.ChangeManagement.FormulaChanges.ClearDirty(SingleFormulaChanges.NutrientConstraints);
                }
            }
            else
            {
                // Otherwise missing dialog answers count as false. For a product, for example,
                // fsda is null, so both SaveConstraints and SaveSwing are passed as false.
                if (backupManager != null)
                {
                    backupManager.ResetMaterialConstraints(Entity,
                        fsda?.SaveConstraints ?? false, fsda?.SaveSwing ?? false);
                    SyncBackup(backupManager);

                    await ExecuteSharedFunction(SharedFunction.UpdateIncludedSubRecipes, Entity,
                        new FunctionArgument());
                }
            }
        }

        _inSave = false;
        return result;
    }

    protected virtual async Task OnVisibilityChangedToVisible()
    {
        if (IsCompositionVisible)
        {
            // The branch runs when no view model exists yet or it is not yet initialized.
            if (FormulaCompositionViewModel?.IsInitialized != true)
            {
                if (FormulaCompositionViewModel == null)
                {
                    FormulaCompositionViewModel = GetFormulaCompositionViewModel(this);
                    // The handler is attached only when the view model is created, so repeated
                    // visibility changes do not subscribe it again.
                    FormulaCompositionViewModel.MaterialCompositionChanged += OnMaterialCompositionChanged;
                }

                await FormulaCompositionViewModel.OnInitialized();

                // Raised after initialization so that bindings on the analysis control reread it
                // from the initialized composition.
                NotifyOfPropertyChange(nameof(FormulaAnalysisControl));
            }
        }
    }
    #endregion Methods
}
