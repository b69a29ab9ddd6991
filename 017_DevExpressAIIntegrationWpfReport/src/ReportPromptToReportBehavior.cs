/*
 * Adds an AI prompt-to-report customization to the report designer's wizard. It registers
 * FixLayoutErrors (default true), PredefinedPrompts and RetryAttemptCount (default 3). On attach,
 * these and the base Temperature and PromptAugmentation are read once into
 * AIReportGeneratorSettings, the wizard service is added with the prompts, and the wizard window
 * is set up. Detaching removes the wizard service.
 */
using System.Windows;
using DevExpress.Mvvm.UI.Native;
using DevExpress.AIIntegration.Reporting;
using DevExpress.AIIntegration.Wpf.Internal;
using DevExpress.AIIntegration.Wpf.Reporting.Internal;
using DevExpress.Xpf.Reports.UserDesigner;
using DevExpress.AIIntegration.Reporting.Common.Native;
using DevExpress.AIIntegration.Reporting.Common.Native.Services;
using DevExpress.AIIntegration.Reporting.Localization;

namespace DevExpress.AIIntegration.Wpf.Reporting {
    public class ReportPromptToReportBehavior: ReportDesignerBehaviorBase {
        public static readonly DependencyProperty FixLayoutErrorsProperty;
        public static readonly DependencyProperty RetryAttemptCountProperty;
        public static readonly DependencyProperty PredefinedPromptsProperty;

        static ReportPromptToReportBehavior() {            
            DependencyPropertyRegistrator<ReportPromptToReportBehavior>.New()
                .Register(nameof(FixLayoutErrors), out FixLayoutErrorsProperty, true)
                .Register(nameof(PredefinedPrompts), out PredefinedPromptsProperty, (AIReportPromptCollection)null)
                .Register(nameof(RetryAttemptCount), out RetryAttemptCountProperty, 3);
            RegisterBehaviorSource<ReportDesigner, ReportPromptToReportBehavior>((reportDesigner) => new ReportPromptToReportBehaviorSource(reportDesigner));
        }

        public ReportPromptToReportBehavior() {
            // The registered default for PredefinedPrompts is null, so each instance gets its own
            // default collection here instead of sharing one. SetCurrentValue keeps the value
            // source, so a later XAML value or binding replaces it.
            SetCurrentValue(PredefinedPromptsProperty, AIReportPromptCollection.GetDefaultReportPrompts());
        }

        ReportPromptToReportBehaviorSource ReportPromptToReportBehaviorSource => BehaviorSource as ReportPromptToReportBehaviorSource;
        public int RetryAttemptCount {
            get { return (int)GetValue(RetryAttemptCountProperty); }
            set { SetValue(RetryAttemptCountProperty, value); }
        }
        public AIReportPromptCollection PredefinedPrompts {
            get { return (AIReportPromptCollection)GetValue(PredefinedPromptsProperty); }
            set { SetValue(PredefinedPromptsProperty, value); }
        }
        public bool FixLayoutErrors {
            get { return (bool)GetValue(FixLayoutErrorsProperty); }
            set { SetValue(FixLayoutErrorsProperty, value); }
        }
        protected override void ApplyCustomization() {
            var source = ReportPromptToReportBehaviorSource;
            var settings = new AIReportGeneratorSettings {
                FixLayoutErrors = FixLayoutErrors, Temperature = Temperature ?? default, RetryErrorCount = RetryAttemptCount,
                PromptAugmentation = PromptAugmentation
            };
            // The prompt collection is passed as it stands at attach time, and it is null if it
            // was explicitly set to null.
            source.AddAiWizardCustomizationService(settings, PredefinedPrompts);
            ReportPromptToReportBehaviorSource.SetupWizardWindow();
        }
        protected override void RemoveCustomization() {
            ReportPromptToReportBehaviorSource.RemoveAiWizardCustomizationService();
        }
    }
}
