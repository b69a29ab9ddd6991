/*
 * Saves a multiblend recipe project from the edit screen in stages. Save checks that the database
 * snapshots of the global constraints exist, runs the pre-save hook, shared validation and
 * evaluation optimization, then builds the save dialog's options in HydrateSaveDialogResult and
 * shows the dialog. Once the user confirms, it saves prices (gated by CanSavePrices), then the
 * entity through the base class, then recipes, forecasts and average prices through shared
 * functions, clearing dirty flags for what was stored. The _database* fields hold the global
 * constraints as last saved and are swapped into the entity when the user chooses not to save
 * global constraints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Tracking;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Core;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Dialogs;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.FunctionArguments.ForecastLists;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.Trackers.Multiblend;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dialogs;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend
{
    public sealed partial class RecipeMultiblendEditViewModel : EditViewModelBase<RecipeMultiblend>, IHasRelatedData
    {
        /// <summary>
        /// Returns false as soon as any stage stops the save: the pre-save hook, validation errors,
        /// evaluation optimization, a cancelled dialog or a refused price save. Otherwise it
        /// returns the base save result, which the average-price step replaces when that step runs.
        /// </summary>
        public override async Task<bool> Save()
        {
            // The using declaration disposes the timer on every return path, and the intermediate
            // results mark stages along the way.
            using var sw = new StopWatchTimer("END RecipeMultiblendEditViewModel.Save");
            sw.IntermediateResult("START RecipeMultiblendEditViewModel.Save");
            // These snapshots must be loaded before saving, because further down they are swapped
            // into Entity when edited global constraints are not to be written.
            Ensure.NotNull(_databaseGlobalMaterialConstraints, $"{nameof(Save)} requires {nameof(_databaseGlobalMaterialConstraints)}");
            Ensure.NotNull(_databaseGlobalInternalMaterialConstraints, $"{nameof(Save)} requires {nameof(_databaseGlobalInternalMaterialConstraints)}");
            Ensure.NotNull(_databaseMaterialAvailabilityOverlays, $"{nameof(Save)} requires {nameof(_databaseMaterialAvailabilityOverlays)}");

            // The pre-save hook can veto the save before any backend call is made.
            var result = await OnBeforeEntitySave();
            if (result == false) { return false; }

            // Validation runs as a shared function over the shared state. Any formula error is
            // shown in a messages dialog and ends the save before the save dialog appears.
            var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendExecuteValidationForSave);
            var executeValidationResult = response.Result.Json.FromJson<RecipeMultiblendExecuteValidationForSaveResult>();
            if (executeValidationResult.FormulaErrors.Any())
            {
                var messages = new FormulaMessageRowCollection();
                messages.AddRange(executeValidationResult.FormulaErrors);
                var messagesDialog = new FormulaMessagesDialogViewModel(messages, BestmixToken.Save_Messages, UserSettingKey.Multiblend_SaveErrors_GridControl, NorrorelImage.Save);
                await DialogProvider.ShowDialog(messagesDialog, this);
                return false;
            }

            // The evaluation optimization step can also cancel the save.
            var applyEvaluationOptimizationResponse = await ApplyEvaluationOptimizationBeforeSave();
            if (applyEvaluationOptimizationResponse == false) { return false; }

            // The options object is filled from change tracking and user settings before the
            // dialog opens. The dialog edits the same instance, so its flags drive every step
            // below.
            var saveDialogResult = await HydrateSaveDialogResult();

            var saveDialog = new RecipeMultiblendSaveDialogViewModel(saveDialogResult, Entity, ReasonForChange);
            result = await DialogProvider.ShowDialog(saveDialog, this);
            
            if (!result) { return false; }
            // The flag is raised only when recipe-level saving will run. The outer finally lowers
            // it on every path, including early returns.
            if (saveDialogResult.SaveResults || saveDialogResult.SaveLocalConstraints) { IsResultProcessingInProgress = true; }
            
            try
            {
                // Prices are handled only when price changes exist and the user kept price saving
                // selected.
                if (saveDialogResult is { HasPriceChanges: true, SavePrices: true })
                {
                    // If the user declines to save prices without full permission, the whole save
                    // stops here, before the entity is written.
                    var checkResult = await CanSavePrices();
                    if (!checkResult){ return false; }

                    await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendSaveIngredientPrices);
                }

                // These references keep the user's edited global constraints so they can be put
                // back after the entity save.
                var swapGlobalMaterialConstraints = false;
                var currentGlobalMaterialConstraints = Entity.MaterialConstraints;
                var currentGlobalInternalMaterialConstraints = Entity.InternalMaterialConstraints;
                var currentGlobalExternalMaterialConstraints = Entity.ExternalMaterialConstraints;
                var currentMaterialAvailabilityOverlays = Entity.MaterialAvailabilityOverlays;
                try
                {
                    // When global constraints are dirty but the user unticked saving them, Entity
                    // temporarily carries the last-saved snapshots. That way base.Save writes the
                    // stored values and not the pending edits.
                    if (saveDialogResult.SaveGlobalConstraints == false && _viewModelHelper.ChangeManagement.ProjectChanges.IsDirty(FormulaProjectChanges.GlobalConstraints))
                    {
                        Entity.MaterialConstraints = _databaseGlobalMaterialConstraints;
                        Entity.InternalMaterialConstraints = _databaseGlobalInternalMaterialConstraints;
                        Entity.ExternalMaterialConstraints = _databaseGlobalExternalMaterialConstraints;
                        Entity.MaterialAvailabilityOverlays = _databaseMaterialAvailabilityOverlays;
                        swapGlobalMaterialConstraints = true;
                    }

                    // The base class persists the entity itself, with whichever constraint set is
                    // in place at this point.
                    result = await base.Save();

                    // The dirty flag is cleared only when the save succeeded and global
                    // constraints were selected. Unsaved edits stay dirty for the next save.
                    if (result && saveDialogResult.SaveGlobalConstraints) { _viewModelHelper.ChangeManagement.ProjectChanges.ClearDirty(FormulaProjectChanges.GlobalConstraints); }
                }
                finally
                {
                    // This runs even if base.Save throws. The values just written are cloned into
                    // the snapshot fields, so later edits cannot alias them. Then the user's
                    // unsaved constraint edits are restored to Entity.
                    if (swapGlobalMaterialConstraints)
                    {
                        _databaseGlobalMaterialConstraints = NorrorelCloner.Clone(Entity.MaterialConstraints);
                        _databaseGlobalInternalMaterialConstraints = NorrorelCloner.Clone(Entity.InternalMaterialConstraints);
                        _databaseGlobalExternalMaterialConstraints = NorrorelCloner.Clone(Entity.ExternalMaterialConstraints);
                        _databaseMaterialAvailabilityOverlays = NorrorelCloner.Clone(Entity.MaterialAvailabilityOverlays);
                        Entity.MaterialConstraints = currentGlobalMaterialConstraints;
                        Entity.InternalMaterialConstraints = currentGlobalInternalMaterialConstraints;
                        Entity.ExternalMaterialConstraints = currentGlobalExternalMaterialConstraints;
                        Entity.MaterialAvailabilityOverlays = currentMaterialAvailabilityOverlays;
                    }
                }

                // This stays null unless the recipe save below started a queued job, and the wait
                // at the end is skipped in that case.
                IQueuedFunctionJob saveRecipesJob = null;
                if (result)
                {
                    if (saveDialogResult.SaveResults || saveDialogResult.SaveLocalConstraints)
                    {
                        sw.IntermediateResult("START RecipeMultiblendEditViewModel.Save call SharedFunction");
                        // The shared function only queues the recipe save and returns the job id
                        // as JSON. The work itself continues in the background.
                        response = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendSaveRecipes
                            , new RecipeMultiblendSaveRecipesArg(saveDialogResult.SaveResults, saveDialogResult.SaveLocalConstraints, saveDialogResult.SaveSwing
                                , ReasonForChange.ReasonForChange));

                        if (response.Success)
                        {
                            var jobId = response.Result.Json.FromJson<Guid>();
                            saveRecipesJob = QueuedBackendClient.GetJob(jobId);

                            // The dirty bits to clear are assembled from the chosen options. For
                            // example, with SaveResults and SaveSwing on and SaveLocalConstraints
                            // off, the mask is SaveInfo plus MaterialSwing plus NutrientSwing.
                            FormulaChanges changes = 0;
                            if (saveDialogResult.SaveResults)
                            {
                                changes |= FormulaChanges.SaveInfo;
                            }
                            if (saveDialogResult.SaveLocalConstraints)
                            {
                                changes |= FormulaChanges.MaterialConstraints | FormulaChanges.NutrientConstraints | FormulaChanges.CompositionState;
                            }
                            if (saveDialogResult.SaveSwing)
                            {
                                changes |= FormulaChanges.MaterialSwing | FormulaChanges.NutrientSwing;
                            }

                            // The flags are cleared once the job is queued, not when it finishes.
                            _viewModelHelper.ChangeManagement.RecipeChanges.ClearDirtyOnAll(changes);
                        }

                        sw.IntermediateResult($"END {nameof(RecipeMultiblendEditViewModel)}.{nameof(Save)} call SharedFunction");
                    }
                }

                if (saveDialogResult.SaveForecasts)
                {
                    // Forecast saving is a separate shared function, and the forecast dirty flag
                    // is cleared only when the call succeeds.
                    response = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendSaveForecastList);
                    if (response.Success)
                    {
                        var executeResult = response.Result.Json.FromJson<RecipeMultiblendSaveForecastListResult>();
                        // Skipped consolidated forecast lists produce a hideable warning, but the
                        // forecast flag is still cleared below.
                        if (executeResult.SkippedConsolidatedForecastLists) { DialogProvider.ShowHideableDialog(this, BestmixDomainType.RecipeMultiblend.TranslateToken, BestmixToken.MsgBox_MultiblendCannotSaveConsolidatedForecastValues, buttons: MsgBoxButton.OK, image: MsgBoxImage.Warning); }

                        _viewModelHelper.ChangeManagement.ProjectChanges.ClearDirty(FormulaProjectChanges.Forecast);
                    }
                }

                if (saveDialogResult.SaveAveragePrices)
                {
                    // Average prices are written only if the user may update the site overlay of
                    // every site used by market or stock constraints. Otherwise an error message
                    // is shown and the result is left unchanged.
                    if (ChechPermissionForSiteOverlays())
                    {
                        // The pricelist id travels in the Int field and is null when no pricelist
                        // is set.
                        var averagePriceResult = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendSaveIngredientAveragePrices,
                            new FunctionArgument { Int = saveDialogResult.Pricelist?.Id });
                        result = averagePriceResult;
                    }
                    else
                    {
                        DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_YouCannotSaveBecauseYouHaveInsufficientPermission, BestmixToken.MsgBox_SaveNotPossibleTitle);
                    }
                }

                // Wait for Saving Recepies to get finished
                if (saveRecipesJob != null)
                {
                    // Awaiting the queued job keeps Save, and the processing flag, active until
                    // the recipes are stored.
                    await saveRecipesJob.Task;
                }
            }
            finally 
            {
                IsResultProcessingInProgress = false;
            }

            return result;
        }

        /// <summary>
        /// Builds the save dialog's defaults. Recipe options are set only with update permission on
        /// every non-fixed recipe, forecasts only with forecast permission or a multi-dimension
        /// entity, and prices and average prices from their own changes. Any option not reached
        /// stays at the object's initial value.
        /// </summary>
        private async Task<RecipeMultiblendSaveDialogResult> HydrateSaveDialogResult()
        {
            var saveDialogResult = new RecipeMultiblendSaveDialogResult
            {
                SaveGlobalConstraints = _viewModelHelper.ChangeManagement.ProjectChanges.IsDirty(FormulaProjectChanges.GlobalConstraints),
            };

            // Fixed recipes are left out of the permission check. Their lists can still change,
            // which the composition-state flag below captures.
            var formulaDatas = await _viewModelHelper.GetMainFormulas();
            // Apply global permission check
            var listRecipes = formulaDatas.Where(x => x.IsRecipe && x.IsFixed == false)
                .Select(x => (IMultiblendListFormula)x.Model.ListFormula)
                .OfType<ListRecipe>().ToList();

            // Without update permission on all the collected recipes, the whole recipe block is
            // skipped and results, local constraints and swing stay unset.
            var chechForPermissionResult = Permissions.HasDataPermissionForAll(listRecipes, EntityPermission.Update);

            // lists can still be changed even if the formula is fixed
            var changeManagementHasFixedFormulaChanges = _viewModelHelper.ChangeManagement.RecipeChanges.HasDirty(FormulaChanges.CompositionState);
            
            // Recepies
            if (chechForPermissionResult)
            {
                var hasChangesResults = _viewModelHelper.ChangeManagement.RecipeChanges.HasDirty(FormulaChanges.SaveInfo);
                saveDialogResult.SaveResults = hasChangesResults;
                saveDialogResult.HasLocalConstraintChanges = _viewModelHelper.ChangeManagement.RecipeChanges.HasDirty(FormulaChanges.MaterialConstraints)
                    || _viewModelHelper.ChangeManagement.RecipeChanges.HasDirty(FormulaChanges.NutrientConstraints)
                    || changeManagementHasFixedFormulaChanges;

                // The setting is stored as a JSON string, and a missing value falls back to the
                // given default name.
                var constraintSaving = BestmixConstraintSaving.GetByName(UserSettingsService.Data.GetValueForKey(UserSettingKey.ConstraintSaving.Name).FromJson<string>() ?? BestmixPriceSaving.Always.Name);
                // Local constraints are preselected only when they changed and the setting is
                // OnRequestDefaultYes or Always.
                saveDialogResult.SaveLocalConstraints = saveDialogResult.HasLocalConstraintChanges && (constraintSaving == BestmixConstraintSaving.OnRequestDefaultYes || constraintSaving == BestmixConstraintSaving.Always);
                // Because && binds tighter than ||, composition-state changes make the option
                // changeable even under Always or Never. Without them, only the on-request
                // settings allow a change.
                saveDialogResult.CanChangeLocalConstraintSaving = constraintSaving != BestmixConstraintSaving.Always && constraintSaving != BestmixConstraintSaving.Never || changeManagementHasFixedFormulaChanges;

                var swingSaving = BestmixSwingSaving.GetByName(UserSettingsService.Data.GetValueForKey(UserSettingKey.SwingSaving.Name).FromJson<string>()
                                                               ?? BestmixSwingSaving.UseConstraintSettings.Name);
                saveDialogResult.ShowSwing = Wds.SwingEnabled();
                saveDialogResult.HasSwingChanges = _viewModelHelper.ChangeManagement.RecipeChanges.HasDirty(FormulaChanges.MaterialSwing)
                    || _viewModelHelper.ChangeManagement.RecipeChanges.HasDirty(FormulaChanges.NutrientSwing);
                // Swing is preselected only together with local constraints. For example, with
                // local constraints saved, swing changes present and AskDefaultNo, SaveSwing stays
                // false but the user may still tick it.
                saveDialogResult.SaveSwing = saveDialogResult.SaveLocalConstraints && saveDialogResult.HasSwingChanges && (swingSaving == BestmixSwingSaving.UseConstraintSettings || swingSaving == BestmixSwingSaving.AskDefaultYes);
                saveDialogResult.CanChangeSwingSaving = saveDialogResult.HasSwingChanges
                    && constraintSaving != BestmixConstraintSaving.Never
                    && (swingSaving == BestmixSwingSaving.UseConstraintSettings || swingSaving == BestmixSwingSaving.AskDefaultYes || swingSaving == BestmixSwingSaving.AskDefaultNo);
            }

            // Forecast
            if (Entity.IsMultiDimension || Permissions.HasDataPermission(Entity.ForecastList, EntityPermission.Update))
            {
                // Forecasts are offered only when the forecast data is dirty.
                saveDialogResult.SaveForecasts = _viewModelHelper.ChangeManagement.ProjectChanges.IsDirty(FormulaProjectChanges.Forecast);
            }

            // Prices
            saveDialogResult.HasPriceChanges = _viewModelHelper.ChangeManagement.ProjectChanges.IsDirty(FormulaProjectChanges.MaterialPrice);
            if (saveDialogResult.HasPriceChanges)
            {
                // The price-saving preference is read like the other settings, with Always as the
                // fallback name.
                saveDialogResult.BestmixPriceSaving = BestmixPriceSaving.GetByName(UserSettingsService.Data.GetValueForKey(UserSettingKey.IngredientPriceSaving.Name).FromJson<string>()
                                                                                   ?? BestmixPriceSaving.Always.Name);
                // Prices are preselected for OnRequestDefaultYes and Always, and left off for the
                // other preferences.
                saveDialogResult.SavePrices = saveDialogResult.BestmixPriceSaving == BestmixPriceSaving.OnRequestDefaultYes || saveDialogResult.BestmixPriceSaving == BestmixPriceSaving.Always;
            }

            // Average prices
            var applyWithResults = _viewModelHelper.ChangeManagement.ProjectChanges.IsDirty(FormulaProjectChanges.MaterialPrice) || _viewModelHelper.ChangeManagement.RecipeChanges.HasDirty(FormulaChanges.SaveInfo);
            // Average prices need stock calculation on the entity, stock applied, price or result
            // changes, and an optimized solver status all at once.
            saveDialogResult.IsSaveAveragePricesEnabled = Entity.CalculateWithStock && _viewModelHelper.ApplyStock && applyWithResults && _viewModelHelper.ChangeManagement.SolverStatus.CurrentValue() == MultiblendSolverStatus.Optimized;
            if (saveDialogResult.IsSaveAveragePricesEnabled)
            {
                saveDialogResult.SaveAveragePrices = _viewModelHelper.SaveAveragePrices;
                // The remembered average pricelist is used only when average-price saving was
                // already on. Otherwise Pricelist keeps its current value.
                saveDialogResult.Pricelist = _viewModelHelper.SaveAveragePrices ? _viewModelHelper.AveragePriceList : saveDialogResult.Pricelist;
            }

            var showFixedConstraintsMessage =_viewModelHelper.ChangeManagement.RecipeChanges.HasDirty(FormulaChanges.MaterialConstraints);
            var showRichConstraintsMessage = _viewModelHelper.ChangeManagement.RecipeChanges.HasDirty(FormulaChanges.NutrientConstraints);
            var showParametersMessage = _viewModelHelper.ChangeManagement.RecipeChanges.HasDirty(FormulaChanges.CompositionState);
            // A reason for change is asked only when the audit trail requests it and at least one
            // audited kind of change (material constraints, nutrient constraints, parameters) is
            // dirty with its own audit setting on.
            saveDialogResult.ShowReasonForChange = _applicationSettings.RecipeAuditTrailAskReasonForChange
                && ((_applicationSettings.RecipeAuditTrailMaterialConstraints && showFixedConstraintsMessage) || (_applicationSettings.RecipeAuditTrailNutrientConstraints && showRichConstraintsMessage) || (_applicationSettings.RecipeAuditTrailParameters && showParametersMessage));

            return saveDialogResult;
        }

        /// <summary>
        /// Collects the distinct site ids of market and stock constraints, where -1 is excluded
        /// because it is not tied to one site. It then keeps the cached sites among them that the
        /// user may update as ingredient pricelist site overlays.
        /// </summary>
        private bool ChechPermissionForSiteOverlays()
        {
            var marketSiteIds = Entity.MaterialMarketConstraints
                .Where(x => x.SiteId != -1).Select(x => (x.MaterialTypedId, x.SiteId));

            var stockSiteIds = Entity.MaterialStockConstraints
                .Where(x => x.SiteId != -1).Select(x => (x.MaterialTypedId, x.SiteId));

            var siteIds = marketSiteIds.Concat(stockSiteIds).Select(x => x.Item2).Distinct().ToList();

            // A site id missing from the list cache drops out here, which lowers the count
            // compared below.
            var sites = ApiClient.ListObjectCache.Get<ListSite>().Where(x => siteIds.Contains(x.Id)).ToList();
            sites = Permissions.FilterForGivenDomainTypeSecurityProperty(sites,
                BestmixDomainType.IngredientPricelistSiteOverlay,
                "SiteId", EntityPermission.Update);

            // Permission holds only when every collected site survives the filter. For example,
            // ids {3, 7} with only site 3 allowed gives 1 against 2, which returns false. With no
            // site-specific constraints both counts are 0, so the result is true.
            if (new HashSet<int>(sites.Select(x => x.Id)).Count() == siteIds.Count) { return true; }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The backend returns the ids of ingredients whose prices the user may not update. A null
        /// JSON payload or an empty list lets the save go ahead without asking.
        /// </summary>
        private async Task<bool> CanSavePrices()
        {
            var dialogResponse = true;
            var missingPermissions = (await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendCheckIngredientPricePermissions)).Result.Json
                ?.FromJson<List<int>>();
            if (!missingPermissions.IsNullOrEmpty())
            {
                // The question defaults to No, and a dialog closed without an answer also counts
                // as No through GetValueOrDefault.
                dialogResponse =
                    DialogProvider.ShowMessageBox(this,
                        BestmixToken.MsgBox_SavePricesWithNoPermission,
                        title: BestmixToken.MsgBox_SavePricesTitle, buttons: MsgBoxButton.YesNo,
                        image: MsgBoxImage.Question, defaultButton: MsgBoxResult.No).GetValueOrDefault();
            }

            if (!dialogResponse) { return false; }
            return true;
        }

        /// <summary>
        /// The validator is built synchronously from this view model, the project template and the
        /// data language, and then wrapped in a completed task.
        /// </summary>
        private Task<IValidator> CreateValidator()
        {
            return Task.FromResult<IValidator>(new RecipeMultiblendValidator(this, _viewModelHelper.ProjectTemplate, Wds.DataLanguageId));
        }
    }
}
