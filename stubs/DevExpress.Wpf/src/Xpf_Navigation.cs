// Stand-in for DevExpress WPF (DevExpress.Xpf.Navigation), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Navigation
{
    // Stand-in for DevExpress DevExpress.Xpf.Navigation.OfficeNavigationBar.
    public class OfficeNavigationBar : ItemsControl
    {
    }
}
