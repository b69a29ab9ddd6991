using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.WpfControls.Behaviors;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using DevExpress.Xpf.Editors;
using System;
using System.Windows;
using System.Windows.Input;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    /// <summary>
    /// Represents a custom date edit control for the Norrorel framework, extending the functionality of DevExpress DateEdit.
    /// </summary>
    public class NorrorelDateEdit : DateEdit, IHasBackgroundColors
    {
        public NorrorelDateEdit()
            : base()
        {
            // The popup closes when focus leaves, and focus moves into the popup when it opens, so
            // keyboard use works inside the calendar.
            ClosePopupOnLostFocus = true;
            FocusPopupOnOpen = true;
        }

        /// <summary>
        /// Handles changes to the IsReadOnly property, updating focus and background settings accordingly.
        /// </summary>
        protected override void OnIsReadOnlyChanged()
        {
            base.OnIsReadOnlyChanged();

            IsTabStop = !IsReadOnly;
            Background = IsReadOnly ? BackgroundColorReadOnly.ToSolidColorBrush() : null;
        }

        /// <summary>
        /// Creates a custom edit strategy for the date edit control.
        /// </summary>
        /// <returns>An instance of <see cref="NorrorelDateEdit.NorrorelDateEditStrategy"/> for date editing.</returns>
        protected override EditStrategyBase CreateEditStrategy()
        {
            // Uses the strategy below so the default date can be set to the end of the day.
            return new NorrorelDateEditStrategy(this);
        }

        /// <summary>
        /// Handles the mouse left button down event.
        /// </summary>
        /// <param name="e">A <see cref="MouseButtonEventArgs"/> containing the event data.</param>
        protected override void OnPreviewMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only the base behavior runs: unlike the combo box, a click does not toggle the
            // popup.
            base.OnPreviewMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Gets or sets the background color of the editor when it is in read-only mode.
        /// </summary>
        public NorrorelColor BackgroundColorReadOnly
        {
            get => (NorrorelColor)GetValue(BackgroundColorReadOnlyProperty);
            set => SetValue(BackgroundColorReadOnlyProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control is required for binding.
        /// </summary>
        public bool IsRequired
        {
            get => (bool)GetValue(IsRequiredProperty);
            set => SetValue(IsRequiredProperty, value);
        }

        /// <summary>
        /// Gets or sets the reason for failure in the <see cref="NorrorelDateEdit"/> control.
        /// </summary>
        public string FailureReason
        {
            get => (string)GetValue(FailureReasonProperty);
            set => SetValue(FailureReasonProperty, value);
        }

        /// <summary>
        /// Handles changes to the <see cref="FailureReason"/> property by updating the border brush
        /// of the <see cref="NorrorelDateEdit"/>.
        /// </summary>
        /// <param name="d">The <see cref="DependencyObject"/> whose property has changed.</param>
        /// <param name="e">Event data representing the old and new values of the dependency property.</param>
        private static void FailureReasonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as NorrorelDateEdit;
            if (control == null)
            {
                return;
            }
            // Same rule as the command edit: a blank reason, or a read-only editor, has no error
            // border.
            control.BorderBrush = string.IsNullOrWhiteSpace(control.FailureReason) || control.IsReadOnly ? null : NorrorelColor.Error.ToSolidColorBrush();
        }

        /// <summary>
        /// Gets or sets a value indicating whether the default value for the date edit control is set to the end of the day.
        /// </summary>
        public bool DefaultIsEndOfDay
        {
            get => (bool)GetValue(DefaultIsEndOfDayProperty);

            set => SetValue(DefaultIsEndOfDayProperty, value);
        }

        /// <summary>
        /// Identifies the <see cref="BackgroundColorReadOnlyProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty BackgroundColorReadOnlyProperty =
            DependencyProperty.Register(
                nameof(BackgroundColorReadOnly),
                typeof(NorrorelColor),
                typeof(NorrorelDateEdit),
                new PropertyMetadata(NorrorelColor.None));

        /// <summary>
        /// Identifies the <see cref="IsRequiredProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsRequiredProperty =
            DependencyProperty.Register(
                nameof(IsRequired),
                typeof(bool),
                typeof(NorrorelDateEdit),
                new PropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="FailureReasonProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FailureReasonProperty =
            DependencyProperty.Register(
                nameof(FailureReason),
                typeof(string),
                typeof(NorrorelDateEdit),
                new PropertyMetadata(null, FailureReasonChanged));

        /// <summary>
        /// Gets or sets the default is end of day property.
        /// </summary>
        public static readonly DependencyProperty DefaultIsEndOfDayProperty =
            DependencyProperty.Register(
                nameof(DefaultIsEndOfDay),
                typeof(bool),
                typeof(NorrorelDateEdit),
                new PropertyMetadata(false));

        /// <summary>
        /// Custom implementation of the date edit strategy that provides a default value based on whether 
        /// the date edit should default to the end of the day.
        /// </summary>
        private class NorrorelDateEditStrategy : DateEditStrategy
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="NorrorelDateEditStrategy"/> class.
            /// </summary>
            /// <param name="editor">The associated <see cref="NorrorelDateEdit"/> editor.</param>
            public NorrorelDateEditStrategy(NorrorelDateEdit editor)
                : base(editor)
            {
            }

            /// <summary>
            /// Retrieves the default value for the date edit control.
            /// If <see cref="NorrorelDateEdit.DefaultIsEndOfDay"/> is true, sets the default time to the end of the day.
            /// </summary>
            /// <returns>The default value for the date edit control.</returns>
            protected override object GetDefaultValue()
            {
                if (((NorrorelDateEdit)base.Editor).DefaultIsEndOfDay)
                {
                    // Last second of today: midnight of tomorrow minus one second, e.g. with today
                    // as 3 May it gives 3 May 23:59:59. Read at call time, so it follows the
                    // clock.
                    return DateTime.Today.AddDays(1).AddSeconds(-1);
                }

                // When DefaultIsEndOfDay is false, the base default is used unchanged.
                return base.GetDefaultValue();
            }
        }
    }
}
