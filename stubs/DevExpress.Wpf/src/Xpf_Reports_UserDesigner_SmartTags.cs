// Stand-in for DevExpress WPF (DevExpress.Xpf.Reports.UserDesigner.SmartTags), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Reports.UserDesigner.SmartTags
{
    // Stand-in for DevExpress DevExpress.Xpf.Reports.UserDesigner.SmartTags.SmartTagViewModelBase.
    public class SmartTagViewModelBase : System.ComponentModel.INotifyPropertyChanged
    {
        public SmartTagViewModelBase(XtraReportDiagramItem reportModel) { ReportModel = reportModel; }
        public XtraReportDiagramItem ReportModel { get; }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));

        /// <summary>The report control the smart tag edits: the selected item of the report model.</summary>
        private object EditedControl => ReportModel?.SelectedModel?.XRObject;

        /// <summary>Reads a property of the edited report control; null when it has no such property.</summary>
        protected object GetPropertyValue(string name)
        {
            var target = EditedControl;
            var property = target?.GetType().GetProperties().FirstOrDefault(x => x.Name == name && x.CanRead);
            return property?.GetValue(target);
        }

        /// <summary>Writes a property of the edited report control and tells the bindings.</summary>
        protected void SetPropertyValue(string name, object value)
        {
            var target = EditedControl;
            var property = target?.GetType().GetProperties().FirstOrDefault(x => x.Name == name && x.CanWrite);
            if (property == null)
                return;
            property.SetValue(target, value);
            RaisePropertyChanged(name);
        }

        /// <summary>The expression bound to a property of the edited report control; null when none is.</summary>
        protected object GetBindingValue(string name)
        {
            return (EditedControl as DevExpress.XtraReports.UI.XRControl)?.ExpressionBindings.FirstOrDefault(x => x.PropertyName == name)?.Expression;
        }

        /// <summary>Binds a property of the edited report control to an expression evaluated before print, in place of its earlier binding; an empty expression only removes that.</summary>
        protected void SetBindingValue(string name, string expression)
        {
            if (EditedControl is not DevExpress.XtraReports.UI.XRControl control)
                return;
            foreach (var binding in control.ExpressionBindings.Where(x => x.PropertyName == name).ToList())
                control.ExpressionBindings.Remove(binding);
            if (!string.IsNullOrEmpty(expression))
                control.ExpressionBindings.Add(new DevExpress.XtraReports.UI.ExpressionBinding("BeforePrint", name, expression));
            RaisePropertyChanged(name);
        }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Reports.UserDesigner.SmartTags.XRPictureBoxSmartTagViewModel.
    public class XRPictureBoxSmartTagViewModel : SmartTagViewModelBase
    {
        public XRPictureBoxSmartTagViewModel(XtraReportDiagramItem reportModel) : base(reportModel) { }
    }
}
