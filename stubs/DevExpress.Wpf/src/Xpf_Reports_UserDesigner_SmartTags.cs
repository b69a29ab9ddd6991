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
        public dynamic GetBindingValue(params object[] args) => null;
        public dynamic RunSync(params object[] args) => null;
        public dynamic SetBindingValue(params object[] args) => null;
    }

    // Stand-in for DevExpress DevExpress.Xpf.Reports.UserDesigner.SmartTags.XRPictureBoxSmartTagViewModel.
    public class XRPictureBoxSmartTagViewModel : SmartTagViewModelBase
    {
        public XRPictureBoxSmartTagViewModel(XtraReportDiagramItem reportModel) : base(reportModel) { }
    }
}
