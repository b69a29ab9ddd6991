/*
 * Editor button whose content is a spinner built in code as a sealed DataTemplate. The template
 * holds a vertically centred StackPanel containing a NorrorelSpinnerControl. The spinner's Spin,
 * Visibility, Width and Height are bound by path to IsSpinning and Size on the template's data
 * context, which DataType declares as a ButtonInfo.
 */
using Norrorel.Framework.Frontend.WpfControls.Converters;
using DevExpress.Xpf.Editors;
using System;
using System.Windows;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

public class NorrorelSpinnerButtonInfo : ButtonInfo
{
    public NorrorelSpinnerButtonInfo()
    {
        Template = CreateTemplate();
    }

    /// <summary>
    /// Owner type is NorrorelSpinnerControl, not this class.
    /// </summary>
    public static readonly DependencyProperty SizeProperty
        = DependencyProperty.Register(
            nameof(Size),
            typeof(double),
            typeof(NorrorelSpinnerControl),
            new PropertyMetadata(16.0)
        );

    public double Size
    {
        get => (double)GetValue(SizeProperty);
        set => SetValue(SizeProperty, value);
    }

    public static readonly DependencyProperty IsSpinningProperty =
        DependencyProperty.Register(
            nameof(IsSpinning),
            typeof(bool),
            typeof(NorrorelSpinnerButtonInfo),
            new PropertyMetadata(false)
        );

    public bool IsSpinning
    {
        get => (bool)GetValue(IsSpinningProperty);
        set => SetValue(IsSpinningProperty, value);
    }

    private DataTemplate CreateTemplate()
    {
        var template = new DataTemplate { DataType = typeof(ButtonInfo) };

        var stackPanelFactory = new FrameworkElementFactory(typeof(System.Windows.Controls.StackPanel));
        stackPanelFactory.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);

        var spinnerControlFactory = new FrameworkElementFactory(typeof(NorrorelSpinnerControl));

        spinnerControlFactory.SetBinding(
            NorrorelSpinnerControl.SpinProperty,
            new System.Windows.Data.Binding(nameof(IsSpinning))
        );

        // The converter maps the same IsSpinning flag to Visibility, so the spinner's display
        // follows the flag along with its Spin state.
        spinnerControlFactory.SetBinding(
            VisibilityProperty,
            new System.Windows.Data.Binding(nameof(IsSpinning))
            { Converter = new ConvertBoolToVisibility() }
        );

        // One Binding instance serves both Width and Height, so the spinner stays square. With the
        // 16.0 default it is 16 by 16.
        var sizeBinding = new System.Windows.Data.Binding(nameof(Size));
        spinnerControlFactory.SetBinding(WidthProperty, sizeBinding);
        spinnerControlFactory.SetBinding(HeightProperty, sizeBinding);

        stackPanelFactory.AppendChild(spinnerControlFactory);

        template.VisualTree = stackPanelFactory;
        // Sealing makes the template read-only before it is assigned as the button's Template.
        template.Seal();

        return template;
    }
}
