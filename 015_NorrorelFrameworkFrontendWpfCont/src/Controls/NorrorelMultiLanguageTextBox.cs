/*
 * Edits a MultiLanguageText value: typing changes only its Text, and the command button opens a
 * dialog through the static ShowEditLocaleDialog delegate. The dialog works on a clone, and its
 * result comes back through the nested edit strategy. That strategy mirrors typed text into a
 * cloned value and records whether the value changed. On lost focus it raises an EditValueChanged
 * routed event with the old and new value. Values assigned through TypedValue take the same path
 * as dialog results, so both replace the stored value with a copy.
 */
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using System;
using System.Threading.Tasks;
using System.Windows;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Utilities;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.EditStrategy;
using DevExpress.Xpf.Editors.Helpers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Norrorel.Framework.Cloning;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
	public class NorrorelMultiLanguageTextBox : NorrorelCommandEdit
	{
		/// <summary>
		/// One delegate shared by every instance and assigned from outside. It must be set before
		/// the button is used, because the command calls it directly. It receives the field token,
		/// a cloned value, MaxLength, FooterText, AllowRichTextFormat and IsEditable, and the text
		/// it returns becomes the new value.
		/// </summary>
		public static Func<NorrorelTranslateToken, MultiLanguageText, int?, string, bool, bool, Task<MultiLanguageText>> ShowEditLocaleDialog = null;
		
		/// <summary>
		/// Only passed on to the dialog as its last argument; it defaults to true.
		/// </summary>
		public bool IsEditable
		{
		    get => (bool)GetValue(IsEditableProperty);
		    set => SetValue(IsEditableProperty, value);
		}
		
		public NorrorelMultiLanguageTextBox()
		{
			// The command later casts EditStrategy back to this nested type, so this assignment
			// must stay.
			EditStrategy = new MultiLanguageTextEditStrategy(this);
			AllowDefaultButton = false;
			AllowNullInput = false;
			
            Command = new RelayCommand(async o =>
            {
                if(IsReadOnly)
                    return;

                // The dialog gets a clone, so the current EditValue object is untouched until a
                // result is set. A null or non-MultiLanguageText value starts the dialog from
                // empty text.
                MultiLanguageText value = ((EditValue as MultiLanguageText) ?? new MultiLanguageText(string.Empty)).Clone();

                // Inside a grid, the dialog is queued on the dispatcher at Loaded priority instead
                // of opening inside the click handling.
                if(IsUsedInGridControl)
                {
                    await Dispatcher.BeginInvoke(new Action(async () => 
                    {   
                        var localeValue = await ShowEditLocaleDialog(FieldToken, value, MaxLength, FooterText, AllowRichTextFormat, IsEditable);

                        ((MultiLanguageTextEditStrategy)EditStrategy).SetMultiLanguageText(localeValue);

                        Keyboard.Focus(null);//prevent the grid from entering edit mode while the dialog is closing
                    }), DispatcherPriority.Loaded);
                }
                else
                {
                    var localeValue = await ShowEditLocaleDialog(FieldToken, value, MaxLength, FooterText, AllowRichTextFormat, IsEditable);

                    ((MultiLanguageTextEditStrategy)EditStrategy).SetMultiLanguageText(localeValue);

                    // Clears keyboard focus after the dialog, as the grid branch does.
                    Keyboard.Focus(null);
                }
            })
            {UseFocusCleanerDuringCommand = false};
        
            ButtonImage = NorrorelImage.Language;
		}
		
		
		/// <summary>
		/// Keeps the stored MultiLanguageText in step with the editor's text. It also tracks a
		/// pending change so that one EditValueChanged event is raised per focus loss.
		/// </summary>
		private class MultiLanguageTextEditStrategy : TextEditStrategy
		{
			/// <summary>
			/// Set by DetectChanges and cleared only in OnLostFocus.
			/// </summary>
			private bool _valueChanged;
			/// <summary>
			/// Snapshot of the value at the last detected change or focus loss; it is the old value
			/// in the raised event.
			/// </summary>
			private MultiLanguageText _oldValue;

			public MultiLanguageTextEditStrategy(NorrorelMultiLanguageTextBox editor) : base(editor)
			{
			}

			private NorrorelMultiLanguageTextBox MultiEditor => Editor as NorrorelMultiLanguageTextBox;

			protected override bool ShouldSyncWithEditor => true;

			/// <summary>
			/// The base object that typed text is written into. It is replaced by
			/// SetMultiLanguageText, or by the first MultiLanguageText that arrives while the old
			/// value is null.
			/// </summary>
			private MultiLanguageText MultiLanguageText { get; set; }

			/// <summary>
			/// A change is raised here and not on every keystroke. The snapshot is then rebased to
			/// a clone of the current value, so the next focus session compares against it.
			/// </summary>
			public override void OnLostFocus()
			{
				base.OnLostFocus();

				if(_valueChanged)
					MultiEditor.RaiseEditValueChangedEvent(_oldValue, EditValue.Clone());

				_valueChanged = false;
				_oldValue = EditValue.Clone() as MultiLanguageText;
			}

			/// <summary>
			/// Example: with no stored value and the user typing "abc", an empty MultiLanguageText
			/// is created and assigned. Its Text "" differs from "abc", so a clone with Text "abc"
			/// becomes EditValue. Whitespace-only input with no stored value leaves everything
			/// unchanged.
			/// </summary>
			protected override void SyncWithEditorInternal()
			{
				var additions = EditBox.Text;

				if(MultiLanguageText == null && !string.IsNullOrWhiteSpace(additions)) 
					MultiEditor.EditValue = MultiLanguageText = new MultiLanguageText(string.Empty);

				if(MultiLanguageText == null)
					return;

				if(additions != MultiLanguageText.Text)
				{
					// A clone keeps the other language entries and leaves the stored base object
					// unchanged.
					var language = MultiLanguageText.Clone();
					language.Text = additions;
					MultiEditor.EditValue = language;
				}

				DetectChanges();
			}

			/// <summary>
			/// The argument must not be null, because Clone is called on it directly. The stored
			/// copy is separate from the caller's object.
			/// </summary>
			public void SetMultiLanguageText(MultiLanguageText multi)
			{
				MultiEditor.EditValue = MultiLanguageText = multi.Clone();
				this.SyncWithValueInternal();
			}

			/// <summary>
			/// Typed text can arrive as a string, and this puts the MultiLanguageText back as
			/// EditValue. Values that are event args are ignored.
			/// </summary>
			public override void EditValueChanged(object oldValue, object newValue)
			{
				if(newValue is EditValueChangedEventArgs)
					return;

				if(oldValue == null && newValue is MultiLanguageText multi)
				{
					MultiEditor.EditValue = MultiLanguageText = multi;

					// Only reset the snapshot when no change is pending, so an unreported edit
					// keeps its original old value.
					if(!_valueChanged)
						_oldValue = multi.Clone();
				}

				if(newValue is string)
					MultiEditor.EditValue = MultiLanguageText;

				DetectChanges();
			}

			private void DetectChanges()
			{
				var multi = EditValue as MultiLanguageText;

				// This uses the type's != operator. When a change is found, the snapshot moves to
				// a clone of the new value and a change is marked as pending.
				if(_oldValue != multi)
				{
					_oldValue = multi?.Clone();
					_valueChanged = true;
				}
			}
		}
		
        /// <summary>
        /// Default true; read only when the dialog is opened.
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register("IsEditable", typeof(bool), typeof(NorrorelMultiLanguageTextBox), new PropertyMetadata(true));
        
        public static readonly DependencyProperty AllowRichTextFormatProperty = DependencyProperty.Register(
            nameof(AllowRichTextFormat), typeof(bool), typeof(NorrorelMultiLanguageTextBox), new PropertyMetadata(false));
        
        public bool AllowRichTextFormat
        {
            get => (bool)GetValue(AllowRichTextFormatProperty);
            set => SetValue(AllowRichTextFormatProperty, value);
        }
        
        /// <summary>
        /// Only non-empty display text is converted when rich text is allowed. Empty or null text
        /// is returned as the base produced it.
        /// </summary>
        protected override string FormatDisplayText(object editValue, bool applyFormatting)
        {
            var text = base.FormatDisplayText(editValue, applyFormatting);
    
            if(AllowRichTextFormat && !string.IsNullOrEmpty(text))
                text = RichTextParser.ToFormatIdentifier(text);
    
            return text;
        }
        
	    /// <summary>
	    /// The callback redraws the button whenever a NorrorelImage value is set.
	    /// </summary>
	    public static readonly DependencyProperty ButtonImageProperty = DependencyProperty.Register(
            nameof(ButtonImage), typeof(NorrorelImage), typeof(NorrorelMultiLanguageTextBox), new PropertyMetadata(NorrorelImage.Language, ButtonImageChangedCallback));

        /// <summary>
        /// Shows a 16×16 small image. GlyphKind None removes the default glyph so only the image
        /// appears.
        /// </summary>
        protected override void ApplyButtonContent()
        {
            Image image = new Image() { Source = ButtonImage.ToImageSource(NorrorelImageSize.Small) };
            image.Width = image.Height = 16;
            CommandButton.Content = image;
            CommandButton.GlyphKind = GlyphKind.None;
            
        }
        
		public void ApplyImage()
		{
			ApplyButtonContent();
		}
		
		private static void ButtonImageChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			NorrorelMultiLanguageTextBox control = (NorrorelMultiLanguageTextBox)d;

			if(e.NewValue is NorrorelImage)
				control.ApplyImage();
		}
		
        public NorrorelImage ButtonImage
        {
            get => (NorrorelImage)GetValue(ButtonImageProperty);
            set => SetValue(ButtonImageProperty, value);
        }
        
		/// <summary>
		/// Used by the edit strategy on lost focus to raise EditValueChanged from this control.
		/// </summary>
		public void RaiseEditValueChangedEvent(object oldvalue, object newvalue)
		{
			var args = new EditValueChangedEventArgs(oldvalue, newvalue);
			base.RaiseEvent(args);
		}
        
        /// <summary>
        /// Default NullToken; passed as the first dialog argument.
        /// </summary>
        public static readonly DependencyProperty FieldTokenProperty = DependencyProperty.Register(
            "FieldToken", typeof(NorrorelTranslateToken), typeof(NorrorelMultiLanguageTextBox), new PropertyMetadata(NorrorelTranslateToken.NullToken));
        
        public NorrorelTranslateToken FieldToken
        {
            get => (NorrorelTranslateToken)GetValue(FieldTokenProperty);
            set => SetValue(FieldTokenProperty, value);
        }
        
        /// <summary>
        /// Default empty; handed to the dialog unchanged.
        /// </summary>
        public static readonly DependencyProperty FooterTextProperty = DependencyProperty.Register(
            "FooterText", typeof(string), typeof(NorrorelMultiLanguageTextBox), new PropertyMetadata(string.Empty));
        
        public string FooterText
        {
            get => (string)GetValue(FooterTextProperty);
            set => SetValue(FooterTextProperty, value);
        }
        
        public static readonly DependencyProperty TypedValueProperty = DependencyProperty.Register(
            "TypedValue", typeof(object), typeof(NorrorelMultiLanguageTextBox), new PropertyMetadata(default(object), TypedValueChanged));
        
        public object TypedValue
        {
            get { return (object)GetValue(TypedValueProperty); }
            set { SetValue(TypedValueProperty, value); }
        }
        
        /// <summary>
        /// Only MultiLanguageText values take effect, and they are copied in through
        /// SetMultiLanguageText. Null or other types leave the editor's value as it is.
        /// </summary>
        private static void TypedValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if(d is NorrorelMultiLanguageTextBox control)
            {
                if(control.EditStrategy is MultiLanguageTextEditStrategy strategy)
                {
                    var multilanguageText = e.NewValue as MultiLanguageText;
                    if(multilanguageText != null)
                    {
                        strategy.SetMultiLanguageText(multilanguageText);
                    }
                }
            }
        }
	}
}
