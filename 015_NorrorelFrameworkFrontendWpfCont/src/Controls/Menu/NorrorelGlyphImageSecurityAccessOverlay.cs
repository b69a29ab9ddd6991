/*
 * Defines an attached HasAccess flag that enables or disables a menu control and swaps its glyph
 * between a plain image and one with a padlock overlay. Each change is dispatched by target type,
 * and the first match wins: BarItem, then NorrorelDropDownButton, then NorrorelImageButton. Each
 * handler needs the control's Tag to hold a NorrorelMenuItem. BarItems get bindings to the item's
 * DynamicImage through a converter, so their glyph follows later image changes. The two button
 * types get a single computed image instead.
 */
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.WpfControls.Converters;
using DevExpress.Xpf.Bars;
using System.Windows;
using Norrorel.Framework.Frontend.WpfControls.Helpers;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.Menu
{
    public class NorrorelGlyphImageSecurityAccessOverlay : FrameworkElement
    {
        public static readonly DependencyProperty HasAccessProperty =
            DependencyProperty.RegisterAttached("HasAccess", typeof(bool), typeof(NorrorelGlyphImageSecurityAccessOverlay),
                new PropertyMetadata(true, HasAccessChanged));

        public static bool GetHasAccess(DependencyObject obj)
        {
            return (bool)obj.GetValue(HasAccessProperty);
        }

        public static void SetHasAccess(DependencyObject obj, bool value)
        {
            obj.SetValue(HasAccessProperty, value);
        }

        private static void HasAccessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            bool hasAccess = (bool)e.NewValue;

            // Only a change runs this callback. The default of true never reaches it, so a control
            // that is never set to false keeps its original glyph.
            if (d is BarItem barItem)
            {
                SetGlyphImage(barItem, hasAccess);
            }
            else if (d is NorrorelDropDownButton dropDownButton)
            {
                SetGlyphImage(dropDownButton, hasAccess);
            }
            else if (d is NorrorelImageButton imageButton)
            {
                SetGlyphImage(imageButton, hasAccess);
            }
        }

        private static void SetGlyphImage(BarItem item, bool hasAccess)
        {
            NorrorelMenuItem menuitem = item?.Tag as NorrorelMenuItem;
            if (menuitem is null)
                return;

            item.IsEnabled = hasAccess;

            // ContentAndGlyph items bind both glyphs at 32x32. Every other display mode gets a
            // 24x24 small glyph and a 32x32 large glyph.
            if (item.BarItemDisplayMode == BarItemDisplayMode.ContentAndGlyph)
            {
                SetGlyphBindingsForNonButtonBarItem(item, menuitem, hasAccess);
                return;
            }

            SetGlyphBindingsForButtonBarItem(item, menuitem, hasAccess);
        }

        /// <summary>
        /// Public so other code can rebind a bar item directly. Each call replaces the existing
        /// Glyph and LargeGlyph bindings.
        /// </summary>
        public static void SetGlyphBindingsForNonButtonBarItem(BarItem barItem, NorrorelMenuItem menuitem, bool hasAccess)
        {
            barItem.BindTo(BarItem.GlyphProperty, menuitem.DynamicImage, converter: CreateConverter(hasAccess, NorrorelImageSize.Image_32x32));
            barItem.BindTo(BarItem.LargeGlyphProperty, menuitem.DynamicImage, converter: CreateConverter(hasAccess, NorrorelImageSize.Image_32x32));
        }

        public static void SetGlyphBindingsForButtonBarItem(BarItem buttonBarItem, NorrorelMenuItem menuitem, bool hasAccess)
        {
            buttonBarItem.BindTo(BarItem.GlyphProperty, menuitem.DynamicImage, converter: CreateConverter(hasAccess, NorrorelImageSize.Image_24x24));
            buttonBarItem.BindTo(BarItem.LargeGlyphProperty, menuitem.DynamicImage, converter: CreateConverter(hasAccess, NorrorelImageSize.Image_32x32));
        }

        private static System.Windows.Data.IValueConverter CreateConverter(bool hasAccess, NorrorelImageSize imageSize)
        {
            // false selects the converter that adds the padlock overlay. Both converters render at
            // the requested size.
            return hasAccess
                ? new ConvertNorrorelImageToImageSource(imageSize)
                : new ConvertNorrorelImageToImageSourceWithPadlockOverlay(imageSize);
        }

        private static void SetGlyphImage(NorrorelImageButton item, bool hasAccess)
        {
            NorrorelMenuItem menuitem = item?.Tag as NorrorelMenuItem;
            if (menuitem is null)
                return;

            item.IsEnabled = hasAccess;

            // Compiling and invoking the DynamicImage expression takes a one-time snapshot. Later
            // changes to the image do not update this button until HasAccess changes again.
            var imageToUse = menuitem.HasDynamicImage ? menuitem.DynamicImage.Compile().Invoke() : menuitem.Image;

            item.Glyph = hasAccess ? imageToUse.ToImageSource(item.ImageSize) : imageToUse.ToImageSourceWithPadlockOverlay(item.ImageSize);
        }

        private static void SetGlyphImage(NorrorelDropDownButton item, bool hasAccess)
        {
            NorrorelMenuItem menuitem = item?.Tag as NorrorelMenuItem;
            if (menuitem is null)
                return;

            item.IsEnabled = hasAccess;

            var imageToUse = menuitem.HasDynamicImage ? menuitem.DynamicImage.Compile().Invoke() : menuitem.Image;

            // For drop-down buttons the image is written to ArrowGlyph and sized by the button's
            // own ImageSize.
            item.ArrowGlyph = hasAccess ? imageToUse.ToImageSource(item.ImageSize) : imageToUse.ToImageSourceWithPadlockOverlay(item.ImageSize);
        }
    }
}
