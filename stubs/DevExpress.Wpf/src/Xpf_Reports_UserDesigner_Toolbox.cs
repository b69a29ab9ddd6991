// Stand-in for DevExpress WPF (DevExpress.Xpf.Reports.UserDesigner.Toolbox), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Reports.UserDesigner.Toolbox
{
    // Stand-in for DevExpress DevExpress.Xpf.Reports.UserDesigner.Toolbox.IXRTool.
    public interface IXRTool
    {
        XRDiagramControl Diagram { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Reports.UserDesigner.Toolbox.ToolViewModel.
    public class ToolViewModel
    {
        public object Tool { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Reports.UserDesigner.Toolbox.XRControlTool.
    public class XRControlTool<T>
    {
    }
}
