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
        /// <summary>A length in WPF units (1/96 inch) as a length in report units of the given dots per inch.</summary>
        public static float ToFloat(double value, float dpi) => (float)(value * dpi / 96.0);
    }
}
