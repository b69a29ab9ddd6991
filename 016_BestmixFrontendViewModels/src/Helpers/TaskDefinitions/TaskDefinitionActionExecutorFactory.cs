/*
 * Maps a task definition type to the executor for one action of that type. The configuration-based
 * executors get the owner view model and its API client.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Helpers.TaskDefinitions;

public class TaskDefinitionActionExecutorFactory
{
    /// <summary>
    /// Supplies the API client and owner for every executor created here.
    /// </summary>
    private readonly ViewModelBase _viewModelBase;

    public TaskDefinitionActionExecutorFactory(ViewModelBase viewModelBase)
    {
        this._viewModelBase = viewModelBase;
    }

    /// <summary>
    /// Matches on the type's Name. Only ExternalLink uses the description, and any type other than
    /// Import, Export, Report or ExternalLink throws ArgumentException.
    /// </summary>
    public ITaskDefinitionActionExecutor Create(TaskDefinitionType taskDefinitionType,
        TaskDefinitionAction taskDefinitionAction, string description)
    {
        if (taskDefinitionType.Name == nameof(TaskDefinitionType.Import))
        {
            return new ImportTaskDefinitionExecutor(_viewModelBase.ApiClient, _viewModelBase, taskDefinitionAction);
        }

        if (taskDefinitionType.Name == nameof(TaskDefinitionType.Export))
        {
            return new ExportTaskDefinitionExecutor(_viewModelBase.ApiClient, _viewModelBase, taskDefinitionAction);
        }

        if (taskDefinitionType.Name == nameof(TaskDefinitionType.Report))
        {
            return new ReportTaskDefinitionExecutor(_viewModelBase.ApiClient, _viewModelBase, taskDefinitionAction);
        }

        if (taskDefinitionType.Name == nameof(TaskDefinitionType.ExternalLink))
        {
            return new ExternalLinkTaskDefinitionExecutor(taskDefinitionAction, description);
        }

        throw new ArgumentException();
    }
}
