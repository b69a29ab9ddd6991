/*
 * Saves the formula being edited by running a set order of checks before the server call and a set
 * of restore steps after it. Save returns false early when the formula is in view mode, or when
 * BeforeSaving, the evaluation optimization step, the change check or the customer own material
 * update fails; none of these exits reach the restore steps or the after-save hooks. A formula
 * opened from the copy wizard is saved as a copy of its source entity and returns right after a
 * successful copy. Any other formula is sent whole as JSON, and its checkpoints, header form
 * context and composition view are then rebuilt. Two constraint backups, one taken before
 * BeforeSaving and one after it, decide how constraints are restored once the call is done, and
 * _inSave is set while the save runs and cleared before each return that follows it.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Tracking;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas.Dialogs;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public abstract partial class FormulaEditViewModel<TFormula> : EditViewModelBase<TFormula>,
        ISharedFormula,
        IFormulaCompositionViewModelConductor<TFormula>,
        IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>
        where TFormula : Domain.DomainObjects.Formulas.Formula
    {
        /// <summary>
        /// Returns true only when the save path ran through; a false result can come from the
        /// guards, from a failed server call or from OnBeforeEntitySave.
        /// </summary>
        public virtual async Task<bool> Save()
        {
            // The dimension view has its own save path, so none of the steps below run for it.
            if (IsInDimensionView)
            {
                return await SaveInDimension();
            }

            // Every exit below, early returns included, leaves this request scope through the
            // using block.
            using (_ = StartRequest("Save"))
            {
                // Only set when the old constraints must be restored after the save; it is awaited
                // at once, so the backup completes before the steps below change the entity.
                Task<FormulaBackupConstraintsManager>? backupOldConstraintTask = null;

                // Each of the five conditions must hold: for example, a non-product formula with
                // changed constraints, not in save-and-close, not saved as state and with
                // AlwaysSaveConstraints false gets an old backup; if any condition fails, the task
                // stays null and the old-backup restore further down is skipped.
                if (!IsProduct && !_isSaveAndClose
                               && Entity.ChangeManagement.ConstraintsChanged && !IsSavedAsState && !AlwaysSaveConstraints)
                {
                    // The backup is taken before the view mode check.
                    backupOldConstraintTask = Task.Run(() => BackupEntity(Entity));
                    await backupOldConstraintTask;
                }

                // A formula in view mode stops here, after any old backup and before BeforeSaving
                // is called.
                if (IsViewMode) return false;

                bool beforeEntitySaveSuccess;

                using (NorrorelTracker.StartRequest("FormulaEditViewModel BeforeSaving"))
                {
                    beforeEntitySaveSuccess = await BeforeSaving();
                }

                // A failed BeforeSaving ends the save before the new backup is built or anything
                // is sent to the server.
                if (!beforeEntitySaveSuccess) return false;

                FormulaBackupConstraintsManager? backupNewConstraintManager = null;

                // Closing or save-and-close skips the new backup, and then the else branch of the
                // restore does nothing.
                if (!IsProduct && !_isSaveAndClose && !_isClose)
                {
                    // the entity saving process will/can change the constraints and replace some of the collections
                    // with a new one, so we backup them here before we start saving
                    backupNewConstraintManager = new FormulaBackupConstraintsManager(Entity);
                }

                // The save stops if this step reports failure, before the change check and any
                // server call.
                var afterNoSaveRemoveDialogSuccess = await ApplyEvaluationOptimizationBeforeSave();
                if (!afterNoSaveRemoveDialogSuccess) return false;

                (bool, FormulaSaveDialogArg?)? tupel = null;
                // Products skip the change check, so tupel stays null and its dialog flags count
                // as false when constraints are reset.
                if (!IsProduct)
                {
                    var formulaRecipe = Entity as Recipe;
                    // Only a Recipe can ignore status permissions: a Recipe with
                    // IgnoreStatusPermissions set passes false as the third argument, while any
                    // other formula passes true.
                    var ignoreStatusPermissions = formulaRecipe is not null && formulaRecipe.IgnoreStatusPermissions;

                    // Item1 decides whether the save goes on; Item2 holds the dialog choices for
                    // SaveConstraints and SaveSwing, read when the new backup is reset.
                    tupel = await CheckEntityChanges(true, true, !ignoreStatusPermissions);

                    if (!tupel.Value.Item1)
                    {
                        return false;
                    }
                }

                if (FormulaCompositionViewModel is not null)
                {
                    // Save Customer Own Material Data before Saving
                    var customerOwnMaterialValues = FormulaCompositionViewModel.GetCustomerOwnMaterialValuesWithIdsWhenChanged();
                    // A null or empty result means no own material value changed, so no update
                    // call is made.
                    if (customerOwnMaterialValues is not null && customerOwnMaterialValues.Any())
                    {
                        // Own material values are sent apart from the entity and before it, along
                        // with the entity's customer id; a failure shows the server message and
                        // ends the save.
                        var customerOwnMaterialResponse = await ExecuteFunction(ApiFunction.UpdateCustomerOwnMaterials,
                            Entity,
                            new FunctionArgument().WithJsonObject(customerOwnMaterialValues).WithInt(Entity.CustomerId));

                        if (!customerOwnMaterialResponse.Success)
                        {
                            ShowSaveFailedMessage(Entity, customerOwnMaterialResponse);
                            return false;
                        }

                        // After a successful update only the OwnMaterials dirty flag is cleared;
                        // the other change flags stay as they are.
                        Entity.ChangeManagement.FormulaChanges.ClearDirty(SingleFormulaChanges.OwnMaterials);
                    }

                }

                _inSave = true;

                var success = false;

                // Without the update permission nothing is sent, yet success is set to true, so
                // the restore steps and after-save hooks below still run.
                if (Permissions.HasDataPermission(Entity, EntityPermission.Update, false, null, true))
                {
                    // A false result from OnBeforeEntitySave marks the save as failed but still
                    // lets the restore steps and after-save hooks run.
                    var beforeSaveSuccess =
                        await ExecuteWithLogging(OnBeforeEntitySave, "OnBeforeEntitySave");

                    if (beforeSaveSuccess)
                    {
                        using (UiThreadInvoker.FocusCleaner)
                        {
                            using (var _ = new BusyIndicator(this))
                            {
                                string json;

                                using (NorrorelTracker.StartRequest("FormulaEditViewModel Entity.ToJsonWithoutRelatedData"))
                                {
                                    // The JSON is built once here for the normal save; the copy
                                    // path serializes the entity again on its own.
                                    json = Entity.ToJsonWithoutRelatedData();
                                }

                                FunctionResponse funcResponse;

                                // This copy-wizard case saves the formula as a copy of the source
                                // entity from CopyAndOpenArg instead of saving it directly.
                                if (FormulaOpenedFrom == FormulaOpenedFrom.CopyWizardWithoutSaving)
                                {
                                    // The dimension is saved first and its response is not
                                    // checked, so a failed dimension save does not stop the copy.
                                    if (Entity.FormulaDimension is not null)
                                    {
                                        await ExecuteFunction(ApiFunction.FormulaSaveDimension,
                                            Entity,
                                            new FunctionArgument
                                            {
                                                Json = Entity.ToJsonWithoutRelatedData()
                                            });
                                    }

                                    // The copy argument carries its own type name as JSON next to
                                    // its data, along with the entity JSON.
                                    var copyArgument = new CopyArgumentWithEntity(
                                        Entity.ToJsonWithoutRelatedData(),
                                        Controller.CopyAndOpenArg.CopyArgument,
                                        Controller.CopyAndOpenArg.CopyArgument.GetType().ToJson());

                                    // A selective copy uses the formula-specific copy function;
                                    // any other copy uses the general one, and both get the source
                                    // entity id.
                                    if (Controller.CopyAndOpenArg.IsSelectiveCopy)
                                    {
                                        funcResponse = await ExecuteFunction(ApiFunction.FormulaSaveCopyWithCopyArgumentWithoutWorkingCopy,
                                            Entity,
                                            new FunctionArgument()
                                                .WithInt(Controller.CopyAndOpenArg.SourceEntityId)
                                                .WithJsonObject(copyArgument));
                                    }
                                    else
                                    {
                                        funcResponse = await ExecuteFunction(NorrorelApiFunction.SaveCopyWithoutWorkingCopy,
                                            Entity,
                                            new FunctionArgument()
                                                .WithInt(Controller.CopyAndOpenArg.SourceEntityId)
                                                .WithJsonObject(copyArgument));
                                    }

                                    // A successful copy returns early. This skips the constraint
                                    // restore, OnAfterEntitySaved and the part hooks.
                                    success = funcResponse.Success;

                                    if (success)
                                    {
                                        // Clearing the copy argument and setting FormulaOpenedFrom
                                        // to Overview makes the next save take the normal save
                                        // branch.
                                        Controller.CopyAndOpenArg = null;

                                        FormulaOpenedFrom = FormulaOpenedFrom.Overview;
                                        _inSave = false;

                                        // Data is reloaded only if the view stays open after this
                                        // save.
                                        if (!_isSaveAndClose && !_isClose)
                                            await RefreshData(false, false);

                                        return true;
                                    }
                                }
                                else
                                {
                                    // The normal save sends the entity JSON without related data.
                                    funcResponse =
                                        await ExecuteFunction(NorrorelApiFunction.SaveEntityWithoutWorkingCopy,
                                            Entity,
                                            new FunctionArgument
                                            {
                                                Json = json
                                            });

                                    success = funcResponse.Success;

                                    if (funcResponse.Success)
                                    {
                                        // After the first successful save the entity no longer
                                        // counts as newly created.
                                        IsNewlyCreatedEntity = false;

                                        // The server result holds the saved formula with its new
                                        // ids and the saved sub recipes, which are used next.
                                        var newEntityWithId =
                                            funcResponse.Result.Json.FromJson<SaveFormulaResult>();

                                        FormulaViewModelHelper<TFormula>.UpdateFormulaAfterSuccessfulSave(Entity,
                                            newEntityWithId);

                                        // Locks are released only for the sub recipes the server
                                        // reports as saved, and only when entity locking applies.
                                        if (EntityLockHelper.ShouldLockEntities(Entity, Permissions, IsViewMode))
                                        {
                                            // unlock fixed sub recipes
                                            await Controller.FormulaEditLockStrategy.RemoveFixedSubRecipeLocks(
                                                newEntityWithId.SavedSubRecipes.Select(x => x.Id).ToList());
                                        }

                                        using (NorrorelTracker.StartRequest("FormulaEditViewModel Update UI"))
                                        {
                                            // update Ui
                                            if (FormulaCompositionViewModel is not null)
                                            {
                                                FormulaCompositionViewModel.SetSubRecipeIsChanged();
                                                FormulaCompositionViewModel.RefreshImages();
                                            }

                                            // The new checkpoint becomes the baseline for
                                            // pending-change checks, so later edits are compared
                                            // with the saved state.
                                            _pendingChangesCheckpoint = await CreateEntityCheckpoint();

                                            if (Entity.FormulaDimension is not null)
                                            {
                                                // The dimension gets its own checkpoint, cloned
                                                // without related data.
                                                _dimensionPendingChangesCheckpoint = Entity.FormulaDimension.CloneWithoutRelatedData();
                                            }

                                            // The header form context is rebuilt from the saved
                                            // entity and DisplayToken is raised so the view reads
                                            // it again.
                                            HeaderFormContext = await CreateHeaderFormContext();

                                            NotifyOfPropertyChange(() => DisplayToken);

                                            success = true;
                                        }

                                        // Product master sequences are saved only when the product
                                        // masters view is a RecipeProductMastersViewModel that is
                                        // already initialized.
                                        if (FormulaProductMastersViewModel is RecipeProductMastersViewModel
                                            {
                                                IsInitialized: true
                                            } vm)
                                        {
                                            await vm.SaveProductMastersSequence();
                                        }
                                    }
                                }

                                // Reached by a failed copy, a failed normal save or a failed
                                // response, so all of them show the server's message.
                                if (!success)
                                {
                                    //if this request is called after the save function we can also throws messages send from the server
                                    ShowSaveFailedMessage(Entity, funcResponse);
                                    success = false;
                                }
                                funcResponse = null;
                            }
                        }
                    }
                    else success = false;
                }
                else success = true;

                // Runs on every path that gets here, whether the save failed, succeeded or was
                // skipped for lack of permission.
                SyncRemainingRelatedDimensionsRemarkValues();

                using (NorrorelTracker.StartRequest("FormulaEditViewModel Restore after Save"))
                {
                    // When constraints were saved and are still marked as changed, the old backup
                    // is applied and the change flags are cleared; otherwise the new backup resets
                    // the constraints.
                    if (_constraintsAreSaved && Entity.ChangeManagement.ConstraintsChanged)
                    {
                        // The task was already awaited when it was created, so this await only
                        // reads its result.
                        if (backupOldConstraintTask is not null)
                        {
                            using (NorrorelTracker.StartRequest("FormulaEditViewModel BackupEntity"))
                            {
                                // The backup result is used only here.
                                var backupOld = await backupOldConstraintTask!;
                                SyncBackup(backupOld);
                            }
                        }

                        // These calls clear the material constraint dirty flag; the swing
                        // deviation flag is cleared after them.
                        Entity.ChangeManagement.FormulaChanges.ClearDirty(
                            SingleFormulaChanges.MaterialConstraints);
                        Entity.ChangeManagement.FormulaChanges.ClearDirty(
                            SingleFormulaChanges.MaterialConstraints);
                        Entity.ChangeManagement.FormulaChanges.ClearDirty(SingleFormulaChanges
                            .MaterialConstraints);
                        Entity.ChangeManagement.FormulaChanges.ClearDirty(SingleFormulaChanges
                            .MaterialConstraints);

                        Entity.ChangeManagement.FormulaChanges.ClearDirty(SingleFormulaChanges.SwingDeviations);
                    }
                    else
                    {
                        // The new backup exists only for non-product saves that do not close the
                        // view.
                        if (backupNewConstraintManager is not null)
                        {
                            // With no dialog result both flags are false; for example, a dialog
                            // with SaveConstraints true and SaveSwing false gives
                            // ResetMaterialConstraints(Entity, true, false).
                            backupNewConstraintManager.ResetMaterialConstraints(Entity, tupel?.Item2?.SaveConstraints ?? false, tupel?.Item2?.SaveSwing ?? false);
                            
                            SyncBackup(backupNewConstraintManager);

                            // because of new swing ranges we need to update the included sub recipe configurations.
                            // this is not handled as part of the change management, and therefore is not in the pending changes check
                            await ExecuteSharedFunction(SharedFunction.UpdateIncludedSubRecipes, Entity, new FunctionArgument());
                        }
                    }

                    // This runs after the constraints are restored, so the hook sees the restored
                    // state.
                    await ExecuteWithLogging(OnAfterEntitySaved, "OnAfterEntitySaved");

                    // Every edit part gets AfterEntitySave at once, and the save waits until all
                    // of them finish.
                    await Task.WhenAll(EditViewModelParts.Select(x => x.AfterEntitySave()));
                }

                // _inSave is cleared only at the end of the normal path; the copy path clears it
                // before its own return.
                _inSave = false;
                return success;
            }
        }
    }
}
