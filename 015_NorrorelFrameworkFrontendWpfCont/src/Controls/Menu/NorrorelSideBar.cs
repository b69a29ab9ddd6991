/*
 * Builds a vertical side bar whose template is made in code: a toggle button in the top row and a
 * toolbar in the bottom row, which is filled from a menu collection. Setting Buttons disposes the
 * current menu builder, makes a new one and refills ToolBarItems. The toolbar binds to
 * ToolBarItems. Toggling IsExpanded starts two animations of the same duration. One animates
 * ContentWidth, which every button label's width is bound to. The other rotates the toggle image
 * through a style trigger that watches the same IsExpanded value.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using DevExpress.Xpf.Bars;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.Menu;

public class NorrorelSideBar : NorrorelUserControl
{
    /// <summary>
    /// Used as both sides of the square toggle button and as the label height, so the button and
    /// the rows line up.
    /// </summary>
    private const double ItemHeight = 22;
    /// <summary>
    /// Owned by this bar: it is replaced each time Buttons changes and disposed when the bar
    /// unloads.
    /// </summary>
    private NorrorelMenuControlBuilder _controlBuilder;
    /// <summary>
    /// Static, so every side bar instance shares one image.
    /// </summary>
    private static DrawingImage _expanderDrawing = CreateDrawingImage();
    private static Duration _animationDuration = new (TimeSpan.Parse("0:0:0.2"));

    public NorrorelSideBar()
    {
        ToolBarItems = new NorrorelObservableCollection<IBarItem>();
        // The template is built for each instance because its command and bindings capture this
        // bar.
        Template = CreateSideBarTemplate(this);
        Unloaded += OnUnloaded;
    }

    private static DrawingImage CreateDrawingImage()
    {
        SolidColorBrush brush = (SolidColorBrush)new BrushConverter().ConvertFromString("#121313");

        return new DrawingImage()
        {
            Drawing = new DrawingGroup()
            {
                Children = new DrawingCollection()
                {
                    new GeometryDrawing()
                    {
                        Brush = brush,
                        Geometry = Geometry.Parse(
                            "M23.662,15.286l-6.9-6.999c-0.39-0.394-1.024-0.394-1.414,0c-0.391,0.394-0.391,1.034,0,1.428L21.544,16" +
                            "  l-6.196,6.285c-0.391,0.394-0.391,1.034,0,1.428c0.391,0.394,1.024,0.394,1.414,0l6.899-6.999" +
                            "   C24.038,16.335,24.039,15.666,23.662,15.286z")
                    },
                    new GeometryDrawing()
                    {
                        Brush = brush,
                        Geometry = Geometry.Parse(
                            "M16.662,15.286L9.763,8.287c-0.391-0.394-1.024-0.394-1.414,0c-0.391,0.394-0.391,1.034,0,1.428L14.544,16" +
                            "   l-6.196,6.285c-0.391,0.394-0.391,1.034,0,1.428c0.391,0.394,1.024,0.394,1.414,0l6.899-6.999" +
                            "   C17.038,16.335,17.039,15.666,16.662,15.286z")
                    }
                }
            }
        };
    }

    /// <summary>
    /// Releases whatever the current builder holds once the bar leaves the visual tree.
    /// </summary>
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        _controlBuilder?.Dispose();
    }

    /// <summary>
    /// Returns a three-row grid. Row 0 holds the toggle button, row 1 is a fixed spacer and row 2
    /// holds the toolbar.
    /// </summary>
    private static ControlTemplate CreateSideBarTemplate(NorrorelSideBar bar)
    {
        ControlTemplate template = new ()
        {
            TargetType = typeof(NorrorelSideBar)
        };

        FrameworkElementFactory grid = new (typeof(NorrorelGrid));
        // ExpanderSpacing is read once, when the constructor builds the template. With the default
        // of 40, this gives the rows "auto,40,*".
        grid.SetValue(
            NorrorelGrid.RowsProperty,
            $"auto,{bar.ExpanderSpacing},*");

        FrameworkElementFactory expanderButton = new (typeof(NorrorelImageControl));
        expanderButton.SetValue(
            NorrorelImageControl.ClickCommandProperty,
            new RelayCommand(o => bar.IsExpanded = !bar.IsExpanded));
        expanderButton.SetValue(
            WidthProperty,
            ItemHeight);
        expanderButton.SetValue(
            HeightProperty,
            ItemHeight);
        expanderButton.SetValue(
            Image.StretchProperty,
            Stretch.UniformToFill);
        expanderButton.SetValue(
            Image.SourceProperty,
            _expanderDrawing);
        expanderButton.SetValue(
            HorizontalAlignmentProperty,
            HorizontalAlignment.Left);
        expanderButton.SetValue(
            MarginProperty,
            new Thickness(3, 0, 0,20));
        // The style is made for each bar because its trigger binds to this bar's IsExpanded.
        expanderButton.SetValue(
            StyleProperty,
            bar.CreateImageStyle());
        grid.AppendChild(expanderButton);

        FrameworkElementFactory toolBar = new (typeof(ToolBarControl));
        toolBar.SetValue(
            DevExpress.Xpf.Bars.ToolBarControlBase.AllowCustomizationMenuProperty,
            false);
        toolBar.SetValue(
            DevExpress.Xpf.Bars.ToolBarControl.AllowQuickCustomizationProperty,
            false);
        toolBar.SetValue(
            DevExpress.Xpf.Bars.ToolBarControl.OrientationProperty,
            Orientation.Vertical);
        toolBar.SetValue(
            DevExpress.Xpf.Bars.ToolBarControl.RotateWhenVerticalProperty,
            false);
        toolBar.SetValue(
            VerticalAlignmentProperty,
            VerticalAlignment.Top);
        // Places the toolbar in the star-sized row, so it takes the remaining height below the
        // spacer.
        toolBar.SetValue(
            Grid.RowProperty,
            2);
        // Source is set explicitly because the template's data context is not the bar.
        // ToolBarItems is never reassigned, so only the collection's change notifications update
        // the toolbar.
        Binding toolBarBinding = new ("ToolBarItems")
        {
            Source = bar
        };
        toolBar.SetBinding(DevExpress.Xpf.Bars.ToolBarControlBase.ItemsSourceProperty, toolBarBinding);

        grid.AppendChild(toolBar);
        template.VisualTree = grid;
        return template;
    }

    public NorrorelObservableCollection<IBarItem> ToolBarItems { get; }

    public NorrorelMenuItemCollection Buttons
    {
        get => (NorrorelMenuItemCollection)GetValue(ButtonsProperty);
        set => SetValue(ButtonsProperty, value);
    }

    public static readonly DependencyProperty ButtonsProperty =
        DependencyProperty.Register(
            nameof(Buttons),
            typeof(NorrorelMenuItemCollection),
            typeof(NorrorelSideBar),
            new PropertyMetadata(null, OnButtonItemsChanged));

    private static void OnButtonItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        NorrorelSideBar bar = (NorrorelSideBar) d;
        NorrorelMenuItemCollection items = (NorrorelMenuItemCollection) e.NewValue;
        // The previous builder is disposed, and the list is cleared before refilling, so items
        // from an earlier Buttons value do not stay in the toolbar.
        bar._controlBuilder?.Dispose();
        bar._controlBuilder = new NorrorelMenuControlBuilder();
        bar.ToolBarItems.Clear();

        // When the extension reports no items, the bar keeps a fresh builder and an empty toolbar.
        if (items.IsNullOrEmpty())
        {
            return;
        }

        bar._controlBuilder.AddChildren(bar.ToolBarItems, items, null, null, ToolBarStyle.SideBar);

        DataTemplate itemTemplate = CreateBarItemTemplate(bar);
        // Only button items get the label template and the content-and-glyph mode; other bar item
        // kinds keep their own look.
        bar.ToolBarItems
            .OfType<BarButtonItem>()
            .ForEach(item =>
            {
                item.ContentTemplate = itemTemplate;
                item.BarItemDisplayMode = BarItemDisplayMode.ContentAndGlyph;
            });
    }

    /// <summary>
    /// Builds the label shown next to each button's glyph. Its width follows the bar's
    /// ContentWidth, so labels grow and shrink with the expand animation.
    /// </summary>
    private static DataTemplate CreateBarItemTemplate(NorrorelSideBar bar)
    {
        DataTemplate template = new DataTemplate()
        {
            DataType = typeof(BarButtonItem)
        };

        FrameworkElementFactory text = new FrameworkElementFactory(typeof(Label));
        // An empty path binds the label to the template's data item itself, that is, the button's
        // content.
        text.SetBinding(ContentProperty, new Binding(""));
        text.SetValue(FontSizeProperty, 13.0);

        Binding bindingWidth = new Binding("ContentWidth") { Source = bar };
        text.SetBinding(WidthProperty, bindingWidth);
        text.SetValue(HorizontalContentAlignmentProperty, HorizontalAlignment.Left);
        text.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
        text.SetValue(VerticalContentAlignmentProperty, VerticalAlignment.Center);
        text.SetValue(HeightProperty, ItemHeight);
        template.VisualTree = text;
        return template;
    }

    public double ExpanderSpacing
    {
        get => (double)GetValue(ExpanderSpacingProperty);
        set => SetValue(ExpanderSpacingProperty, value);
    }

    /// <summary>
    /// Sets the height of the spacer row between the toggle button and the toolbar, 40 by default.
    /// </summary>
    public static readonly DependencyProperty ExpanderSpacingProperty =
        DependencyProperty.Register(
            nameof(ExpanderSpacing),
            typeof(double),
            typeof(NorrorelSideBar),
            new PropertyMetadata(40d));

    public double ContentWidth
    {
        get => (double)GetValue(ContentWidthProperty);
        set => SetValue(ContentWidthProperty, value);
    }

    /// <summary>
    /// Starts at 0, so labels are zero-width until the bar is expanded.
    /// </summary>
    public static readonly DependencyProperty ContentWidthProperty =
        DependencyProperty.Register(
            nameof(ContentWidth),
            typeof(double),
            typeof(NorrorelSideBar),
            new PropertyMetadata(0d));

    public bool IsExpanded
    {
        get => (bool)GetValue(IsExpandedProperty);
        set => SetValue(IsExpandedProperty, value);
    }

    public static readonly DependencyProperty IsExpandedProperty =
        DependencyProperty.Register(
            nameof(IsExpanded),
            typeof(bool),
            typeof(NorrorelSideBar),
            new PropertyMetadata(false, OnExpandedChanged));

    private static void OnExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        NorrorelSideBar bar = (NorrorelSideBar) d;
        // Expanded targets a width of 180, collapsed targets 0. Only the end value is given, so
        // toggling mid-animation continues from the current width. The animation holds its end
        // value afterwards.
        double newValue = (bool)e.NewValue ? 180 : 0;

        bar.BeginAnimation(ContentWidthProperty, new DoubleAnimation(newValue, _animationDuration));
    }

    private Style CreateImageStyle()
    {
        Style s = new (typeof(NorrorelImageControl));
        // The centre (11, 11) is half of the 22-unit ItemHeight, so the image turns about its own
        // middle. This setter also supplies the RotateTransform that the storyboard's property
        // path needs.
        s.Setters.Add(new Setter(RenderTransformProperty, new RotateTransform(0, 11, 11)));

        DataTrigger trigger = new ()
        {
            Binding = new Binding("IsExpanded")
            {
                Mode = BindingMode.OneWay,
                Source = this
            },
            Value = true,
        };
        // Entering the trigger (IsExpanded true) turns the image to 180 degrees, and leaving it
        // turns the image back to 0. Both use the same duration as the width animation, so the
        // image and the labels move together.
        trigger.EnterActions.Add(new BeginStoryboard() { Storyboard = CreateRotationStoryBoard(180) });
        trigger.ExitActions.Add(new BeginStoryboard() { Storyboard = CreateRotationStoryBoard(0) });

        s.Triggers.Add(trigger);
        return s;
    }

    /// <summary>
    /// No target element is set, so the storyboard acts on the element the style is applied to. It
    /// animates the Angle of that element's RotateTransform to newAngle.
    /// </summary>
    private Storyboard CreateRotationStoryBoard(double newAngle)
    {
        Storyboard story = new ();
        DoubleAnimation _animation = new (newAngle, _animationDuration);
        Storyboard.SetTargetProperty(_animation, new PropertyPath("(UIElement.RenderTransform).(RotateTransform.Angle)"));
        story.Children.Add(_animation);
        return story;
    }
}
