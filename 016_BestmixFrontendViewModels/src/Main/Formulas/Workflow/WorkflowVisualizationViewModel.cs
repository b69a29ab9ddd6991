/*
 * Loads a recipe's workflow steps from the API and turns each one into a display step that carries
 * its compliance and approval log texts. The constructor keeps the close callback, fixes the
 * button bar, loads the window's stored setting and sets up the close command. VisualizationSteps
 * stays null until RefreshVisualizationScreen has run. The bound properties raise change
 * notifications only when their value really changes.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Recipes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.Workflow;

public class WorkflowVisualizationViewModel : ViewModelBase, IHasWindowUserSetting
{
    /// <summary>
    /// Run when the view model is deactivated with close, then cleared, so it runs at most once.
    /// </summary>
    private Action _closeAction;
    private bool _isButtonBarVisible;
    private bool _isWorkflowClosed;
    private ObservableCollection<WorkflowVisualizationStep> _visualizationSteps;

    public override NorrorelImage Image => BestmixImage.Workflow;

    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_WorkflowForRecipe.WithParams(Entity.Workflow.DescriptionOrNoDescription, Entity.DisplayValue);

    public WindowUserSetting WindowUserSetting { get; }

    public System.Windows.Input.ICommand CloseCommand { get; }

    public Recipe Entity { get; }

    public NorrorelMenuItemCollection Buttons { get; }

    public bool IsButtonBarVisible
    {
        get => _isButtonBarVisible;
        private set
        {
            if (_isButtonBarVisible == value) return;
            _isButtonBarVisible = value;
            OnPropertyChanged();
        }
    }

    public bool IsWorkflowClosed
    {
        get => _isWorkflowClosed;
        private set
        {
            if (_isWorkflowClosed == value) return;
            _isWorkflowClosed = value;
            OnPropertyChanged();
        }
    }

    public ObservableCollection<WorkflowVisualizationStep> VisualizationSteps
    {
        get => _visualizationSteps;
        private set
        {
            // A refresh always assigns a new collection, so the notification fires and the view
            // rebinds to the new list.
            if (Equals(_visualizationSteps, value)) return;
            _visualizationSteps = value;
            OnPropertyChanged();
        }
    }

    public WorkflowVisualizationViewModel(Action closeAction,
                                          Recipe entity,
                                          NorrorelMenuButton approveStepButton,
                                          NorrorelMenuButton rejectStepButton,
                                          NorrorelMenuButton proceedButton)
    {
        _closeAction = closeAction;
        Entity = entity;
        // The bar keeps this order: approve, reject, proceed.
        Buttons = [approveStepButton, rejectStepButton, proceedButton];

        // The key is built from the Recipe category and the workflow window's setting name, so
        // every instance of this window shares one stored setting.
        var settingKey = NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Recipe, UserSettingKey.Recipe_WorkflowVisualization_Window.Name);
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(settingKey);

        CloseCommand = CommandBuilder.CreateAsync(async _ => { await TryCloseAsync(); });
    }

    public override async Task OnDeactivated(bool close)
    {
        if (close)
        {
            // The null-conditional call covers a missing callback, and nulling the field
            // afterwards stops a second closing deactivation from invoking it again.
            _closeAction?.Invoke();
            _closeAction = null;
        }

        await base.OnDeactivated(close);
    }

    public async Task RefreshVisualizationScreen(bool isButtonBarVisible)
    {
        // The creator is looked up in the cache by domain key; if it is not found, the argument
        // gets a null creator id.
        var createdByUser = ApiClient.ListObjectCache.Get<ListUser>(OverwritableObject.CreateDomainKey(Entity.CreatedBy));

        // StatusId and WorkflowId are read with .Value, so the recipe must have both set or
        // building the argument throws.
        var argument = new RecipeGetWorkflowStepsArg
        {
            RecipeId = Entity.Id,
            RecipeStatusId = Entity.StatusId!.Value,
            RecipeWorkflowId = Entity.WorkflowId!.Value,
            RecipeCreatedOn = Entity.CreatedOn,
            RecipeCreatedByUserId = createdByUser?.Id,
        };

        var response = await ExecuteFunction(ApiFunction.RecipeGetWorkflowSteps, Entity, argument);
        var result = response.Result.Json.FromJson<RecipeGetWorkflowStepsResult>();

        var sharedServices = new BestmixSharedBusinessServices(SharedBusinessServices);
        // One converter is built per refresh and reused for every compliance message below.
        var unitNutrientConverter = await UnitConverterFactory.BuildUnitNutrientConverter(sharedServices);

        var visualizationSteps = new ObservableCollection<WorkflowVisualizationStep>();
        foreach (var workflowStep in result.RecipeWorkflowSteps)
        {
            // A step without a compliance record gets a null log.
            var complianceLog = workflowStep.RecipeComplianceRecord is null ? null : await CompliancyHelper.BuildWorkflowComplianceLogMessage(workflowStep.RecipeComplianceRecord, SharedBusinessServices, unitNutrientConverter);
            var approvalLogs = new Dictionary<ApprovedByUser, string>();
            // Approvers from all approval settings are flattened into one sequence, and only those
            // with their own compliance record get an entry, keyed by the approver object, so a
            // repeated key keeps the last message.
            foreach (var approvedByUser in workflowStep.ApprovalSettings.SelectMany(x => x.ApprovedByUsers))
            {
                if (approvedByUser.RecipeComplianceRecord is not null)
                {
                    var approvalMessage = await CompliancyHelper.BuildWorkflowComplianceLogMessage(approvedByUser.RecipeComplianceRecord, SharedBusinessServices, unitNutrientConverter);
                    approvalLogs[approvedByUser] = approvalMessage;
                }
            }

            // Every step receives the same workflow-level closed flag from the result.
            visualizationSteps.Add(new WorkflowVisualizationStep(workflowStep, result.IsWorkflowClosed, approvalLogs, complianceLog));
        }

        // The properties are set only after all steps are built, so if the API call or a log build
        // throws, the previous state stays unchanged.
        IsButtonBarVisible = isButtonBarVisible;
        IsWorkflowClosed = result.IsWorkflowClosed;
        VisualizationSteps = visualizationSteps;
    }
}
