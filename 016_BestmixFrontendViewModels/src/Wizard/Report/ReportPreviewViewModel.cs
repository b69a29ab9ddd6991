/*
 * Builds the report preview step of a wizard. On activation it fetches data through the API and
 * fills the composite report that the view shows, and on finish it prints and/or exports those
 * reports. A flash report definition takes its own path: the selected ids go to GetFlashReportData
 * in chunks of 1000, and each returned recipe DTO gets its own clone of the definition and its own
 * data source. That path also writes a timing log to a file. Any other entity is rebuilt only when
 * the shared configuration signals changes, either through AddReportDefinitions or, if the
 * "PerformanceImprovementItemReports" app setting is true, through a chunked variant. Settings on
 * the shared configuration are written before the flash call, HasPendingChanges is cleared after a
 * rebuild, and OnFinish works on whatever Reports an earlier activation left.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Reporting;
using Norrorel.Framework.Security;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Helpers;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.FlashReport;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.FunctionArguments.FlashReport;
using Bestmix.Domain.FunctionArguments.Report;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.FrontendTask;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Jaldatia.Shared.Environment;
using Caliburn.Micro;
using DevExpress.Data;
using DevExpress.Xpf.Printing;
using DevExpress.XtraReports.UI;
using DevExpress.XtraRichEdit;
using Newtonsoft.Json;
using Norrorel.Framework.Tracking;

namespace Bestmix.Frontend.ViewModels.Wizard.Report;

/// <summary>
/// Wizard page that is also the finisher, so OnFinish runs when the wizard is closed from this
/// step.
/// </summary>
public class ReportPreviewViewModel : WizardPageViewModelBase, IWizardFinisher
{
    private readonly ISharedConfiguration _sharedState;
    private readonly IReportSideLoadedData _sideLoadedData;
    private NorrorelCompositeReport _reports;
    public int? ReportWorkingCopyId { get; }
    /// <summary>
    /// Never null after construction; only a FlashReportDefinition instance steers OnActivated into
    /// the flash branch.
    /// </summary>
    public IDomainObject ReportEntity;

    public NorrorelCompositeReport Reports
    {
        get
        {
            return _reports;
        }
        set
        {
            // Assigning the same (or an equal) report raises no PropertyChanged, so the view only
            // rebinds when a new composite is built.
            if (Equals(_reports, value))
            {
                return;
            }

            _reports = value;
            OnPropertyChanged("Reports");
        }
    }

    private IControlUserSetting _reportPreviewZoomUserSetting;

    public NorrorelUserSettingKey ReportPreviewZoomUserSettingKey => UserSettingKey.ReportPreviewStep_ReportPreviewZoom;

    public IControlUserSetting ReportPreviewZoomUserSetting
    {
        get
        {
            return _reportPreviewZoomUserSetting;
        }
        set
        {
            if (Equals(_reportPreviewZoomUserSetting, value))
            {
                return;
            }

            _reportPreviewZoomUserSetting = value;
            OnPropertyChanged("ReportPreviewZoomUserSetting");
        }
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_ReportPreview;

    /// <summary>
    /// A null reportEntity becomes an empty ReportDefinition, so the switch in OnActivated never
    /// sees null. sideLoadedData is optional.
    /// </summary>
    public ReportPreviewViewModel(ISharedConfiguration sharedState, IDomainObject reportEntity,
        int? reportWorkingCopyId = null, IReportSideLoadedData sideLoadedData = null)
    {
        _sharedState = sharedState;
        ReportEntity = reportEntity ?? new ReportDefinition();
        ReportWorkingCopyId = reportWorkingCopyId;
        _sideLoadedData = sideLoadedData;
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // The zoom setting is looked up under the CreateProducts category using the name of
        // ReportPreviewZoomUserSettingKey, and the result is bound to the view.
        ReportPreviewZoomUserSetting =
            UserSettingsService.Controls.GetOrCreateUserSetting(
                NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.CreateProducts,
                    ReportPreviewZoomUserSettingKey.Name));
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();
        // Pattern switch: flash definitions take the first case, and every other entity, including
        // the default ReportDefinition, falls to default.
        switch (ReportEntity)
        {
            case FlashReportDefinition flashReportDefinition:
            {
                // The timer spans the whole flash flow; its label carries the number of selected
                // ids, and sw.ElapsedMilliseconds stamps each log line.
                using (StopWatchTimer sw = new StopWatchTimer($"Item Report: Flash Reporting: Amount of Recipes {_sharedState.Configuration.Selections.ObjectCollection2.EntityIds.Count}", NorrorelTrackCategory.Reporting))
                {
                    var log = $"\n[Frontend] GetFlashReportData started {sw.ElapsedMilliseconds} ms";
                    List<FlashReportRecipeDto> allFlashReportRecipeDtos = new List<FlashReportRecipeDto>();
                    var reports = new NorrorelCompositeReport();
                    int? nutrientSelectionTableId =
                        new WorkingDataSet(ClientContext).NutrientSelectionTableId;

                    // These settings must be set before the loop, because the same Settings object
                    // is passed in every GetFlashReportDataArg.
                    _sharedState.Configuration.Settings.NutrientSelectionTableForFormulaId =
                        nutrientSelectionTableId;
                    _sharedState.Configuration.Settings.AnalysisBaseName =
                        BestmixFormulaNutrientValueType.OnProduct.Name;
                    // Chunk(1000) splits the ids; e.g. 2,500 ids give chunks of 1000, 1000 and
                    // 500, so three API calls logged as "Chunk 1 of 3" to "Chunk 3 of 3".
                    var chunks = _sharedState.Configuration.Selections.ObjectCollection2.EntityIds.Chunk(1000);
                    var i = 0;
                    foreach (var chunk in chunks)
                    {
                        i++;
                        var getFlashReportDataArg = new GetFlashReportDataArg
                        {
                            EntityIds = chunk.ToList(),
                            ExcludedDataCategories = flashReportDefinition.ExcludedDataSourceCategories,
                            Settings = _sharedState.Configuration.Settings,
                            FlashReportDefinitionTypeName = flashReportDefinition.DomainSubTypeName
                        };
                        var response =
                            await ExecuteFunction(ApiFunction.GetFlashReportData, flashReportDefinition,
                                getFlashReportDataArg);
                        var chunkLog = $"\n[Frontend] GetFlashReportData executed {sw.ElapsedMilliseconds} ms (Chunk {i} of {chunks.Count()})";

                        // TypeNameHandling.Auto lets the JSON name the concrete entry types, which
                        // the Cast<FlashReportRecipeDto> below needs; any other entry type throws
                        // InvalidCastException while AddRange enumerates.
                        var getFlashReportDataResult =
                            response.Result.Json.FromJson<GetFlashReportDataResult>(new JsonSerializerSettings
                            {
                                TypeNameHandling = TypeNameHandling.Auto,
                            });
                        
                        // The server's own ResultLog is appended before the frontend lines for the
                        // same chunk, so the file interleaves server and client timings.
                        log += $"\n{getFlashReportDataResult.ResultLog}";
                        
                        allFlashReportRecipeDtos.AddRange(getFlashReportDataResult.EntityReportData.Cast<FlashReportRecipeDto>());

                        log += chunkLog;
                        log +=
                            $"\n[Frontend] Report data unserialized from response {sw.ElapsedMilliseconds} ms (Chunk {i} of {chunks.Count()})";
                    }

                    // Fetched once for the logged-in user and shared by every report built below.
                    var userInfo =
                        ApiClient.ListObjectCache.Get<ListUser>(ClientContext.Session.LoggedInUserId, true);
                    // One report per recipe DTO. Each gets its own clone of the definition and a
                    // new data source, so assigning DataSource never touches another report.
                    foreach (var recipedto in allFlashReportRecipeDtos)
                    {
                        var report = NorrorelCloner.Clone(flashReportDefinition);
                        report.DataSource = new NorrorelReportDataSource(BestmixDomainType.ReportDefinition.Name,
                            NorrorelApplication.CurrentApplication.GetListObjectCache());
                        report.DataSource.Add(BestmixDomainType.Recipe.TranslateToken, typeof(FlashReportRecipeDto), recipedto);
                        var workingDataset = new WorkingDataSet(ClientContext);
                        report.DataSource.Add("Working dataset", workingDataset);
                        report.DataSource.Add("User info", userInfo);
                        // The language is ReportLanguageId when Settings and that id are set;
                        // otherwise it is the working dataset's DataLanguageId, whose .Value
                        // throws InvalidOperationException if it is also null.
                        report.DataSource.LanguageId = _sharedState.Configuration.Settings?.ReportLanguageId ??
                                                       workingDataset.DataLanguageId.Value;
                        reports.Add(report);
                    }
                    // Assigned once after the loop, so the view is notified a single time with the
                    // full set.
                    Reports = reports;
                    log += $"\n[Frontend] All ReportDataArgs added to DataSource {sw.ElapsedMilliseconds} ms";

                    var logFilePath = LogFileHelper.GetLogFilePath("ReportPerformance", NorrorelDateTime.UtcNow.ToLocalTime());
                    // WriteAllText replaces any existing file at the helper's path.
                    File.WriteAllText(logFilePath, string.Join("\n", log));

                    // Only an explicit true from the message box opens the file; false or null
                    // leave it closed.
                    if (DialogProvider.ShowMessageBox(this, "Timing logs are available, do you wish to open the file".AsToken(),
                            "Report timings".AsToken(), image: MsgBoxImage.Warning) == true)
                    {
                        NorrorelProcess.Start(logFilePath);
                    }
                }
                break;
            }
            default:
            {
                var performanceImprovement =
                    ConfigurationAppSettings.Get("PerformanceImprovementItemReports");
                // A missing setting means false; otherwise Convert.ToBoolean accepts only "true"
                // or "false" (ignoring case) and throws FormatException for anything else.
                bool performanceImprovementIsEnabled = performanceImprovement != null
                                                       && Convert.ToBoolean(performanceImprovement);
                // Without pending changes, or a true IndividualSelectionChanged on a products
                // configuration, re-activation keeps the existing Reports.
                if (_sharedState.HasPendingChanges || (_sharedState as ISharedProductsConfiguration)?.IndividualSelectionChanged == true)
                {
                    if (performanceImprovementIsEnabled)
                    {
                        var reports = new NorrorelCompositeReport();
                        var configurationEntity = _sharedState.Configuration;
                        // Returns without touching Reports or HasPendingChanges when there is no
                        // configuration or either domain type name is missing.
                        if (configurationEntity?.DomainTypeName == null ||
                            configurationEntity?.DomainType2Name == null)
                        {
                            return;
                        }

                        var reportDefinitionIds =
                            configurationEntity.Selections.ObjectCollection1.EntityIds;
                        // With no selected report definitions, an empty composite is assigned and
                        // the pending flag is still cleared.
                        if (reportDefinitionIds.Any())
                        {
                            // All selected definitions are loaded in one batch and keyed by Id for
                            // the helper; duplicate ids in the response would make ToDictionary
                            // throw.
                            var response1 = await ExecuteFunction(
                                NorrorelApiFunction.BatchGetByIds, new ReportDefinition(),
                                new FunctionArgument().WithIntList(reportDefinitionIds));
                            var reportDefinitions = response1.Result.Json
                                .FromJson<List<ReportDefinition>>()
                                .ToDictionary(x => x.Id);

                            var entityIds = GetReportEntityIds();

                            // Item reports use the chunked V2 path and overview reports pass all
                            // entity ids at once; any other configuration type leaves the
                            // composite empty.
                            if (configurationEntity.ConfigurationTypeName ==
                                BestmixConfigurationType.ItemReport.Name)
                            {
                                await AddReportDefinitionsV2(entityIds, reports, configurationEntity,
                                    reportDefinitionIds, reportDefinitions);
                            }
                            else
                            {
                                if (configurationEntity.ConfigurationTypeName ==
                                    BestmixConfigurationType.OverviewReport.Name)
                                {
                                    await FrontEndReportHelper.AddReportDefinition(this, reports,
                                        configurationEntity, reportDefinitionIds, reportDefinitions, entityIds,
                                        _sharedState, false, null, ReportEntity);
                                }
                            }
                        }

                        Reports = reports;
                        _sharedState.HasPendingChanges = false;
                    }
                    else
                    {
                        await AddReportDefinitions();
                    }
                }

                break;
            }

        }
    }

    /// <summary>
    /// Non-chunked rebuild with the same guards and lookup as the default branch of OnActivated,
    /// but item reports go to the helper one entity per call.
    /// </summary>
    private async Task AddReportDefinitions()
    {
        var reports = new NorrorelCompositeReport();
        var configurationEntity = _sharedState.Configuration;
        if (configurationEntity?.DomainTypeName == null ||
            configurationEntity?.DomainType2Name == null)
        {
            return;
        }

        var reportDefinitionIds =
            configurationEntity.Selections.ObjectCollection1.EntityIds;
        if (reportDefinitionIds.Any())
        {
            var response1 = await ExecuteFunction(
                NorrorelApiFunction.BatchGetByIds, new ReportDefinition(),
                new FunctionArgument().WithIntList(reportDefinitionIds));
            var reportDefinitions = response1.Result.Json
                .FromJson<List<ReportDefinition>>()
                .ToDictionary(x => x.Id);

            var entityIds = GetReportEntityIds();

            if (configurationEntity.ConfigurationTypeName ==
                BestmixConfigurationType.ItemReport.Name)
            {
                // True for more than one entity, and passed to every call; e.g. ids {5, 7, 9} give
                // three calls, each with true.
                var multipleItemReports = entityIds.Count > 1;
                foreach (var entityId in entityIds)
                {
                    // Side-loaded data reaches only the call whose entity id equals its EntityId;
                    // e.g. EntityId 7 with ids {5, 7} passes null for 5 and the data for 7.
                    await FrontEndReportHelper.AddReportDefinition(this, reports,
                        configurationEntity, reportDefinitionIds, reportDefinitions,
                        new List<int?> { entityId }, _sharedState, multipleItemReports,
                        _sideLoadedData is { EntityId: var reportEntityId } && reportEntityId == entityId
                            ? _sideLoadedData
                            : null, ReportEntity);
                }
            }
            else
            {
                if (configurationEntity.ConfigurationTypeName ==
                    BestmixConfigurationType.OverviewReport.Name)
                {
                    await FrontEndReportHelper.AddReportDefinition(this, reports,
                        configurationEntity, reportDefinitionIds, reportDefinitions, entityIds,
                        _sharedState, false, null, ReportEntity);
                }
            }
        }

        Reports = reports;
        _sharedState.HasPendingChanges = false;
    }

    /// <summary>
    /// Chunked item report path: one AddReportDefinitionV2 call per chunk, each awaited before the
    /// next, all adding into the same composite.
    /// </summary>
    private async Task AddReportDefinitionsV2(List<int?> entityIds, NorrorelCompositeReport reports,
        Configuration configurationEntity,
        NorrorelObservableCollection<int> reportDefinitionIds,
        Dictionary<int, ReportDefinition> reportDefinitions)
    {
        // Falls back to 50 when the setting is missing or not an integer; a configured value of 0
        // or less makes Chunk throw ArgumentOutOfRangeException.
        if (!int.TryParse(ConfigurationAppSettings.Get("ChunkSizeItemReports"), out var chunkSizeConfigValue))
        {
            chunkSizeConfigValue = 50;
        }
        // E.g. 120 ids with size 50 give chunks of 50, 50 and 20, so three helper calls.
        var chunks = entityIds.Chunk(chunkSizeConfigValue).ToList();
        using (StopWatchTimer sw = new StopWatchTimer($"Item Report: Performance Improvement Flow: Amount of Chunks {chunks.Count}, ChunkSize {chunkSizeConfigValue}", NorrorelTrackCategory.Reporting))
        {
            bool multipleItemReports = entityIds.Count > 1;
            foreach (var chunk in chunks)
            {
                // Unlike the non-chunked path, _sideLoadedData is passed unfiltered to every chunk
                // call.
                await FrontEndReportHelper.AddReportDefinitionV2(this, reports,
                    configurationEntity, reportDefinitionIds, reportDefinitions,
                    chunk.ToList(),
                    _sharedState, multipleItemReports, _sideLoadedData, ReportEntity);
            }
        }
    }

    /// <summary>
    /// Products configurations read ObjectCollection3 and others read ObjectCollection2. Either way
    /// only entries with read permission are kept, in their original order, as int? to match the
    /// helper signatures.
    /// </summary>
    private List<int?> GetReportEntityIds()
    {
        return _sharedState is ISharedProductsConfiguration
            ? _sharedState.Configuration.Selections.ObjectCollection3.ListObjects
                .Where(l => l.HasReadPermission).Select(x => (int?)x.Id)
                .ToList()
            : _sharedState.Configuration.Selections.ObjectCollection2.ListObjects
                .Where(l => l.HasReadPermission).Select(x => (int?)x.Id)
                .ToList();
    }

    /// <summary>
    /// Printing runs first, one report at a time, each awaited, when AutoPrintReport is set. Export
    /// follows if ExportFile is non-empty. An export error is shown to the user, but the method
    /// still returns true.
    /// </summary>
    public virtual async Task<bool> OnFinish()
    {
        if (_sharedState.Configuration.Settings.AutoPrintReport)
        {
            foreach (var report in Reports)
            {
                await ReportCreatePrintExportHelper.PrintReportAsync(report, "");
            }
        }

        if (_sharedState.Configuration.Settings.ExportFile is { Length: > 0 })
        {
            var result = await TaskDefinitionReportHelper.ExportAsync(Reports, _sharedState.Configuration);
            if (result.IsError)
            {
                result.ShowMessage(ApplicationServices.DialogProvider, this);
            }
        }

        return await Task.FromResult(true);
    }

    /// <summary>
    /// Reuses the page's display token as the label of the button that leads to this finishing
    /// step.
    /// </summary>
    public NorrorelTranslateToken GoToFinishButtonText => DisplayToken;

    public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Close;
    /// <summary>
    /// False, so the wizard does not finish early from this page.
    /// </summary>
    public bool FinishFast => false;
}
