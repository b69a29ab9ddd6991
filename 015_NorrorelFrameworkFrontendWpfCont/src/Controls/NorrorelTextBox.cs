/*
 * Extends the DevExpress TextEdit with keyboard, validation and styling rules. The constructor
 * wires focus, load and key handlers. It also keeps the bindable CursorPosition in step with
 * SelectionStart after edits, mouse moves, clicks and key releases; CursorPosition's own callback
 * writes back to SelectionStart, so the two are linked in both directions. When IsNumeric is set,
 * typed characters are filtered and DoValidate converts an EditValue of another type into an int
 * or double. Read-only state and FailureReason together decide the background, tab stop and error
 * border, while ToggleFocus and BackgroundUpdatedValue act as focus triggers driven by bindings.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.WpfControls.Behaviors;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using DevExpress.Xpf.Editors;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    public class NorrorelTextBox : TextEdit, IHasBackgroundColors
    {
        #region Constructor

        public NorrorelTextBox()
        {
            // Masks use the current culture instead of a fixed one, so separators follow the
            // user's regional settings.
            MaskCulture = System.Globalization.CultureInfo.CurrentCulture;
            // Lets the value be cleared to null; DoValidate passes a null EditValue straight to
            // base validation without conversion.
            AllowNullInput = true;
            LostFocus += OnLostFocus;
            Unloaded += OnUnloaded;
            Loaded += OnLoaded;
            SelectAllOnGotFocus = SelectAllOnMouseUp = true;
            // Registered with handledEventsToo set to true, so HandleHandledKeyDown still sees
            // KeyDown after the inner editor has marked it handled.
            AddHandler(KeyDownEvent, new RoutedEventHandler(HandleHandledKeyDown), true);
            // Every EditValue change is forwarded to SetValueCommand with the change arguments as
            // parameter, then the caret index is copied into CursorPosition.
            this.EditValueChanged += (sender, args) =>
            {
                this.SetValueCommand?.Execute(args);
                SetCursorPosition();
            };
            this.MouseMove += (sender, args) =>
            {
                SetCursorPosition();
            };
            this.MouseDown += (sender, args) =>
            {
                SetCursorPosition();
            };
            this.KeyUp += (sender, args) =>
            {
                SetCursorPosition();
            };
        }

        /// <summary>
        /// Copies SelectionStart into CursorPosition only when they differ; writing CursorPosition
        /// runs CursorPositionChanged, which sets SelectionStart to that same value, so the
        /// comparison avoids a needless round trip.
        /// </summary>
        private void SetCursorPosition()
        {
            if (CursorPosition != SelectionStart)
            {
                CursorPosition = SelectionStart;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Pushes the Text binding to its source when focus leaves; nothing is pushed when Text has
        /// no binding, or while the box is read-only or disabled.
        /// </summary>
        private void OnLostFocus(object sender, RoutedEventArgs routedEventArgs)
        {
            var textEdit = (NorrorelTextBox)sender;
            var expression = textEdit.GetBindingExpression(TextProperty);

            if (expression == null || textEdit.IsReadOnly || !textEdit.IsEnabled)
                return;

            expression.UpdateSource();
        }

        /// <summary>
        /// Detaches the focus and unload handlers when the control leaves the tree; Loaded stays
        /// subscribed, so a control that is loaded again restores them.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            this.Unloaded -= OnUnloaded;
            this.LostFocus -= OnLostFocus;
        }

        /// <summary>
        /// Re-attaches the handlers detached on unload when the control is loaded again.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Removing before adding keeps exactly one subscription whether or not OnUnloaded ran;
            // the first load after construction would otherwise add a second copy next to the one
            // the constructor attached.
            this.LostFocus -= OnLostFocus;
            this.LostFocus += OnLostFocus;
            this.Unloaded -= OnUnloaded;
            this.Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Read-only boxes leave the tab order and take BackgroundColorReadOnly, editable ones get
        /// a null local Background; the border is refreshed because UpdateBorderBrush also hides
        /// the error border while read-only.
        /// </summary>
        protected override void OnIsReadOnlyChanged()
        {
            base.OnIsReadOnlyChanged();
            IsTabStop = !IsReadOnly;
            this.Background = IsReadOnly ? BackgroundColorReadOnly.ToSolidColorBrush() : null;
            UpdateBorderBrush();
        }

        #endregion

        #region Dependency Properties

        public static readonly DependencyProperty AllowRichTextFormatProperty = DependencyProperty.Register(
            nameof(AllowRichTextFormat),
            typeof(bool),
            typeof(NorrorelTextBox),
            new PropertyMetadata(false));

        public bool AllowRichTextFormat
        {
            get => (bool)GetValue(AllowRichTextFormatProperty);
            set => SetValue(AllowRichTextFormatProperty, value);
        }

        /// <summary>
        /// Read by HandleHandledKeyDown: when true, Enter moves focus to the next element instead
        /// of staying in the box.
        /// </summary>
        public static readonly DependencyProperty LostFocusOnEnterProperty = DependencyProperty.Register(
            nameof(LostFocusOnEnter),
            typeof(bool),
            typeof(NorrorelTextBox),
            new PropertyMetadata(false));

        public bool LostFocusOnEnter
        {
            get => (bool)GetValue(LostFocusOnEnterProperty);
            set => SetValue(LostFocusOnEnterProperty, value);
        }


        public static readonly DependencyProperty WatermarkTokenProperty = DependencyProperty.Register(
            nameof(WatermarkToken),
            typeof(NorrorelTranslateToken),
            typeof(NorrorelTextBox),
            new PropertyMetadata(NorrorelTranslateToken.NullToken, WatermarkTokenChanged));

        public NorrorelTranslateToken WatermarkToken
        {
            get => (NorrorelTranslateToken)GetValue(WatermarkTokenProperty);
            set => SetValue(WatermarkTokenProperty, value);
        }

        /// <summary>
        /// Shows the token's translated text as NullText, the hint for an empty value; a new value
        /// that is not a token yields null and clears the hint.
        /// </summary>
        private static void WatermarkTokenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            string watermarkText = (e.NewValue as NorrorelTranslateToken)?.TokenTranslatedValue;
            ((NorrorelTextBox)d).NullText = watermarkText;
        }

        /// <summary>
        /// Runs even after the editor handled the key. Space in a read-only box is set back to
        /// unhandled so it keeps bubbling to parents. With LostFocusOnEnter set, Enter moves focus
        /// to the next element and is marked handled.
        /// </summary>
        private void HandleHandledKeyDown(object sender, RoutedEventArgs e)
        {
            var keyEventArgs = e as KeyEventArgs;
            if (keyEventArgs != null && keyEventArgs.Key == Key.Space && IsReadOnly)
            {
                keyEventArgs.Handled = false;
            }

            if (LostFocusOnEnter && keyEventArgs.Key == Key.Enter)
            {
                (sender as UIElement)
                    ?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));

                keyEventArgs.Handled = true;
            }
        }

        /// <summary>
        /// Space in a read-only box returns before base, so the editor's preview handling never
        /// sees it.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Space && IsReadOnly)
            {
                return;
            }

            // UX Rules:
            // Don't process CTRL + X, CTRL + C, CTRL + V, CTRL + Z
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                // Returning here skips the base preview handling for these keys while either Ctrl
                // key is held.
                if ((e.Key == Key.X) || (e.Key == Key.V) || (e.Key == Key.Z) || (e.Key == Key.C))
                {
                    return;
                }
            }

            // validate edit value when one of the following keys are pressed:
            // - delete
            // - tab
            // - enter
            if (e.Key == Key.Delete || e.Key == Key.Tab || e.Key == Key.Enter)
            {
                this.DoValidate();
            }

            base.OnPreviewKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            // Releasing the left Windows key collapses any selection and puts the caret after the
            // last character; a null Text gives index 0.
            if (e.Key == Key.LWin)
            {
                this.Select(Text?.Length ?? 0, 0);
            }

            base.OnKeyUp(e);
        }

        /// <summary>
        /// For numeric boxes, an EditValue that is neither null nor already the expected type is
        /// replaced by converting Text: GetNullableInt for integers, ToNullableDouble otherwise.
        /// Example: with IsInteger set and a string EditValue, EditValue is reassigned from Text
        /// before base.DoValidate runs. Non-numeric boxes go straight to base.
        /// </summary>
        public override bool DoValidate()
        {
            if (IsNumeric)
            {
                if (IsInteger)
                {
                    if (EditValue is int || EditValue == null)
                    {
                        return base.DoValidate();
                    }

                    EditValue = Text.GetNullableInt();
                }
                else
                {
                    if (EditValue is double || EditValue == null)
                    {
                        return base.DoValidate();
                    }

                    EditValue = Text.ToNullableDouble();
                }
            }

            return base.DoValidate();
        }

        public  NorrorelColor BackgroundColorReadOnly
        {
            get => (NorrorelColor)GetValue(BackgroundColorReadOnlyProperty);
            set => SetValue(BackgroundColorReadOnlyProperty, value);
        }

        public static readonly DependencyProperty BackgroundColorReadOnlyProperty = DependencyProperty.Register(
            nameof(BackgroundColorReadOnly),
            typeof(NorrorelColor),
            typeof(NorrorelTextBox),
            new PropertyMetadata(NorrorelColor.None));

        public bool IsRequired
        {
            get => (bool)GetValue(IsRequiredProperty);
            set => SetValue(IsRequiredProperty, value);
        }

        public static readonly DependencyProperty IsRequiredProperty = DependencyProperty.Register(
            nameof(IsRequired),
            typeof(bool),
            typeof(NorrorelTextBox),
            new PropertyMetadata(false));

        /// <summary>
        /// Any non-blank reason turns the border to the Error color unless the box is read-only; a
        /// blank reason removes the border brush.
        /// </summary>
        public string FailureReason
        {
            get => (string)GetValue(FailureReasonProperty);
            set => SetValue(FailureReasonProperty, value);
        }

        public static readonly DependencyProperty FailureReasonProperty = DependencyProperty.Register(
            nameof(FailureReason),
            typeof(string),
            typeof(NorrorelTextBox),
            new PropertyMetadata(null, FailureReasonChanged));

        private static void FailureReasonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not NorrorelTextBox textBox)
            {
                return;
            }

            textBox.UpdateBorderBrush();
        }

        /// <summary>
        /// Called from both FailureReasonChanged and OnIsReadOnlyChanged, so a change of either one
        /// reevaluates both conditions.
        /// </summary>
        private void UpdateBorderBrush()
        {
            this.BorderBrush = string.IsNullOrWhiteSpace(FailureReason) || IsReadOnly ? null : NorrorelColor.Error.ToSolidColorBrush();
        }

        /// <summary>
        /// Only numeric boxes filter input; marking it handled before base keeps the rejected
        /// characters out of the text.
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (IsNumeric)
            {
                e.Handled = IsInputForbidden(e.Text);
            }

            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// True when the typed text holds any character outside the allowed set: digits, 'e' and
        /// '-' for integers, plus '.' and ',' otherwise. Example: "12" passes and "1a" is rejected.
        /// Each input chunk is checked on its own, not the resulting text, so a second '-' is
        /// accepted here.
        /// </summary>
        private bool IsInputForbidden(string text)
        {
            Regex numRegex = IsInteger ? new Regex("[^0-9e-]+") : new Regex("[^0-9.,e-]+");
            return numRegex.IsMatch(text);
        }

        public bool IsInteger
        {
            get => (bool)GetValue(IsIntegerProperty);
            set => SetValue(IsIntegerProperty, value);
        }

        public static readonly DependencyProperty IsIntegerProperty = DependencyProperty.Register(
            nameof(IsInteger),
            typeof(bool),
            typeof(NorrorelTextBox),
            new PropertyMetadata(false));

        /// <summary>
        /// Turns on input filtering and the conversion in DoValidate; IsInteger only matters while
        /// this is true.
        /// </summary>
        public bool IsNumeric
        {
            get => (bool)GetValue(IsNumericProperty);
            set => SetValue(IsNumericProperty, value);
        }

        public static readonly DependencyProperty IsNumericProperty = DependencyProperty.Register(
            nameof(IsNumeric),
            typeof(bool),
            typeof(NorrorelTextBox),
            new PropertyMetadata(false));

        public int? NumberOfDecimals
        {
            get => (int?)GetValue(NumberOfDecimalsProperty);
            set => SetValue(NumberOfDecimalsProperty, value);
        }

        public static readonly DependencyProperty NumberOfDecimalsProperty = DependencyProperty.Register(
            nameof(NumberOfDecimals),
            typeof(int?),
            typeof(NorrorelTextBox),
            new PropertyMetadata(null, NumberOfDecimalsChanged));

        /// <summary>
        /// Builds a DisplayFormatString with thousands grouping and a fixed count of decimals.
        /// Example: 2 gives "#,##0.00", and null gives "#,##0".
        /// </summary>
        private static void NumberOfDecimalsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NorrorelTextBox t = d as NorrorelTextBox;
            int? numberOfDecimals = e.NewValue as int?;

            string expr = "#,##0" + (numberOfDecimals is { } v ? "." + new string('0', v) : "");
            t.DisplayFormatString = expr;
        }



        /// <summary>
        /// Acts as a trigger: whenever the value changes while the inner editor has focus, focus
        /// moves downward out of the box. The value itself is never read.
        /// </summary>
        internal double? BackgroundUpdatedValue
        {
            get => (double?)GetValue(BackgroundUpdatedValueProperty);
            set => SetValue(BackgroundUpdatedValueProperty, value);
        }

        internal static readonly DependencyProperty BackgroundUpdatedValueProperty = DependencyProperty.Register(
            "BackgroundUpdatedValue",
            typeof(double?),
            typeof(NorrorelTextBox),
            new PropertyMetadata(null, BackgroundUpdatedTextChanged));

        private static void BackgroundUpdatedTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBox = (NorrorelTextBox)d;

            if (textBox.EditCore?.IsFocused ?? false)
            {
                textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
            }
        }

        /// <summary>
        /// Caret index, bound two-way by default, so a binding can both read where the caret is and
        /// move it; setting it writes SelectionStart.
        /// </summary>
        public int CursorPosition
        {
            get => (int)GetValue(CursorPositionProperty);
            set => SetValue(CursorPositionProperty, value);
        }

        public static readonly DependencyProperty CursorPositionProperty =
            DependencyProperty.Register("CursorPosition", typeof(int), typeof(NorrorelTextBox),
                new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, CursorPositionChanged));

        private static void CursorPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NorrorelTextBox textBox = (NorrorelTextBox)d;
            textBox.SelectionStart = (int)e.NewValue;
        }


        /// <summary>
        /// Acts as a trigger: any change, to true or to false, focuses the box. The value is not
        /// read, so a binding must flip it again to refocus.
        /// </summary>
        public bool ToggleFocus
        {
            get => (bool)GetValue(ToggleFocusProperty);
            set => SetValue(ToggleFocusProperty, value);
        }

        public static readonly DependencyProperty ToggleFocusProperty =
            DependencyProperty.Register("ToggleFocus", typeof(bool), typeof(NorrorelTextBox),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ToggleFocusChanged));

        private static void ToggleFocusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NorrorelTextBox textBox = (NorrorelTextBox)d;
            textBox.Focus();
        }

        /// <summary>
        /// Executed with the EditValueChanged arguments on every value change; CanExecute is not
        /// consulted.
        /// </summary>
        public ICommand SetValueCommand
        {
            get => (ICommand)GetValue(SetValueCommandProperty);
            set => SetValue(SetValueCommandProperty, value);
        }

        public static readonly DependencyProperty SetValueCommandProperty = DependencyProperty.Register(
            nameof(SetValueCommand),
            typeof(ICommand),
            typeof(NorrorelTextBox),
            new PropertyMetadata(null));


        /// <summary>
        /// Not a dependency property: it reads and writes the edit strategy's flag directly, so it
        /// cannot be bound or styled.
        /// </summary>
        public bool IsValueChanged
        {
            get => EditStrategy.IsValueChanged;
            set => EditStrategy.IsValueChanged = value;
        }


        #endregion


    }
}
