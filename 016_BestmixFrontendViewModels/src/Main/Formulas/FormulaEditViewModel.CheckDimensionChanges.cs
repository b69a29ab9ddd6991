/*
 * Prepares a formula or recipe edit view for saving and closing. CheckDimensionChanges reads user
 * settings and the entity's change-tracking flags and fills a FormulaSaveDialogArg. It then shows
 * either the save-settings dialog or a reason-for-change dialog, and may reset material
 * constraints. Afterwards it clears dirty flags and records the reason on the dimension.
 * BeforeSaving and BeforeSavingDimension run pre-save steps that share the previous-solution
 * restore. TryDisableActiveVersion, SaveAndClose and CloseEntity handle active versions, the
 * save-and-close flag and unlocking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiClient;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.JsonDiffPatch;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.Extensions;
using Bestmix.Business;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.Formulas.Dialogs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Jaldatia.EquationKeywordParser.Helpers;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public partial interface IFormulaEditViewModel
    {
        /// <summary>
        /// Returns whether saving may go on, plus the dialog argument holding the user's constraint
        /// and swing saving choices; the flags let callers hide the constraint part, skip
        /// reason-for-change prompts, or forbid cancelling.
        /// </summary>
        public Task<(bool continueSave, FormulaSaveDialogArg formulaSaveDialogArg)> CheckDimensionChanges(bool showConstraints = true, bool showReasonForChange = true, bool canCancel = true);
    }
    
    public abstract partial class FormulaEditViewModel<TFormula> : EditViewModelBase<TFormula>, ISharedFormula,
        IFormulaEditViewModel,
        IFormulaCompositionViewModelConductor<TFormula>, Caliburn.Micro.IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>
        where TFormula : Formula
    {
        /// <summary>
        /// Decides which dialog, if any, to show before saving, in three stages: changed
        /// sub-recipes, constraint and swing saving settings, then reason-for-change flags. A
        /// cancelled dialog yields continueSave false and leaves every dirty flag untouched.
        /// </summary>
        public async Task<(bool continueSave, FormulaSaveDialogArg formulaSaveDialogArg)> CheckDimensionChanges(bool showConstraints = true, bool showReasonForChange = true, bool canCancel = true)
        {
            var continueSave = true;
            var checkSubRecipeChanges = true;

            var formulaSaveDialogArg = new FormulaSaveDialogArg(Entity,IsOpenedFromOtherEntity, checkSubRecipeChanges,showConstraints, canCancel);

            // Assumed true until a constraint reset below runs; each reset sets it false.
            _constraintsAreSaved = true;
            var changedSubRecipes = new List<RecipeBase>();
            // A missing or null setting counts as true, so changed sub-recipes are listed by
            // default.
            var showChangedSubRecipes = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_ShowChangedSubRecipes.Name).FromJson<bool?>() ?? true;
            var sr = Entity.SubFormulaChanges.SubRecipesToNotifyUserAbout;
            if (showChangedSubRecipes && sr.Any())
            {
                // Keeps only included sub-formulas whose typed id appears in the notify list and
                // that are neither concentrates nor clones (CloneFromId 0).
                changedSubRecipes = Entity.IncludedSubFormulas
                    .Join(sr, x => x.GetTypedId(), x => x, (x, y) => x)
                    .Where(x => x is { IsConcentrate: false, CloneFromId: 0 })
                    .ToList();

                var dimensions = changedSubRecipes.Select(x => x.FormulaDimension).ToList();
                // Drops sub-recipes whose dimension the user may not read; each dimension is
                // matched to its recipe through FormulaId equal to the recipe Id.
                var changedSubRecipeDimensionIds = Permissions.FilterAllowedDomainObjects(dimensions, EntityPermission.Read)
                    .Select(x => x.FormulaId).ToHashSet();
                changedSubRecipes = changedSubRecipes.Where(x => changedSubRecipeDimensionIds.Contains(x.Id)).ToList();
                // The sub-recipe part of the save dialog is enabled only when at least one
                // sub-recipe survives both filters.
                if (changedSubRecipes.Any())
                {
                    formulaSaveDialogArg.ShowSubRecipesPart = true;
                    formulaSaveDialogArg.ChangedSubRecipes = changedSubRecipes;
                }
            }

            var constraintSettingsChanged = false;
            // Each setting is stored as a JSON string name and resolved by name; a missing value
            // falls back to the default name given here.
            var constraintUserSetting = BestmixConstraintSaving.GetByName(UserSettingsService.Data.GetValueForKey(UserSettingKey.ConstraintSaving.Name).FromJson<string>() ?? BestmixPriceSaving.Always.Name);
            var swingSavingUserSetting = BestmixSwingSaving.GetByName(UserSettingsService.Data.GetValueForKey(UserSettingKey.SwingSaving.Name).FromJson<string>() ?? BestmixSwingSaving.UseConstraintSettings.Name);
            
            if (Entity.ChangeManagement.ConstraintsChanged)
            {
                // Constraint changes only call for a dialog when the saving setting says so;
                // otherwise constraintSettingsChanged stays false.
                constraintSettingsChanged = BestmixConstraintSaving.SavingNeedsDialog(constraintUserSetting);

                // Swing handling applies only to recipes whose constraint setting saves some
                // constraints and does not already force swing constraints to be saved.
                if (IsRecipe && !BestmixConstraintSaving.SaveNoneConstraints(constraintUserSetting) &&
                    BestmixSwingSaving.SaveAlwaysSwingConstraints(constraintUserSetting, swingSavingUserSetting) ==
                    false)
                {
                    if (Wds.SwingEnabled())
                    {
                        var swingSettingsChanged = BestmixSwingSaving.SavingNeedsDialog(swingSavingUserSetting);
                        // A swing setting that needs a dialog forces the dialog on by itself, even
                        // when the constraint setting alone would not.
                        if (swingSettingsChanged)
                        {
                            constraintSettingsChanged = true;
                            formulaSaveDialogArg.ShowSwing = showConstraints;
                        }
                        else if (constraintSettingsChanged)
                        {
                            formulaSaveDialogArg.ShowSwing = showConstraints;
                        }
                    }
                }
            }

            var showDimensionUpdateReasonForChange = false;
            var askReasonForChangeConstraints = false;
            var askReasonForChangeParameters = false;
            var askReasonForChangeRecipeDeclaration = false;
            var askReasonForChangeParameterSettings = false;
            var askReasonForChangeForAnalysisValues = false;

            if (showReasonForChange)
            {
                if (_appSettings.RecipeAuditTrailAskReasonForChange)
                {
                    if (IsRecipe)
                    {
                        var constraintChangedMaterial = Entity.ChangeManagement.FormulaChanges.IsDirty(SingleFormulaChanges.MaterialConstraints);
                        var constraintChangedNutrient = Entity.ChangeManagement.FormulaChanges.IsDirty(SingleFormulaChanges.NutrientConstraints);
                        var constraintChangedSettings = Entity.ChangeManagement.FormulaChanges.IsDirty(SingleFormulaChanges.MaterialConstraints);

                        // Because | binds tighter than &&, the material audit setting gates the OR
                        // of the two material-side flags, and the nutrient audit setting gates the
                        // nutrient flag separately. Either setting being Never suppresses the
                        // prompt.
                        askReasonForChangeConstraints = constraintUserSetting.Name != BestmixConstraintSaving.Never.Name &&
                                                        swingSavingUserSetting.Name != BestmixSwingSaving.Never.Name &&
                        (_appSettings.RecipeAuditTrailMaterialConstraints && constraintChangedMaterial |
                                                        constraintChangedSettings ||
                                _appSettings.RecipeAuditTrailNutrientConstraints && constraintChangedNutrient);
                        
                        askReasonForChangeParameters = _appSettings.RecipeAuditTrailParameters &&
                                                       Entity.ChangeManagement.FormulaChanges.IsDirty(SingleFormulaChanges
                                                           .ParameterValues);
                        
                        // Unlike the other flags, the declaration prompt has no app setting of its
                        // own and depends only on the dirty flag.
                        askReasonForChangeRecipeDeclaration = Entity.ChangeManagement.FormulaChanges.IsDirty(SingleFormulaChanges
                            .RecipeDeclaration);

                        askReasonForChangeParameterSettings = _appSettings.RecipeAuditTrailParameterSettings &&
                                                              Entity.ChangeManagement.FormulaChanges.IsDirty(
                                                                  SingleFormulaChanges.ParameterSettings);

                        askReasonForChangeForAnalysisValues = _appSettings.RecipeAuditTrailAnalysisValues &&
                                                              Entity.ChangeManagement.FormulaChanges.IsDirty(
                                                                  SingleFormulaChanges.AnalysisValues);
                    }

                    if (IsRation)
                    {
                        var constraintChangedMaterial = Entity.ChangeManagement.FormulaChanges.IsDirty(SingleFormulaChanges.MaterialConstraints);
                        // Rations are only asked about material constraints, and the swing setting
                        // plays no part here.
                        askReasonForChangeConstraints = constraintUserSetting.Name != BestmixConstraintSaving.Never.Name &&
                                                        _appSettings.RecipeAuditTrailMaterialConstraints &&
                                                        constraintChangedMaterial;
                    }
                 
                }
            }

            // Prompts about constraints or parameters are dropped when the entity does not use
            // dimension constraints or parameters.
            askReasonForChangeConstraints &=
                Entity.UseDimensionMaterialConstraints || Entity.UseDimensionNutrientConstraints;
            askReasonForChangeParameters &= Entity.UseDimensionParameters;

            formulaSaveDialogArg.AskReasonForChangeForConstraints = askReasonForChangeConstraints;
            formulaSaveDialogArg.AskReasonForChangeForParameters = askReasonForChangeParameters;
            formulaSaveDialogArg.AskReasonForChangeForRecipeDeclaration = askReasonForChangeRecipeDeclaration;
            formulaSaveDialogArg.AskReasonForChangeParameterSettings = askReasonForChangeParameterSettings;
            formulaSaveDialogArg.AskReasonForChangeForAnalysisValues = askReasonForChangeForAnalysisValues;

            formulaSaveDialogArg.ConstraintSavingUserSetting = constraintUserSetting;
            formulaSaveDialogArg.SwingSavingUserSetting = swingSavingUserSetting;



            // The save-settings dialog takes priority. When it is not needed, the else branch may
            // still ask for a reason alone. The ask flags reach the save dialog only through
            // formulaSaveDialogArg.
            var shouldShowSaveDialog = (constraintSettingsChanged && showConstraints) || formulaSaveDialogArg.ShowSubRecipesPart;
            if (shouldShowSaveDialog)
            {
                var saveSettingsViewModel = new FormulaSaveDialogViewModel(formulaSaveDialogArg,
                    ReasonForChange, true);

                continueSave =
                    await DialogProvider.ShowDialog(saveSettingsViewModel, this);

                if (continueSave)
                {
                    // This amounts to showConstraints && (!SaveConstraints || !SaveSwing). The
                    // reset runs when the user declines constraints, or keeps constraints but not
                    // swing.
                    if (showConstraints &&
                        (!formulaSaveDialogArg.SaveConstraints ||
                         (formulaSaveDialogArg.SaveConstraints && !formulaSaveDialogArg.SaveSwing)))
                    {
                        await ResetMaterialConstraints(formulaSaveDialogArg.SaveConstraints, formulaSaveDialogArg.SaveSwing);
                        _constraintsAreSaved = false;
                    }
                }
            }
            else
            {
                // Without any ask flag, continueSave stays true and no dialog appears.
                var showReasonForChangeDialog = askReasonForChangeConstraints ||
                                                askReasonForChangeParameters ||
                                                askReasonForChangeRecipeDeclaration ||
                                                askReasonForChangeParameterSettings || askReasonForChangeForAnalysisValues;
                if (showReasonForChangeDialog)
                {
                    var vm = new ReasonForChangeViewModel(ReasonForChange);
                    continueSave =
                        await DialogProvider.ShowDialog(vm, this);
                }

                if (continueSave)
                {
                    // No dialog was shown, so a Never setting is applied directly. For example,
                    // constraint Never gives SaveConstraints false and SaveSwing false. Swing
                    // Never alone gives SaveConstraints true and SaveSwing false, so
                    // ResetMaterialConstraints(true, false) runs.
                    if (constraintUserSetting.Name == BestmixConstraintSaving.Never.Name ||
                        swingSavingUserSetting.Name == BestmixSwingSaving.Never.Name)
                    {
                        formulaSaveDialogArg.SaveConstraints = constraintUserSetting.Name != BestmixConstraintSaving.Never.Name;
                        formulaSaveDialogArg.SaveSwing = formulaSaveDialogArg.SaveConstraints && swingSavingUserSetting.Name != BestmixSwingSaving.Never.Name;

                        await ResetMaterialConstraints(formulaSaveDialogArg.SaveConstraints, formulaSaveDialogArg.SaveSwing);
                        _constraintsAreSaved = false;
                    }
                }
            }

            // Once a save goes ahead, the tracked changes count as handled. Parameter values are
            // cleared only when the dimension uses them, and the constraint flags are left as they
            // are.
            if (continueSave)
            {
                if (Entity.UseDimensionParameters)
                {
                    Entity.ChangeManagement.FormulaChanges.ClearDirty(SingleFormulaChanges.ParameterValues);
                }
                Entity.ChangeManagement.FormulaChanges.ClearDirty(SingleFormulaChanges.RecipeDeclaration);
                Entity.ChangeManagement.FormulaChanges.ClearDirty(SingleFormulaChanges.ParameterSettings);
                Entity.ChangeManagement.FormulaChanges.ClearDirty(SingleFormulaChanges.AnalysisValues);
            }

            if (continueSave)
            {
                // Runs only after any dialog was confirmed, so a cancel leaves the dimension's
                // reason unchanged.
                SetReasonForChangeOnDimension();
            }
          

            return (continueSave, formulaSaveDialogArg);
        }

        /// <summary>
        /// Closes the edited entity under a wait cursor and does nothing when no entity is loaded.
        /// </summary>
        public override async Task CloseEntity()
        {
            using (WaitCursor.CreateWaitCursor())
            {
                if (Entity == null) return;

                // Closure preparation and the controller notification happen before unlocking.
                // Exceptions from these two calls are not caught here.
                await PrepareEntityForClosureAsync();
                Controller.OnBeforeEntityClosed();
                try
                {
                    // Unlocking is attempted only when locking is enabled and the entity belongs
                    // to a lock group. A failure is passed to the exception handler and not
                    // rethrown, so closing still completes.
                    if (ShouldLockEntities)
                    {
                        if (Entity.EntityLockGroupId.HasValue)
                        {
                            await Controller.FormulaEditLockStrategy.UnlockOnFormulaEditViewClosed(Entity);
                        }
                    }
                }
                catch (Exception e)
                {
                    ExceptionHandler.Handle(e);
                }
            }
        }


        /// <summary>
        /// Runs the pre-save pipeline and returns false when saving must not continue.
        /// Active-version disabling runs only if field validation passed.
        /// </summary>
        public async Task<bool> BeforeSaving()
        {
            // With always-set-previous on but always-save-previous off, a clone of the entity is
            // kept before the shared function restores the previous solution to the original;
            // products are excluded.
            if (_alwaysSetPreviousSolution && !_alwaysSavePreviousSolution && !IsProduct)
            {
                _formulaToRestorePreviousSolutionTo = NorrorelCloner.Clone(Entity);
                await ExecuteSharedFunction(SharedFunction.FormulaRestorePreviousSolutionToOriginal);
            }

            await ExecuteRequirementsAndFinancialEquationWhenNeeded();

            var allFieldsAreValid = await base.OnBeforeEntitySave();
            if (allFieldsAreValid)
            {
                allFieldsAreValid = await TryDisableActiveVersion();
            }

            // With recipe versions on, product masters are updated for all versions only when
            // validation succeeded and the product-master view is an initialized
            // RecipeProductMastersViewModel.
            if (_appSettings.UseRecipeVersions && allFieldsAreValid)
            {
                if (FormulaProductMastersViewModel is RecipeProductMastersViewModel productMaster &&
                    FormulaProductMastersViewModel.IsInitialized)
                {
                    await productMaster.UpdateActiveProductPMForAllVersionsIfNeeded();
                }
            }

            return allFieldsAreValid;
        }
        
        /// <summary>
        /// Marks for saving every included sub-recipe whose dimension differs, by JSON diff, from
        /// the pending-changes checkpoint, then runs the same previous-solution step as
        /// BeforeSaving. It always returns true.
        /// </summary>
        public async Task<bool> BeforeSavingDimension()
        {
            List<NorrorelTypedId> changedSubRecipes = new List<NorrorelTypedId>();
            // Indexed by Id for lookup; ToDictionary throws if the checkpoint holds two
            // sub-formulas with the same Id.
            var originalChildren = _pendingChangesCheckpoint.IncludedSubFormulas
                .ToDictionary(x => x.Id, x => x);
            var jsonDiffer = new NorrorelJsonDiffPatcher();
            foreach (var subRecipe in Entity.IncludedSubFormulas)
            {
                if (subRecipe.FormulaDimension == null) continue;
                // Sub-recipes without a dimension, or absent from the checkpoint, are never
                // marked; only a non-empty change set counts.
                if (originalChildren.TryGetValue(subRecipe.Id, out var originalChild) &&
                    jsonDiffer.GetChanges(originalChild.FormulaDimension, subRecipe.FormulaDimension).Count > 0)
                {
                    changedSubRecipes.Add(subRecipe.GetTypedId());
                }
            }
            // The method name is passed along as the source of this change list.
            Entity.SubFormulaChanges.SetSubRecipesToSave(changedSubRecipes, nameof(BeforeSavingDimension));
            
            if (_alwaysSetPreviousSolution && !_alwaysSavePreviousSolution && !IsProduct)
            {
                _formulaToRestorePreviousSolutionTo = NorrorelCloner.Clone(Entity);
                await ExecuteSharedFunction(SharedFunction.FormulaRestorePreviousSolutionToOriginal);
            }
            
            return true;
        }
        
     
        
        /// <summary>
        /// Returns false only when disabling a recipe's active version is reported as failed. Every
        /// other path, including entities that are neither products nor recipes, returns true.
        /// </summary>
        private async Task<bool> TryDisableActiveVersion()
        {
            if (IsProduct || IsRecipe)
            {
                // Acts only when the active-version checkbox is still editable and the entity is
                // the active version.
                if (FormulaGeneralViewModel.IsActiveVersionCheckBoxReadOnly == false && Entity.ActiveVersion)
                {
                    if (IsProduct)
                    {
                        // Products are disabled through an API call keyed by their product master
                        // id.
                        await ExecuteFunction(
                            ApiFunction.DisableProductActiveVersionForSpecifiedProductMasterId, Entity,
                            new FunctionArgument().WithInt(((Entity as Product)!).ProductMasterId), null);
                    }
                    else if (IsRecipe && _appSettings.UseRecipeVersions)
                    {
                        // Recipes with versions go through the overridable hook below, keyed by
                        // recipe id and formula master guid; a Value on a null guid throws.
                        var result = await DisableActiveVersionForRecipe(Entity.Id, (Entity as Recipe)!.FormulaMasterGuid.Value);
                        if (result.DisabledActiveVersion == false)
                        {
                            return false;
                        }
                    }

                    // Outside save-and-close, the checkbox is locked after disabling. This also
                    // happens for recipes when recipe versions are off and nothing was disabled.
                    if (_isSaveAndClose==false)
                    {
                        FormulaGeneralViewModel.IsActiveVersionCheckBoxReadOnly = true;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Overridable hook; this default does nothing and returns a newly constructed result.
        /// </summary>
        protected virtual Task<DeactivateRecipeVersionResult> DisableActiveVersionForRecipe(int id, Guid value)
        {
            return Task.FromResult(new DeactivateRecipeVersionResult());
        }

        /// <summary>
        /// Records whether the coming save is a save-and-close, which is never the case in view
        /// mode, and does this inside a closing-tracker scope.
        /// </summary>
        public override Task SaveAndClose()
        {
            using (ClosingTracker.BeginClosing())
            {
                _isSaveAndClose = IsViewMode == false;
                return base.SaveAndClose();
            }
        }
    }
}
