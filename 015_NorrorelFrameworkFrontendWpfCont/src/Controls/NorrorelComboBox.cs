using Norrorel.Framework.NorrorelEnums;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Popups;
using System;
using System.Linq;
using System.Windows;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    /// <summary>
    /// Represents a customized combo box control for the Norrorel framework, inheriting from <see cref="ComboBoxEdit"/>.
    /// </summary>
    public class NorrorelComboBox : ComboBoxEdit
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NorrorelComboBox"/> class with predefined settings.
        /// </summary>
        public NorrorelComboBox()
        {
            // The empty NullText stays only until Token gives a translated watermark; ShowNullText
            // is what makes that watermark appear.
            NullText = "";
            ShowNullText = true;
            IncrementalFiltering = true;
            ImmediatePopup = true;
            AutoComplete = true;
            // Immediate posting, with null assigned on clearing the text, writes each selection or
            // clear to the bound value right away, not on focus loss.
            EditValuePostMode = PostMode.Immediate;
            AssignNullValueOnClearingEditText = true;
            ShowError = false;
            GotFocus += OnGotFocus;
            ClearSelectionOnBackspace = true;
            SelectAllOnAcceptPopup = true;
            SelectAllOnGotFocus = true;
            SelectAllOnMouseUp = true;
            ValidateOnTextInput = false;
            // Matching is a case-insensitive substring test, so typing "an" matches "Banana".
            FilterCondition = FilterCondition.Contains;
            IsCaseSensitiveFilter = false;
        }


        /// <summary>
        /// Gets or sets the token used for translation purposes. Changing the token updates 
        /// the display text and tooltip to reflect the translated values associated with the token.
        /// </summary>
        /// <remarks>
        /// This property is a dependency property, enabling data binding and supporting 
        /// the styling and animation capabilities provided by the WPF framework.
        /// </remarks>
        /// <value>
        /// An instance of <see cref="NorrorelTranslateToken"/> representing the current translation token.
        /// </value>
        public NorrorelTranslateToken Token
        {
            get => (NorrorelTranslateToken)GetValue(TokenProperty);
            set => SetValue(TokenProperty, value);
        }

        /// <summary>
        /// Identifies the <see cref="Token"/> dependency property. 
        /// This property is used for binding and setting the <see cref="NorrorelTranslateToken"/> value.
        /// </summary>
        /// <remarks>
        /// The <see cref="PropertyMetadata"/> specifies a default value of <see cref="NorrorelTranslateToken.NullToken"/>
        /// and a callback method <see cref="TokenChanged"/> to handle changes to the property value.
        /// </remarks>
        public static readonly DependencyProperty TokenProperty =
            DependencyProperty.Register(
                nameof(Token),
                typeof(NorrorelTranslateToken),
                typeof(NorrorelComboBox),
                new PropertyMetadata(NorrorelTranslateToken.NullToken, TokenChanged));


        /// <summary>
        /// Callback method that is invoked when the value of the <see cref="Token"/> dependency property changes.
        /// This method updates the display text and tooltip based on the new token value.
        /// </summary>
        /// <param name="d">The <see cref="DependencyObject"/> whose property value is changing.</param>
        /// <param name="e">Event data that contains information about the property change, including the new value.</param>
        /// <remarks>
        /// When the token is updated, this method retrieves the translated text and tooltip values
        /// associated with the token and sets them to the respective properties of the control.
        /// </remarks>
        private static void TokenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (NorrorelComboBox)d;
            // A value that is not a NorrorelTranslateToken counts as null, so NullText and ToolTip
            // are cleared.
            var newValue = e.NewValue as NorrorelTranslateToken;

            control.NullText = newValue?.TokenTranslatedValue;
            control.ToolTip = newValue?.TokenTranslatedTooltip;
        }

        /// <summary>
        /// Handles the mouse left button down event and toggles the visibility of the ListBox
        /// popup.
        /// </summary>
        /// <param name="e">A <see cref="MouseButtonEventArgs"/> containing the event data.</param>
        protected override void OnPreviewMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            // Every left click, on the text or on the button, flips the popup. Marking the event
            // handled stops the base editor from toggling it again, which would close the popup at
            // once.
            base.OnPreviewMouseLeftButtonDown(e);
            
            IsPopupOpen = !IsPopupOpen;
            e.Handled = true;
        }

        /// <summary>
        /// Handles the event that occurs when the control gains focus. 
        /// </summary>
        /// <param name="sender">The source of the event, typically the instance of the control receiving focus.</param>
        /// <param name="routedEventArgs">Event data containing information about the routed event.</param>
        private void OnGotFocus(object sender, RoutedEventArgs routedEventArgs)
        {
            var editor = (NorrorelComboBox)sender;
            if (!editor.IsReadOnly)
            {
                // Deferred with BeginInvoke so the select-all runs after the click that gave focus
                // has placed the caret; otherwise that click would undo the selection.
                editor.Dispatcher.BeginInvoke((Action)(() => { editor.SelectAll(); }));
            }
        }

        protected override void OnPopupOpened()
        {
            base.OnPopupOpened();

            // The popup list does not show the current item, so it is set here to highlight the
            // selected value when the popup opens.
            if (this.PopupElement is PopupListBox popupListBox)
            {
                popupListBox.SelectedItem = SelectedItem;
            }
        }
    }
}
