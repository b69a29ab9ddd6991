/*
 * Builds this control's look in code: a two-row grid with a toggle button above a label, all bound
 * back to this control's ToggleImage and IsSelected properties. The template is created and
 * assigned in OnInitialized, which overwrites any Template value applied earlier. The button's
 * checked state follows IsSelected in both directions. Its image, image size, width and height are
 * read from ToggleImage, with width and height each passed through a shared converter. The label
 * below shows ToggleImage's token.
 */
using Norrorel.Framework.Frontend.Classes.ToggleImage;
using Norrorel.Framework.Frontend.WpfControls.Converters;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

public class NorrorelToggleImageItem : Control
{
    /// <summary>
    /// One static converter instance serves every item and both the width and height multibindings;
    /// it keeps no per-item state here.
    /// </summary>
    private static readonly ConvertForCustomSize _convertForCustomSize = new();

    public static readonly DependencyProperty ToggleImageProperty = DependencyProperty.Register(
        nameof(ToggleImage),
        typeof(NorrorelToggleImage),
        typeof(NorrorelToggleImageItem),
        new PropertyMetadata());

    public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
        nameof(IsSelected),
        typeof(bool),
        typeof(NorrorelToggleImageItem),
        new PropertyMetadata(false));

    protected override void OnInitialized(System.EventArgs e)
    {
        base.OnInitialized(e);
        // The template is built per instance, so the Source = this bindings inside it point at
        // this particular item.
        Template = CreateControlTemplate();
    }

    private ControlTemplate CreateControlTemplate()
    {
        FrameworkElementFactory grid = new(typeof(Grid));

        FrameworkElementFactory rowDefinition1 = new(typeof(RowDefinition));
        // Both rows are Auto, so each row takes the height of its content: the button in row 0 and
        // the label in row 1.
        rowDefinition1.SetValue(RowDefinition.HeightProperty, new GridLength(1, GridUnitType.Auto));
        FrameworkElementFactory rowDefinition2 = new(typeof(RowDefinition));
        rowDefinition2.SetValue(RowDefinition.HeightProperty, new GridLength(1, GridUnitType.Auto));

        grid.AppendChild(rowDefinition1);
        grid.AppendChild(rowDefinition2);

        FrameworkElementFactory toggleButton = new(typeof(NorrorelToggleButton));
        toggleButton.SetValue(Grid.RowProperty, 0);
        toggleButton.SetValue(MarginProperty, new Thickness(5));
        toggleButton.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
        // TwoWay, so a click on the button writes IsSelected, and setting IsSelected in code
        // checks or unchecks the button.
        toggleButton.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding(nameof(IsSelected))
        { Source = this, Mode = BindingMode.TwoWay });
        // The path goes through ToggleImage, so a different ToggleImage object updates this value
        // and the bindings below.
        toggleButton.SetBinding(NorrorelToggleButton.ImageSizeProperty, new Binding($"{nameof(ToggleImage)}.{nameof(ToggleImage.ImageSize)}")
        { Source = this, Mode = BindingMode.OneWay });
        MultiBinding width = new()
        {
            Converter = _convertForCustomSize,
            Mode = BindingMode.OneWay,
        };
        // Order matters: the converter receives values[0] = ImageSize and values[1] =
        // CustomImageWidth; the height binding uses the same order with CustomImageHeight.
        width.Bindings.Add(new Binding($"{nameof(ToggleImage)}.{nameof(ToggleImage.ImageSize)}")
        { Source = this, Mode = BindingMode.OneWay });
        width.Bindings.Add(new Binding($"{nameof(ToggleImage)}.{nameof(ToggleImage.CustomImageWidth)}")
        { Source = this, Mode = BindingMode.OneWay });
        toggleButton.SetBinding(WidthProperty, width);
        MultiBinding height = new()
        {
            Converter = _convertForCustomSize,
            Mode = BindingMode.OneWay,
        };
        height.Bindings.Add(new Binding($"{nameof(ToggleImage)}.{nameof(ToggleImage.ImageSize)}")
        { Source = this, Mode = BindingMode.OneWay });
        height.Bindings.Add(new Binding($"{nameof(ToggleImage)}.{nameof(ToggleImage.CustomImageHeight)}")
        { Source = this, Mode = BindingMode.OneWay });
        toggleButton.SetBinding(HeightProperty, height);
        toggleButton.SetBinding(NorrorelToggleButton.ImageProperty, new Binding($"{nameof(ToggleImage)}.{nameof(ToggleImage.Image)}")
        { Source = this, Mode = BindingMode.OneWay });

        FrameworkElementFactory translate = new(typeof(NorrorelLabel));
        translate.SetValue(Grid.RowProperty, 1);
        // Binds the label's translation token to ToggleImage.Token, so the caption changes when
        // the token does.
        translate.SetBinding(NorrorelLabel.TranslateTokenProperty, new Binding($"{nameof(ToggleImage)}.{nameof(ToggleImage.Token)}")
        { Source = this, Mode = BindingMode.OneWay });
        translate.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);

        grid.AppendChild(toggleButton);
        grid.AppendChild(translate);

        // The grid is the root of the visual tree, and each call returns a new template.
        ControlTemplate controlTemplate = new() { VisualTree = grid };
        return controlTemplate;
    }

    public NorrorelToggleImage ToggleImage
    {
        get => (NorrorelToggleImage)GetValue(ToggleImageProperty);
        set => SetValue(ToggleImageProperty, value);
    }

    /// <summary>
    /// Defaults to false and stays in step with the button's IsChecked through the two-way binding.
    /// </summary>
    public bool IsSelected
    {
        get => (bool)GetValue(IsSelectedProperty);
        set => SetValue(IsSelectedProperty, value);
    }
}
