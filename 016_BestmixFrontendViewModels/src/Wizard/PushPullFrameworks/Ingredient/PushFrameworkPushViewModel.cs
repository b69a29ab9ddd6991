/*
 * A wizard page lists the ingredients that can receive values from a framework ingredient and
 * pushes the settings of the chosen push-pull framework to the rows the user selects.
 * Initialization loads the rows through a helper, using the framework held in the shared state,
 * and then builds the grid. Later activations reload the rows only when the shared state flags a
 * framework change. Finishing checks that at least one row is selected and may ask for a reason
 * for change. It then starts the push as a background task registered with the task manager and
 * returns true without waiting for the push to complete.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.FunctionArguments.Ingredients;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.PushPullFrameworks.Ingredient;

public class PushFrameworkPushViewModel : WizardExPageViewModelBase, IWizardExFinisher
{
    private readonly Domain.DomainObjects.Ingredient _frameworkIngredient;
    private readonly ViewModelBase _callerViewModel;
    /// <summary>
    /// Starts empty so that Clear and AddRange in PopulateIngredientRows work on the same instance
    /// that the grid reads through DynamicItems.
    /// </summary>
    private NorrorelObservableCollection<Domain.Dtos.PushFrameworkIngredientRow> _ingredientRows = [];
    private NorrorelGridContext<PushFrameworkIngredientRow> _ingredientsGridContext;
    private readonly ApplicationSettings _applicationSettings;

    public override NorrorelTranslateToken DisplayToken { get; }
    /// <summary>
    /// The reason-for-change dialog fills this object. Its ReasonForChange value goes into the push
    /// argument, and it keeps its default contents when the dialog is never shown.
    /// </summary>
    public AuditTrailReasonForChange ReasonForChange;
    public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.Button_Push;
    public NorrorelTranslateToken FinishButtonText => BestmixToken.Button_Push;
    public PushFrameworkSharedState SharedState { get; }

    public NorrorelObservableCollection<Domain.Dtos.PushFrameworkIngredientRow> IngredientRows
    {
        get { return _ingredientRows; }
        set
        {
            if (Equals(_ingredientRows, value))
                return;

            _ingredientRows = value;
            OnPropertyChanged(nameof(IngredientRows));
        }
    }

    public NorrorelGridContext<PushFrameworkIngredientRow> IngredientsGridContext
    {
        get
        {
            return _ingredientsGridContext;
        }
        set
        {
            if (Equals(_ingredientsGridContext, value))
                return;

            _ingredientsGridContext = value;
            OnPropertyChanged(nameof(IngredientsGridContext));
        }
    }

    public PushFrameworkPushViewModel(PushFrameworkSharedState sharedState,
                                      Domain.DomainObjects.Ingredient frameworkIngredient,
                                      ViewModelBase viewModel) : base()
    {
        _callerViewModel = viewModel;
        _frameworkIngredient = frameworkIngredient;
        DisplayToken = BestmixToken.Button_Push;
        Header = BestmixToken.UiLabel_PushFrameworkUpdatedIngredients;
        SharedState = sharedState;
        ReasonForChange = new();
        // Its flags decide whether the article columns exist and whether OnFinish asks for a
        // reason for change.
        _applicationSettings = new(ClientContext);
    }
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // The rows are loaded before the grid is built. Clearing the flag afterwards means
        // OnActivated reloads only after a later framework change sets it again.
        await PopulateIngredientRows();
        CreateAndSetIngredientsGridContext();
        SharedState.RepopulateIngredientRows = false;
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();
        if (SharedState.RepopulateIngredientRows)
        {
            // The flag is cleared before the awaited reload. A change that sets it again during
            // the load therefore survives and triggers another reload on the next activation.
            SharedState.RepopulateIngredientRows = false;
            await PopulateIngredientRows();
        }
    }

    private void CreateAndSetIngredientsGridContext()
    {
        var ctx = new NorrorelGridContext<PushFrameworkIngredientRow>();
        // The header checkbox calls ToggleSelectAll, and read-only rows get a checkbox that cannot
        // be changed.
        ctx.AddFieldCheckBox(NorrorelTranslateToken.Select,
                             x => x.IsSelected,
                             true,
                             null,
                             true,
                             ToggleSelectAll)
                            .WithDynamicIsReadonly<PushFrameworkIngredientRow>(x => x.IsReadOnly)
                            .WithHeaderCheckboxDefaultChecked();

        ctx.AddFieldText(NorrorelTranslateToken.Field_Code, x => x.Ingredient.Code);
        ctx.AddFieldText(NorrorelTranslateToken.Field_Description, x => x.Ingredient.DescriptionText);
        ctx.AddFieldText(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ingredient.ExtendedDescriptionText).WithIsVisible(false);
        ctx.AddFieldText(NorrorelTranslateToken.Field_Folder, x => x.Ingredient.Folder.DisplayValue);
        ctx.AddFieldText(BestmixToken.Field_Customer, x => x.Ingredient.CustomerDescription);
        ctx.AddFieldText(BestmixToken.Field_Status, x => x.Ingredient.Status.DescriptionOrNoDescription);
        ctx.AddFieldText(BestmixToken.Field_PushPullFramework, x => x.PushPullFrameworkDescriptionOrNoDescription);
        ctx.AddFieldText(BestmixToken.Field_Template, x => x.Ingredient.IngredientTemplate.DescriptionOrNoDescription);
        ctx.AddFieldText(NorrorelTranslateToken.Field_ModifiedBy, x => x.Ingredient.ModifiedBy);
        ctx.AddFieldText(NorrorelTranslateToken.Field_ModifiedOn, x => x.Ingredient.ModifiedOn);

        // The two article columns are added, hidden, only when articles are in use.
        if (_applicationSettings.UseArticles)
        {
            ctx.AddFieldText(NorrorelTranslateToken.Field_ArticleCode, x => x.Ingredient.ArticleCode).WithIsVisible(false);
            ctx.AddFieldText(NorrorelTranslateToken.Field_ArticleDescription, x => x.Ingredient.ArticleDescription).WithIsVisible(false);
        }
        ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.PushFramework_Wizard_PushIngredientsGrid);
        // A lambda lets the grid read whatever collection IngredientRows holds at the time, even
        // if the property is replaced later.
        ctx.DynamicItems = () => IngredientRows;
        IngredientsGridContext = ctx;
    }

    private async Task PopulateIngredientRows()
    {
        // The rows are cleared and refilled in place, so the grid keeps the same collection
        // instance.
        IngredientRows.Clear();
        var helper = new IngredientPushPullFrameworkWizardHelper(this);
        var ingredientRows = await helper.GetIngredientsForIngredientPush(_frameworkIngredient, SharedState.SelectedPushPullFramework);
        IngredientRows.AddRange(ingredientRows);
    }

    private void ToggleSelectAll(bool isSelected)
    {
        // Read-only rows keep their state. For example, with five rows of which two are read-only,
        // selecting all changes three.
        IngredientRows.Where(x => !x.IsReadOnly)
                      .ForEach(x => x.IsSelected = isSelected);
    }

    public override Task<bool> EvaluatePage()
    {
        Errors.Clear();
        // All returns true on an empty collection, so an empty list also produces this error.
        if (IngredientRows.All(x => !x.IsSelected))
            Errors.Add(BestmixToken.ErrMsg_YouNeedToSelectAtLeastOneItem);
        return Task.FromResult(!Errors.Any());
    }

    public async Task<bool> OnFinish()
    {
        // The returned bool is ignored. Errors is checked instead, which gives the same result.
        await EvaluatePage();

        if (Errors.Any())
            return false;

        // This is a deferred query. It is evaluated by ToList inside PushFramework, which runs
        // synchronously before that method's first await, so the selection is captured when
        // PushFramework is called.
        var selectedIngredientRows = IngredientRows.Where(x => x.IsSelected);
        var selectedPushPullFramework = SharedState.SelectedPushPullFramework;
        var selectedPushPullSettings = selectedPushPullFramework.IngredientPushPullSettings;
        // The reason is requested only when both audit-trail settings are on and the framework
        // overwrites at least one kind of analysis. Cancelling the dialog returns false before any
        // push starts.
        if (_applicationSettings.IngredientAuditTrailAskReasonForChange &&
            _applicationSettings.IngredientAuditTrailAnalysisValues)
        {
            if (selectedPushPullSettings.OverwriteSiteAnalysis ||
                selectedPushPullSettings.OverwriteGeneralAnalysis ||
                selectedPushPullSettings.OverwriteCustomerAnalysis)
            {
                var rfc = new ReasonForChangeViewModel(ReasonForChange);
                if (!await DialogProvider.ShowDialog(rfc, this))
                    return false;
            }
        }

        // The task is not awaited here. It runs under the task manager with a label that names the
        // framework ingredient, and OnFinish returns true immediately.
        var task = PushFramework(selectedIngredientRows, selectedPushPullSettings);
        ApplicationServices.TaskManager.RegisterRunningTask(PushFrameworkValueToken(BestmixToken.UiLabel_PushFrameworkValues), task);
        return true;
    }
    private async Task PushFramework(IEnumerable<Domain.Dtos.PushFrameworkIngredientRow> selectedIngredientRows,
                                     Domain.Dtos.PushPull.IngredientPushPullSettings selectedPushPullSettings)
    {
        var arg = new IngredientPushFrameworkArg
        {
            SourceIngredientId = _frameworkIngredient.Id,
            TargetIngredientIds = selectedIngredientRows.Select(x => x.IngredientId).ToList(),
            ReasonForChange = ReasonForChange.ReasonForChange,
            Settings = selectedPushPullSettings
        };
        // The function is queued on the backend, and awaiting its Task waits for completion. If
        // the backend call throws, the exception ends the registered task and the result dialog is
        // not shown.
        var task = await QueuedBackendClient.EnqueueFunction(BestmixDomainType.Ingredient, ApiFunction.IngredientPushFramework, arg);
        await task.Task;
        DialogProvider.ShowHideableDialog(this,
                                          BestmixToken.UiLabel_PushFramework,
                                          PushFrameworkValueToken(BestmixToken.UiLabel_PushFrameworkValuesMessage),
                                          BestmixToken.UiLabel_PushFrameworkValuesTitle);
    }

    /// <summary>
    /// Fills the token with the ingredient's domain type name, lowercased by the UI-language rule,
    /// and with the ingredient's display value. The ?. passes null when there is no translated
    /// value.
    /// </summary>
    private NorrorelTranslateToken PushFrameworkValueToken(NorrorelTranslateToken pushFrameworkValueToken)
    {
        return pushFrameworkValueToken.WithParams(
                                       _frameworkIngredient.GetMappedDomainType().TranslateToken
                                                           .TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization(),
                                       _frameworkIngredient.DisplayValue);
    }
}
