// Stand-in for DevExpress WPF (DevExpress.Xpf.DocumentViewer), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.DocumentViewer
{
    // Stand-in for DevExpress DevExpress.Xpf.DocumentViewer.CommandBarStyle.
    public enum CommandBarStyle { None, Bars, Ribbon }

    // Stand-in for DevExpress DevExpress.Xpf.DocumentViewer.ZoomMode.
    public enum ZoomMode { FitToVisible }
}
