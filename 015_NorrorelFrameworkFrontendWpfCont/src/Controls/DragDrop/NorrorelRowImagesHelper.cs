/*
 * Supplies the two pieces of the styled drag preview. GetRowImages renders each selected, realized
 * row of a view into a bitmap wrapped in a NorrorelDragRowImage, and the drag-drop managers store
 * that list as DraggingRowsData. CreateDragDropTemplate builds in code a DataTemplate whose
 * bindings have no explicit source, so they resolve against the NorrorelDragDropViewInfo it
 * displays. Its header follows HeaderColorBrush, NorrorelImage, HeaderToken, DropTargetRow and
 * DropTargetRowVisibility, and its lower part lists DraggingRows. Each call builds a new template.
 */
using System;
using DevExpress.Xpf.Grid;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Norrorel.Framework.Frontend.WpfControls.Controls.DragDrop;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using DevExpress.Xpf.Editors.Helpers;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.DragDrop
{
    public static class NorrorelRowImagesHelper
    {
        public static List<object> GetRowImages(DataViewBase view)
        {
            var imageItems = new List<object>();
            // Only selected rows are captured, in the order GetSelectedRowHandles returns them.
            // With no selection the result is an empty list, not null.
            foreach (var rowHandle in view.DataControl.GetSelectedRowHandles())
            {
                var rowElement = view.GetRowElementByRowHandle(rowHandle);
                // A handle with no row element is skipped and adds no item, so the list can be
                // shorter than the selection.
                if (rowElement == null) continue;

                // The snapshot is taken of the row element's first visual child, which must exist
                // and be a FrameworkElement; otherwise GetChild or the next statement throws.
                rowElement = VisualTreeHelper.GetChild(rowElement, 0) as FrameworkElement;

                // The width is capped at 600 device-independent pixels and both sizes are
                // truncated to whole pixels at 96 DPI. For example, an 850 by 24.6 row gives a 600
                // by 24 bitmap, so its right part is cut off. The row must already have a non-zero
                // rendered size for the bitmap to be created.
                var rtb = new RenderTargetBitmap(
                    (int)Math.Min(600, rowElement.ActualWidth),
                    (int)rowElement.ActualHeight,
                    96, 96, System.Windows.Media.PixelFormats.Pbgra32);

                rtb.Render(rowElement);

                // The display size repeats the capped width, but the height is not truncated. A
                // 24.6-high row is therefore shown 24.6 high from a 24-pixel bitmap.
                imageItems.Add(new NorrorelDragRowImage
                {
                    ImageSource = rtb,
                    Width = Math.Min(600,rowElement.ActualWidth),
                    Height = rowElement.ActualHeight
                });
            }

            return imageItems;
        }

        /// <summary>
        /// Builds in code a sealed template for NorrorelDragDropViewInfo: a header with icon, text
        /// and target row on top, with the row snapshots below.
        /// </summary>
        public static DataTemplate CreateDragDropTemplate()
        {
            // Setting DataType lets the template be picked implicitly for NorrorelDragDropViewInfo
            // content.
            var template = new DataTemplate();
            template.DataType = typeof(NorrorelDragDropViewInfo);

            // The outer frame is a nearly opaque white card with rounded corners and a 2-wide gray
            // border.
            var borderFactory = new FrameworkElementFactory(typeof(Border));
            borderFactory.SetValue(UIElement.OpacityProperty, 0.95);
            borderFactory.SetValue(Border.CornerRadiusProperty, new CornerRadius(5));
            borderFactory.SetValue(Border.BackgroundProperty, System.Windows.Media.Colors.White.ToSolidColorBrush());
            borderFactory.SetValue(Border.BorderThicknessProperty, new Thickness(2));
            borderFactory.SetValue(Border.BorderBrushProperty, System.Windows.Media.Colors.Gray.ToSolidColorBrush());

            // The rows are given as a string. The header panel sets no row, so it goes in the
            // first row, and the snapshot list is explicitly placed in row 1.
            var gridFactory = new FrameworkElementFactory(typeof(NorrorelGrid));
            gridFactory.SetValue(NorrorelGrid.RowsProperty, "Auto,*");

            //////upper panel 
            borderFactory.AppendChild(gridFactory);
            // In the header, an icon, a label and the target-row text sit side by side, over a
            // background that follows HeaderColorBrush, so the whole strip changes color between
            // allow and cannot-drop.
            var headerPanel = new FrameworkElementFactory(typeof(StackPanel));
            headerPanel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            
            var backgroundBindiong = new Binding(nameof(NorrorelDragDropViewInfo.HeaderColorBrush));
            headerPanel.SetBinding(Panel.BackgroundProperty, backgroundBindiong);

            // control  = viewInfo.NorrorelImage
            var imageControl = new FrameworkElementFactory(typeof(NorrorelImageControl));
            var imageBinding = new Binding(nameof(NorrorelDragDropViewInfo.NorrorelImage));
            imageControl.SetValue(NorrorelImageControl.ImageSizeProperty, NorrorelImageSize.Small);
            imageControl.SetBinding(NorrorelImageControl.ImageProperty, imageBinding);
            imageControl.SetValue(FrameworkElement.MarginProperty, new Thickness(5));

            headerPanel.AppendChild(imageControl);

            var labelControl = new FrameworkElementFactory(typeof(NorrorelLabel));
            var binding = new Binding(nameof(NorrorelDragDropViewInfo.HeaderToken));
            labelControl.SetBinding(NorrorelLabel.TranslateTokenProperty, binding);
            labelControl.SetValue(FrameworkElement.MarginProperty, new Thickness(5));
            labelControl.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            labelControl.SetValue(TextBlock.FontSizeProperty, 14.0);

            headerPanel.AppendChild(labelControl);

            // This shows the current drop target row and hides with DropTargetRowVisibility, which
            // the view info collapses when no drop is possible.
            var textBlockFactory = new FrameworkElementFactory(typeof(TextBlock));
            // The path is given as a string because DropTargetRow is inherited from the DevExpress
            // base view info, not declared on NorrorelDragDropViewInfo.
            var textBinding = new Binding("DropTargetRow");
            textBlockFactory.SetBinding(TextBlock.TextProperty, textBinding);
            var textVisibilityBinding = new Binding($"{nameof(NorrorelDragDropViewInfo.DropTargetRowVisibility)}");
            textBlockFactory.SetBinding(UIElement.VisibilityProperty, textVisibilityBinding);
            textBlockFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(5));
            textBlockFactory.SetValue(TextBlock.FontSizeProperty, 14.0);
            textBlockFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            textBlockFactory.SetValue(TextBlock.FontWeightProperty, System.Windows.FontWeights.Bold);

            headerPanel.AppendChild(textBlockFactory);
            
            gridFactory.AppendChild(headerPanel);


            //// lower panel
            var itemsControlFactory = new FrameworkElementFactory(typeof(ItemsControl));
            // This binds to the snapshot list. Each NorrorelDragRowImage item is drawn by the item
            // template below, using its stored bitmap, width and height.
            var dragRowsBindíng = new Binding(nameof(NorrorelDragDropViewInfo.DraggingRows));
            itemsControlFactory.SetBinding(ItemsControl.ItemsSourceProperty, dragRowsBindíng);

            var itemTemplate = new DataTemplate();
            var imageFactory = new FrameworkElementFactory(typeof(System.Windows.Controls.Image));
            var sourceBinding = new Binding(nameof(NorrorelDragRowImage.ImageSource));
            imageFactory.SetBinding(System.Windows.Controls.Image.SourceProperty, sourceBinding);
            var widthBinding = new Binding(nameof(NorrorelDragRowImage.Width));
            imageFactory.SetBinding(FrameworkElement.WidthProperty, widthBinding);
            var heightBinding = new Binding(nameof(NorrorelDragRowImage.Height));
            imageFactory.SetBinding(FrameworkElement.HeightProperty, heightBinding);

            itemTemplate.VisualTree = imageFactory;

            // The snapshots are drawn at 0.3 opacity and left-aligned, so they read as a faded
            // echo under the header.
            itemsControlFactory.SetValue(UIElement.OpacityProperty, 0.3);
            itemsControlFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Left);
            itemsControlFactory.SetValue(ItemsControl.ItemTemplateProperty, itemTemplate);
            itemsControlFactory.SetValue(Grid.RowProperty, 1);

            gridFactory.AppendChild(itemsControlFactory);
            template.VisualTree = borderFactory;
            // Sealing freezes the template, so it cannot be changed after it is returned. Callers
            // who need a variation must build their own.
            template.Seal();
            return template;
        }
    }
}
