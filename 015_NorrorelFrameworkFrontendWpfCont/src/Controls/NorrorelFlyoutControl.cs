/*
 * Configures a DevExpress flyout with fixed defaults: it does not stay open, it is kept on screen,
 * it is placed below its target with an indicator, and its animation lasts 100 ms. Two opt-in
 * flags close it when the window deactivates or when keyboard focus leaves it. Both default to
 * false, and then the base behavior applies unchanged.
 */
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Editors.Flyout;


namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    public class NorrorelFlyoutControl : FlyoutControl
    {
        public NorrorelFlyoutControl()
        {
            StaysOpen = false;
            AllowOutOfScreen = false;
            Settings = new FlyoutSettings()
            {
                Placement = DevExpress.Xpf.Editors.Flyout.FlyoutPlacement.Bottom,
                ShowIndicator = true
            };

            // 100 milliseconds, given as days, hours, minutes, seconds and milliseconds.
            AnimationDuration = new Duration(new System.TimeSpan(0, 0, 0, 0, 100));
        }

        protected override void HideOnWindowDeactivated()
        {
            // With the flag set, the flyout closes directly; otherwise the base class decides.
            if (this.CloseOnWindowDeactivated)
            {
                IsOpen = false;
            }
            else
            {
                base.HideOnWindowDeactivated();
            }
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            if (this.CloseOnKeyboardFocusMovedOutside)
            {
                // Closes only when focus has left the flyout and all its children, not when it
                // moves between elements inside.
                if (!this.IsKeyboardFocusWithin)
                {
                    base.IsOpen = false;
                }
            }

            // Called in every case, so the base handling also runs after the flyout has closed.
            base.OnLostKeyboardFocus(e);
        }


        public bool CloseOnWindowDeactivated
        {
            get => (bool)GetValue(CloseOnWindowDeactivatedProperty);
            set => SetValue(CloseOnWindowDeactivatedProperty, value);
        }

        /// <summary>
        /// Defaults to false; HideOnWindowDeactivated falls back to the base behavior unless this
        /// is set.
        /// </summary>
        public static readonly DependencyProperty CloseOnWindowDeactivatedProperty =
            DependencyProperty.Register("CloseOnWindowDeactivated", typeof(bool), typeof(NorrorelFlyoutControl),
                new PropertyMetadata(false));

        public bool CloseOnKeyboardFocusMovedOutside
        {
            get => (bool)GetValue(CloseOnKeyboardFocusMovedOutsideProperty);
            set => SetValue(CloseOnKeyboardFocusMovedOutsideProperty, value);
        }

        public static readonly DependencyProperty CloseOnKeyboardFocusMovedOutsideProperty =
            DependencyProperty.Register("CloseOnKeyboardFocusMovedOutside", typeof(bool), typeof(NorrorelFlyoutControl),
                new PropertyMetadata(false));
    }
}
