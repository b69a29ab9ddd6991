/*
 * Gives chart items in the report designer a shared look. The constructor keeps the builder and
 * application services for derived items, turns the image into a tree-view-sized Icon and builds a
 * ControlTemplate in code. The template is a white Grid around a vertical stack: first a row with
 * the large image and the bold title, then an italic text block. Derived items such as
 * ReportChartGaugeDiagramItem only add their smart tag, and GetDefaultSize gives a fixed starting
 * size.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Bestmix.Frontend.Reporting.Common;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;
using System.Windows;
using System.Windows.Controls;
using BaseControls = Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Reporting.Reporting.Chart
{
    /// <summary>
    /// This is the base of the custom diagram item of chart components
    /// </summary>
    public abstract class ReportChartDiagramItemBase : NorrorelDiagramItemBase
    {
        /// <summary>
        /// Protected so a derived item can hand them to its smart tag view model, as the gauge item
        /// does.
        /// </summary>
        protected readonly IBuilderServices _builderServices;
        protected readonly IApplicationServices _appServices;

        public ReportChartDiagramItemBase(IBuilderServices builderServices, 
            IApplicationServices appServices,
            NorrorelImage image,
            NorrorelTranslateToken text)
        {
            _builderServices = builderServices;
            _appServices = appServices;
            // Icon is a get-only override, so this constructor is the only place it can be set.
            // The icon uses TreeView size, while the template below shows the same image at Large
            // size.
            Icon = image.ToImageSource(NorrorelImageSize.TreeView);

            // Each FrameworkElementFactory describes an element that WPF creates when the template
            // is applied. The SetValue calls therefore set values on those future elements, not on
            // live controls.
            var template = new ControlTemplate();

            // Root factory: vertical StackPanel
            var outerStack = new FrameworkElementFactory(typeof(StackPanel));
            outerStack.SetValue(StackPanel.OrientationProperty, Orientation.Vertical);

            // Horizontal panel for image + title
            var topPanel = new FrameworkElementFactory(typeof(StackPanel));
            topPanel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

            // Icon image
            var iconImage = new FrameworkElementFactory(typeof(BaseControls.NorrorelImageControl));
            iconImage.SetValue(BaseControls.NorrorelImageControl.ImageSizeProperty, NorrorelImageSize.Large);
            iconImage.SetValue(BaseControls.NorrorelImageControl.ImageProperty, image);
            iconImage.SetValue(FrameworkElement.MarginProperty, new Thickness(5, 0, 5, 0));
            topPanel.AppendChild(iconImage);

            // Title text
            var titleText = new FrameworkElementFactory(typeof(TextBlock));
            // The translated text is read once here and stored as a fixed string in the template.
            titleText.SetValue(TextBlock.TextProperty, text.TokenTranslatedValue);
            titleText.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
            titleText.SetValue(TextBlock.FontSizeProperty, 16.0);
            titleText.SetValue(FrameworkElement.MarginProperty, new Thickness(5));
            titleText.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            topPanel.AppendChild(titleText);

            outerStack.AppendChild(topPanel);

            // Description block
            var descriptionText = new FrameworkElementFactory(typeof(TextBlock));
            descriptionText.SetValue(TextBlock.TextProperty, text.TokenTranslatedValue);
            descriptionText.SetValue(TextBlock.FontStyleProperty, FontStyles.Italic);
            descriptionText.SetValue(FrameworkElement.MarginProperty, new Thickness(5));
            outerStack.AppendChild(descriptionText);

            // Wrap in outer Grid for background styling
            var visualTree = new FrameworkElementFactory(typeof(Grid));
            visualTree.AppendChild(outerStack);
            visualTree.SetValue(Panel.BackgroundProperty, System.Windows.Media.Brushes.White);

            template.VisualTree = visualTree;
            Template = template;
        }

        public override System.Windows.Media.ImageSource Icon { get; }

        #region STATIC

        /// <summary>
        /// The control argument is not used; every call returns 300 by 60.
        /// </summary>
        public static Size GetDefaultSize(XRDiagramControl ctrl)
        {
            return new Size(300, 60);
        }

        #endregion
    }
}
