/*
 * Prepares the final preview page of a livestock feeding wizard. On each activation it refreshes
 * the warnings from the shared calculation result, and it rebuilds the composite report only when
 * that result has been flagged as changed. It reads and updates state that the wizard pages share
 * through ISharedLivestockFeeding, clearing both the change flag and the pending-changes flag
 * after a rebuild. OnFinish reports whether an activation has completed, and OnInitialized loads
 * the zoom setting that the preview binds to.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Reporting;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorrorelEnums = Bestmix.Domain.NorrorelEnums;
using DomainObjects = Bestmix.Domain.DomainObjects;

namespace Bestmix.Frontend.ViewModels.Wizard.LivestockFeeding;

public class ReportPreviewViewModel : WizardExPageViewModelBase, IWizardExFinisher
{
    /// <summary>
    /// Set to true at the end of OnActivated and never reset, so after one complete activation
    /// every later finish request succeeds.
    /// </summary>
    private bool _reportReady;
    private NorrorelCompositeReport _report;
    private IControlUserSetting _reportPreviewZoomUserSetting;

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_ReportPreview;

    public ISharedLivestockFeeding SharedState { get; }

    public NorrorelCompositeReport Report
    {
        get => _report;
        set
        {
            // Assigning the same instance again raises no change notification, so the view keeps
            // its rendered report.
            if (Equals(_report, value))
            {
                return;
            }

            _report = value;
            OnPropertyChanged(nameof(Report));
        }
    }

    public NorrorelUserSettingKey ReportPreviewZoomUserSettingKey => NorrorelEnums.UserSettingKey.ReportPreviewStep_ReportPreviewZoom;

    public IControlUserSetting ReportPreviewZoomUserSetting
    {
        get => _reportPreviewZoomUserSetting;
        set
        {
            if (Equals(_reportPreviewZoomUserSetting, value))
            {
                return;
            }

            _reportPreviewZoomUserSetting = value;
            OnPropertyChanged(nameof(ReportPreviewZoomUserSetting));
        }
    }

    public ReportPreviewViewModel(ISharedLivestockFeeding sharedState)
    {
        SharedState = sharedState;

        FinishButtonText = NorrorelTranslateToken.Button_Close;
        GoToFinishButtonText = BestmixToken.Button_ReportPreview;
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // The key is rebuilt under the CreateProducts category using only the name of
        // ReportPreviewZoomUserSettingKey.
        ReportPreviewZoomUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.GetOrCreateKey(
            NorrorelEnums.BestmixUserSettingCategory.CreateProducts, ReportPreviewZoomUserSettingKey.Name));
    }

    private async Task UpdateWarnings()
    {
        // Hiding and clearing first means warnings from an earlier activation disappear once the
        // result no longer has errors.
        await Wizard.HideWarnings();
        Warnings.Clear();

        if (SharedState.CalculationResult.Any(r => r.HasErrors))
        {
            // Only the Individual type name selects the individual warning; any other name,
            // including null, selects the average one.
            var warningText = (SharedState.Configuration.Settings.FeedingLivestockCalculationTypeName == NorrorelEnums.BestmixFeedingLivestockCalculationType.Individual.Name)
                ? BestmixToken.UiLabel_IndividualFeedingWarning_Report
                : BestmixToken.UiLabel_AverageFeedingWarning_Report;
            Warnings.Add(warningText);

            await Wizard.ShowWarnings();
        }
    }

    /// <summary>
    /// Returns false until OnActivated has run to its end at least once.
    /// </summary>
    public Task<bool> OnFinish() => Task.FromResult(_reportReady);

    public NorrorelTranslateToken GoToFinishButtonText { get; }

    public NorrorelTranslateToken FinishButtonText { get; }

    public override async Task OnActivated()
    {
        await base.OnActivated();

        await UpdateWarnings();

        // Without this flag the previous Report stays in place, so returning to the page does not
        // recalculate or save again.
        if (SharedState.CalculationResultChanged)
        {
            SharedState.CalculationResultChanged = false;

            // When no report definition id is configured, this empty report is still published and
            // pending changes are still cleared.
            var report = new NorrorelCompositeReport();
            var entity = SharedState.Configuration;

            if (entity.Settings.FeedingLivestockReportDefinitionId != null)
            {
                var reportDefinitionIds = new NorrorelObservableCollection<int> { entity.Settings.FeedingLivestockReportDefinitionId.Value };
                //Add general report template
                var result = await ExecuteFunction(NorrorelApiFunction.BatchGetByIds, new DomainObjects.ReportDefinition(),
                    new FunctionArgument().WithIntList(reportDefinitionIds));
                // ToDictionary throws if the response holds two definitions with the same Id.
                var reportDefinitions = result.Result.Json.FromJson<List<DomainObjects.ReportDefinition>>().ToDictionary(x => x.Id);

                //Save report language selection
                await ExecuteFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, entity,
                    new FunctionArgument().WithString("ReportLanguageId").WithInt(entity.Settings.FeedingLivestockReportLanguageId));

                var parametersShowInCalculatedResult = entity.Selections.FeedingLivestockParametersCollection.Where(x => x.ShowInCalculatedResult).ToList();
                // The indexes are positions in the filtered list, not in the full collection. For
                // example, with A (calculated only), B (both), C (report only) and D (both), the
                // filtered list is [A, B, D] and the result is [1, 2]. IndexOf returns the first
                // equal item.
                var parametersShowInReportIndexes = parametersShowInCalculatedResult.Where(x => x.ShowInReport).Select(x => (int?)parametersShowInCalculatedResult.IndexOf(x)).ToList();

                //Addon report collections
                var reportSideLoadedData = new ReportLivestockFeedingSideLoadedData
                {
                    CustomerId = entity.Settings.FeedingLivestockCustomerId,
                    LivestockStageIds = SharedState.LivestockStageWithRation.Keys.ToList(),
                    LivestockAnimalParameterValues = SharedState.LivestockAnimalParameterValues.ToList(),
                    RationIds = SharedState.InitializedRations.Select(x => x.Id).ToList(),
                    CalculationResult = SharedState.CalculationResult,
                    ParametersShowInReportIndexes = parametersShowInReportIndexes
                };

                // The report is filled in place before it is assigned to Report below, so bindings
                // see it only once it is complete.
                await FrontEndReportHelper.AddReportDefinition(this, report, entity, reportDefinitionIds, reportDefinitions, new List<int?>(),
                    SharedState, sideLoadedData: reportSideLoadedData);
            }

            Report = report;

            //Mark as saved to remove red triangle/exclamation mark
            SharedState.HasPendingChanges = false;
        }

        // Set on every activation, whether or not the report was rebuilt.
        _reportReady = true;
    }
}
