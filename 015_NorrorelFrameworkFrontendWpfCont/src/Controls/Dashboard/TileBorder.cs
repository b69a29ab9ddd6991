/*
 * Limits a tile border's child, on each arrange, to a rectangle the size of the border's inner
 * area, with corner radii taken from CornerRadius.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.Dashboard;

public class TileBorder : Border
{
    public static readonly DependencyProperty ContentClipProperty = DependencyProperty.Register(nameof(ContentClip), typeof(Geometry), typeof(TileBorder), new PropertyMetadata(null));

    public Geometry ContentClip
    {
        get => (Geometry)GetValue(ContentClipProperty);
        set => SetValue(ContentClipProperty, value);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        // The clip is in the child's coordinates and equals the final size minus the border. For
        // example, 200×100 with thickness 2 on every side gives a 196×96 rectangle at 0,0. Its X
        // and Y radii are CornerRadius.TopLeft and CornerRadius.TopRight, each minus 1.
        var rect = new RectangleGeometry(new Rect(0, 0, finalSize.Width - (BorderThickness.Left + BorderThickness.Right), finalSize.Height - (BorderThickness.Top + BorderThickness.Bottom)), CornerRadius.TopLeft - 1, CornerRadius.TopRight - 1);
        if (Child != null) Child.Clip = rect;
        return base.ArrangeOverride(finalSize);
    }

    static TileBorder()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(TileBorder), new FrameworkPropertyMetadata(typeof(TileBorder)));
    }
}
