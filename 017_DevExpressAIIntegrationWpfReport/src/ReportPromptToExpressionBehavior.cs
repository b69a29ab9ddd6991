/*
 * Adds AI prompt boxes to the report designer's expression and filter editors. On attach,
 * Temperature, RetryAttemptCount (default 3) and PromptAugmentation are packed into generation
 * settings and given to the designer source. Then both customization services are added, and
 * detaching removes both.
 */
using System.Windows;
using DevExpress.Mvvm.UI.Native;
using DevExpress.AIIntegration.Wpf.Internal;
using DevExpress.AIIntegration.Wpf.Reporting.Internal;
using DevExpress.Xpf.Reports.UserDesigner;
using DevExpress.AIIntegration.Reporting.Common.Native;

namespace DevExpress.AIIntegration.Wpf.Reporting {
    public class ReportPromptToExpressionBehavior : ReportDesignerBehaviorBase {
        public static readonly DependencyProperty RetryAttemptCountProperty;

        static ReportPromptToExpressionBehavior() {
            DependencyPropertyRegistrator<ReportPromptToExpressionBehavior>.New()
                .Register(nameof(RetryAttemptCount), out RetryAttemptCountProperty, 3);
            
            RegisterBehaviorSource<ReportDesigner, ReportPromptToExpressionBehavior>((reportDesigner) => new ReportPromptToExpressionBehaviorSource(reportDesigner));
        }
        
        public int RetryAttemptCount {
            get => (int)GetValue(RetryAttemptCountProperty);
            set => SetValue(RetryAttemptCountProperty, value);
        }

        ReportPromptToExpressionBehaviorSource ReportPromptToExpressionBehaviorSource => BehaviorSource as ReportPromptToExpressionBehaviorSource;

        protected override void ApplyCustomization()
        {
            var source = ReportPromptToExpressionBehaviorSource;
            // The values are read only here. Neither this class nor its base registers change
            // callbacks for them, so later edits take effect only on the next attach. An unset
            // Temperature stays null.
            var settings = new AIReportExpressionGenerationSettings { Temperature = Temperature, RetryErrorCount = RetryAttemptCount, PromptAugmentation = PromptAugmentation };
            source.SetAIReportExpressionGenerationSettings(settings);
            ReportPromptToExpressionBehaviorSource.AddAIExpressionEditorCustomizationService();
            ReportPromptToExpressionBehaviorSource.AddAIFilterEditorCustomizationService();
        }
        protected override void RemoveCustomization() {
            ReportPromptToExpressionBehaviorSource.RemoveAIExpressionEditorCustomizationService();
            ReportPromptToExpressionBehaviorSource.RemoveAIFilterEditorCustomizationService();
        }
    }
}
