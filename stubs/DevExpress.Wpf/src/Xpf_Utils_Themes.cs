// Stand-in for DevExpress WPF (DevExpress.Xpf.Utils.Themes), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Utils.Themes
{
    // Stand-in for DevExpress DevExpress.Xpf.Utils.Themes.ThemedWindowThemeKeyExtension.
    public class ThemedWindowThemeKeyExtension
    {
        public dynamic ResourceKey { get; set; }
        public bool IsThemeIndependent { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Utils.Themes.ThemedWindowThemeKeys.
    public enum ThemedWindowThemeKeys { ActiveCaptionBackground, InactiveCaptionBackground }
}
