/*
 * Attached to a ReportDesigner, this behavior asks its source to add a button to the localization
 * window. RemoveCustomization is empty, so detaching does not undo that step.
 */
using DevExpress.Xpf.Reports.UserDesigner;
using DevExpress.AIIntegration.Wpf.Internal;
using DevExpress.AIIntegration.Wpf.Reporting.Internal;

namespace DevExpress.AIIntegration.Wpf.Reporting {
    public class ReportLocalizationBehavior: ReportDesignerBehaviorBase {
        static ReportLocalizationBehavior() {
            RegisterBehaviorSource<ReportDesigner, ReportLocalizationBehavior>((reportDesigner) => new ReportLocalizationBehaviorSource(reportDesigner));
        }

        ReportLocalizationBehaviorSource ReportLocalizationBehaviorSource => BehaviorSource as ReportLocalizationBehaviorSource;

        protected override void ApplyCustomization() {
            ReportLocalizationBehaviorSource.AddButtonToLocalizeWindow();
        }

        protected override void RemoveCustomization() {
        }
    }
}
