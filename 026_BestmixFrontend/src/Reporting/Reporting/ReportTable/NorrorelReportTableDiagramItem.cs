/*
 * Defines a report designer diagram item that shows a table entry. The constructor keeps two
 * service objects, sets a 16-pixel icon from the given image, and builds the item's WPF control
 * template in code. The template stacks a row holding a 32-pixel image and a bold title above an
 * italic text line. When the designer asks for a smart tag, the stored services are passed to a
 * table smart tag of the same TText type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.WpfControls.Controls;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.ListObjects;
using Bestmix.Frontend.Reporting.Common;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;

namespace Bestmix.Frontend.Reporting.Reporting.ReportTable;

public class NorrorelReportTableDiagramItem<TText> : NorrorelDiagramItemBase where TText : class, IListObjectWithCodeDesc
{
    private readonly IBuilderServices _builderServices;
    private readonly IApplicationServices _applicationServices;
    private string extra = "";

    public NorrorelReportTableDiagramItem(IBuilderServices builderServices, IApplicationServices appServices, NorrorelImage image, string text)
    {
        _builderServices = builderServices;
        _applicationServices = appServices;
        Icon = image.ToImageSource(NorrorelImageSize._16);

        // Factories only describe the elements, so each control that applies this template gets
        // its own StackPanel, image and text instances.
        var itemTemplate = new ControlTemplate();
        var vPanel = new FrameworkElementFactory(typeof(StackPanel));
        vPanel.SetValue(StackPanel.OrientationProperty, Orientation.Vertical);



        var hPanel = new FrameworkElementFactory(typeof(StackPanel));
        hPanel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
        var imageFactory = new FrameworkElementFactory(typeof(NorrorelImageControl));
        imageFactory.SetValue(NorrorelImageControl.ImageSizeProperty, NorrorelImageSize._32);
        imageFactory.SetValue(NorrorelImageControl.ImageProperty, image);
        imageFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(5, 0, 5, 0));
        hPanel.AppendChild(imageFactory);

        var titleTextFactory = new FrameworkElementFactory(typeof(TextBlock));
        titleTextFactory.SetValue(TextBlock.TextProperty, text);
        titleTextFactory.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
        // FontSize is a double dependency property, and the cast keeps SetValue from receiving an
        // int, which WPF rejects as the wrong value type.
        titleTextFactory.SetValue(TextBlock.FontSizeProperty, (double)16);
        titleTextFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(5));
        titleTextFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        hPanel.AppendChild(titleTextFactory);
        vPanel.AppendChild(hPanel);

        var extraTextFactory = new FrameworkElementFactory(typeof(TextBlock));
        extraTextFactory.SetValue(TextBlock.TextProperty, extra);
        extraTextFactory.SetValue(TextBlock.FontStyleProperty, FontStyles.Italic);
        extraTextFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(5));
        vPanel.AppendChild(extraTextFactory);


        // The vertical panel is the root, so the title row sits above the italic line.
        itemTemplate.VisualTree = vPanel;
        base.Template = itemTemplate;
    }

    /// <summary>
    /// Set once in the constructor at 16 pixels, separate from the 32-pixel image inside the
    /// template.
    /// </summary>
    public override ImageSource Icon { get; }

    protected override SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem reportModel)
    {
        // Each call creates a new view model that shares the services held by this item.
        return new NorrorelReportTableSmartTag<TText>(reportModel, _builderServices, _applicationServices);
    }

    /// <summary>
    /// The control argument is not used, so every item gets the same 300 by 60 size.
    /// </summary>
    public static Size GetDefaultSize(XRDiagramControl ctrl)
    {
        return new Size(300,60);
    }
}
