/*
 * A wizard page that lists the recipes a multi-push of framework recipes would update, lets the
 * user pick which to push, checks the choice and packages the push request. On initialization it
 * sends the server one query argument per selected framework recipe from the shared state. It then
 * drops rows the user may not update, sorts the rest and builds a grid bound to them. Cascade
 * loops and insufficient-rights results are written to a log file that the user may open. On
 * finish it validates, may ask for a reason for change, builds per-framework arguments, locks the
 * target recipes and stores the request in the shared state with CanStartPush set; the push itself
 * is not executed here.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Helpers;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.PushPull;
using Bestmix.Domain.Dtos.QueryDefinitions.PushPullFramework;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.FunctionArguments.QueryDefinitions;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using DomainObjectFunctionPermissions = Bestmix.Domain.DomainObjectFunctionPermissions;

namespace Bestmix.Frontend.ViewModels.Wizard.PushPullFrameworks;

/// <summary>
/// Acts as the wizard finisher: OnFinish returns false to keep the wizard open when validation, the
/// reason-for-change dialog or locking stops it, and true once the push request is stored.
/// </summary>
public class MultiPushFrameworkPushViewModel : WizardPageViewModelBase, IWizardFinisher
{
    /// <summary>
    /// Created from ClientContext; its flags decide whether version and status columns appear,
    /// whether the version check runs in Validate and whether OnFinish asks for a reason for
    /// change.
    /// </summary>
    private readonly ApplicationSettings _applicationSettings;
    private readonly EntityLockHelper _entityLockHelper;
    /// <summary>
    /// One instance for the page's lifetime; it is handed to the reason-for-change dialog, and its
    /// ReasonForChange is read when building the push request, so whatever the dialog leaves in it
    /// goes into the request.
    /// </summary>
    private readonly AuditTrailReasonForChange _reasonForChange;

    /// <summary>
    /// Starts as an empty collection, so PopulateRecipeRows can call Clear and AddRange without a
    /// null check; the grid reads it through DynamicItems.
    /// </summary>
    private NorrorelObservableCollection<PushFrameworkRecipeRow> _recipeRows = [];
    private NorrorelGridContext<PushFrameworkRecipeRow>? _recipesGridContext;

    public MultiPushFrameworkPushViewModel(PushFrameworkSharedState sharedState, EntityLockHelper entityLockHelper)
    {
        // Settings are read once here, so a change to them after the page is built does not alter
        // the grid columns that were already created.
        _applicationSettings = new ApplicationSettings(ClientContext);
        _entityLockHelper = entityLockHelper;
        _reasonForChange = new AuditTrailReasonForChange();

        DisplayToken = BestmixToken.Button_Push;
        Header = BestmixToken.UiLabel_PushFrameworkUpdatedRecipes;

        // The shared state holds the selected framework recipes, their frameworks, the repopulate
        // flag and the resulting push argument, which links this page to the rest of the wizard.
        SharedState = sharedState;
    }

    public override NorrorelTranslateToken DisplayToken { get; }

    public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.Button_Push;
    public NorrorelTranslateToken FinishButtonText => BestmixToken.Button_Push;

    public PushFrameworkSharedState SharedState { get; }

    public NorrorelObservableCollection<PushFrameworkRecipeRow> RecipeRows
    {
        get => _recipeRows;
        set
        {
            // Assigning the same instance again raises no PropertyChanged, so the grid is not
            // refreshed needlessly.
            if (Equals(_recipeRows, value))
            {
                return;
            }

            _recipeRows = value;
            OnPropertyChanged(nameof(RecipeRows));
        }
    }

    public NorrorelGridContext<PushFrameworkRecipeRow>? RecipesGridContext
    {
        get => _recipesGridContext;
        set
        {
            if (Equals(_recipesGridContext, value))
            {
                return;
            }

            _recipesGridContext = value;
            OnPropertyChanged(nameof(RecipesGridContext));
        }
    }

    public bool FinishFast => true;

    /// <summary>
    /// Rows are loaded before the grid context is built, so the grid sees filled rows on first
    /// display; the flag is cleared afterwards so OnActivated reloads only if it is set to true
    /// again later.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        await PopulateRecipeRows();

        CreateAndSetRecipesGridContext();

        SharedState.RepopulateRecipeRows = false;
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();

        if (SharedState.RepopulateRecipeRows)
        {
            // The flag is reset before the reload starts, so a reload is triggered once per
            // request to repopulate.
            SharedState.RepopulateRecipeRows = false;
            await PopulateRecipeRows();
        }
    }

    /// <summary>
    /// Builds the grid's column layout once; later reloads only change RecipeRows, which the grid
    /// reads through DynamicItems.
    /// </summary>
    private void CreateAndSetRecipesGridContext()
    {
        NorrorelGridContext<PushFrameworkRecipeRow> gridContext = new();

        // The selection column is bound to IsSelected, is read-only per row when IsReadOnly is
        // set, and has a header check box that starts checked and calls ToggleSelectAll.
        gridContext.AddFieldCheckBox(
                                     NorrorelTranslateToken.Select,
                                     x => x.IsSelected,
                                     true,
                                     null,
                                     true,
                                     ToggleSelectAll
                                    ).WithDynamicIsReadonly<PushFrameworkRecipeRow>(x => x.IsReadOnly)
                   .WithHeaderCheckboxDefaultChecked(true);

        gridContext.AddFieldLabel(BestmixToken.UiLabel_FrameworkRecipe, x => x.FrameworkRecipeDisplayValue);

        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Recipe.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Recipe.DescriptionText);
        gridContext.AddFieldLabel(
                                  NorrorelTranslateToken.Field_ExtendedDescription,
                                  x => x.Recipe.ExtendedDescriptionText
                                 );
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Recipe.Folder.DisplayValue);
        gridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Recipe.SiteDescription);
        gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Recipe.CustomerDescription);

        // Version and, further down, status columns are added only when recipe versions are in
        // use, so the column set depends on that setting.
        if (_applicationSettings.UseRecipeVersions)
        {
            gridContext.AddFieldLabel(
                                      NorrorelTranslateToken.Field_Version,
                                      x => x.Recipe.Version
                                     );
        }

        gridContext.AddFieldLabel(
                                  NorrorelTranslateToken.Field_Type,
                                  x => x.Recipe.DomainSubType.DisplayToken.TokenTranslatedValue
                                 );
        gridContext.AddFieldLabel(BestmixToken.Field_AnimalType, x => x.Recipe.AnimalType.DescriptionOrNoDescription);
        gridContext.AddFieldLabel(
                                  BestmixToken.Field_PushPullFramework,
                                  x => x.PushPullFrameworkDescriptionOrNoDescription
                                 );
        
        if (_applicationSettings.UseRecipeVersions)
        {
            gridContext.AddFieldLabel(
                                      BestmixToken.Field_Status,
                                      x => x.Recipe.Status.DescriptionOrNoDescription
                                     );
        }
        
        gridContext.AddFieldLabel(
                                  BestmixToken.Field_Template,
                                  x => x.Recipe.RecipeTemplate.DescriptionOrNoDescription
                                 );

        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ModifiedBy, x => x.Recipe.ModifiedBy);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ModifiedOn, x => x.Recipe.ModifiedOn);

        // Column settings come from the user's stored setting for this grid, or a new one is
        // created when none exists yet.
        gridContext.UserSettings =
            UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.PushFramework_Wizard_PushRecipesGrid);

        // A lambda rather than the collection itself, so the grid always reads the current
        // RecipeRows even after the property is assigned a new collection.
        gridContext.DynamicItems = () => RecipeRows;

        RecipesGridContext = gridContext;
    }

    /// <summary>
    /// Clears the rows, queries the server once for all selected framework recipes, removes rows
    /// the user may not update, adds the rest sorted, and reports cascade loops and insufficient
    /// rights as separate log prompts.
    /// </summary>
    private async Task PopulateRecipeRows()
    {
        RecipeRows.Clear();

        List<ExecuteFormulaPushFrameworkQueryArgs> innerArgs = new();

        foreach (ListRecipe targetRecipe in SharedState.SelectedFrameworkRecipesById.Values)
        {
            PushPullFramework pushPullFramework = SharedState.PushPullFrameworksByRecipeId.GetValueOrDefault(targetRecipe.Id);
            // Each framework's Filter must be a FormulaPushPullFrameworkFilter; any other type
            // makes this cast throw InvalidCastException.
            FormulaPushPullFrameworkFilter formulaPushPullFrameworkFilter =
                (FormulaPushPullFrameworkFilter)pushPullFramework.Filter;

            innerArgs.Add(
                          new ExecuteFormulaPushFrameworkQueryArgs(
                                                                   formulaPushPullFrameworkFilter,
                                                                   targetRecipe.Id,
                                                                   targetRecipe.DomainSubTypeName,
                                                                   pushPullFramework.FormulaPushPullSettings.CascadePush
                                                                  )
                         );
        }

        // All selected framework recipes go to the server in a single call, each argument carrying
        // its own filter, target recipe id, subtype name and cascade setting.
        FormulaPushFrameworkQueryResponse result =
            await ApiClient.ExecuteTypedFunction<IReadOnlyCollection<ExecuteFormulaPushFrameworkQueryArgs>, FormulaPushFrameworkQueryResponse>(
                                                                                                                                                ApiFunction
                                                                                                                                                    .ExecuteFormulaPushFrameworkQuery,
                                                                                                                                                new
                                                                                                                                                    PushPullFramework(),
                                                                                                                                                innerArgs
                                                                                                                                               );

        if (result.Rows.Count != 0)
        {
            List<PushFrameworkRecipeRow> gridList = result.Rows;

            HashSet<int> targetRecipeIds = gridList.Select(x => x.RecipeId).ToHashSet();
            // The cached recipe list is read synchronously through Result and narrowed to the
            // recipes that appear in the result; rows whose recipe is not in the cache are not
            // checked and stay in the grid.
            List<ListRecipe> recipesWithScopedRights = ApiClient.ListObjectCache.GetList<ListRecipe>().Result
                                                                .Where(x => targetRecipeIds.Contains(x.Id))
                                                                .ToList();
            HashSet<int> recipeIdsWithoutRights = [];

            foreach (ListRecipe recipe in recipesWithScopedRights)
            {
                // A recipe without update data permission has its id collected, and every row for
                // that recipe is then removed, even when several frameworks target it.
                if (!(Permissions.HasDataPermission(
                    recipe,
                    EntityPermission.Update,
                    false)))
                {
                    recipeIdsWithoutRights.Add(recipe.Id);
                }
            }

            gridList.RemoveAll(x => recipeIdsWithoutRights.Contains(x.RecipeId));

            // Rows are ordered by recipe code, then by description, so two rows with code "A1"
            // appear in description order ahead of a row with code "B2".
            RecipeRows.AddRange(gridList.OrderBy(x => x.Recipe.Code)
                                        .ThenBy(x => x.Recipe.DescriptionText)
                               );
        }

        // Each non-empty id list leads to its own log and prompt, so a result with both cascade
        // loops and rights problems shows two dialogs in turn.
        if (result.FrameworkRecipeIdsWithCascadeLoop.Count != 0)
        {
            ShowLogs(result.FrameworkRecipeIdsWithCascadeLoop,
                     BestmixToken.ErrMsg_CascadePush_loopDetected_multipush,
                     BestmixToken.ErrMsg_CascadeLoops);
        }

        if (result.FrameworkRecipeIdsWithInsufficientRights.Count != 0)
        {
            ShowLogs(result.FrameworkRecipeIdsWithInsufficientRights,
                     BestmixToken.ErrMsg_PushFramework_InsufficientRights,
                     BestmixToken.ErrMsg_InsufficientPermissions);
        }
    }

    /// <summary>
    /// The log is written before the question is shown, so it exists whether or not the user
    /// chooses to open it.
    /// </summary>
    private void ShowLogs(IEnumerable<int> recipeIdsToLog, NorrorelTranslateToken message, NorrorelTranslateToken reason)
    {
        string logFilePath = CreateLog(recipeIdsToLog, reason);

        bool? result = DialogProvider.ShowMessageBox(this, message, BestmixToken.UiLabel_PushFramework,
                                                     MsgBoxButton.YesNo, MsgBoxImage.Question,
                                                     false, false, MsgBoxResult.No);

        // Only an explicit Yes (true) opens the log; No or a null result leaves it closed.
        if (result ?? false)
        {
            NorrorelProcess.Start(logFilePath);
        }
    }

    private string CreateLog(IEnumerable<int> recipeIdsToLog, NorrorelTranslateToken reason)
    {
        // The path comes from the log helper with a fixed name and the current time; both writes
        // below append, so existing content at that path is kept.
        string logFilePath = LogFileHelper.GetLogFilePath("PushFrameworkValues", DateTime.Now);

        List<string> rowsToLog = [];

        foreach (int recipeId in recipeIdsToLog)
        {
            // Ids that are not among the selected framework recipes are skipped without logging
            // anything for them.
            if (SharedState.SelectedFrameworkRecipesById.TryGetValue(recipeId, out ListRecipe? formula))
            {
                rowsToLog.Add(formula.LoggingDisplayValue);
            }
        }

        // The header names the reason in lower case, followed by one line per logged framework
        // recipe's display value.
        File.AppendAllText(logFilePath,
                           (string)BestmixToken.ErrMsg_PushFrameworkNotPossible.WithParamsToLower(reason.TokenTranslatedValue));
        File.AppendAllLines(logFilePath, rowsToLog);

        return logFilePath;
    }

    /// <summary>
    /// Called by the header check box; it changes only rows that are both visible in the grid and
    /// not read-only, so filtered-out or locked rows keep their selection.
    /// </summary>
    private void ToggleSelectAll(bool isSelected)
    {
        // VisibleItems is a delegate that may be unset, and it can also return null; in either
        // case nothing is changed.
        if (RecipesGridContext!.VisibleItems == null)
        {
            return;
        }

        IList? visibleRecipeRows = RecipesGridContext.VisibleItems();

        if (visibleRecipeRows == null)
        {
            return;
        }

        // The matching rows are copied to a list before IsSelected is set, so the loop does not
        // enumerate RecipeRows while rows change; Contains compares rows with Equals.
        foreach (PushFrameworkRecipeRow row in RecipeRows.Where(x => x.IsReadOnly == false
                                                                     && visibleRecipeRows.Contains(x))
                                                         .ToList())
        {
            row.IsSelected = isSelected;
        }
    }

    /// <summary>
    /// Clears Errors and adds one entry per failed rule, so several problems can be reported
    /// together; the result is true only when no rule added an error.
    /// </summary>
    public bool Validate(ReadOnlyCollection<FormulaPushPullSettings> pushPullSettingsList)
    {
        Errors.Clear();

        // The at-least-one-selected check is skipped while a repopulate is pending, because the
        // current rows are about to be replaced.
        if (!SharedState.RepopulateRecipeRows)
        {
            if (RecipeRows.All(x => !x.IsSelected))
            {
                Errors.Add(BestmixToken.ErrMsg_YouNeedToSelectAtLeastOneItem);
            }
        }

        // These are rows whose target recipe is itself one of the selected framework recipes,
        // which is not allowed whatever its selection state.
        List<PushFrameworkRecipeRow> recipesBeingPushed = RecipeRows.Where(x => SharedState.SelectedFrameworkRecipesById.ContainsKey(x.RecipeId))
                                                                    .ToList();

        // A matching row in a cascade tree adds one error and a matching row outside it adds
        // another; a mix of both adds both errors.
        if (recipesBeingPushed.Any(x => x.IsPartOfCascadeTree))
        {
            Errors.Add(BestmixToken.ErrMsg_CascadePush_FrameworkRecipeIsPartOfCascadeTree);
        }

        if (recipesBeingPushed.Any(x => !x.IsPartOfCascadeTree))
        {
            Errors.Add(BestmixToken.ErrMsg_FrameworkIsAlsoATargetRecipe);
        }

        if (_applicationSettings.UseRecipeVersions)
        {
            // With versions in use, a selected row whose target shares the framework recipe's
            // FormulaMasterGuid would push into a version of that framework, which is rejected.
            if (RecipeRows.Any(x => x.FrameworkRecipe.FormulaMasterGuid == x.Recipe.FormulaMasterGuid && x.IsSelected))
            {
                Errors.Add(BestmixToken.ErrMsg_PushNoVersionOfFrameworkRecipe);
            }
        }

        // Setting composition or analysis limits in any selected framework needs the function
        // permission for managing lower and upper limits.
        if (pushPullSettingsList.Any(x => x.SetCompositionLimits || x.SetAnalysisLimits) &&
            !Permissions.HasFunctionPermission(
                                               DomainObjectFunctionPermissions.BestmixFunctionPermission
                                                                              .RecipeFunction_ManageLowerAndUpperLimits))
        {
            Errors.Add(BestmixToken.ErrMsg_PushLimitsNoPermisionToManageLimits);
        }

        return !Errors.Any();
    }

    /// <summary>
    /// Validates, may ask for a reason for change, builds one inner argument per selected framework
    /// recipe, locks all target recipes, then stores the request and sets CanStartPush in the
    /// shared state.
    /// </summary>
    public async Task<bool> OnFinish()
    {
        // One settings entry per selected framework, so a rule below applies as soon as any
        // framework enables it.
        ReadOnlyCollection<FormulaPushPullSettings> pushPullSettingsList =
            SharedState.SelectedPushPullFrameworks.Select(x => x.FormulaPushPullSettings).ToReadOnlyCollection();

        bool isValid = Validate(pushPullSettingsList);

        if (!isValid)
        {
            return false;
        }

        // The reason is asked only when the setting requires it and at least one audited change is
        // enabled: materials or composition constraints, nutrient constraints, or parameters, each
        // gated by its own audit-trail setting.
        if (_applicationSettings.RecipeAuditTrailAskReasonForChange &&
            (
                (_applicationSettings.RecipeAuditTrailMaterialConstraints &&
                 (pushPullSettingsList.Any(x => x.AddMissingMaterials) ||
                  pushPullSettingsList.Any(x => x.SetCompositionConstraints))) ||
                (_applicationSettings.RecipeAuditTrailNutrientConstraints &&
                 pushPullSettingsList.Any(x => x.SetAnalysisConstraints)) ||
                (_applicationSettings.RecipeAuditTrailParameters &&
                 pushPullSettingsList.Any(x => x.SetParameters))))
        {
            ReasonForChangeViewModel reasonForChangeViewModel =
                new(_reasonForChange,
                    (NorrorelTranslateToken?)null);

            bool continueOnOkButton =
                await DialogProvider.ShowDialog(reasonForChangeViewModel, this);

            // Closing the dialog without OK leaves the wizard on this page without locking
            // anything.
            if (!continueOnOkButton)
            {
                return false;
            }
        }

        List<FormulaExecuteMultiPushInnerArg> innerArgs = [];
        HashSet<NorrorelTypedId> targetRecipeIds = [];

        foreach (int topLevelFrameworkRecipeId in SharedState.SelectedFrameworkRecipesById.Keys)
        {
            PushPullFramework pushPullFramework =
                SharedState.PushPullFrameworksByRecipeId.GetValueOrDefault(topLevelFrameworkRecipeId);
            // Rows are taken when their direct or top-level framework is this framework recipe, so
            // cascade rows below it are pushed with it; only selected rows count.
            IEnumerable<PushFrameworkRecipeRow> rowsBeingPushed = RecipeRows
                                                                  .Where(x =>
                                                                            (
                                                                                x.FrameworkFormulaId ==
                                                                                topLevelFrameworkRecipeId
                                                                                ||
                                                                                x.TopLevelFrameworkFormulaId ==
                                                                                topLevelFrameworkRecipeId
                                                                            )
                                                                            && x.IsSelected);

            // A set collects targets, so a recipe reached through several frameworks is locked
            // only once.
            targetRecipeIds.UnionWith(
                                      rowsBeingPushed.Select(x =>
                                                                 NorrorelTypedId
                                                                     .Create(
                                                                             BestmixDomainType.Recipe,
                                                                             x.RecipeId
                                                                            )
                                                            )
                                     );

            // Grouping uses each row's direct framework: top framework 10 with rows (framework 10,
            // target 20) and (framework 20, target 30, top 10) gives {10: [20], 20: [30]}.
            Dictionary<int, List<int>> frameworkFormulaIdToTargetFormulaIds = rowsBeingPushed
                                                                              .GroupBy(x => x.FrameworkFormulaId)
                                                                              .ToDictionary(
                                                                                            group =>
                                                                                                group.Key,
                                                                                            group => group
                                                                                                     .Select(row =>
                                                                                                                 row
                                                                                                                     .RecipeId
                                                                                                            )
                                                                                                     .ToList()
                                                                                           );


            innerArgs.Add(
                          new FormulaExecuteMultiPushInnerArg(
                                                              topLevelFrameworkRecipeId,
                                                              frameworkFormulaIdToTargetFormulaIds,
                                                              pushPullFramework.Id
                                                             )
                         );
        }


        // All targets are locked in one call before anything is stored; if the user cancels, false
        // is returned and the push argument is not set.
        LockResult addLocksResult =
            await _entityLockHelper.AddLocksToGroupOrShowMdc(EntityLockActionType.PushingFrameworkRecipe,
                                                             targetRecipeIds.ToList(),
                                                             this,
                                                             true);

        if (addLocksResult == LockResult.CancelCurrentAction)
        {
            return false;
        }

        // The request combines every framework's inner argument with the reason currently held in
        // the shared reason-for-change object.
        FormulaExecuteMultiPushArg args = new(innerArgs,
                                              _reasonForChange.ReasonForChange);
        
        SharedState.MultiPushArg = args;
        // Setting this flag after the argument is stored ensures anything acting on CanStartPush
        // finds MultiPushArg already in place.
        SharedState.CanStartPush = true;

        return true;
    }
}
