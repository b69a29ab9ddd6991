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
        public static ImageSource CreateImageFromStream(System.IO.Stream stream) =>
            System.Windows.Media.Imaging.BitmapFrame.Create(stream, System.Windows.Media.Imaging.BitmapCreateOptions.None, System.Windows.Media.Imaging.BitmapCacheOption.OnLoad);
    }

    // Stand-in for DevExpress DevExpress.Xpf.Core.Native.LayoutHelper.
    public static class LayoutHelper
    {
        public static T FindElementByType<T>(this FrameworkElement treeRoot) where T : FrameworkElement => (T)FindElement(treeRoot, x => x is T);
        public static FrameworkElement FindElementByType(this FrameworkElement treeRoot, Type type) => FindElement(treeRoot, type.IsInstanceOfType);
        public static FrameworkElement FindElement(FrameworkElement treeRoot, Predicate<FrameworkElement> condition)
        {
            if (treeRoot == null)
                return null;
            if (condition(treeRoot))
                return treeRoot;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(treeRoot); i++)
                if (VisualTreeHelper.GetChild(treeRoot, i) is FrameworkElement child && FindElement(child, condition) is { } found)
                    return found;
            return null;
        }
        public static FrameworkElement FindElementByName(FrameworkElement treeRoot, string name) => FindElement(treeRoot, x => x.Name == name);
    }

    // Stand-in for DevExpress DevExpress.Xpf.Core.Native.SvgImageHelper.
    public static class SvgImageHelper
    {
        public static SvgImage CreateImage(Uri uri)
        {
            using var stream = Application.GetResourceStream(uri)?.Stream;
            return stream == null ? new SvgImage() : CreateImage(stream);
        }

        /// <summary>Reads the image's size from the SVG root; the drawing itself is not parsed.</summary>
        public static SvgImage CreateImage(System.IO.Stream stream)
        {
            var root = System.Xml.Linq.XDocument.Load(stream).Root;
            return new SvgImage
            {
                Width = double.TryParse((string)root?.Attribute("width"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var width) ? width : 0,
                Height = double.TryParse((string)root?.Attribute("height"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var height) ? height : 0
            };
        }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Core.Native.WpfSvgRenderer.
    public static class WpfSvgRenderer
    {
        /// <summary>The stand-in renders no SVG drawing: the image is an empty one of the available size.</summary>
        public static ImageSource CreateImageSource(SvgImage image, Size availableSize, object palette, object state, object svgOptions, bool autoSize)
        {
            var empty = new DrawingImage(new GeometryDrawing(Brushes.Transparent, null, new RectangleGeometry(new Rect(availableSize))));
            empty.Freeze();
            return empty;
        }
    }
}
