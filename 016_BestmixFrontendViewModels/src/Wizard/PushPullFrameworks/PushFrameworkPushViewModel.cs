/*
 * Lists the recipes that a push of a framework recipe's values would update, lets the user pick
 * some, and then queues a backend job that runs the push. On initialization it queries the backend
 * for affected recipes and drops any that the user may not update or that are the framework recipe
 * itself. It then builds a grid that reads RecipeRows. A RepopulateRecipeRows flag on the shared
 * state makes OnActivated reload the rows. OnFinish validates the selection, may ask for a reason
 * for change, locks the target recipes, and registers a background job that runs the push and
 * releases the locks in a finally block.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.PushPull;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.FunctionArguments.QueryDefinitions;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Wizard.PushPullFrameworks
{
    public class PushFrameworkPushViewModel : WizardPageViewModelBase, IWizardFinisher
    {
        /// <summary>
        /// The source of the push: it feeds the backend query, is excluded as a target, must not
        /// share its FormulaMasterGuid with a selected row, and supplies the parameters of the
        /// user-facing messages.
        /// </summary>
        private readonly Recipe _topLevelFrameworkRecipe;
        /// <summary>
        /// The completion dialog of the background job is shown through this view model's dialog
        /// provider rather than through this page's.
        /// </summary>
        private readonly ViewModelBase _callerViewModel;
        /// <summary>
        /// Filled by the reason-for-change dialog in OnFinish; its text is passed to the backend
        /// push argument.
        /// </summary>
        public AuditTrailReasonForChange ReasonForChange;
        private NorrorelGridContext<PushFrameworkRecipeRow>? _recipesGridContext;
        private NorrorelObservableCollection<PushFrameworkRecipeRow> _recipeRows = new NorrorelObservableCollection<PushFrameworkRecipeRow>();
        /// <summary>
        /// Controls whether the version column is shown, whether the version check runs in
        /// Validate, and whether OnFinish asks for a reason for change.
        /// </summary>
        private readonly ApplicationSettings _applicationSettings;

        public override NorrorelTranslateToken DisplayToken { get; }

        public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.Button_Push;

        public NorrorelTranslateToken FinishButtonText => BestmixToken.Button_Push;

        public PushFrameworkSharedState SharedState { get; }

        public NorrorelObservableCollection<PushFrameworkRecipeRow> RecipeRows
        {
            get => _recipeRows;
            set
            {
                // Reassigning the same instance raises no change notification.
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

        public PushFrameworkPushViewModel(
            PushFrameworkSharedState sharedState,
            Recipe frameworkRecipe,
            ViewModelBase viewModel)
        {
            _callerViewModel = viewModel;
            _topLevelFrameworkRecipe = frameworkRecipe;
            DisplayToken = BestmixToken.Button_Push;
            Header = BestmixToken.UiLabel_PushFrameworkUpdatedRecipes;
            SharedState = sharedState;
            ReasonForChange = new AuditTrailReasonForChange();
            _applicationSettings = new ApplicationSettings(ClientContext);
        }

        public override async Task OnInitialized()
        {
            // Rows are loaded before the grid is built, and the flag is cleared afterwards, so a
            // flag raised before initialization does not cause a second load in OnActivated.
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
                // The flag is reset before the reload, so the rows are reloaded once per raised
                // flag.
                SharedState.RepopulateRecipeRows = false;
                await PopulateRecipeRows();
            }
        }

        private void CreateAndSetRecipesGridContext()
        {
            var recipesGridContext = new NorrorelGridContext<PushFrameworkRecipeRow>();

            // The header checkbox starts checked and calls ToggleSelectAll; rows whose IsReadOnly
            // is true keep their checkbox read-only.
            recipesGridContext
                .AddFieldCheckBox(
                    NorrorelTranslateToken.Select,
                    x => x.IsSelected,
                    isEditable: false,
                    onGridCellUserEdited: null,
                    showHeaderCheckbox: true,
                    checkboxChanged: ToggleSelectAll)
                .WithDynamicIsReadonly<PushFrameworkRecipeRow>(x => x.IsReadOnly)
                .WithHeaderCheckboxDefaultChecked();

            recipesGridContext.AddFieldText(NorrorelTranslateToken.Field_Code, x => x.Recipe.Code);
            recipesGridContext.AddFieldText(NorrorelTranslateToken.Field_Description, x => x.Recipe.DescriptionText);
            recipesGridContext.AddFieldText(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Recipe.ExtendedDescriptionText);
            recipesGridContext.AddFieldText(NorrorelTranslateToken.Field_Folder, x => x.Recipe.Folder.DisplayValue);
            recipesGridContext.AddFieldText(BestmixToken.Field_Site, x => x.Recipe.SiteDescription);
            recipesGridContext.AddFieldText(BestmixToken.Field_Customer, x => x.Recipe.CustomerDescription);

            // The version column exists only when recipe versions are in use, so grid layouts
            // differ between the two settings.
            if (_applicationSettings.UseRecipeVersions)
            {
                recipesGridContext.AddFieldText(NorrorelTranslateToken.Field_Version, x => x.Recipe.Version);
            }

            recipesGridContext.AddFieldText(BestmixToken.Field_Status, x => x.Recipe.Status.DescriptionOrNoDescription);
            recipesGridContext.AddFieldText(BestmixToken.Field_AnimalType, x => x.Recipe.AnimalType.DescriptionOrNoDescription);
            recipesGridContext.AddFieldText(BestmixToken.Field_PushPullFramework, x => x.PushPullFrameworkDescriptionOrNoDescription);
            recipesGridContext.AddFieldText(NorrorelTranslateToken.Field_Type, x => x.Recipe.DomainSubType.DisplayToken.TokenTranslatedValue);
            recipesGridContext.AddFieldText(BestmixToken.Field_Template, x => x.Recipe.RecipeTemplate.DescriptionOrNoDescription);
            recipesGridContext.AddFieldText(NorrorelTranslateToken.Field_ModifiedBy, x => x.Recipe.ModifiedBy);
            recipesGridContext.AddFieldText(NorrorelTranslateToken.Field_ModifiedOn, x => x.Recipe.ModifiedOn);

            // The column layout is stored in user settings under a key specific to this wizard
            // grid.
            recipesGridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.PushFramework_Wizard_PushRecipesGrid);
            // The grid reads RecipeRows through a lambda, so it sees the current collection even
            // after the RecipeRows setter replaces it.
            recipesGridContext.DynamicItems = () => RecipeRows;
            RecipesGridContext = recipesGridContext;
        }

        private async Task PopulateRecipeRows()
        {
            // Clearing first means that a response with no rows leaves the grid empty instead of
            // showing stale rows.
            RecipeRows.Clear();

            var framework = SharedState.SelectedPushPullFramework;

            // The framework's Filter must be a FormulaPushPullFrameworkFilter; any other type
            // makes the cast throw InvalidCastException. The cascade setting is forwarded, so the
            // backend decides whether recipes reached through other framework recipes are
            // included.
            var args = new ExecuteFormulaPushFrameworkQueryArgs(
                (Bestmix.Domain.Dtos.QueryDefinitions.PushPullFramework.FormulaPushPullFrameworkFilter)framework.Filter!,
                _topLevelFrameworkRecipe.Id,
                _topLevelFrameworkRecipe.DomainSubTypeName,
                framework.FormulaPushPullSettings.CascadePush);

            // One argument set is sent in a single-element array; the response carries the
            // candidate rows plus the ids of framework recipes with a cascade loop and of those
            // lacking rights.
            var response = await ApiClient
                .ExecuteTypedFunction<IReadOnlyCollection<ExecuteFormulaPushFrameworkQueryArgs>, FormulaPushFrameworkQueryResponse>(
                    ApiFunction.ExecuteFormulaPushFrameworkQuery,
                    new PushPullFramework(),
                    new[]
                    {
                                args
                    });

            // A cascade loop among framework recipes triggers a warning and a close request for
            // the wizard.
            if (response.FrameworkRecipeIdsWithCascadeLoop.Count > 0)
            {
                DialogProvider.ShowMessageBox(
                    this,
                    BestmixToken.ErrMsg_CascadePush_LoopDetected,
                    image: MsgBoxImage.Warning);

                Wizard.RaiseCloseWizard();
            }

            // If the user lacks rights on any framework recipe, a warning is shown and the wizard
            // is asked to close.
            if (response.FrameworkRecipeIdsWithInsufficientRights.Count > 0)
            {
                DialogProvider.ShowMessageBox(
                    this,
                    BestmixToken.UiLabel_ExecuteQueryDefinitionFilterEntitiesInsufficientRights,
                    image: MsgBoxImage.Warning);

                Wizard.RaiseCloseWizard();
            }

            // With no rows, nothing is added, and Validate will later report that nothing is
            // selected.
            if (response.Rows.Count == 0)
            {
                return;
            }

            var rows = response.Rows;

            // filtering
            var targetRecipeIds = rows.Select(x => x.RecipeId).ToList();
            // The candidate rows are matched against the cached ListRecipe list, which is awaited
            // synchronously through Result. A row whose recipe is not in the cache skips the
            // permission check and stays in the list.
            var targetRecipes = ApiClient.ListObjectCache
                .GetList<ListRecipe>()
                .Result
                .Where(x => targetRecipeIds.Contains(x.Id))
                .ToList();

            foreach (var targetRecipe in targetRecipes)
            {
                if (!PushIsAllowed(_topLevelFrameworkRecipe.Id, targetRecipe))
                {
                    // Single assumes each RecipeId occurs once in the response; two rows with the
                    // same id would throw InvalidOperationException.
                    var recipeRow = rows.Single(x => x.RecipeId == targetRecipe.Id);
                    rows.Remove(recipeRow);
                }
            }

            RecipeRows.AddRange(rows);
        }

        /// <summary>
        /// A target is allowed only if the user has Update data permission on it and it is not the
        /// source recipe; for example, source id 10 and target id 10 returns false even with full
        /// rights.
        /// </summary>
        private bool PushIsAllowed(int sourceRecipeId, ListRecipe targetRecipe)
        {
            if (!Permissions.HasDataPermission(targetRecipe, EntityPermission.Update))
            {
                return false;
            }

            if (sourceRecipeId == targetRecipe.Id)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only rows that are both visible in the grid and not read-only change, so rows hidden by
        /// grid filtering keep their previous selection.
        /// </summary>
        private void ToggleSelectAll(bool isSelected)
        {
            // VisibleItems is a delegate that may be unset and may return null; either case leaves
            // every row untouched.
            if (RecipesGridContext?.VisibleItems == null)
            {
                return;
            }

            var visibleRecipeRows = RecipesGridContext.VisibleItems();

            if (visibleRecipeRows == null)
            {
                return;
            }

            // ToList takes a snapshot before the IsSelected values change.
            foreach (var row in RecipeRows.Where(x => !x.IsReadOnly && visibleRecipeRows.Contains(x)).ToList())
            {
                row.IsSelected = isSelected;
            }
        }

        public bool Validate()
        {
            // Errors is cleared on every call, so messages from an earlier failed attempt don't
            // remain.
            Errors.Clear();

            // The at-least-one-selected check is skipped while a reload is pending, because the
            // current rows are about to be replaced.
            if (!SharedState.RepopulateRecipeRows)
            {
                if (RecipeRows.All(x => !x.IsSelected))
                {
                    Errors.Add(BestmixToken.ErrMsg_YouNeedToSelectAtLeastOneItem);
                }
            }

            if (_applicationSettings.UseRecipeVersions)
            {
                // For example, if a selected row has the same FormulaMasterGuid as the framework
                // recipe, the push is rejected even when the row's recipe id differs.
                var formulaMasterGuids = RecipeRows.Where(x => x.IsSelected).Select(x => x.Recipe.FormulaMasterGuid).ToHashSet();

                if (formulaMasterGuids.Contains(_topLevelFrameworkRecipe.FormulaMasterGuid))
                {
                    Errors.Add(BestmixToken.ErrMsg_PushNoVersionOfFrameworkRecipe);
                }
            }

            // Pushing composition or analysis limits requires the function permission to manage
            // lower and upper limits, whatever rights the user holds on the recipes.
            if ((SharedState.SelectedPushPullFramework.FormulaPushPullSettings.SetCompositionLimits || SharedState.SelectedPushPullFramework.FormulaPushPullSettings.SetAnalysisLimits)
                && !Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageLowerAndUpperLimits))
            {
                Errors.Add(BestmixToken.ErrMsg_PushLimitsNoPermisionToManageLimits);
            }

            return !Errors.Any();
        }

        public async Task<bool> OnFinish()
        {
            if (!Validate())
            {
                return false;
            }

            // The selection is a deferred query evaluated twice below; both evaluations see the
            // same rows, since nothing changes between them.
            var selectedRows = RecipeRows.Where(x => x.IsSelected);
            var targetFormulaTypedIds = selectedRows.Select(x => NorrorelTypedId.Create(BestmixDomainType.Recipe, x.RecipeId)).ToList();
            // Groups target ids by the framework formula they came from; for example, rows
            // (F1,R1), (F1,R2), (F2,R3) give {F1:[R1,R2], F2:[R3]}.
            var targetFormulaIdsByFrameworkFormulaId = selectedRows
                .GroupBy(x => x.FrameworkFormulaId)
                .ToDictionary(
                    group => group.Key,
                    group => group.Select(row => row.RecipeId).ToList()); // updatedRecipeIds

            var selectedPushPullFramework = SharedState.SelectedPushPullFramework;
            var formulaPushSettings = selectedPushPullFramework.FormulaPushPullSettings;

            // A reason is requested only when the audit trail asks for one and the push touches an
            // audited area: materials or composition constraints, nutrient constraints, or
            // parameters. Cancelling the dialog ends OnFinish with false before any lock is taken.
            if (_applicationSettings.RecipeAuditTrailAskReasonForChange)
            {
                if ((_applicationSettings.RecipeAuditTrailMaterialConstraints && (formulaPushSettings.AddMissingMaterials || formulaPushSettings.SetCompositionConstraints))
                    || (_applicationSettings.RecipeAuditTrailNutrientConstraints && formulaPushSettings.SetAnalysisConstraints)
                    || (_applicationSettings.RecipeAuditTrailParameters && formulaPushSettings.SetParameters))
                {
                    var dialog = new Norrorel.Framework.Frontend.ViewModels.CommonControls.ReasonForChangeViewModel(ReasonForChange);
                    var finished = await DialogProvider.ShowDialog(dialog, this);

                    if (!finished)
                    {
                        return false;
                    }
                }
            }

            // The target recipes are locked before the job is queued. The lock is released only in
            // QueuedFunctionJob after the backend function completes or fails.
            var entityLockHelper = new EntityLockHelper();
            var lockGroupResult = await entityLockHelper.CreateLockGroupOrShowMdc(
                EntityLockActionType.PushingFrameworkRecipe,
                targetFormulaTypedIds,
                this);

            // If the lock helper reports that the current action is cancelled, nothing is queued
            // and the method returns false.
            if (lockGroupResult == LockResult.CancelCurrentAction)
            {
                return false;
            }

            var customArg = new FormulaSaveAndExecutePushCommandsArg(
                _topLevelFrameworkRecipe,
                targetFormulaIdsByFrameworkFormulaId,
                selectedPushPullFramework.Id,
                ReasonForChange.ReasonForChange);

            // Calling the async method starts the job right away; the task manager only tracks it,
            // and OnFinish returns true without awaiting the push.
            var queuedFunctionJob = QueuedFunctionJob(customArg, entityLockHelper);
            ApplicationServices.TaskManager.RegisterRunningTask(
                PushFrameworkValuesToken(BestmixToken.UiLabel_PushFrameworkValues),
                queuedFunctionJob);

            return true;
        }

        private async Task QueuedFunctionJob(FormulaSaveAndExecutePushCommandsArg customArg, EntityLockHelper entityLockHelper)
        {
            try
            {
                // The first await enqueues the function and yields a handle; the second await
                // waits for the backend execution itself to finish.
                await (await QueuedBackendClient.EnqueueFunction(BestmixDomainType.Recipe, ApiFunction.FormulaSaveAndExecutePushCommands, customArg)).Task;
            }
            finally
            {
                // The locks are released whether the push succeeds or throws. On failure the
                // exception propagates after unlocking, so the completion dialog below appears
                // only on success.
                await entityLockHelper.UnlockEntityGroup();
            }
            _callerViewModel.DialogProvider.ShowHideableDialog(
                _callerViewModel,
                BestmixToken.UiLabel_PushFramework,
                PushFrameworkValuesToken(BestmixToken.UiLabel_PushFrameworkValuesMessage),
                BestmixToken.UiLabel_PushFrameworkValuesTitle);
        }

        /// <summary>
        /// Fills the token with the framework recipe's translated domain type name, adjusted for
        /// the UI language, and its display value.
        /// </summary>
        private NorrorelTranslateToken PushFrameworkValuesToken(NorrorelTranslateToken pushFrameworkValuesToken)
        {
            return pushFrameworkValuesToken.WithParams(
                _topLevelFrameworkRecipe.GetMappedDomainType().TranslateToken.TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization(),
                _topLevelFrameworkRecipe.DisplayValue);
        }
    }
}
