/*
 * Defines an attached ShowOverlay flag that rebinds an image control's Source to a navigation
 * item's PostfixImage. The image is shown plain or with an overlay image at one corner. The
 * callback handles only a NorrorelImageControl whose Tag holds a NorrorelNavigationItem and then
 * calls the public SetBinding, which can also be used directly.
 */
using Norrorel.Framework.Enums;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Norrorel.Framework.Frontend.Classes.Navigation;
using Norrorel.Framework.Frontend.WpfControls.Converters;
using Norrorel.Framework.Frontend.WpfControls.Helpers;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.Navigation
{
    public class NorrorelNavigationImageConditionalOverlay : FrameworkElement
    {
        public static readonly DependencyProperty ShowOverlayProperty =
            DependencyProperty.RegisterAttached("ShowOverlay", typeof(bool), typeof(NorrorelNavigationImageConditionalOverlay),
                new PropertyMetadata(false, ShowOverlayChangedCallback));

        public static bool GetShowOverlay(DependencyObject obj)
        {
            return (bool)obj.GetValue(ShowOverlayProperty);
        }

        public static void SetShowOverlay(DependencyObject obj, bool value)
        {
            obj.SetValue(ShowOverlayProperty, value);
        }

        private static void ShowOverlayChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            bool showOverlay = (bool)e.NewValue;

            // Only a NorrorelImageControl whose Tag holds a NorrorelNavigationItem is handled; any
            // other target ignores the flag.
            if (d is NorrorelImageControl imageControl)
            {
                if (imageControl.Tag is NorrorelNavigationItem navigationItem)
                {
                    SetBinding(imageControl, navigationItem, showOverlay);
                }
            }
        }

        /// <summary>
        /// Each call replaces the Source binding. The overlay image comes from the control's
        /// OverlayImage and is placed at overlayPosition, bottom-right unless given.
        /// </summary>
        public static void SetBinding(NorrorelImageControl imageControl, NorrorelNavigationItem navItem, bool showOverlay,
            NorrorelImageOverlayPosition overlayPosition = NorrorelImageOverlayPosition.BottomRight)
        {
            IValueConverter valueConverter = null;

            valueConverter = showOverlay == false
                ? new ConvertNorrorelImageToImageSource(imageControl.ImageSize)
                : new ConvertNorrorelImageToImageSourceWithOverlay(imageControl.ImageSize,
                    imageControl.OverlayImage, overlayPosition);

            // Binding to the PostfixImage expression makes the image follow the item's later
            // changes through the chosen converter.
            imageControl.BindTo(Image.SourceProperty, () => navItem.PostfixImage, converter: valueConverter);
        }
    }
}
