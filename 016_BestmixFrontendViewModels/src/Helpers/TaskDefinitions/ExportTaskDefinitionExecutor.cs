/*
 * Runs a stored export configuration as one step of a task definition. Initialize opens the
 * configuration by the action's id. ValidateCanExecute builds the wizard helper, refreshes the
 * first two selections, drops entities the user cannot read (and, for ration exports, concentrate
 * rations) and validates. Execute hands the export to that helper, and Cleanup closes the
 * configuration. The calls must come in that order, because Execute uses the helper that only
 * ValidateCanExecute creates.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Helpers.FrontendTask;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Helpers;
using Bestmix.Business.Validators;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
namespace Bestmix.Frontend.ViewModels.Helpers.TaskDefinitions;

public class ExportTaskDefinitionExecutor : ITaskDefinitionActionExecutor
{
    private readonly INorrorelApiClient _apiClient;
    private readonly ViewModelBase _ownerViewModel;
    private readonly TaskDefinitionAction _taskDefinitionAction;
    private readonly ConfigurationSelectViaHelper _configurationSelectViaHelper;
    /// <summary>
    /// Set only in ValidateCanExecute and used by Execute, so validation must run first.
    /// </summary>
    private ImportExportWizardHelper _exportHelper;
    /// <summary>
    /// Opened in Initialize, shared by every later step and closed in Cleanup.
    /// </summary>
    private Configuration _configuration;

    public ExportTaskDefinitionExecutor(INorrorelApiClient apiClient, ViewModelBase ownerViewModel, TaskDefinitionAction taskDefinitionAction)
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
        var wizardViewModel = new SharedImportExport { Configuration = _configuration };

        _exportHelper = new ImportExportWizardHelper(_ownerViewModel, wizardViewModel, null,
            null, null);

        // Selections are refreshed before filtering and validation, so both work on the current
        // contents of the main and second object collections.
        await _configurationSelectViaHelper.UpdateConfigurationSelection(_configuration,
            ConfigurationObjectIndex.Main, _configuration.Selections.ObjectCollection1.DomainTypeName);
        await _configurationSelectViaHelper.UpdateConfigurationSelection(_configuration,
            ConfigurationObjectIndex.Index2, _configuration.Selections.ObjectCollection2.DomainTypeName);

        FilterEntityCollection(_configuration, _configuration.Selections.ObjectCollection1);
        FilterEntityCollection(_configuration, _configuration.Selections.ObjectCollection2);

        // Only the first error in the list becomes the failure message.
        var errors = ConfigurationValidator.ValidateBeforeExport(_configuration, _ownerViewModel.ClientContext.Session, false);

        if (errors.Any())
        {
            return FrontendTaskResult.Error(BestmixToken.MsgBox_ExportFailedTitle, errors[0]);
        }

        return FrontendTaskResult.Success();
    }

    public async Task<FrontendTaskResult> Execute()
    {
        return await _exportHelper.Export();
    }

    public async Task Cleanup()
    {
        await _apiClient.Close(_configuration);
    }

    /// <summary>
    /// Removes ids in two passes. First it drops every listed object whose HasReadPermission is
    /// false, but only when the collection has ids and loaded list objects. Then, for an
    /// ExportRations configuration over a Ration collection, it drops every ration flagged
    /// FormulateAsConcentrate. Example: rations 1, 2 and 3, with 2 unreadable and 3 a concentrate,
    /// leave only 1.
    /// </summary>
    public static void FilterEntityCollection(Configuration configuration, EntityIdBlobCollection collection)
    {
        if (collection.EntityIds.Any() && collection.ListObjects != null)
        {
            var noReadPermissionIds = collection.ListObjects.Where(x => x.HasReadPermission == false).Select(x => x.Id).ToList();

            if (noReadPermissionIds.Any())
            {
                EntityIdBlobCollectionHelper.RemoveIdsFromEntityIdBlobCollection(collection, noReadPermissionIds);
            }
        }

        if (configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRations.Name &&
            collection.DomainTypeName == BestmixDomainType.Ration.Name)
        {
            // Expects ListObjects to be loaded and to hold ListRation items whenever this branch
            // is taken.
            var exportConcentrateOnly = collection.ListObjects!.Cast<ListRation>()
                .Where(x => x.FormulateAsConcentrate)
                .Select(x => x.Id).ToList();

            if (exportConcentrateOnly.Any())
            {
                EntityIdBlobCollectionHelper.RemoveIdsFromEntityIdBlobCollection(collection, exportConcentrateOnly);
            }
        }
    }
}
