/*
 * Text box that keeps the caret and view at the end of its text, scrolling again after every text
 * change and whenever EnableAutoScroll changes; auto-scroll is on by default.
 */
using System.Windows;
using System.Windows.Controls;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    public class NorrorelAutoScrollTextBox : TextBox
    {
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            // Hide the vertical scroll bar so the view can still scroll to the end, and disable the
            // horizontal one, if we don't do this the block text wont wrap.
            this.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            this.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            AutoScroll();
        }

        public static readonly DependencyProperty EnableAutoScrollProperty = DependencyProperty.Register(
            nameof(EnableAutoScroll), typeof(bool), typeof(NorrorelAutoScrollTextBox), new PropertyMetadata(true, new PropertyChangedCallback(
                (o, args) =>
                {
                    (o as NorrorelAutoScrollTextBox)?.AutoScroll();
                })));

        public bool EnableAutoScroll
        {
            get
            {
                return (bool)this.GetValue(EnableAutoScrollProperty);
            }
            set
            {
                this.SetValue(EnableAutoScrollProperty, value);
            }
        }

        private void AutoScroll()
        {
            if (EnableAutoScroll)
            {
                // The caret goes after the last character, for example index 12 for 12 characters,
                // before the view scrolls to the bottom.
                this.CaretIndex = Text.Length;
                this.ScrollToEnd();
            }
        }
    }
}
