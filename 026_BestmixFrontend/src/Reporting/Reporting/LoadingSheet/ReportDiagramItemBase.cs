/*
 * Base class for report-designer diagram items. It builds its control template in code as a
 * vertical stack: a row with the 32-pixel image and the bold translated text, then the same
 * translated text again in italics. It keeps the builder and application services so subclasses
 * can pass them to the smart-tag view model each one creates. The same image also supplies a
 * 16-pixel icon.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.WpfControls.Controls;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.Reporting.Common;
using Bestmix.Frontend.Reporting.Helpers;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Bestmix.Frontend.Reporting.Reporting.LoadingSheet;

public abstract class ReportDiagramItemBase : NorrorelDiagramItemBase
{
    /// <summary>
    /// Kept so derived items can pass them to their smart tags; this class does not use them
    /// itself.
    /// </summary>
    protected readonly IBuilderServices _builderServices;
    protected readonly IApplicationServices _appServices;

    public ReportDiagramItemBase(IBuilderServices builderServices, IApplicationServices appServices, NorrorelImage image, NorrorelTranslateToken text)
    {
        _builderServices = builderServices;
        _appServices = appServices;
        // Icon is get-only, so the constructor is the one place it can be set; the icon uses 16
        // pixels, while the template draws the same image at 32.
        this.Icon = image.ToImageSource(NorrorelImageSize.Width16);

        // FrameworkElementFactory describes the element tree, and the template creates fresh
        // elements from it each time it is applied.
        ControlTemplate template = new ControlTemplate();

        var panel = new FrameworkElementFactory(typeof(StackPanel));
        panel.SetValue(StackPanel.OrientationProperty, Orientation.Vertical);

        var inner = new FrameworkElementFactory(typeof(StackPanel));
        inner.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

        var imageTemplate = new FrameworkElementFactory(typeof(NorrorelImageControl));
        imageTemplate.SetValue(NorrorelImageControl.ImageSizeProperty, NorrorelImageSize.Width32);
        imageTemplate.SetValue(NorrorelImageControl.ImageProperty, image);
        imageTemplate.SetValue(NorrorelImageControl.MarginProperty, new System.Windows.Thickness(5, 0, 5, 0));
        inner.AppendChild(imageTemplate);

        var textTemplate = new FrameworkElementFactory(typeof(TextBlock));
        textTemplate.SetValue(TextBlock.TextProperty, text.TokenTranslatedValue);
        textTemplate.SetValue(TextBlock.FontWeightProperty, System.Windows.FontWeights.Bold);
        textTemplate.SetValue(TextBlock.FontSizeProperty, 16.0);
        textTemplate.SetValue(TextBlock.MarginProperty, new System.Windows.Thickness(5));
        textTemplate.SetValue(TextBlock.VerticalAlignmentProperty, System.Windows.VerticalAlignment.Center);
        inner.AppendChild(textTemplate);
        panel.AppendChild(inner);

        var descriptionTemplate = new FrameworkElementFactory(typeof(TextBlock));
        // Shows the same translated value as the title above, only in italics.
        descriptionTemplate.SetValue(TextBlock.TextProperty, text.TokenTranslatedValue);
        descriptionTemplate.SetValue(TextBlock.FontStyleProperty, System.Windows.FontStyles.Italic);
        descriptionTemplate.SetValue(TextBlock.MarginProperty, new System.Windows.Thickness(5));
        panel.AppendChild(descriptionTemplate);

        template.VisualTree = panel;
        base.Template = template;
    }
    public override ImageSource Icon
    {
        get;
    }

    /// <summary>
    /// Ignores the control and always returns a fixed 300 by 60 size.
    /// </summary>
    public static System.Windows.Size GetDefaultSize(XRDiagramControl ctrl)
    {
        return new System.Windows.Size(300, 60);
    }
}
