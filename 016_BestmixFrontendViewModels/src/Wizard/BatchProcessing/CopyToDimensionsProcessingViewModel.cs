/*
 * Copies recipe dimension values from an optional source dimension to selected target dimensions
 * as a batch wizard step. Each activation builds one grid row for every pairing of a source recipe
 * (the selected recipes, plus their sub-recipes when that setting is on) with a target dimension,
 * and stores the recipe and dimension settings that carry validation errors. On finish, the page
 * waits for those rows, drops settings that have errors, and locks the recipes and their recipe
 * dimensions as one group. It then queues the copy as a backend job and registers a background
 * task that reports the outcome. The shared configuration holds the selections and settings from
 * earlier wizard pages and is read in both phases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Bestmix.Business.Helpers.Formulas.CopyDimensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;

/// <summary>
/// Implements ICanSave only as a no-op; the page's work happens in OnFinish through
/// IWizardFinisher.
/// </summary>
public class CopyToDimensionsProcessingViewModel : WizardPageViewModelBase, ICanSave, IWizardFinisher
{
    private INorrorelGridContext _gridContext;
    private readonly ISharedConfiguration _sharedConfiguration;

    private readonly EntityLockHelper _entityLockHelper;
    private readonly ApplicationSettings _applicationSettings;

    /// <summary>
    /// These two lists stay null until CreateCopyToDimensionsRows fills them. OnFinish reads them
    /// only after _rowsCreated has completed with true.
    /// </summary>
    private List<FormulaCopyDimensionsRecipeSettings> _sourceRecipeSettings;
    private List<FormulaCopyDimensionsTargetDimensionSetting> _targetDimensionSettings;
    /// <summary>
    /// Replaced on every activation, so OnFinish waits for the most recent row build. Its result is
    /// false when that build threw.
    /// </summary>
    private TaskCompletionSource<bool> _rowsCreated;

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Processing;

    public INorrorelGridContext GridContext
    {
        get => _gridContext;
        set
        {
            // Skips the change notification when the same context is assigned again.
            if (Equals(_gridContext, value))
            {
                return;
            }
            _gridContext = value;
            OnPropertyChanged(nameof(GridContext));
        }
    }

    /// <summary>
    /// The grid reads this collection through its DynamicItems delegate; each activation clears it
    /// and fills it again.
    /// </summary>
    public NorrorelObservableCollection<BatchProcessingCopyToDimensionRow> BatchProcessingCopyToDimensionsRows { get; } =
        new NorrorelObservableCollection<BatchProcessingCopyToDimensionRow>();

    public CopyToDimensionsProcessingViewModel(ISharedConfiguration sharedConfiguration,
                                               NorrorelTranslateToken headerToken)
    {
        _sharedConfiguration = sharedConfiguration;

        _entityLockHelper = new EntityLockHelper();
        _applicationSettings = new ApplicationSettings(ApplicationServices.ClientContext);

        Header = headerToken;
    }

    public bool CanSave => true;

    public Task<bool> Save()
    {
        // No explicit save action at this moment. Method must be here to honor the contract of the ICanSave interface.
        return Task.FromResult(true);
    }

    public async Task<bool> OnFinish()
    {
        // Null means the rows were never built, and false means building them failed. Awaiting
        // also holds the finish until an in-progress build completes.
        if (_rowsCreated == null || !await _rowsCreated.Task)
        {
            return false;
        }
        // Get settings
        int? sourceDimensionId = _sharedConfiguration.Configuration.Settings.DimensionToCopyFromId;
        // Recipe and dimension settings that have any error are left out of the job entirely, so
        // only valid ones are copied or locked.
        List<FormulaCopyDimensionsRecipeSettings> sourceRecipeSettings =
            [.._sourceRecipeSettings.Where(x => !x.Errors.Any())];
        List<FormulaCopyDimensionsTargetDimensionSetting> targetDimensionSettings =
            [.._targetDimensionSettings.Where(x => !x.Errors.Any())];

        // Create entity lock list
        List<NorrorelTypedId> typedIdsToCheckForLocks =
            sourceRecipeSettings.Select(x =>
                                            NorrorelTypedId.Create(BestmixDomainType.Recipe, x.SourceRecipeId)).Distinct()
                                .ToList();

        // Recipe dimension ids are only looked up when there is at least one valid target and one
        // valid recipe. Otherwise only the recipe ids are locked.
        if (targetDimensionSettings.Any() && typedIdsToCheckForLocks.Any())
        {
            List<int> recipesToGetDimensionsForIds = typedIdsToCheckForLocks.Select(x => x.Id).ToList();
            List<int> targetDimensionIds = targetDimensionSettings.Select(x => x.TargetDimensionId).ToList();
            // Adding the source dimension makes the recipe dimensions being copied from part of
            // the lock group as well.
            if (sourceDimensionId.HasValue)
            {
                targetDimensionIds.Add(sourceDimensionId.Value);
            }

            FunctionResponse functionResponse =
                await ApiClient.ExecuteFunction(ApiFunction.RecipeGetRecipeDimensionIdsByRecipeIdsForMultipleDimensions,
                                                new Recipe(),
                                                new RecipeGetRecipeDimensionIdsByRecipeIdsForMultipleDimensionsArg(
                                                    targetDimensionIds,
                                                    recipesToGetDimensionsForIds));
            // When the lookup fails, locking goes ahead with just the recipe ids and no message is
            // shown here.
            if (functionResponse.Success)
            {
                // The response JSON is a plain list of recipe dimension ids. Each id is wrapped as
                // a typed id of the RecipeDimension domain type.
                IEnumerable<NorrorelTypedId> recipeDimensions = functionResponse.Result.Json.FromJson<List<int>>()
                    .Select(id => NorrorelTypedId.Create(BestmixDomainType.RecipeDimension.Name, id));

                typedIdsToCheckForLocks.AddRange(recipeDimensions);
            }
        }

        // Lock entities
        if (await _entityLockHelper.CreateLockGroupOrShowMdc(EntityLockActionType.BatchProcessing,
                                                            typedIdsToCheckForLocks, this) ==
            LockResult.CancelCurrentAction)
        {
            // Returning false here aborts the finish when the lock helper reports
            // CancelCurrentAction.
            return false;
        }

        // The acquired lock group id is passed to the backend job, so the copy runs under the
        // locks taken above.
        int lockGroupId = await _entityLockHelper.GetAcquiredLockGroupId();

        // Start calculate
        IQueuedFunctionJob calculateRecipeJob =
           await QueuedBackendClient.EnqueueFunction(BestmixDomainType.Recipe, ApiFunction.FormulaCopyDimensions,
                                                     new FormulaCopyDimensionsArg()
                                                     {
                                                         EntityLockGroupId = lockGroupId,
                                                         SourceDimensionId = sourceDimensionId,
                                                         SourceRecipeSettings = sourceRecipeSettings,
                                                         TargetDimensionSettings = targetDimensionSettings,
                                                         ReasonForChange = null
                                                     });

        // Show processing dialog
        ApplicationServices.TaskManager.RegisterRunningTask(BestmixToken.UiLabel_CopyDimensions,
                                                            WaitOnResultAndShowDialog(calculateRecipeJob));
        // The queued job keeps running after this returns. Its result is reported later by
        // WaitOnResultAndShowDialog through the task manager.
        return true; // Close dialog
    }

    /// <summary>
    /// Waits on the queued job. When any recipe hit an unexpected exception, it writes a log whose
    /// first line is a fixed message followed by each recipe's display value, then offers to open
    /// it. Otherwise it shows a hideable completion dialog.
    /// </summary>
    private async Task WaitOnResultAndShowDialog(IQueuedFunctionJob queuedFunctionJob)
    {
        // Wait for calculate recipe job to finish and get result
        FormulaCopyDimensionsResult functionResult =
            await queuedFunctionJob.GetResult<FormulaCopyDimensionsResult>();

        // Process result and show message to user
        if (functionResult.RecipeIdsHavingUnexpectedException.Any())
        {
            // Display values come from the list object cache. The query is enumerated when
            // AddRange copies it into the log lines.
            IEnumerable<string> recipes = ApiClient.ListObjectCache
                .Get<ListRecipe>(functionResult.RecipeIdsHavingUnexpectedException)
                .Select(x => x.DisplayValue);

            List<string> logLines = new List<string> { "An unexpected exception occured. Dimensions were not copied for the following recipes." };
            logLines.AddRange(recipes);

            // Open log file.
            LogFileDialogHelper.WriteToLogFileAndShowOpenLogFileDialog(this, "FormulaCopyDimensions", logLines,
                                                                       BestmixToken
                                                                           .UILabel_CopyDimensionsCompleteWithExceptions,
                                                                       false);
        }
        else
        {
            DialogProvider.ShowHideableDialog(this,
                                              _sharedConfiguration.Configuration.DomainType
                                                  .TranslateToken,
                                              BestmixToken.UILabel_CopyDimensionsComplete,
                                              BestmixToken.UiLabel_CopyDimensions);
        }
    }

    /// <summary>
    /// Texts for the button that moves to this page and for the finish button. FinishFast is false
    /// for this page.
    /// </summary>
    public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.UILabel_Processing;
    public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Save;
    public bool FinishFast => false;

    /// <summary>
    /// The grid is built once here, while its rows are rebuilt on every activation so changes made
    /// on earlier pages show up.
    /// </summary>
    public override Task OnInitialized()
    {
        CreateGrid();
        return Task.CompletedTask;
    }

    public override Task OnActivated()
    {
        CreateCopyToDimensionsRows();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Defines the columns: a result image with a row tooltip, source recipe fields, template,
    /// animal type, site, target dimension and customer. The version and status columns exist only
    /// when the application settings enable them. The extended description and status columns start
    /// hidden.
    /// </summary>
    private void CreateGrid()
    {
        NorrorelGridContext<BatchProcessingCopyToDimensionRow> gridContext =
            new NorrorelGridContext<BatchProcessingCopyToDimensionRow>();

         _ = gridContext.AddFieldImage(NorrorelTranslateToken.Field_Result, x => x.Image)
                       .WithDynamicTooltipBindingPath<BatchProcessingCopyToDimensionRow>(x => x.ToolTip)
                       .WithWidthInPixels(60);
         _ = gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.SourceRecipe.Folder);
         _ = gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.SourceRecipe.Code);
         _ = gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.SourceRecipe.Description);
         _ = gridContext.AddFieldText(NorrorelTranslateToken.Field_ExtendedDescription,
                                  x => x.SourceRecipe.ExtendedDescription).WithIsVisible(false);
         _ = gridContext.AddFieldText(BestmixToken.Field_Template, x => x.FormulaTemplate.DisplayValue);
         _ = gridContext.AddFieldText(BestmixToken.Field_AnimalType, x => x.AnimalType.DisplayValue);
         _ = gridContext.AddFieldText(BestmixToken.Field_Site, x => x.Site.DisplayValue);
         _ = gridContext.AddFieldText(BestmixToken.Field_Dimension, x => x.TargetDimension.DisplayValue);
         _ = gridContext.AddFieldText(BestmixToken.Field_Customer, x => x.SourceRecipe.Customer);

        if (_applicationSettings.UseRecipeVersions)
        {
            _ = gridContext.AddFieldText(NorrorelTranslateToken.Field_Version, x => x.SourceRecipe.Version);
        }

        if (_applicationSettings.UseRecipeStatuses)
        {
            _ = gridContext.AddFieldText(BestmixToken.Field_Status, x => x.SourceRecipe.Status.DescriptionOrNoDescription)
                              .WithIsVisible(false);
        }

        // A delegate is used so the grid always reads the live row collection.
        gridContext.DynamicItems = () => BatchProcessingCopyToDimensionsRows;
        // The stored column layout is kept under a key built from the Recipe and Dimension domain
        // type names.
        gridContext.UserSettings =
            base.UserSettingsService.Controls.GetOrCreateUserSetting(
                UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(
                    BestmixDomainType.Recipe.Name, BestmixDomainType.Dimension.Name));

        GridContext = gridContext;
    }

    /// <summary>
    /// Runs as async void, so OnActivated returns before the rows exist. OnFinish synchronizes
    /// through the completion source created first here instead.
    /// </summary>
    private async void CreateCopyToDimensionsRows()
    {
        TaskCompletionSource<bool> rowsCreated = new TaskCompletionSource<bool>();
        _rowsCreated = rowsCreated;
        try
        {
        // Get source recipes
        List<ListRecipe> sourceRecipes = _sharedConfiguration.Configuration.Selections.ObjectCollection1.ListObjects.OfType<ListRecipe>().ToList();
        // Sub-recipes are appended after the user's selection. GetSubRecipes returns an empty list
        // when the setting is off or the backend call fails.
        List<ListRecipe> subRecipes = await GetSubRecipes();
        sourceRecipes.AddRange(subRecipes);


        // Make sure there are no double in the list when the subrecipes are also in de primary selection
        sourceRecipes = [.. sourceRecipes.DistinctBy(x => x.Id)];

        // With no source dimension id configured, null is passed on to the settings helper.
        ListDimension sourceDimension = _sharedConfiguration.Configuration.Settings.DimensionToCopyFromId.HasValue
            ? ApiClient.ListObjectCache.Get<ListDimension>(_sharedConfiguration.Configuration.Settings.DimensionToCopyFromId.Value)
            : null;

        List<ListDimension> targetDimensions = _sharedConfiguration.Configuration.Selections.ObjectCollection2.ListObjects.OfType<ListDimension>().ToList();

        List<DimensionSelectionItem> selectionItems = _sharedConfiguration.Configuration.Selections.DimensionSelectionItems;

        // Settings are built from the de-duplicated recipe list. ToDictionary below needs one
        // settings entry per recipe id, and the row indexers need an entry for every recipe and
        // target dimension.
        _sourceRecipeSettings = CopyToRecipeDimensionHelper.GetRecipeSettings(sourceRecipes);

        _targetDimensionSettings = CopyToRecipeDimensionHelper.GetTargetDimensionSettings(sourceDimension, targetDimensions, selectionItems);

        // These lookups feed the row construction. A recipe or dimension id with no settings entry
        // makes the indexer throw, and the catch block then marks the build as failed.
        Dictionary<int, FormulaCopyDimensionsRecipeSettings> recipeSettings = _sourceRecipeSettings.ToDictionary(x => x.SourceRecipeId);
        Dictionary<int, FormulaCopyDimensionsTargetDimensionSetting> targetDimensionSettings =
            _targetDimensionSettings.ToDictionary(x => x.TargetDimensionId);

        // Create collection
        var batchProcessingCopyToDimensionsRows = sourceRecipes.SelectMany(recipe => targetDimensions,
                                                                           (recipe, dimension) =>
                                                                               new BatchProcessingCopyToDimensionRow(
                                                                                   recipe, dimension,
                                                                                   recipeSettings[recipe.Id],
                                                                                   targetDimensionSettings[
                                                                                       dimension.Id]))
                                                               .OrderBy(x => !x.Errors.Any())
                                                               .ThenBy(x => !x.Warnings.Any())
                                                               .ThenBy(x => x.SourceRecipe.Id)
                                                               .ThenBy(x => x.TargetDimension.Id);

        // Set collection
        BatchProcessingCopyToDimensionsRows.Clear();
        // Rows come out as the cross product of recipes and targets: three recipes and two targets
        // give six rows. Because false sorts before true, rows with errors come first, then rows
        // with warnings, then clean rows, each group ordered by recipe id and then target
        // dimension id.
        BatchProcessingCopyToDimensionsRows.AddRange(batchProcessingCopyToDimensionsRows);
            // Releases any OnFinish call that is waiting for the rows.
            rowsCreated.TrySetResult(true);
        }
        catch
        {
            // Completing with false lets a waiting OnFinish return false instead of waiting
            // forever. The exception is then rethrown.
            rowsCreated.TrySetResult(false);
            throw;
        }
    }

     /// <summary>
     /// Asks the backend for the sub-recipes of the selected recipes, passing the source dimension
     /// id along.
     /// </summary>
     private async Task<List<ListRecipe>> GetSubRecipes()
    {
        if (_sharedConfiguration.Configuration.Settings.CopyValuesOfSubRecipes)
        {
            // Get all sub recipes
            int? DimensionId = _sharedConfiguration.Configuration.Settings.DimensionToCopyFromId;

            GetAllSubRecipeIdsWithParentIdsArg getAllSubRecipesIdsWithParentIdsArg = new GetAllSubRecipeIdsWithParentIdsArg()
            {
                RecipesList = new List<int>(_sharedConfiguration.Configuration.Selections.ObjectCollection1.EntityIds),
                DimensionId = DimensionId
            };

            var subRecipeResponse =
                await ExecuteFunction(ApiFunction.GetAllSubRecipeIdsWithParentIds, new Recipe(), getAllSubRecipesIdsWithParentIdsArg);
            if (!subRecipeResponse.Success)
            {
                return new List<ListRecipe>();
            }
            List<MaterialWithParent> materialWithParent =
                subRecipeResponse.Result.Json.FromJson<List<MaterialWithParent>>();
            // Multiple parents can share a sub-recipe, so a set keeps each material id once.
            HashSet<int> subRecipeIds = materialWithParent.Distinct().Select(x => x.MaterialId).ToHashSet();

            // Get list recipes
            List<ListRecipe> allListRecipes = (await ApiClient.GetListObjects<ListRecipe>(null)).ToList();
            // Fetches every list recipe and keeps those whose id is a sub-recipe id. Ids with no
            // matching list recipe are silently dropped.
            List<ListRecipe> selectedListRecipes = allListRecipes.Where(x => subRecipeIds.Contains(x.Id)).ToList();

            return selectedListRecipes;
        }

        return new List<ListRecipe>();
    }
}
