/*
 * Exports multiblend projects to files, started either through a three-page export wizard or from
 * multiblend post-processing via Export. Both paths put the chosen Configuration into the
 * SharedImportExport state and end in OnAfterExportWizardCompleted. That method asks the view
 * model helper to run the shared export function, keeps the returned ExportResult, and writes each
 * exported item to its file path. Failed writes are added to the result's log. The wizard path
 * then saves that log to a file and reports it in a dialog, while the post-processing path returns
 * the log to its caller.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Tracking;
using Bestmix.Business.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.ImportExport;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.FunctionArguments.ImportExport;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Blobs;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels;
using Bestmix.ImportExport.Business.Helpers;
using Bestmix.ImportExport.Domain.ImportExportDtos;

namespace Bestmix.Frontend.ViewModels.Helpers;

public class ImportExportMultiblendHelper
{
    private readonly ViewModelBase _viewModelBase;
    private readonly RecipeMultiblendViewModelHelper _viewModelHelper;
    /// <summary>
    /// Passed to every wizard page and read after completion for the configuration, its domain type
    /// and its settings.
    /// </summary>
    private readonly SharedImportExport _sharedImportExport;
    private readonly ImportExportWizardHelper _importExportWizardHelper;

    /// <summary>
    /// Set by OnAfterExportWizardCompleted and read by Export once that call returns; it is null if
    /// the function response carried no ExportResult.
    /// </summary>
    private ExportResult? _exportResult;
    /// <summary>
    /// True only while Export runs, so ProcessExportResult skips the log file and dialogs and
    /// leaves the log to the caller.
    /// </summary>
    private bool _exportFromMultiblendPostProcessing;

    public ImportExportMultiblendHelper(ViewModelBase viewModelBase, RecipeMultiblendViewModelHelper viewModelHelper)
    {
        _viewModelBase = viewModelBase;
        _viewModelHelper = viewModelHelper;
        _sharedImportExport = new SharedImportExport();
        // Wizard completion is routed to OnAfterExportWizardCompleted, the same step that Export
        // calls directly.
        _importExportWizardHelper = new ImportExportWizardHelper(_viewModelBase, _sharedImportExport,
            OnAfterExportWizardCompleted, null, null);
    }

    public async Task ShowExportWizard()
    {
        NorrorelEnum configurationComposedType = BestmixConfigurationComposedType.ExportMultiblendProjects;
        // No entities are preselected. The wizard offers the configurations of the
        // ExportMultiblendProjects type plus a default one for a new configuration.
        var selectedEntities = new SelectedEntitiesForConfiguration(null, null, false);
        var configurations = await ConfigurationHelper.GetConfigurations(configurationComposedType);
        var newConfiguration = await ConfigurationHelper.GetDefaultConfiguration(configurationComposedType, selectedEntities);
        var wizardPageViewModels = new List<IWizardPageViewModel>
        {
            new SelectConfigurationViewModel(_sharedImportExport, newConfiguration, configurations, selectedEntities,
                new SelectConfigurationUserSettingKeys(
                    UserSettingKey.Multiblend_Export_Wizard_UseExistingConfiguration.Name,
                    UserSettingKey.Multiblend_Export_Wizard_ChosenConfiguration.Name),
                _viewModelBase.TabManager),
            new SettingsViewModel(_sharedImportExport, BestmixToken.UILabel_SetTheExportSettings),
            new CrossReferenceTableViewModel(_sharedImportExport, BestmixToken.UILabel_SelectTheCrossReferences, false,
                false)
        };
        await _importExportWizardHelper.ShowWizard(wizardPageViewModels,
            BestmixToken.UiLabel_ExportMultiblendProject,
            UserSettingKey.GetOrCreateKeyForImportExportWizard(false,
                BestmixDomainType.RecipeMultiblend.Name), BestmixImage.ExportRecipeProjects);
    }

    public async Task<List<ImportExportLog>> Export(Configuration configurationPPMultiblend)
    {
        // The caller must pass a post-processing multiblend configuration, because its settings
        // hold the id of the export configuration to load. A missing id throws at the cast of the
        // null int.
        Ensure.Equal(configurationPPMultiblend.ConfigurationComposedTypeName, BestmixConfigurationComposedType.PostProcessingMultiblend.Name, "Function Export requires PostProcessingMultiblend configuration");

        var exportConfiguration = await _viewModelBase.ApiClient.Get<Configuration>(
            (int)configurationPPMultiblend.Settings.PPMBExportMultiblendProjectConfigurationId!, false);

        _sharedImportExport.Configuration = exportConfiguration!;
        // The flag is set only for the duration of the export so that no dialog appears. The log
        // gathered in _exportResult is returned instead, which needs the response to have carried
        // an ExportResult.
        _exportFromMultiblendPostProcessing = true;
        await OnAfterExportWizardCompleted();
        _exportFromMultiblendPostProcessing = false;
        return _exportResult!.Log;
    }

    private async Task OnAfterExportWizardCompleted()
    {
        using (_viewModelBase.WaitCursor.CreateWaitCursor())
        {
            // Taken in local time before the export runs; it names the log file and fills the log
            // header.
            DateTime startTime = NorrorelDateTime.UtcNow.ToLocalTime();
            using (NorrorelTracker.StartRequest($"{nameof(ImportExportMultiblendHelper)} {nameof(SharedFunction)}.{nameof(SharedFunction.ExportMultiblend)}"))
            {
                FunctionResponse response = await _viewModelHelper.ExportMultiblendPassingSharedState(_sharedImportExport.Configuration, SharedFunction.ExportMultiblend);
                // The `as` cast gives null when the response carries some other object.
                _exportResult = response.Result.PassThroughObject as ExportResult;
            }

            using (NorrorelTracker.StartRequest($"{nameof(ImportExportMultiblendHelper)} ProcessExportResult"))
                await ProcessExportResult(startTime, _exportResult!);
        }
    }

    private async Task ProcessExportResult(DateTime startTime, ExportResult exportResult)
    {
        string dataLanguageCode = await GetDataLanguageCode();

        foreach (ImportExportWithFilePath export in exportResult.ExportData)
        {
            // Each file is written in its own try block, so a failed write is logged and the
            // remaining files are still written.
            try
            {
                await ImportExportFileIOHelper.WriteToFile(_sharedImportExport.Configuration.DomainType,
                    export.FilePath,
                    export.ImportExport,
                    _importExportWizardHelper.ToExportJson(export.ImportExport),
                    _sharedImportExport.Configuration.Settings.ExportFileLayout,
                    dataLanguageCode,
                    _sharedImportExport.Configuration.Settings,
                    _viewModelBase.ClientContext.Session.Username);
            }
            catch (Exception e)
            {
                // The entry uses the runtime type name of the exported object and the target file
                // path as its key. Its text is the translated export-error label followed by the
                // exception message.
                exportResult.Log.Add(new ImportExportLog
                    { DomainTypeName = export.ImportExport.GetType().Name, DomainKey = export.FilePath, OverrideToken = new TokenWithParameters(BestmixToken.UILabel_ExportError.TokenTranslatedValue + ": " + e.Message)});
            }
        }

        if (!_exportFromMultiblendPostProcessing)
            Log(BestmixToken.UiLabel_ExportMultiblendProject,
                BestmixToken.UiLabel_MultiblendProjectSuccessfullyExported,
                BestmixToken.UiLabel_MultiblendProjectNotSuccessfullyExported,
                "ExportMultiblendProject", startTime, exportResult.Log,
                BestmixToken.UiLabel_ExportLogHeader, _sharedImportExport.Configuration.Settings.ExportFile,
                _viewModelBase);
    }

    private void Log(NorrorelTranslateToken titleToken, NorrorelTranslateToken successfullToken, NorrorelTranslateToken notSuccessfullToken,
        string logFilePrefix, DateTime startTime, IEnumerable<ImportExportLog> log,
        NorrorelTranslateToken headerToken, string importExportFilePath, ViewModelBase viewModel)
    {
        // A non-empty log is treated as a failure report: it is written to a log file and the user
        // is asked whether to open it. An empty log only shows the success dialog.
        if (log.Any())
        {
            string filePath = LogFileHelper.GetLogFilePath(logFilePrefix, startTime);
            string logContent = headerToken.WithParams(
                startTime.ToString(),
                _viewModelBase.ClientContext.Session.UserFullname,
                importExportFilePath,
                log.Count().ToString()).TokenTranslatedValue;

            // Each entry becomes one line. Without Parameters, an entry with type T, key K, sub
            // type S and sub key SK reads "T <K>: " followed by the token text filled with "S
            // <SK>". With Parameters, the token filled with them follows the prefix directly.
            logContent += log.Aggregate("",
                (current, entry) =>
                {
                    string prefix = "";
                    if (entry.PrefixDomainKey.IsNotNullOrEmpty())
                    {
                        // The optional prefix names a parent object in the same "type <key>: "
                        // form. Translated display names are used when a domain type object is
                        // set, otherwise the stored type name.
                        prefix = prefix +
                                 $"{entry.PrefixDomainType?.DisplayToken.TokenTranslatedValue ?? entry.PrefixDomainTypeName} <{entry.PrefixDomainKey}>: ";
                    }

                    string result;
                    if (entry.Parameters.IsNullOrEmpty())
                    {
                        result =
                            $"{prefix}{entry.DomainType?.DisplayToken.TokenTranslatedValue ?? entry.DomainTypeName} <{entry.DomainKey}>: {entry.Token.WithParams((entry.SubDomainType?.DisplayToken.TokenTranslatedValue ?? entry.SubDomainTypeName) + " <" + entry.SubDomainKey + ">").TokenTranslatedValue}\n";
                    }
                    else
                    {
                        result = prefix + entry.Token.WithParams(entry.Parameters.ToArray()).TokenTranslatedValue + "\n";
                    }
                    return current + result;
                });

            File.WriteAllText(filePath, logContent);
            // Only a Yes answer passes the log file path to NorrorelProcess.Start.
            if (_viewModelBase.DialogProvider.ShowMessageBox(viewModel,
                    notSuccessfullToken.WithParams(log.Count().ToString(), filePath), titleToken, MsgBoxButton.YesNo,
                    MsgBoxImage.Question) == true)
                NorrorelProcess.Start(filePath);
        }
        else
        {
            _viewModelBase.DialogProvider.ShowHideableDialog(viewModel, BestmixToken.UiLabel_ExportMultiblendProject,
                successfullToken,
                titleToken);
        }
    }

    private async Task<string> GetDataLanguageCode()
    {
        var helper = new SharedImportExportHelper(_viewModelBase.SharedBusinessServices);
        var wds = new WorkingDataSet(_viewModelBase.SharedBusinessServices.Context);

        // When the settings name a data-language cross-reference table, the working data set's
        // data language is looked up in its mappings. The mapped relation code is used if it is
        // non-empty.
        if (_sharedImportExport.Configuration.Settings.DataLanguageCrossReferenceTableId is int
            dataLanguageXref)
        {
            var crossReferenceTable = (await helper.GetCrossReferenceTables(_sharedImportExport.Configuration.Settings))
                .GetValueForKey(dataLanguageXref);
            string? dataLanguageMappedCode = crossReferenceTable.RelationMappings
                .FirstOrDefault(x => x.EntityId == wds.DataLanguageId)?
                .RelationCode;
            if (dataLanguageMappedCode.IsNotNullOrEmpty())
                return dataLanguageMappedCode;
        }

        // The fallback is the working data set's own data language code.
        return wds.DataLanguage!.Code;
    }
}
