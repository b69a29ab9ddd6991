/*
 * Defines the report-designer item for a table-parameter graph. The constructor keeps the builder
 * and application services, takes a 16×16 icon from the image and builds the control template
 * once. When the designer asks for a smart tag, a new ReportTableParameterGraphSmartTag is created
 * with the report model and the stored services. The services are kept in this class because its
 * base constructor is called without arguments.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Bestmix.Frontend.Reporting.Common;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Bestmix.Frontend.Reporting.Reporting.TableParameter;

public class ReportTableParameterGraphDiagramItem : NorrorelChartDiagramItemBase
{
    private readonly IBuilderServices _builderServices;
    private readonly IApplicationServices _appServices;

    public ReportTableParameterGraphDiagramItem(
        IBuilderServices builderServices,
        IApplicationServices appServices,
        NorrorelImage image,
        string text)
    {
        _builderServices = builderServices;
        _appServices = appServices;
        Icon = image.ToImageSource(NorrorelImageSize.Size16x16);
        // The same text is passed as both the bold title and the italic second line, so both rows
        // show it.
        Template = CreateTemplate(image, text, text);
    }

    /// <summary>
    /// The property is get-only, so the icon is fixed once the constructor has set it.
    /// </summary>
    public override System.Windows.Media.ImageSource Icon { get; }

    protected override SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem? reportModel)
    {
        return new ReportTableParameterGraphSmartTag(reportModel, _builderServices, _appServices);
    }

    /// <summary>
    /// Returns 200 by 150 whatever control is passed in.
    /// </summary>
    public static Size GetDefaultSize(XRDiagramControl ctrl)
    {
        return new Size(200, 150);
    }

    /// <summary>
    /// Builds the template from element factories. A white Grid holds a vertical stack: its first
    /// row pairs a 32×32 image with the bold 16-point title, and its second row is the italic extra
    /// text. WPF creates the actual elements from these factories each time the template is
    /// applied.
    /// </summary>
    private ControlTemplate CreateTemplate(
        NorrorelImage image,
        string text,
        string extra)
    {
        var template = new ControlTemplate();

        var vertical = new FrameworkElementFactory(typeof(StackPanel));
        vertical.SetValue(StackPanel.OrientationProperty, Orientation.Vertical);

        var horizontal = new FrameworkElementFactory(typeof(StackPanel));
        horizontal.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

        var imageElement = new FrameworkElementFactory(
            typeof(Norrorel.Framework.Frontend.WpfControls.Controls.NorrorelImageControl));
        imageElement.SetValue(
            Norrorel.Framework.Frontend.WpfControls.Controls.NorrorelImageControl.ImageSizeProperty,
            NorrorelImageSize.Size32x32);
        imageElement.SetValue(
            Norrorel.Framework.Frontend.WpfControls.Controls.NorrorelImageControl.ImageProperty,
            image);
        // Margins of 5 on the left and right only keep the image away from the edge and from the
        // title.
        imageElement.SetValue(Control.MarginProperty, new Thickness(5, 0, 5, 0));
        horizontal.AppendChild(imageElement);

        var textElement = new FrameworkElementFactory(typeof(TextBlock));
        textElement.SetValue(TextBlock.TextProperty, text);
        textElement.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
        textElement.SetValue(TextBlock.FontSizeProperty, 16.0);
        textElement.SetValue(FrameworkElement.MarginProperty, new Thickness(5));
        textElement.SetValue(
            FrameworkElement.VerticalAlignmentProperty,
            VerticalAlignment.Center);
        horizontal.AppendChild(textElement);

        vertical.AppendChild(horizontal);

        var extraElement = new FrameworkElementFactory(typeof(TextBlock));
        extraElement.SetValue(TextBlock.TextProperty, extra);
        extraElement.SetValue(TextBlock.FontStyleProperty, FontStyles.Italic);
        extraElement.SetValue(FrameworkElement.MarginProperty, new Thickness(5));
        vertical.AppendChild(extraElement);

        var grid = new FrameworkElementFactory(typeof(Grid));
        grid.AppendChild(vertical);
        grid.SetValue(Panel.BackgroundProperty, Brushes.White);

        template.VisualTree = grid;

        return template;
    }
}
