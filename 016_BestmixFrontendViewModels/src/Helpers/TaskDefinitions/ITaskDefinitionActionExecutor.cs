/*
 * Four async steps named initialize, validate, execute and cleanup; validate and execute return a
 * FrontendTaskResult.
 */
using Bestmix.Frontend.ViewModels.Helpers.FrontendTask;

namespace Bestmix.Frontend.ViewModels.Helpers.TaskDefinitions;

public interface ITaskDefinitionActionExecutor
{
    Task Initialize();

    Task<FrontendTaskResult> ValidateCanExecute();

    Task<FrontendTaskResult> Execute();

    Task Cleanup();
}
