/*
 * Backs the wizard page where the user picks how the AI report gets its data. The chosen
 * AIDataSourceOption is kept in a field, and every assignment through DataSourceOption fires the
 * interface's DataSourceOptionChanged event so the wizard can react to the new choice.
 */
using System;
using System.ComponentModel;
using System.Windows;
using DevExpress.AIIntegration.Localization;
using DevExpress.AIIntegration.Reporting;
using DevExpress.AIIntegration.Reporting.Common.Native.Services;
using DevExpress.AIIntegration.Reporting.Wizard;
using DevExpress.AIIntegration.Reporting.Wizard.Views;
using DevExpress.AIIntegration.Reporting.Wizard.Views.Services;
using DevExpress.AIIntegration.Wpf.Reporting.Internal;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.DataAccess.DataSourceWizard;
using DevExpress.Xpf.Reports.UserDesigner.ReportWizard;
namespace DevExpress.AIIntegration.Wpf.Reporting {
    [POCOViewModel]
    public class AIChooseDataSourceOptionPage : WizardPageBase, IAIChooseDataSourceOptionPageView, IReportWizardPage {
        AIDataSourceOption dataSourceOption;
        public override string Description => AIIntegrationLocalizer.GetString(AIIntegrationStringId.WizardNameAndSourcePageDescription);
        public virtual AIDataSourceOption DataSourceOption {
            get {
                return dataSourceOption;
            }
            // Raises the change event on every set, even when the same value is assigned again,
            // because the new value is never compared with the old one.
            set {
                dataSourceOption = value;
                OnDataSourceOptionChanged();
            }
        }
        protected void OnDataSourceOptionChanged() {
            dataSourceOptionChanged.Do(x => x(this, EventArgs.Empty));
        }
        event EventHandler dataSourceOptionChanged;
        /// <summary>
        /// An explicit interface event that forwards subscriptions to the private field, so
        /// subscribers reach it only through IAIChooseDataSourceOptionPageView.
        /// </summary>
        event EventHandler IAIChooseDataSourceOptionPageView.DataSourceOptionChanged {
            add {
                dataSourceOptionChanged += value;
            }
            remove {
                dataSourceOptionChanged -= value;
            }
        }
    }
}
