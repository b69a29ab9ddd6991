// Stand-in for DevExpress WPF (DevExpress.Xpf.Core.Native), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Core.Native
{
    // Stand-in for DevExpress DevExpress.Xpf.Core.Native.ImageHelper.
    public static class ImageHelper
    {
        public static dynamic CreateImageFromStream(params object[] args) => null;
    }

    // Stand-in for DevExpress DevExpress.Xpf.Core.Native.LayoutHelper.
    public static class LayoutHelper
    {
        public static dynamic FindElement(params object[] args) => null;
        public static dynamic FindElementByName(params object[] args) => null;
    }

    // Stand-in for DevExpress DevExpress.Xpf.Core.Native.SvgImageHelper.
    public static class SvgImageHelper
    {
        public static dynamic CreateImage(params object[] args) => null;
    }

    // Stand-in for DevExpress DevExpress.Xpf.Core.Native.WpfSvgRenderer.
    public static class WpfSvgRenderer
    {
        public static dynamic CreateImageSource(params object[] args) => null;
    }
}
