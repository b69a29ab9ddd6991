/*
 * Runs a stored report configuration as one step of a task definition. Initialize opens the
 * configuration. ValidateCanExecute refreshes all three object selections, removes entities the
 * user cannot read and validates the result. Execute produces the report through
 * TaskDefinitionReportHelper, and Cleanup closes the configuration. No wizard helper is kept, so
 * Execute needs only the configuration that Initialize opened.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Helpers.FrontendTask;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Validators;
using Bestmix.Domain.Enums;
using Bestmix.Domain.TranslateTokens;
namespace Bestmix.Frontend.ViewModels.Helpers.TaskDefinitions;

public class ReportTaskDefinitionExecutor : ITaskDefinitionActionExecutor
{
    private readonly INorrorelApiClient _apiClient;
    private readonly ViewModelBase _ownerViewModel;
    private readonly TaskDefinitionAction _taskDefinitionAction;
    private readonly ConfigurationSelectViaHelper _configurationSelectViaHelper;
    private Configuration _configuration;

    public ReportTaskDefinitionExecutor(INorrorelApiClient apiClient, ViewModelBase ownerViewModel, TaskDefinitionAction taskDefinitionAction)
    {
        _apiClient = apiClient;
        _ownerViewModel = ownerViewModel;
        _taskDefinitionAction = taskDefinitionAction;

        _configurationSelectViaHelper = new ConfigurationSelectViaHelper(apiClient);
    }

    public async Task Initialize()
    {
        // Throws if the action carries no configuration id.
        var configurationId = _taskDefinitionAction.ConfigurationId!.Value;

        _configuration = await _apiClient.Open<Configuration>(configurationId);
    }

    public async Task<FrontendTaskResult> ValidateCanExecute()
    {
        // All three collections are refreshed before any filtering, so permission removal and
        // validation see the current selections.
        await _configurationSelectViaHelper.UpdateConfigurationSelection(_configuration,
            ConfigurationObjectIndex.Main, _configuration.Selections.ObjectCollection1.DomainTypeName);
        await _configurationSelectViaHelper.UpdateConfigurationSelection(_configuration,
            ConfigurationObjectIndex.Index2, _configuration.Selections.ObjectCollection2.DomainTypeName);
        await _configurationSelectViaHelper.UpdateConfigurationSelection(_configuration,
            ConfigurationObjectIndex.Index3, _configuration.Selections.ObjectCollection3.DomainTypeName);

        // Entities without read permission are dropped from each collection before validation, so
        // the report covers only what the user may read.
        TaskDefinitionReportHelper.RemoveEntitiesNoReadPermission(_configuration.Selections.ObjectCollection1);
        TaskDefinitionReportHelper.RemoveEntitiesNoReadPermission(_configuration.Selections.ObjectCollection2);
        TaskDefinitionReportHelper.RemoveEntitiesNoReadPermission(_configuration.Selections.ObjectCollection3);

        var errors = ConfigurationValidator.ValidateBeforeReport(_configuration, _ownerViewModel.ClientContext.Session);

        if (errors.Any())
        {
            // Only the first error is shown, under the report failure title.
            return FrontendTaskResult.Error(BestmixToken.MsgBox_ReportFailedTitle, errors[0]);
        }

        return FrontendTaskResult.Success();
    }

    public async Task<FrontendTaskResult> Execute()
    {
        return await TaskDefinitionReportHelper.ExportAsync(_ownerViewModel, _configuration, null);
    }

    public async Task Cleanup()
    {
        // Also runs when validation or execution failed, because the caller invokes Cleanup from a
        // finally block.
        await _apiClient.Close(_configuration);
    }
}
