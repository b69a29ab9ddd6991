/*
 * Adds a test data source button to the report designer's ribbon header and exposes the source's
 * command as the read-only TestDataSourceCommand. RowCount (default 10) and Temperature are copied
 * to the source on attach. Change callbacks also push them whenever they change later. Detach
 * unsubscribes events and removes the button, but TestDataSourceCommand keeps its last value.
 */
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm.UI.Native;
using DevExpress.AIIntegration.Wpf.Internal;
using DevExpress.AIIntegration.Wpf.Reporting.Internal;

using DevExpress.Xpf.Reports.UserDesigner;

namespace DevExpress.AIIntegration.Wpf.Reporting {
    public class ReportTestDataSourceBehavior : ReportDesignerBehaviorBase {
        public static readonly DependencyProperty RowCountProperty;
        public static readonly DependencyProperty TestDataSourceCommandProperty;
        static readonly DependencyPropertyKey TestDataSourceCommandPropertyKey;
        
        static ReportTestDataSourceBehavior() {
            DependencyPropertyRegistrator<ReportTestDataSourceBehavior>.New()
                .Register(nameof(RowCount), out RowCountProperty, (int)10, OnRowCountPropertyChanged)
                .OverrideMetadata(TemperatureProperty, (ReportTestDataSourceBehavior behavior, float? oldValue, float? newValue) => OnTemperaturePropertyChanged(behavior, oldValue, newValue))
                .RegisterReadOnly(nameof(TestDataSourceCommand), out TestDataSourceCommandPropertyKey, out TestDataSourceCommandProperty, (ICommand)null);
            
            RegisterBehaviorSource<ReportDesigner, ReportTestDataSourceBehavior>((reportDesigner) => new ReportTestDataSourceBehaviorSource(reportDesigner));
        }
        
        static void OnTemperaturePropertyChanged(ReportTestDataSourceBehavior behavior, float? oldValue, float? newValue) {
            // The source is null before attach and on a duplicate instance, so changes made then
            // are dropped. InitBehaviorSourceProperties copies the current values later.
            if (behavior?.ReportTestDataSourceBehaviorSource == null)
                return;
            behavior.ReportTestDataSourceBehaviorSource.Temperature = newValue;
        }
        static void OnRowCountPropertyChanged(ReportTestDataSourceBehavior behavior, DependencyPropertyChangedEventArgs args) {
            if (behavior?.ReportTestDataSourceBehaviorSource == null)
                return;
            behavior.ReportTestDataSourceBehaviorSource.RowCount = (int)args.NewValue;
        }
        ReportTestDataSourceBehaviorSource ReportTestDataSourceBehaviorSource => BehaviorSource as ReportTestDataSourceBehaviorSource;
        public int RowCount{
            get { return (int)GetValue(RowCountProperty); }
            set { SetValue(RowCountProperty, value); }
        }
        public ICommand TestDataSourceCommand {
            get { return (ICommand)GetValue(TestDataSourceCommandProperty); }
            private set { SetValue(TestDataSourceCommandPropertyKey, value); }
        }
        /// <summary>
        /// Copies the values set before attach, because their change callbacks found no source at
        /// that time.
        /// </summary>
        void InitBehaviorSourceProperties() {
            var source = ReportTestDataSourceBehaviorSource;
            source.RowCount = RowCount;
            source.Temperature = Temperature;
        }
        protected override void ApplyCustomization() {
            // Events are subscribed and properties copied before the command is published and the
            // button is added.
            ReportTestDataSourceBehaviorSource.SubscribeEvents();
            InitBehaviorSourceProperties();
            // The property is read-only from outside, and this private setter writes it through
            // the registered key.
            TestDataSourceCommand = ReportTestDataSourceBehaviorSource.TestDataSourceCommand;
            ReportTestDataSourceBehaviorSource.AddButtonToRibbonHeader();
        }
        protected override void RemoveCustomization() {
            ReportTestDataSourceBehaviorSource.UnsubscribeEvents();
            ReportTestDataSourceBehaviorSource.RemoveButtonFromRibbonHeader();
        }
    }
}
