/*
 * Pie chart item for the report designer. Unlike the gauge item, it derives from
 * NorrorelChartDiagramItemBase, keeps its own service references and builds its look through
 * CreateTemplate. That template is a white Grid holding a vertical stack: a row with the large
 * image and bold title, then an italic description. GetSmartTagViewModel hands the stored services
 * to a new ReportChartPieSmartTag, and GetDefaultSize gives a fixed 200 by 150 starting size.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.WpfControls.Controls;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Bestmix.Frontend.Reporting.Common;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;
using System.Windows;
using System.Windows.Controls;

namespace Bestmix.Frontend.Reporting.Reporting.Chart
{
    /// <summary>
    /// This is the pie diagram item chart components
    /// </summary>
    public class ReportChartPieDiagramItem : NorrorelChartDiagramItemBase
    {
        /// <summary>
        /// Held only to pass to the smart tag created in GetSmartTagViewModel.
        /// </summary>
        private readonly IBuilderServices _builderServices;
        private readonly IApplicationServices _appServices;

        public ReportChartPieDiagramItem(IBuilderServices builderServices,
         IApplicationServices appServices,
         NorrorelImage image,
         string text)
        {
            _builderServices = builderServices;
            _appServices = appServices;
            // Icon is a get-only override, so it can only be set here. The icon uses TreeView
            // size, while the template shows the image at Large size.
            Icon = image.ToImageSource(NorrorelImageSize.TreeView);
            // The same string is passed as both title and description, so both blocks show the
            // same text.
            Template = CreateTemplate(image, text, text);
        }

        public override System.Windows.Media.ImageSource Icon { get; }

        /// <summary>
        /// Builds a new smart tag on each call.
        /// </summary>
        protected override SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem reportModel)
        {
            return new ReportChartPieSmartTag(reportModel, _builderServices, _appServices);
        }

        #region STATIC

        /// <summary>
        /// The control argument is not used; every call returns 200 by 150.
        /// </summary>
        public static Size GetDefaultSize(XRDiagramControl ctrl)
        {
            return new Size(200, 150);
        }

        /// <summary>
        /// Returns a fresh template whose factories WPF turns into real elements when the template
        /// is applied. The text argument fills the bold title, and extra fills the italic line
        /// below it.
        /// </summary>
        private ControlTemplate CreateTemplate(NorrorelImage image, string text,string extra)
        {
            var template = new ControlTemplate();

            // Root factory: vertical StackPanel
            var outerSkate = new FrameworkElementFactory(typeof(StackPanel));
            outerSkate.SetValue(StackPanel.OrientationProperty, Orientation.Vertical);

            // Horizontal panel for image + title
            var topPanel = new FrameworkElementFactory(typeof(StackPanel));
            topPanel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

            // Icon image
            var iconImage = new FrameworkElementFactory(typeof(NorrorelImageControl));
            iconImage.SetValue(NorrorelImageControl.ImageSizeProperty, NorrorelImageSize.Large);
            iconImage.SetValue(NorrorelImageControl.ImageProperty, image);
            iconImage.SetValue(FrameworkElement.MarginProperty, new Thickness(5, 0, 5, 0));
            topPanel.AppendChild(iconImage);

            // Title text
            var titleText = new FrameworkElementFactory(typeof(TextBlock));
            titleText.SetValue(TextBlock.TextProperty, text);
            titleText.SetValue(TextBlock.FontWeightProperty, System.Windows.FontWeights.Bold);
            titleText.SetValue(TextBlock.FontSizeProperty, 16.0);
            titleText.SetValue(FrameworkElement.MarginProperty, new Thickness(5));
            titleText.SetValue(FrameworkElement.VerticalAlignmentProperty, System.Windows.VerticalAlignment.Center);
            topPanel.AppendChild(titleText);

            outerSkate.AppendChild(topPanel);

            // Description block
            var descriptionText = new FrameworkElementFactory(typeof(TextBlock));
            descriptionText.SetValue(TextBlock.TextProperty, extra);
            descriptionText.SetValue(TextBlock.FontStyleProperty, FontStyles.Italic);
            descriptionText.SetValue(FrameworkElement.MarginProperty, new Thickness(5));
            outerSkate.AppendChild(descriptionText);

            // Wrap in outer Grid for background styling
            var visuelTree = new FrameworkElementFactory(typeof(Grid));
            visuelTree.AppendChild(outerSkate);
            // Grid.BackgroundProperty is the Background property that Grid inherits from Panel, so
            // this sets the same property as Panel.BackgroundProperty would.
            visuelTree.SetValue(Grid.BackgroundProperty, System.Windows.Media.Brushes.White);

            template.VisualTree = visuelTree;
            return template;
        }
        #endregion
    }
}
