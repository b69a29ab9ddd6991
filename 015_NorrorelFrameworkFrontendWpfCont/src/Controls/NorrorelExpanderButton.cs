/*
 * Shows one shared vector drawing and rotates it to point in ExpandDirection, animating the
 * rotation whenever IsExpanded flips. The click command set in OnInitialized toggles IsExpanded. A
 * data trigger in the generated style watches that property, and its storyboards animate the angle
 * of the RotateTransform that the style installs. ExpandDirection, AnimationDuration, Width and
 * Height are read only once, when OnInitialized builds the style, so they must be set before
 * initialization to take effect.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

/// <summary>
/// NorrorelExpanderButton. used in the left nav bar
/// </summary>
public class NorrorelExpanderButton : NorrorelImageControl
{
    /// <summary>
    /// Declaration order matters: CreateImageStyle multiplies the underlying values Left 0, Up 1,
    /// Right 2 and Down 3 by 90 degrees, so reordering the members changes the rotation angles.
    /// </summary>
    public enum Direction
    {
        Left,
        Up,
        Right,
        Down,
    }

    /// <summary>
    /// Built once and shared as the Source of every instance of this control.
    /// </summary>
    private static readonly DrawingImage _expanderDrawing = CreateDrawingImage();

    private static DrawingImage CreateDrawingImage()
    {
        var brushConverter = new BrushConverter();
        var fillColorBrush = (SolidColorBrush)brushConverter.ConvertFrom("#121313")!;

        var geometryImage = new DrawingImage();
        var geometryImageGroup = new DrawingGroup();
        geometryImageGroup.Children = new DrawingCollection()
        {
            new GeometryDrawing()
            {
                Brush = fillColorBrush,
                Geometry = Geometry.Parse(@"M23.662,15.286l-6.9-6.999c-0.39-0.394-1.024-0.394-1.414,0c-0.391,0.394-0.391,1.034,0,1.428L21.544,16
  l-6.196,6.285c-0.391,0.394-0.391,1.034,0,1.428c0.391,0.394,1.024,0.394,1.414,0l6.899-6.999
  C24.038,16.335,24.039,15.666,23.662,15.286z")
            },
            new GeometryDrawing()
            {
                Brush = fillColorBrush,
                Geometry = Geometry.Parse(@"M16.662,15.286L9.763,8.287c-0.391-0.394-1.024-0.394-1.414,0c-0.391,0.394-0.391,1.034,0,1.428L14.544,16
  l-6.196,6.285c-0.391,0.394-0.391,1.034,0,1.428c0.391,0.394,1.024,0.394,1.414,0l6.899-6.999
  C17.038,16.335,17.039,15.666,16.662,15.286z")
            },
        };

        geometryImage.Drawing = geometryImageGroup;
        return geometryImage;
    }

    private Style CreateImageStyle()
    {
        // For the default Right (2), angleCollapsed is 180 and angleExpanded is 360, so the
        // expanded angle is always half a turn past the collapsed one.
        int angleCollapsed = (int)ExpandDirection * 90;
        int angleExpanded = ((int)ExpandDirection + 2) * 90;
        var imageStyle = new Style(typeof(NorrorelImageControl));
        // Rotation is about the centre taken from the current size, which is (11, 11) with the
        // constructor's 22 by 22; later size changes do not move it.
        imageStyle.Setters.Add(new Setter(RenderTransformProperty, new RotateTransform(angleExpanded, Width / 2, Height / 2)));

        // When IsExpanded becomes true, the image animates to angleCollapsed. When it becomes
        // false, it animates back to angleExpanded. Each animation runs over AnimationDuration.
        var dataTrigger = new DataTrigger()
        {
            Binding = new System.Windows.Data.Binding(nameof(IsExpanded)) { Source = this, Mode = System.Windows.Data.BindingMode.OneWay },
            Value = true,
            EnterActions =
            {
                new BeginStoryboard()
                {
                    Storyboard = CreateRotationStoryBoard(angleCollapsed)
                }
            },
            ExitActions =
            {
                new BeginStoryboard()
                {
                    Storyboard = CreateRotationStoryBoard(angleExpanded)
                }
            }
        };

        imageStyle.Triggers.Add(dataTrigger);
        return imageStyle;

        Storyboard CreateRotationStoryBoard(double newAngle)
        {
            var storyboard = new Storyboard();
            var angleAnimation = new DoubleAnimation(newAngle, AnimationDuration);
            // The path goes through RenderTransform, so it only resolves because the style's
            // setter installs a RotateTransform on the element the style is applied to.
            Storyboard.SetTargetProperty(angleAnimation, new PropertyPath("(UIElement.RenderTransform).(RotateTransform.Angle)"));
            storyboard.Children.Add(angleAnimation);
            return storyboard;
        }
    }

    // XAML properties
    public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(nameof(IsExpanded), typeof(bool), typeof(NorrorelExpanderButton), new PropertyMetadata(defaultValue: true));

    public bool IsExpanded
    {
        get => (bool)GetValue(IsExpandedProperty);
        set => SetValue(IsExpandedProperty, value);
    }

    // XAML properties not bound

    public Direction ExpandDirection { get; set; } = Direction.Right;
    /// <summary>
    /// The default is 0.2 seconds.
    /// </summary>
    public Duration AnimationDuration { get; set; } = new Duration(TimeSpan.Parse("0:0:0.2"));

    public NorrorelExpanderButton()
    {
        Width = 22;
        Height = 22;
    }

    protected override void OnInitialized(System.EventArgs e)
    {
        ClickCommand = new RelayCommand(
            _ => IsExpanded = !IsExpanded);

        Stretch = Stretch.UniformToFill;
        Source = _expanderDrawing;
        HorizontalAlignment = HorizontalAlignment.Left;
        Style = CreateImageStyle();
        base.OnInitialized(e);
    }
}
