// Stand-in for DevExpress WPF (DevExpress.Xpf.Grid.Printing), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Grid.Printing
{
    // Stand-in for DevExpress DevExpress.Xpf.Grid.Printing.BandedColumnWrapper.
    public class BandedColumnWrapper
    {
        public dynamic Column { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.Printing.CustomizeCellEventArgsExtended.
    public class CustomizeCellEventArgsExtended : DevExpress.Export.CustomizeCellEventArgs
    {
        public dynamic Column { get; set; }
    }
}
