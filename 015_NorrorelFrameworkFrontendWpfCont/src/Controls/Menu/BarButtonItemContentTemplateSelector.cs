/*
 * Picks the content template for bar button items, choosing a width from the item's text.
 * SelectTemplate measures the longest space-separated word through TextBlockWidth. It then passes
 * that width to CreateButtonBarTemplate, which returns a small, centred, wrapping, trimmed
 * TextBlock template. The shared Instance means callers can reuse one selector, but every call
 * still builds a new DataTemplate.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Xpf.Bars;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.Menu
{
    public class BarButtonItemContentTemplateSelector : DataTemplateSelector
    {
        public static DataTemplateSelector Instance { get; } = new BarButtonItemContentTemplateSelector();

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var textBlockWidth = TextBlockWidth(item);
            return CreateButtonBarTemplate(textBlockWidth);
        }

        /// <summary>
        /// Returns 64 only when the item is a string with a space-separated word longer than 10
        /// characters, and 62 otherwise. For example, "Configuration settings" has a 13-letter word
        /// and gets 64, while any non-string item gets 62.
        /// </summary>
        private static double TextBlockWidth(object item)
        {
            const int maxWordLength = 10;
            const double extendedTextBlockWidthSize = 64;
            const double defaultTextBlockWidthSize = 62;

            if (item is string s)
            {
                var maxLength = s.Split(' ').Select(x => x.Length).Max();
                if (maxLength > maxWordLength)
                {
                    return extendedTextBlockWidthSize;
                }
            }

            return defaultTextBlockWidthSize;
        }

        private DataTemplate CreateButtonBarTemplate(double textBlockWidth)
        {
            DataTemplate dataTemplate = new()
            {
                DataType = typeof(BarButtonItem)
            };

            FrameworkElementFactory factory = new(typeof(TextBlock));
            // An empty binding path binds Text to the whole data context rather than to one of its
            // properties.
            factory.SetBinding(TextBlock.TextProperty, new Binding("") { });
            factory.SetValue(TextBlock.FontSizeProperty, 10.5);
            factory.SetValue(FrameworkElement.WidthProperty, textBlockWidth);
            factory.SetValue(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis);
            factory.SetValue(TextBlock.FontWeightProperty, FontWeights.Light);
            factory.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Center);
            factory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Top);
            factory.SetValue(FrameworkElement.HeightProperty, 28.0);
            factory.SetValue(TextBlock.TextWrappingProperty, TextWrapping.Wrap);

            dataTemplate.VisualTree = factory;
            return dataTemplate;
        }
    }
}
