/*
 * Runs the pre-save checks for a formula being edited and decides which prompts the user sees
 * before the save goes ahead. It reads user settings for price, constraint and swing saving, the
 * list of changed sub-recipes to report, and the audit-trail app settings, and records all of
 * these in one FormulaSaveDialogArg. From that it shows either the combined save dialog or only a
 * reason-for-change dialog, then applies the outcome: it saves prices, resets material constraints
 * and saves sub-recipes. The _constraintsAreSaved field is set to true at the start and set to
 * false whenever constraints are reset. When the save continues, it clears most section dirty
 * flags and writes the reason for change onto the entity.
 */
using System.Windows;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas.Dialogs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Ingredients;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Trackers.Formula;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Caliburn.Micro;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.Native;
using Microsoft.IdentityModel.Tokens;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using Formula = Bestmix.Domain.DomainObjects.Formulas.Formula;
using Size = System.Drawing.Size;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

#nullable enable
public abstract partial class FormulaEditViewModel<TFormula> : EditViewModelBase<TFormula>, IFormulaCompositionViewModelConductor<TFormula>, IFormulaEditViewModel,
    ISharedFormula where TFormula : Domain.DomainObjects.Formulas.Formula
{
    /// <summary>
    /// showConstraints controls both the constraint and swing part of the dialog and the reset that
    /// follows it, showReasonForChange controls audit-trail prompting, and canCancel is passed into
    /// the dialog arg. The first tuple item is false when the user cancels either dialog.
    /// </summary>
    public async Task<(bool continueSave, FormulaSaveDialogArg formulaSaveDialogArg)> CheckEntityChanges(bool showConstraints = true,
        bool showReasonForChange = true, bool canCancel = true)
    {
        var continueSave = true;
        var showFormulaSaveDialog = true;
        // The dialog writes the user's choices (SavePrices, SaveConstraints, SaveSwing,
        // SaveSubRecipes, SaveSubrecipesAsFixed) back into this same arg. The code below reads
        // them from it after the dialog closes, and the arg is also returned to the caller.
        var arg = new FormulaSaveDialogArg(Entity, IsOpenedFromOtherEntity, showFormulaSaveDialog, showConstraints, canCancel);
        // This is reset to true on every call. Only the two ResetMaterialConstraints paths below
        // set it back to false.
        _constraintsAreSaved = true;

        var changedSubRecipes = new List<RecipeBase>();
        // If the setting is missing or its JSON gives null, the default is to report changed
        // sub-recipes.
        var showChangedSubFormulasInDialog =
            UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_ShowChangedSubRecipes.Name).FromJson<bool?>() ?? true;
        var ids = Entity.SubFormulaChanges.SubRecipesToNotifyUserAbout;
        if (showChangedSubFormulasInDialog && ids.Any())
        {
            // Join keeps included sub-formulas whose typed id is in the notify list, in the order
            // of IncludedSubFormulas, and it yields one entry per matching id. Concentrates and
            // clones (non-zero CloneFromId) are then dropped, and the permission filter keeps only
            // those the user may update. For example, with three ids where one is a concentrate
            // and one is not updatable, one sub-recipe remains.
            changedSubRecipes = Entity.IncludedSubFormulas.Join(ids, x => x.GetTypedId(), x => x, (x, y) => x)
                .Where(x => x is { IsConcentrate: false, CloneFromId: 0 })
                .ToList();
            changedSubRecipes = Permissions.FilterAllowedDomainObjects(changedSubRecipes, EntityPermission.Update).ToList();
            // The sub-recipe part of the dialog is switched on only if something survives both
            // filters.
            if (changedSubRecipes.Any())
            {
                arg.ShowSubRecipesPart = true;
                arg.ChangedSubRecipes = changedSubRecipes;
            }
        }

        var askUserAboutPrices = false;
        // If no price setting is stored, Always is used. That never causes a prompt, and the else
        // branch then saves prices without asking.
        var priceUserSetting = BestmixPriceSaving.GetByName(UserSettingsService.Data
                .GetValueForKey(UserSettingKey.IngredientPriceSaving.Name).FromJson<string>() ??
                                                            BestmixPriceSaving.Always.Name);
        if (Entity.HasChangedPrices())
        {
            // Changed prices cause a question only under the two on-request modes.
            if (priceUserSetting == BestmixPriceSaving.OnRequestDefaultYes || priceUserSetting == BestmixPriceSaving.OnRequestDefaultNo)
            {
                askUserAboutPrices = true;
            }
        }

        var askUserAboutConstraints = false;
        var constraintUserSetting = BestmixConstraintSaving.GetByName(UserSettingsService.Data
                .GetValueForKey(UserSettingKey.ConstraintSaving.Name).FromJson<string>() ??
                                                                      BestmixPriceSaving.Always.Name);
        var swingSavingUserSetting = BestmixSwingSaving.GetByName(UserSettingsService.Data
            .GetValueForKey(UserSettingKey.SwingSaving.Name).FromJson<string>() ?? BestmixSwingSaving.UseConstraintSettings.Name);
        // The constraint question can only come up when constraints changed. For recipes, when
        // constraints are neither set to save none nor to always save swing, and swing is enabled:
        // a swing setting that needs a dialog forces the constraint question on, while otherwise
        // swing is shown only next to a constraint question that is already needed. In both cases
        // ShowSwing follows showConstraints.
        if (Entity.ChangeManagement.ConstraintsChanged)
        {
            askUserAboutConstraints = BestmixConstraintSaving.SavingNeedsDialog(constraintUserSetting);
            {
                if (IsRecipe)
                {
                    if (!BestmixConstraintSaving.SaveNoneConstraints(constraintUserSetting) &&
                        !BestmixSwingSaving.SaveAlwaysSwingConstraints(constraintUserSetting, swingSavingUserSetting))
                    {
                        var swingEnabled = Wds.SwingEnabled();
                        var askUserAboutSwing = BestmixSwingSaving.SavingNeedsDialog(swingSavingUserSetting);
                        if (swingEnabled)
                        {
                            if (askUserAboutSwing)
                            {
                                askUserAboutConstraints = true;
                                arg.ShowSwing = showConstraints;
                            }
                            else if (askUserAboutConstraints)
                            {
                                arg.ShowSwing = showConstraints;
                            }
                        }
                    }
                }
            }
        }

        var askReasonForChangeForConstraints = false;
        var askReasonForChangeForComposition = false;
        var askReasonForChangeForParameters = false;
        var askReasonForChangeForRecipeDeclaration = false;
        var askReasonForChangeForGeneral = false;
        var askReasonForChangeParameterSettings = false;
        var askReasonForChangeForAnalysisValues = false;
        var askReasonForChangeForAllergens = false;
        var askReasonForChangeForClaims = false;
        // All reason flags stay false unless both the caller and the app setting ask for reasons.
        // Most recipe sections need their own audit-trail switch plus the section's dirty flag.
        // General and RecipeDeclaration need only the dirty flag.
        if (showReasonForChange && _appSettings.RecipeAuditTrailAskReasonForChange)
        {
            if (IsRecipe)
            {
                var materialConstraintsChanged = Entity.ChangeManagement.FormulaChanges.IsDirty(SingleFormulaChanges.MaterialConstraints);
                var materialSwingChanges = Entity.ChangeManagement.FormulaChanges.IsDirty(SingleFormulaChanges.SwingDeviations);
                var nutrientConstraintsChanged = Entity.ChangeManagement.FormulaChanges.IsDirty(SingleFormulaChanges.NutrientConstraints);
                // For example, if either the constraint setting or the swing setting is Never,
                // this is false however much the constraints changed.
                askReasonForChangeForConstraints = constraintUserSetting.Name != BestmixConstraintSaving.Never.Name &&
                                                   swingSavingUserSetting.Name != BestmixSwingSaving.Never.Name
                                                   && (_appSettings.RecipeAuditTrailMaterialConstraints &&
                                                       (materialConstraintsChanged || materialSwingChanges) ||
                                                       _appSettings.RecipeAuditTrailNutrientConstraints && nutrientConstraintsChanged);
                askReasonForChangeForParameters = _appSettings.RecipeAuditTrailParameters &&
                                                  Entity.ChangeManagement.FormulaChanges.IsDirty(SingleFormulaChanges.ParameterValues);
                askReasonForChangeForRecipeDeclaration =
                    Entity.ChangeManagement.FormulaChanges.IsDirty(SingleFormulaChanges.RecipeDeclaration);
                askReasonForChangeForGeneral = Entity.ChangeManagement.FormulaChanges.IsDirty(SingleFormulaChanges.General);
                askReasonForChangeParameterSettings = _appSettings.RecipeAuditTrailParameterSettings &&
                                                      Entity.ChangeManagement.FormulaChanges.IsDirty(SingleFormulaChanges.ParameterSettings);
                askReasonForChangeForAnalysisValues = _appSettings.RecipeAuditTrailAnalysisValues &&
                                                      Entity.ChangeManagement.FormulaChanges.IsDirty(SingleFormulaChanges.AnalysisValues);
                askReasonForChangeForAllergens = _appSettings.RecipeAuditTrailAllergens &&
                                                 Entity.ChangeManagement.FormulaChanges.IsDirty(SingleFormulaChanges.Allergens);

                askReasonForChangeForClaims = _appSettings.RecipeAuditTrailClaims &&
                                              Entity.ChangeManagement.FormulaChanges.IsDirty(SingleFormulaChanges.Claims);
                askReasonForChangeForComposition = _appSettings.RecipeAuditTrailComposition &&
                                                   Entity.ChangeManagement.FormulaChanges.IsDirty(SingleFormulaChanges.RecipeComponents);
            }

            if (IsRation)
            {
                // For rations only the SwingDeviations dirty flag is checked, together with the
                // material audit-trail switch and a constraint setting other than Never.
                var materialConstraintsChanged = Entity.ChangeManagement.FormulaChanges.IsDirty(SingleFormulaChanges.SwingDeviations);
                askReasonForChangeForConstraints = constraintUserSetting.Name != BestmixConstraintSaving.Never.Name &&
                                                   _appSettings.RecipeAuditTrailMaterialConstraints && materialConstraintsChanged;
            }
        }

        arg.AskReasonForChangeForConstraints = askReasonForChangeForConstraints;
        arg.AskReasonForChangeForComposition = askReasonForChangeForComposition;
        arg.AskReasonForChangeForParameters = askReasonForChangeForParameters;
        arg.AskReasonForChangeForRecipeDeclaration = askReasonForChangeForRecipeDeclaration;
        arg.AskReasonForChangeForGeneral = askReasonForChangeForGeneral;
        arg.AskReasonForChangeParameterSettings = askReasonForChangeParameterSettings;
        arg.AskReasonForChangeForAnalysisValues = askReasonForChangeForAnalysisValues;
        arg.AskReasonForChangeForAllergens = askReasonForChangeForAllergens;
        arg.AskReasonForChangeForClaims = askReasonForChangeForClaims;
        arg.PriceSavingUserSetting = priceUserSetting;
        arg.ConstraintSavingUserSetting = constraintUserSetting;
        arg.SwingSavingUserSetting = swingSavingUserSetting;

        // && binds tighter than ||, so a constraint question triggers the combined dialog only
        // when showConstraints is true. Any of the three conditions leads to that dialog, which
        // also collects the reason. Otherwise the else branch shows at most the plain reason
        // dialog.
        if (askUserAboutPrices ||
            askUserAboutConstraints && showConstraints ||
            arg.ShowSubRecipesPart)
        {
            // ReasonForChange is handed to the dialog. SetReasonForChangeOnEntity runs at the end,
            // only if the save continues.
            var viewModel = new FormulaSaveDialogViewModel(arg, ReasonForChange, false);
            continueSave = await DialogProvider.ShowDialog(viewModel, this);

            if (continueSave)
            {
                if (arg.SavePrices)
                {
                    await SaveIngredientPrices();
                    await SaveProductPrices();
                }

                if (showConstraints)
                {
                    // A reset happens when constraints are declined, or when they are kept without
                    // swing. Both choices are passed so the reset can keep constraints and drop
                    // only the swing.
                    if (!arg.SaveConstraints || arg.SaveConstraints && !arg.SaveSwing)
                    {
                        await ResetMaterialConstraints(arg.SaveConstraints, arg.SaveSwing);
                        _constraintsAreSaved = false;
                    }
                }

                if (arg.SaveSubRecipes)
                {
                    // The list here is the filtered one from above. SaveSubrecipesAsFixed comes
                    // from the dialog choice.
                    await SaveChangedSubRecipes(changedSubRecipes, arg.SaveSubrecipesAsFixed);
                }
            }
        }
        else
        {
            // If no combined dialog was needed, the user is asked only for a reason, and only when
            // at least one section is flagged. Cancelling that dialog stops the save.
            if (askReasonForChangeForConstraints ||
                askReasonForChangeForComposition ||
                askReasonForChangeForParameters ||
                askReasonForChangeForRecipeDeclaration ||
                askReasonForChangeForGeneral ||
                askReasonForChangeParameterSettings ||
                askReasonForChangeForAnalysisValues ||
                askReasonForChangeForAllergens ||
                askReasonForChangeForClaims)
            {
                var reasonForChangeViewModel = new ReasonForChangeViewModel(ReasonForChange);
                if (!await DialogProvider.ShowDialog(reasonForChangeViewModel, this))
                {
                    continueSave = false;
                }
            }

            if (continueSave)
            {
                // Without a dialog, prices are saved only under Always, whether or not
                // Entity.HasChangedPrices() was true. Other settings skip price saving.
                if (priceUserSetting.Name == BestmixPriceSaving.Always.Name)
                {
                    await SaveIngredientPrices();
                    await SaveProductPrices();
                }
            }

            if (continueSave)
            {
                // Settings that need no dialog are applied directly. Example: constraints Always
                // and swing Never gives SaveConstraints true and SaveSwing false, so only the
                // swing is reset. Constraints Never gives both false.
                if (constraintUserSetting.Name == BestmixConstraintSaving.Never.Name ||
                    swingSavingUserSetting.Name == BestmixSwingSaving.Never.Name)
                {
                    arg.SaveConstraints = constraintUserSetting.Name != BestmixConstraintSaving.Never.Name;
                    arg.SaveSwing = arg.SaveConstraints && swingSavingUserSetting.Name != BestmixSwingSaving.Never.Name;
                    await ResetMaterialConstraints(arg.SaveConstraints, arg.SaveSwing);
                    _constraintsAreSaved = false;
                }
            }
        }

        if (continueSave)
        {
            // Only these eight sections are cleared here. The MaterialConstraints, SwingDeviations
            // and NutrientConstraints flags are left as they are.
            Entity.ChangeManagement.FormulaChanges.ClearDirty(SingleFormulaChanges.ParameterValues);
            Entity.ChangeManagement.FormulaChanges.ClearDirty(SingleFormulaChanges.RecipeDeclaration);
            Entity.ChangeManagement.FormulaChanges.ClearDirty(SingleFormulaChanges.General);
            Entity.ChangeManagement.FormulaChanges.ClearDirty(SingleFormulaChanges.ParameterSettings);
            Entity.ChangeManagement.FormulaChanges.ClearDirty(SingleFormulaChanges.AnalysisValues);
            Entity.ChangeManagement.FormulaChanges.ClearDirty(SingleFormulaChanges.Allergens);
            Entity.ChangeManagement.FormulaChanges.ClearDirty(SingleFormulaChanges.Claims);
            Entity.ChangeManagement.FormulaChanges.ClearDirty(SingleFormulaChanges.RecipeComponents);
        }

        if (continueSave)
        {
            // This runs after every dialog and every save step, and only when the save continues.
            SetReasonForChangeOnEntity();
        }

        // The arg goes back with the flag so the caller can read the user's save choices and
        // settings.
        return (continueSave, arg);
    }
}
