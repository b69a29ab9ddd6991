/*
 * Scroll viewer that shows scroll bars only when content overflows and consumes mouse-wheel
 * events. Setting AllowParentScrolling lets wheel events reach outer containers and hides its own
 * bars.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    public class NorrorelScrollViewer : ScrollViewer
    {
        public NorrorelScrollViewer()
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            // Marking the event handled after base scrolling stops it from bubbling, so an
            // enclosing viewer scrolls only when AllowParentScrolling is true.
            e.Handled = !AllowParentScrolling;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // This is read only once at initialization, so changing AllowParentScrolling later
            // does not change the bars.
            if (AllowParentScrolling) VerticalScrollBarVisibility = HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
        }

        public static readonly DependencyProperty AllowParentScrollingProperty =
            DependencyProperty.Register(
                nameof(AllowParentScrolling),
                typeof(bool),
                typeof(NorrorelScrollViewer),
                new PropertyMetadata(false));

        public bool AllowParentScrolling
        {
            get => (bool)GetValue(AllowParentScrollingProperty);
            set => SetValue(AllowParentScrollingProperty, value);
        }
    }
}
