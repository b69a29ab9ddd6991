/*
 * Holds the report types the wizard offers and the one the user selects. The wizard supplies the
 * list through Initialize, and a change of ReportType reaches interface subscribers through
 * ReportTypeChanged.
 */
using System;
using System.Collections.Generic;
using DevExpress.AIIntegration.Reporting.Wizard;
using DevExpress.AIIntegration.Reporting.Wizard.Views;
using DevExpress.AIIntegration.Reporting.Wizard.Views.Services;
using DevExpress.AIIntegration.Wpf.Reporting.Internal;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.DataAccess.DataSourceWizard;
using DevExpress.Xpf.Reports.UserDesigner.Localization;
using DevExpress.Xpf.Reports.UserDesigner.ReportWizard;
namespace DevExpress.AIIntegration.Wpf.Reporting {
    [POCOViewModel]
    public class AIChooseReportTypePage : WizardPageBase, IAIChooseReportTypePageView, IReportWizardPage {
        public override string Description => ReportDesignerLocalizer.GetString(ReportDesignerStringId.WizardChooseReportTypePage_Description);
        public IEnumerable<IReportType> ReportTypes { get; set; }
        /// <summary>
        /// Named after the virtual ReportType property, following the DevExpress POCO convention,
        /// so the generated proxy calls it after ReportType changes. Do invokes the handler only
        /// when the event has subscribers.
        /// </summary>
        protected void OnReportTypeChanged() {
            reportTypeChanged.Do(x => x(this, EventArgs.Empty));
        }
        void IAIChooseReportTypePageView.Initialize(IEnumerable<IReportType> reportTypes) {
            ReportTypes = reportTypes;
        }
        event EventHandler reportTypeChanged;
        event EventHandler IAIChooseReportTypePageView.ReportTypeChanged {
            add {
                reportTypeChanged += value;
            }
            remove {
                reportTypeChanged -= value;
            }
        }
        public virtual IReportType ReportType { get; set; }
    }
}
