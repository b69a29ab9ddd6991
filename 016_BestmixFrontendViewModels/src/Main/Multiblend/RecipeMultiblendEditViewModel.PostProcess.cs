/*
 * Starts a multiblend post-processing run for the edited entity. It checks local preconditions and
 * then runs server-side validation. It takes locks on fixed included recipes and opens a
 * three-page wizard; the pages fill a shared SharedPostProcessingInfo that is read once the wizard
 * closes. It then asks the server to calculate batches, saves the queued state to staging and
 * triggers processing. IsPostProcessingInProgress and the recipe locks stay held after staging
 * succeeds; before that point, a cancel or failure releases them in this method.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Tracking;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Reporting;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.Multiblend;
using Newtonsoft.Json;
using NorrorelEnums = Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend;

public sealed partial class RecipeMultiblendEditViewModel : EditViewModelBase<RecipeMultiblend>, IHasRelatedData
{
    #region Open

    /// <summary>
    /// The order of steps matters. Cheap local checks run first, then server validation, then
    /// locks, then the wizard. Each early exit before the locks are taken leaves nothing to clean
    /// up. Each exit after that must remove the locks and close the configuration.
    /// </summary>
    private async Task PostProcessAsync()
    {
        // Post-processing is refused for entities that have an analysis site, before any server
        // call is made.
        if (Entity.AnalysisSiteId.HasValue)
        {
            DialogProvider.ShowMessageBox(this,
                BestmixToken.ErrMsg_PostProcessingNotWhenAnalysisForSite.WithParams(BestmixToken.Field_AnalysisSite.TokenTranslatedValue),
                BestmixToken.UILabel_PostProcessing, MsgBoxButton.OK, MsgBoxImage.Error);
            return;
        }

        // Uses the optimization status already held by the helper, so an infeasible project stops
        // here without a server round trip.
        if (_viewModelHelper.ProjectOptimizationStatus == BestmixFormulaOptimizationStatus.Infeasible)
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_PostProcessingNotPossibleForInfeasibleProject, BestmixToken.UILabel_PostProcessing, MsgBoxButton.OK, MsgBoxImage.Error);
            return;
        }

        #region Post Process Validation

        // The server result arrives as JSON and is deserialized into a generic validation result.
        // Only its HasErrors flag and error tokens are used here.
        var validationResult = (await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendExecuteValidationForPostProcessing))
            .Result.Json.FromJson<RecipeMultiblendGenericValidationResult>();
        if (validationResult.HasErrors)
        {
            // Only the first error token is shown, even when several are returned. If parameters
            // are registered under that token name, they fill the message; otherwise the bare
            // token text is displayed.
            var errorTokenName = validationResult.ErrorTokenNames.First();
            if (validationResult.ErrorParametersByTokenName.TryGetValue(
                    errorTokenName, out var errorParameters))
            {
                DialogProvider.ShowMessageBox(
                    this, NorrorelTranslateToken.GetByName(validationResult.ErrorTokenNames.First()).WithParams(errorParameters.ToArray()),
                    BestmixToken.UILabel_PostProcessing, MsgBoxButton.OK, MsgBoxImage.Warning);
            }
            else
            {
                DialogProvider.ShowMessageBox(
                    this, NorrorelTranslateToken.GetByName(validationResult.ErrorTokenNames.First()),
                    BestmixToken.UILabel_PostProcessing, MsgBoxButton.OK, MsgBoxImage.Warning);
            }
            // Returning here happens before any lock or configuration is opened, so no cleanup is
            // needed.
            return;
        }

        #endregion Post Process Validation
        
        // Start The Post Processing Wizard
        var configurationsForWizard = await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.PostProcessingMultiblend);
        // The default configuration is requested with an empty selection, so it is not tied to any
        // particular recipes.
        var configuration = await ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.PostProcessingMultiblend, new SelectedEntitiesForConfiguration());
        var filterRecipesForSelect = new NorrorelFilter<ListRecipe>();

        #region Recipe Selection For Post Processing

        // Get The Recipes For Selection
        var recipeIdsToSelectFrom =
            (await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendPostProcessingGetRecipeIds))
            .Result.Json.FromJson<RecipeMultiblendPostProcessingGetRecipeIdsResult>();
        // Restricts the wizard's recipe grid to exactly the ids returned by the server.
        filterRecipesForSelect.AddFilterOrFields(x => x.Id, recipeIdsToSelectFrom.RecipeIds);
        // Fixed included recipe ids are converted to typed recipe ids, which the lock helper
        // requires for both adding and removing locks.
        var fixedIncludedRecipeTypedIds = recipeIdsToSelectFrom.FixedIncludedRecipeIds.Select(id => NorrorelTypedId.Create(BestmixDomainType.Recipe, id)).ToList();
        if (fixedIncludedRecipeTypedIds.Any())
        {
            // Locks are taken before the wizard opens. If the user cancels the lock prompt, the
            // method ends without showing the wizard.
            var addLocksResult = await _lockViewModelHelper.AddFixedSubRecipeLocksForPostProcessingOrShowMdc(fixedIncludedRecipeTypedIds, this);
            if (addLocksResult == LockResult.CancelCurrentAction) return;
        }

        // This one instance is given to all three pages. Values such as CanStartPostProcessing,
        // the save flags and the recipe ids are read from it after the wizard closes.
        var sharedInfo = new SharedPostProcessingInfo(Permissions, recipeIdsToSelectFrom.AllMainRecipeIds, recipeIdsToSelectFrom.RecipeIds, recipeIdsToSelectFrom.IncludedRecipesByMainRecipeId);
        var wizardPages = new List<IWizardPageViewModel>
        {
            new SelectConfigurationViewModel(sharedInfo, configuration, configurationsForWizard, new SelectedEntitiesForConfiguration(),
                new SelectConfigurationUserSettingKeys(NorrorelEnums.UserSettingKey.Multiblend_PostProcessing_Wizard_UseExistingConfiguration.Name,
                    NorrorelEnums.UserSettingKey.Multiblend_PostProcessing_Wizard_ChosenConfiguration.Name), _viewModelHelper.TabManager, null),
            new MultiblendPostProcessingRecipesViewModel(sharedInfo, ConfigurationObjectIndex.Main, EntityPermission.Update, !HasAccessUpdate || IsViewMode, filterRecipesForSelect, new SelectGridOptions().WithExcludeHeaders(BestmixToken.Field_Forecast)),
            new MultiblendPostProcessingSettingsViewModel(_viewModelHelper, sharedInfo, configuration)
        };

        #endregion Recipe Selection For Post Processing

        // The plugin casts the first page to SelectConfigurationViewModel. That page must
        // therefore stay first in the list, or the cast throws InvalidCastException. The window
        // size falls back to 1400 by 800 when no saved setting exists.
        var context = new WizardContext(wizardPages, [ new SaveConfigurationPlugin((SelectConfigurationViewModel)wizardPages.First(), wizardPages.OfType<IHasSelection>().ToList(),1)],
            new WizardSettings(BestmixToken.UILabel_PostProcessingMultiblendForEntity.WithParams(Entity.DisplayValue), BestmixImage.PostProcessing, UserSettingsService.Controls.GetOrCreateUserSettingForWindow(NorrorelEnums.UserSettingKey.Multiblend_PostProcessing_Wizard_Window, 1400, 800), NorrorelEnums.UserSettingKey.WizardProgressBarIsCollapsed));

        await DialogProvider.ShowWizard(context, this);
        // Processing stops when the wizard did not enable the start, or when neither main nor sub
        // products are to be saved. For example, both save flags false leads to an exit even after
        // the user confirmed. Locks are released and the configuration closed on this path.
        if (!sharedInfo.CanStartPostProcessing || (!sharedInfo.MainSaveProducts && !sharedInfo.SubSaveProducts))
        {
            if (fixedIncludedRecipeTypedIds.Any())
            {
                await _lockViewModelHelper.RemoveFixedSubRecipeLocksAfterPostProcessing(fixedIncludedRecipeTypedIds);
            }
            await ConfigurationHelper.CloseConfiguration(sharedInfo, configuration);
            return;
        }

        // The flag is set before the try block, so a failure before staging can reset it in the
        // catch below.
        IsPostProcessingInProgress = true;

        // This flag separates failures that this method cleans up (before staging) from later
        // ones, which are left to OnPostProcessingFaulted.
        var stagingCompleted = false;
        try
        {
        _currentPerformanceTimings = new List<PerformanceTiming>();

        // Build and save the forecast list
        var postProcessingId = Guid.NewGuid(); // Preserve ID used to identify this xtra post processing
        // Main and sub settings are processed by the same call. The saveable outputs are checked
        // for null below before any forecast list is loaded.
        CreateReportProcessor(sharedInfo.MainSaveProducts, sharedInfo.MainGenerateReports, sharedInfo.MainAutoPrintReport, sharedInfo.MainReportConfiguration,
            out var mainXtraApplyableEntities, out var mainXtraSaveableEntities);
        CreateReportProcessor(sharedInfo.SubSaveProducts, sharedInfo.SubGenerateReports, sharedInfo.SubAutoPrintReport, sharedInfo.SubReportConfiguration,
            out var subSaveProducts, out var subXtraSaveableEntities);

        // The forecast list is loaded once when main or sub products are saved, and both reuse the
        // same list. This relies on ForecastListId being set; Single throws if the server returns
        // no list or more than one.
        if (mainXtraSaveableEntities != null || subXtraSaveableEntities != null)
        {
            var forecastList = (await SharedBusinessServices.ExecuteFunction<List<ForecastList>>(ApiFunction.GetForecastListsByIds,
                new FunctionArgument().WithIntList(new[] { Entity.ForecastListId!.Value }))).Single();
            mainXtraSaveableEntities?.SaveForecastList(forecastList);
            if (subXtraSaveableEntities != null)
            {
                subXtraSaveableEntities.SaveForecastList(forecastList);
            }
        }

        // The setting is stored as a JSON string and parsed as a nullable bool. A JSON null falls
        // back to true, while the string "false" gives false.
        var useSelectedAdjustedFormula = ((string)UserSettingsService.Data.GetValueForKey(NorrorelEnums.UserSettingKey.UserSettingsRecipe_AutomaticEvaluationEquation.Name)!).FromJson<bool?>() ?? true;
        var useSelectedDynamicFinancialFormula = ((string)UserSettingsService.Data.GetValueForKey(NorrorelEnums.UserSettingKey.UserSettingsRecipe_AutomaticFinancialEquation.Name)!).FromJson<bool?>() ?? true;
        // Additional server data is loaded only when tags are linked and the application uses
        // product tags. The result replaces the tags in sharedInfo.
        if (sharedInfo.LinkedTags.IsNotNullOrEmpty() && _applicationSettings.UseProductTags)
        {
            var result = (await ExecuteFunction(ApiFunction.RecipeMultiblendGetAdditionalPostProcessingData, Entity,
                new FunctionArgument().WithJsonObject(sharedInfo.LinkedTags))).Result.Json.FromJson<RecipeMultiblendGetAdditionalPostProcessingDataResult>();
            sharedInfo.LinkedTags = result.LinkedTags;
        }
        
        // Need to calculate additional include recipeIds that have a defaultConstraintTypeId - otherwise the minimum number of selected recipes are not saved as 'includes'.
        var hasGhsFeature = Permissions.HasFeature(BestmixFeature.GHS);
        // Maps the selected list recipes by id. A duplicate id in the selection would make
        // ToDictionary throw.
        var recipesById = sharedInfo.Configuration.Selections.ObjectCollection1.ListObjects.Cast<ListRecipe>().ToDictionary(x => x.Id);
        // Keeps the order of sharedInfo.RecipeIds but drops ids not present in the selection. For
        // example, [3, 5, 8] with selected {3, 8} becomes [3, 8].
        var recipeIdsWithCorrectIndex = sharedInfo.RecipeIds.Where(recipesById.ContainsKey).ToList();
        const string key = "RecipeMultiblendExecutePostProcessing.MaxStagingSize";
        // A missing or non-numeric setting falls back to 100. A numeric value below 50, such as
        // "30", parses but then fails the Ensure check.
        if (!int.TryParse(ConfigurationAppSettings.Get(key), out var maxBatchSize))
        {
            maxBatchSize = 100;
        }
        Ensure.That(maxBatchSize >= 50, $"{key} must be at least 50");

        // Each remaining recipe is paired with the default constraint type that the user settings
        // give for that recipe.
        var recipeIdsWithDefaultConstraintType = recipeIdsWithCorrectIndex.Select(recipeId =>
            new RecipeIdWithDefaultConstraintType(recipeId, BestmixFormulaMaterialConstraintType.GetDefaultConstraintTypeNameFromUserSettingsForFormula(recipesById[recipeId], UserSettingsService))).ToList();
        // The server splits the recipes into queued batches bounded by maxBatchSize. It also
        // reports which recipe ids occur more than once.
        var result2 = (await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendPostProcessingCalculateBatches,
            new RecipeMultiblendPostProcessingCalculateBatchesArg(recipeIdsWithCorrectIndex, recipeIdsWithDefaultConstraintType, sharedInfo.MainRecipeIds,
                sharedInfo.IncludedRecipeIdsWithoutMain, sharedInfo.IncludedRecipesByMainRecipeId, maxBatchSize)))
            .Result.Json.FromJson<RecipeMultiblendPostProcessingCalculateBatchesResult>();

        var recipeIdsWithMultipleOccurrences = result2.RecipeIdsWithMultipleOccurrences;
        var queuedBatches = result2.QueuedBatches;
        
        // Save the post process state
        var postProcessingProgressSettings = new PostProcessingSettings(mainXtraApplyableEntities, subSaveProducts, mainXtraSaveableEntities, subXtraSaveableEntities,
            useSelectedAdjustedFormula, useSelectedDynamicFinancialFormula, hasGhsFeature);
        // The queued state records the run id, the number of recipes and the batches. It is kept
        // on the view model so later handlers can reach it.
        PostProcessingQueuedState = new PostProcessQueuedState(postProcessingId, recipeIdsWithCorrectIndex.Count, queuedBatches, sharedInfo, postProcessingProgressSettings, configuration);
        // Storing the locked ids with the queued state keeps them reachable after this method
        // returns, when the locks are no longer released here.
        PostProcessingQueuedState.LockedFixedSubRecipeIds = fixedIncludedRecipeTypedIds;
        // Once staging is saved, the outer catch filter no longer applies. From this point, locks
        // and the in-progress flag are not released by this method.
        await SavePostProcessingToStagingTable(PostProcessingQueuedState, sharedInfo, postProcessingProgressSettings);
        stagingCompleted = true;
        // Keyed by batch index; two batches with the same index would make ToDictionary throw.
        var batchRootSizesByBatchIndex = queuedBatches.ToDictionary(x => x.Index, x => x.BatchRootSize);
        
        var exceptionOrCancellation = (object?)null;
        try
        {
            // Passes the run id that was used for staging, so the server can find the staged data.
            // It also passes whether the user is in view-only mode.
            await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendTriggerPostProcessing,
                new RecipeMultiblendTriggerPostProcessingArg(postProcessingId, recipeIdsWithMultipleOccurrences, batchRootSizesByBatchIndex,
                    !HasAccessUpdate || IsViewMode));
        }
        catch (Exception e)
        {
            exceptionOrCancellation = e;
        }

        if (exceptionOrCancellation != null)
        {
            // The faulted handler runs before the exception is rethrown. ExceptionDispatchInfo
            // keeps the original stack trace. Because staging has completed, the outer catch does
            // not intercept the rethrow.
            await OnPostProcessingFaulted();
            if (exceptionOrCancellation is Exception exception)
            {
                ExceptionDispatchInfo.Capture(exception).Throw();
            }
        }
        
        exceptionOrCancellation = null; // Release
        // Progress notifications are bound to the same run id that was used for staging and the
        // trigger.
        HandlePostProgressNotifications(postProcessingId, sharedInfo, postProcessingProgressSettings);

        // Clears the method's references to the settings, batches and entity lists once they have
        // been handed to the queued state and the notification handler.
        mainXtraSaveableEntities = null;
        subXtraSaveableEntities = null;
        recipeIdsWithCorrectIndex = null;
        recipeIdsWithMultipleOccurrences = null;
        queuedBatches = null;
        postProcessingProgressSettings = null;
        }
        catch (Exception) when (!stagingCompleted)
        {
            // Only failures before staging reach here. Locks taken before the wizard are removed
            // so the fixed recipes are not left locked.
            if (fixedIncludedRecipeTypedIds.Any())
            {
                await _lockViewModelHelper.RemoveFixedSubRecipeLocksAfterPostProcessing(fixedIncludedRecipeTypedIds);
            }
            // The plain throw rethrows the original exception unchanged after the flag is reset.
            IsPostProcessingInProgress = false;
            throw;
        }
    }

    #endregion Open
}
