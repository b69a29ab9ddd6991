/*
 * Carries out every action of a task definition as one run in four phases: initialize, validate,
 * execute and clean up. Executors are created in Sequence order, and each phase finishes over all
 * of them before the next begins, so nothing executes until every action has validated. Validation
 * and execution stop at the first error and show it. Cleanup runs once executor creation has
 * succeeded.
 */
using Bestmix.Domain.DomainObjects;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers.FrontendTask;
namespace Bestmix.Frontend.ViewModels.Helpers.TaskDefinitions;

public class TaskDefinitionActionHelper
{
    private readonly IDialogProvider _dialogProvider;
    private readonly ViewModelBase _ownerViewModel;
    private readonly TaskDefinitionActionExecutorFactory _taskDefinitionExecutorFactory;

    public TaskDefinitionActionHelper(ViewModelBase ownerViewModel)
    {
        _ownerViewModel = ownerViewModel;
        _dialogProvider = _ownerViewModel.DialogProvider;

        _taskDefinitionExecutorFactory = new TaskDefinitionActionExecutorFactory(ownerViewModel);
    }


    public async Task ExecuteTaskDefinitionAction(TaskDefinition taskDefinition)
    {
        // Sorting by Sequence fixes the order of every phase; actions with Sequence 3, 1 and 2 run
        // as 1, 2, 3.
        var definitionActions = taskDefinition.TaskDefinitionActions.OrderBy(x => x.Sequence).ToList();
        // Executors are built before the try block, so an unknown type throws from the factory
        // before any cleanup is attempted.
        var taskExecutors = definitionActions.Select(x =>
            _taskDefinitionExecutorFactory.Create(TaskDefinitionType.GetByName<TaskDefinitionType>(x.TypeName), x, taskDefinition.Description.Text)).ToList();

        try
        {
            await Initialize(taskExecutors);

            if (await ValidateCanExecute(taskDefinition, taskExecutors) == false)
            {
                return;
            }

            await ExecuteActions(taskDefinition, taskExecutors);
        }
        finally
        {
            // Runs after success, after a failed validation and after an exception, so
            // configurations opened in Initialize are closed even when a later phase fails or
            // throws.
            await Cleanup(taskExecutors);
        }
    }

    private async Task<bool> ValidateCanExecute(TaskDefinition taskDefinition, List<ITaskDefinitionActionExecutor> taskExecutors)
    {
        var validationResults = new List<FrontendTaskResult>();
        foreach (var taskExecutor in taskExecutors)
        {
            var validationResult = await taskExecutor.ValidateCanExecute();

            validationResults.Add(validationResult);

            // With one action its own message is shown. With several, the results collected so
            // far, including this error, are shown together under the task definition's title.
            if (validationResult.IsError)
            {
                if (taskExecutors.Count == 1)
                {
                    validationResult.ShowMessage(_dialogProvider, _ownerViewModel);
                }
                else
                {
                    validationResults.ShowErrorMessageForMultiple(BestmixToken.MsgBox_TaskDefinitionTitle.WithParams(taskDefinition.Description.TextOrNoDescription), _dialogProvider, _ownerViewModel, BestmixToken.MsgBox_WidgetErrorWithComments);
                }

                return false;
            }
        }

        return true;
    }

    private static async Task Initialize(List<ITaskDefinitionActionExecutor> taskExecutors)
    {
        foreach (var taskExecutor in taskExecutors)
        {
            await taskExecutor.Initialize();
        }
    }

    private async Task ExecuteActions(TaskDefinition taskDefinition, List<ITaskDefinitionActionExecutor> actionExecutors)
    {
        var executeResults = new List<FrontendTaskResult>();
        foreach (var actionExecutor in actionExecutors)
        {
            var executeResult = await actionExecutor.Execute();

            // A null result is skipped and counts neither as an error nor toward the success
            // message.
            if (executeResult != null)
            {
                executeResults.Add(executeResult);

                if (executeResult.IsError)
                {
                    if (actionExecutors.Count == 1)
                    {
                        executeResult.ShowMessage(_dialogProvider, _ownerViewModel);
                    }
                    else
                    {
                        executeResults.ShowErrorMessageForMultiple(BestmixToken.MsgBox_TaskDefinitionTitle.WithParams(taskDefinition.Description.TextOrNoDescription), _dialogProvider, _ownerViewModel, BestmixToken.MsgBox_WidgetErrorWithComments);
                    }

                    // Once one action fails, later actions are not executed and no success message
                    // is shown.
                    return;
                }
            }
        }

        // Reached only when no action failed; the collected results go to the success message.
        executeResults.ShowSuccessMessageForMultiple(BestmixToken.MsgBox_TaskDefinitionTitle.WithParams(taskDefinition.Description.TextOrNoDescription), _dialogProvider, _ownerViewModel, BestmixToken.MsgBox_WidgetSuccessfullyExecuted, BestmixToken.MsgBox_WidgetSuccessfullyExecutedWithComments);
    }

    private static async Task Cleanup(List<ITaskDefinitionActionExecutor> taskExecutors)
    {
        foreach (var taskExecutor in taskExecutors)
        {
            await taskExecutor.Cleanup();
        }
    }
}
