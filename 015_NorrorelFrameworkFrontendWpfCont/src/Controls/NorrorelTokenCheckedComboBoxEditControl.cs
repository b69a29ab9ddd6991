/*
 * Turns a DevExpress ComboBoxEdit into a checked token picker: the constructor fixes popup,
 * validation and token style settings, and the item count decides whether the popup sizes itself.
 * The Loaded and Unloaded handlers add and remove one shared clear button. A left click either
 * closes the popup (read-only control, or a click on any Button inside the editor) or toggles it.
 * Setting FailureReason switches the border to the error colour.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using DevExpress.Xpf.Editors;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    public class NorrorelTokenCheckedComboBoxEditControl : ComboBoxEdit
    {
        /// <summary>
        /// The default is false, so the constructor's assignment of true counts as a change and
        /// runs PopupAutoHeightChangedCallback once for every new instance.
        /// </summary>
        public static readonly DependencyProperty IsPopupAutoHeightProperty =
            DependencyProperty.Register("IsPopupAutoHeight", typeof(bool), typeof(NorrorelTokenCheckedComboBoxEditControl),
                                        new PropertyMetadata(false, PopupAutoHeightChangedCallback));
        
        public static readonly DependencyProperty AutoOpenPopupOnMouseClickProperty =
            DependencyProperty.Register(
                nameof(AutoOpenPopupOnMouseClick),
                typeof(bool),
                typeof(NorrorelTokenCheckedComboBoxEditControl),
                new PropertyMetadata(true));
        
        public static readonly DependencyProperty FailureReasonProperty =
            DependencyProperty.Register(
                nameof(FailureReason),
                typeof(string),
                typeof(NorrorelTokenCheckedComboBoxEditControl),
                new PropertyMetadata(null, FailureReasonChanged));
        /// <summary>
        /// One instance per control, reused across load cycles: it is added to Buttons on each
        /// Loaded and removed on each Unloaded.
        /// </summary>
        private readonly ButtonInfo _clearButton;

        public NorrorelTokenCheckedComboBoxEditControl()
        {
            _clearButton = new ButtonInfo();
            // Both scroll bars are hidden, so tokens that do not fit are not scrollable inside the
            // editor.
            ScrollViewer.SetHorizontalScrollBarVisibility(this, ScrollBarVisibility.Hidden);
            ScrollViewer.SetVerticalScrollBarVisibility(this, ScrollBarVisibility.Hidden);
            // Neither typing nor Enter triggers validation here, unlike the non-checked token
            // editor, which validates on Enter.
            ValidateOnTextInput = false;
            ValidateOnEnterKeyPressed = false;
            ShowNullText = false;
            NullText = string.Empty;
            ImmediatePopup = true;
            AutoComplete = true;
            IncrementalFiltering = false;
            // Runs PopupAutoHeightChangedCallback, which sets the popup height limits before any
            // items arrive.
            IsPopupAutoHeight = true;
            // We override the EditValuePostMode to avoid a bug not updating the bound binding on any EditValueChanged (enum selections only posted the second argument)
            EditValuePostMode = PostMode.Immediate;
            Margin = new Thickness(0);
            HorizontalAlignment = HorizontalAlignment.Left;
            // Builds one border template with a light gray fill, a 1-pixel white outline and
            // 5-pixel rounded corners, which every token shares.
            var template = new ControlTemplate();
            var grid = new FrameworkElementFactory(typeof(Border));
            grid.SetValue(Border.BackgroundProperty, Brushes.LightGray);
            grid.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            grid.SetValue(Border.BorderBrushProperty, Brushes.White);
            grid.SetValue(Border.CornerRadiusProperty, new CornerRadius(5));
            template.VisualTree = grid;

            // Checked items stay listed in the popup because FilterOutSelectedTokens is false,
            // tokens cannot be typed over because AllowEditTokens is false, and the empty
            // NewTokenText shows no placeholder at the far end.
            StyleSettings = new CheckedTokenComboBoxStyleSettings
                            {
                                NewTokenPosition = NewTokenPosition.Far,
                                NewTokenText = string.Empty,
                                AllowEditTokens = false,
                                FilterOutSelectedTokens = false,
                                ShowTokenButtons = true,
                                TokenBorderTemplate = template
                            };
            
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Only a change to true has an effect: the minimum height is released and the popup grows
        /// with its content up to 300. A change to false returns without touching the height limits
        /// that are already set.
        /// </summary>
        private static void PopupAutoHeightChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is NorrorelTokenCheckedComboBoxEditControl norrorelTokenCheckedComboBoxEditControl &&
                e.NewValue is true)
            {
                norrorelTokenCheckedComboBoxEditControl.PopupMinHeight = double.NaN;
                norrorelTokenCheckedComboBoxEditControl.PopupMaxHeight = 300;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The glyph and the click handler are set on each load, and OnUnloaded detaches the
            // handler again, so each load cycle subscribes exactly once.
            _clearButton.GlyphKind = GlyphKind.Cancel;
            _clearButton.Click += ClearButton_Clicked;
            Buttons.Add(_clearButton);
        }

        private void ClearButton_Clicked(object sender, RoutedEventArgs e)
        {
            // Any exception thrown by Clear is caught and discarded, so a clear-button click never
            // lets an exception escape from the handler.
            try
            {
                Clear();
            }
            // ReSharper disable once EmptyGeneralCatchClause
            catch
            {
            }
        }

        /// <summary>
        /// Loaded stays hooked, so a control that is loaded again gets its clear button back.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _clearButton.Click -= ClearButton_Clicked;
            Buttons.Remove(_clearButton);
        }

        /// <summary>
        /// The base handler runs first. A read-only control closes its popup and marks the click
        /// handled, so nothing below the control receives it.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            if (IsReadOnly)
            {
                IsPopupOpen = false;
                e.Handled = true;
                return;
            }

            // Walks up the visual tree from the clicked element to this control. A Button on that
            // path, such as the clear button or a token button, closes the popup and leaves the
            // event unhandled so the button still gets its click.
            var dependencyObject = e.OriginalSource as DependencyObject;
            while (dependencyObject is not null && !Equals(dependencyObject, this))
            {
                if (dependencyObject is Button)
                {
                    IsPopupOpen = false;
                    e.Handled = false;
                    return;
                }

                dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
            }

            // Any other click toggles the popup: a closed popup opens and an open one closes.
            // Marking the event handled stops the inner elements from handling the same press.
            // When AutoOpenPopupOnMouseClick is false, the event is left to the base editor.
            if (AutoOpenPopupOnMouseClick)
            {
                IsPopupOpen = !IsPopupOpen;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Lists of up to 10 items get auto height, while 11 or more turn it off. For example, a
        /// list of 12 items sets false. IList is tested first, and collections that are not lists
        /// fall to the ICollection branch. Any other enumerable leaves the setting as it was.
        /// </summary>
        protected override void OnItemsSourceChanged(object oldvalue, object itemsSource)
        {
            base.OnItemsSourceChanged(oldvalue, itemsSource);
            if (itemsSource is System.Collections.IList list)
            {
                IsPopupAutoHeight = list.Count <= 10;
            }
            else if (itemsSource is System.Collections.ICollection collection)
            {
                IsPopupAutoHeight = collection.Count <= 10;
            }
        }

        public bool AutoOpenPopupOnMouseClick
        {
            get { return (bool)GetValue(AutoOpenPopupOnMouseClickProperty); }
            set { SetValue(AutoOpenPopupOnMouseClickProperty, value); }
        }
        
        public string? FailureReason
        {
            get { return (string?)GetValue(FailureReasonProperty); }
            set { SetValue(FailureReasonProperty, value); }
        }

        /// <summary>
        /// The border is cleared to null when the reason is null, empty or whitespace only, for
        /// example "  ", or when the control is read-only. Otherwise it uses the error colour. The
        /// check runs only when FailureReason itself changes, not when IsReadOnly changes.
        /// </summary>
        private static void FailureReasonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not NorrorelTokenCheckedComboBoxEditControl control)
            {
                return;
            }

            control.BorderBrush =
                (string.IsNullOrWhiteSpace(control.FailureReason) || control.IsReadOnly)
                    ? null
                    : NorrorelColor.Error.ToSolidColorBrush();
        }

        public bool IsPopupAutoHeight
        {
            get { return (bool)GetValue(IsPopupAutoHeightProperty); }
            set { SetValue(IsPopupAutoHeightProperty, value); }
        }
    }
}
