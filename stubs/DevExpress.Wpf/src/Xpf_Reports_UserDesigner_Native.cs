// Stand-in for DevExpress WPF (DevExpress.Xpf.Reports.UserDesigner.Native), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Reports.UserDesigner.Native
{
    // Stand-in for DevExpress DevExpress.Xpf.Reports.UserDesigner.Native.BoundsConverter.
    public static class BoundsConverter
    {
        public static dynamic ToFloat(params object[] args) => null;
    }
}
