// Stand-in for DevExpress WPF (DevExpress.Xpf.Grid.Themes), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Grid.Themes
{
    // Stand-in for DevExpress DevExpress.Xpf.Grid.Themes.TotalSummaryThemeKeyExtension.
    public class TotalSummaryThemeKeyExtension
    {
        public dynamic ResourceKey { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.Themes.TotalSummaryThemeKeys.
    public enum TotalSummaryThemeKeys { PanelTemplate }
}
