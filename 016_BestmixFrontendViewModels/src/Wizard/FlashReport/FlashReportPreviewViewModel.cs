/*
 * A wizard page that builds a flash report each time it is activated and can print and export that
 * report when the wizard finishes. OnActivated passes the shared configuration and a running
 * stopwatch to the report helper, then keeps the returned reports and performance log. It then
 * shows a notification whose action displays the log and copies it to the clipboard. OnFinish
 * reads Reports with the null-forgiving operator, so it relies on OnActivated having run first.
 * OnInitialized loads the preview zoom user setting under the flash-report category.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Reporting;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Frontend.ViewModels.Helpers.FlashReports;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.FrontendTask;
using Bestmix.Frontend.ViewModels.Dtos.FlashReports;
using Norrorel.Framework.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Wizard.FlashReport
{
    public class FlashReportPreviewViewModel : WizardPageViewModelBase, IWizardFinisher
    {
        private readonly ISharedConfiguration _sharedState;
        /// <summary>
        /// Set only by OnActivated, which replaces it with the newest report on every activation.
        /// </summary>
        private NorrorelCompositeReport? _reports;
        private string? _timingLog;

        public NorrorelCompositeReport? Reports
        {
            get => _reports;
            set
            {
                // The equality check skips the change notification when the same report instance
                // is assigned again.
                if (Equals(_reports, value)) return;
                _reports = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Kept private, so its change notification has no outside binding target; it only feeds
        /// ShowPerformanceLog.
        /// </summary>
        private string? TimingLog
        {
            get => _timingLog;
            set
            {
                if (string.Equals(_timingLog, value, StringComparison.Ordinal)) return;
                _timingLog = value;
                OnPropertyChanged();
            }
        }

        public NorrorelUserSettingKey? ReportPreviewZoomUserSettingKey => UserSettingKey.ReportPreviewStep_ReportPreviewZoom;
        public IControlUserSetting?   ReportPreviewZoomUserSetting
        {
            get;
            set
            {
                if(Equals(field, value)) return;
                field = value;
                OnPropertyChanged();
            }
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_ReportPreview;

        public FlashReportPreviewViewModel(ISharedConfiguration sharedState)
        {
            _sharedState = sharedState;
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // Only the Name of the step key is reused; it is re-created under the flash-report
            // category, so this zoom is stored apart from the step's own setting.
            ReportPreviewZoomUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(
                NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.FlashReportDefinition, ReportPreviewZoomUserSettingKey!.Name)
            );
        }

        public override async Task OnActivated()
        {
            await base.OnActivated();

            // The stopwatch label carries the count of selected ids in ObjectCollection2, and the
            // stopwatch is disposed when the block ends.
            using (var sw = new Norrorel.Framework.Helpers.StopWatchTimer("Flash Reporting: Amount of Recipes " + _sharedState.Configuration.Selections.ObjectCollection2.EntityIds.Count))
            {
                var reportResult =
                    await FlashReportViewModelHelper.CreateFlashReport(ApiClient, ClientContext, _sharedState.Configuration, sw);
                Reports = reportResult.Reports;
                TimingLog = reportResult.PerformanceLog;
                // ElapsedMilliseconds is read inside the using block, so it covers report creation
                // up to this line. If PerformanceLog was null, C# treats it as empty, and
                // TimingLog becomes just this line with its leading newline.
                TimingLog += $"\n[Frontend] All ReportDataArgs added to DataSource {sw.ElapsedMilliseconds} ms";
            }

            // Runs after the stopwatch block, so showing the notification is not counted in the
            // timing.
            await DialogProvider.ShowNotification("Flash Report Performance",
                "Timing logs are available", BestmixImage.Report, ShowPerformanceLog);
        }

        private Task ShowPerformanceLog()
        {
            ClipboardProvider.SetData(TimingLog);
            DialogProvider.ShowMessageBox(this, TimingLog.AsToken(), "Flash Report log - also copied to clipboard".AsToken());
            return Task.CompletedTask;
        }

        #region IWizardFinisher
        /// <summary>
        /// Each report is printed in turn, and each print is awaited before the next starts. Export
        /// runs only when ExportFile is non-empty: with a null ExportFile the lifted comparison
        /// gives false. An export error is shown to the user, but finishing still goes ahead.
        /// </summary>
        public virtual async Task<bool> OnFinish()
        {
            if (_sharedState.Configuration.Settings.AutoPrintReport)
            {
                foreach (var report in Reports!)
                {
                    await ReportCreatePrintExportHelper.PrintReportAsync(report);
                }
            }

            if (_sharedState.Configuration.Settings.ExportFile?.Length > 0)
            {
                var result = await TaskDefinitionReportHelper.ExportAsync(Reports!, _sharedState.Configuration);
                if (result.IsError)
                {
                    result.ShowMessage(ApplicationServices.DialogProvider, this);
                }
            }
            // Always yields true, so neither a print nor an export failure stops the wizard from
            // closing.
            return await Task.FromResult(true);
        }

        public NorrorelTranslateToken GoToFinishButtonText => DisplayToken;

        public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Close;

        /// <summary>
        /// Fixed at false, so this page never offers the fast-finish path.
        /// </summary>
        public bool FinishFast => false;
        #endregion
    }
}
