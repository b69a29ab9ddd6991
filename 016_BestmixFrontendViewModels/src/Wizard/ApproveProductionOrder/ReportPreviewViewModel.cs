/*
 * Builds a composite report preview for the production order being approved. Initialisation loads
 * the zoom user setting and generates the report. If the page was never initialised, the
 * fast-finish hook generates the report instead. Generation runs only when the shared
 * configuration names a report configuration the user may read. It then loads that configuration,
 * adds the order id to its second object selection, batch-fetches the readable report definitions
 * and passes them to FrontEndReportHelper, which fills the report exposed through Reports.
 */
using System.Threading.Tasks;

using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Reporting;
using Norrorel.Framework.UserSettings.Controls;

using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using NorrorelEnums = Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Wizard.ApproveProductionOrder;

public sealed class ReportPreviewViewModel : WizardExPageViewModelBase
{
    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_ReportPreview;

    public ISharedApproveProductionOrder SharedState { get; }

    private NorrorelCompositeReport _reports;
    public NorrorelCompositeReport Reports
    {
        get => _reports;
        set
        {
            if(Equals(_reports, value)) return;
            _reports = value;
            OnPropertyChanged();
        }
    }
    public NorrorelUserSettingKey ReportPreviewZoomUserSettingKey => NorrorelEnums.UserSettingKey.ReportPreviewStep_ReportPreviewZoom;
    private IControlUserSetting _reportPreviewZoomUserSetting;
    public IControlUserSetting ReportPreviewZoomUserSetting
    {
        get => _reportPreviewZoomUserSetting;
        set
        {
            if(Equals(_reportPreviewZoomUserSetting, value)) return;
            _reportPreviewZoomUserSetting = value;
            OnPropertyChanged();
        }
    }

    public ReportPreviewViewModel(ISharedApproveProductionOrder sharedState)
    {
        SharedState = sharedState;
        Header = DisplayToken;
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // The setting key is built under the CreateProducts category using the name of
        // ReportPreviewZoomUserSettingKey.
        ReportPreviewZoomUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.GetOrCreateKey(
            BestmixUserSettingCategory.CreateProducts,
            ReportPreviewZoomUserSettingKey.Name
        ));

        await GenerateReport();
        // The flag is set only after generation returns; if GenerateReport throws, it stays false
        // and fast finish tries again.
        _isInitialized = true;
    }

    private bool _isInitialized;
    public override async Task<bool> OnBeforeTryFinishFast()
    {
        // The method returns true whether or not a report was produced, so this page does not stop
        // fast finish.
        if(!_isInitialized)
        {
            await GenerateReport();
        }

        return true;
    }

    private async Task GenerateReport()
    {
        // The property pattern requires a non-null id, and null Configuration or Settings skip
        // generation. The second condition can dereference directly because the first already
        // passed.
        if(this.SharedState.Configuration?.Settings?.ApprovePoItemReportConfigurationId is { } reportConfigurationId &&
           this.SharedState.Configuration.Settings.ApprovePoItemReportConfiguration.HasReadPermission)
        {
            Configuration configuration = await ApiClient.Get<Configuration>(id: reportConfigurationId);
            // The order id is added to the loaded configuration object before that object is
            // handed to the helper.
            configuration.Selections.ObjectCollection2.EntityIds.Add(SharedState.ProductionOrder.Id);

            // Only readable report ids are kept; if there are none, Reports keeps its previous
            // value, which is null on a first run.
            var availableReports = configuration.Selections.ObjectCollection1.ListObjects.Where(x => x.HasReadPermission).Select(x => x.Id).ToList();
            if(availableReports.Any())
            {
                NorrorelCompositeReport reports = new NorrorelCompositeReport();

                NorrorelApiFunction function = NorrorelApiFunction.BatchGetByIds;
                FunctionArgument arguments = new FunctionArgument().WithIntList(availableReports);
                FunctionResponse reportsResponse = await ExecuteFunction(function, new ReportDefinition(), arguments);

                // Definitions are keyed by id for the helper; ToDictionary throws if the response
                // repeats an id.
                Dictionary<int, ReportDefinition> allReportsById = reportsResponse.Result.Json.FromJson<List<ReportDefinition>>().ToDictionary(x => x.Id);

                await FrontEndReportHelper.AddReportDefinition(this, reports, configuration, availableReports, allReportsById, [SharedState.ProductionOrder.Id], SharedState, false, SharedState.ReportSideLoadedData, SharedState.ProductionOrder);

                // Assigning only after the helper finishes means the bound preview receives a
                // filled report.
                Reports = reports;
            }
        }
    }
}
