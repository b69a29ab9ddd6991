/*
 * Extends the prompt page with a data source view. When the wizard hands over a data source, the
 * nodes built from it for the given data member become the DataSource property that the page shows
 * beside the prompt editor.
 */
using DevExpress.AIIntegration.Localization;
using DevExpress.AIIntegration.Reporting.Wizard.Views;
using DevExpress.AIIntegration.Wpf.Reporting.Internal;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Reports.UserDesigner.FieldList;
namespace DevExpress.AIIntegration.Wpf.Reporting {
    [POCOViewModel]
    public partial class AIDataBoundEnterReportPromptPage : AINoDataEnterReportPromptPage, IAIDataBoundEnterReportPromptPageView, IAINoDataEnterReportPromptPageView {
        public override string Description => AIIntegrationLocalizer.GetString(AIIntegrationStringId.WizardPromptPageDescription);
        public virtual object DataSource { get; set; }
        void IAIDataBoundEnterReportPromptPageView.SetDataSource(object dataSource, string dataSourceName, string dataMember) {
            DataSource = GetDataSourceNodes(dataSource, dataMember);
        }
    }
}
