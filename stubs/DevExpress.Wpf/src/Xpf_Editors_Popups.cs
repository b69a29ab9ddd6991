// Stand-in for DevExpress WPF (DevExpress.Xpf.Editors.Popups), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Editors.Popups
{
    // Stand-in for DevExpress DevExpress.Xpf.Editors.Popups.PopupContentControl.
    public class PopupContentControl : ContentControl
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.Popups.PopupListBox.
    public class PopupListBox : ListBox
    {
    }
}
