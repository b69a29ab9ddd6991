// Stand-in for DevExpress WPF (DevExpress.Xpf.Diagram), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Diagram
{
    // Stand-in for DevExpress DevExpress.Xpf.Diagram.DiagramItem.
    public class DiagramItem : Control
    {
    }
}
