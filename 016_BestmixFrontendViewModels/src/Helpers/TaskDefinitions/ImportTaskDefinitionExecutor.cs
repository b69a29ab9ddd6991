/*
 * Runs a stored import configuration as one step of a task definition. Initialize opens the
 * configuration and marks it as a task definition import. ValidateCanExecute builds the wizard
 * helper, checks the configuration, reads the import entities from the file and then checks the
 * item selection, stopping at the first failure. Execute runs the import through that helper, and
 * Cleanup closes the configuration.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Helpers.FrontendTask;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Validators;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Norrorel.Framework.NorrorelEnums;
namespace Bestmix.Frontend.ViewModels.Helpers.TaskDefinitions;

public class ImportTaskDefinitionExecutor : ITaskDefinitionActionExecutor
{
    private readonly INorrorelApiClient _apiClient;
    private readonly ViewModelBase _ownerViewModel;
    private readonly TaskDefinitionAction _taskDefinitionAction;
    /// <summary>
    /// Created in ValidateCanExecute and used by Execute, so validation must run first.
    /// </summary>
    private ImportExportWizardHelper _importHelper;
    private Configuration _configuration;

    public ImportTaskDefinitionExecutor(INorrorelApiClient apiClient, ViewModelBase ownerViewModel, TaskDefinitionAction taskDefinitionAction)
    {
        _apiClient = apiClient;
        _ownerViewModel = ownerViewModel;
        _taskDefinitionAction = taskDefinitionAction;
    }

    public async Task Initialize()
    {
        var configurationId = _taskDefinitionAction.ConfigurationId!.Value;

        _configuration = await _apiClient.Open<Configuration>(configurationId);
        // The flag is set on the opened instance before any validation reads the configuration.
        _configuration.Settings.TaskDefinitionImport = true;
    }

    public async Task<FrontendTaskResult> ValidateCanExecute()
    {
        var wizardViewModel = new SharedImportExport { Configuration = _configuration };

        _importHelper = new ImportExportWizardHelper(_ownerViewModel, wizardViewModel, null,
            null, null);

        var settings = new ApplicationSettings(_ownerViewModel.ClientContext);
        var errors = ConfigurationValidator.ValidateBeforeImport(_configuration, _ownerViewModel.Permissions, settings);

        if (errors.Any())
        {
            return FrontendTaskResult.Error(BestmixToken.MsgBox_ImportFailedTitle, errors[0]);
        }

        // Reads the entities from the import file. A failure result from this call is passed
        // through unchanged, with its own title and message.
        var validateHeadersResult = await _importHelper.GetImportEntitiesFromFile(_ownerViewModel);

        if (validateHeadersResult.IsError)
        {
            return validateHeadersResult;
        }

        // The item selection check runs only after the file has been read, and it adds errors to a
        // list instead of returning one.
        var errors2 = new List<NorrorelTranslateToken>();
        ConfigurationValidator.ValidateItemSelectionImportExport(_configuration, errors2);

        if (errors2.Any())
        {
            return FrontendTaskResult.Error(BestmixToken.MsgBox_ImportFailedTitle, errors2[0]);
        }

        return FrontendTaskResult.Success();
    }

    public async Task<FrontendTaskResult> Execute()
    {
        return await _importHelper.Import();
    }

    public async Task Cleanup()
    {
        await _apiClient.Close(_configuration);
    }
}
