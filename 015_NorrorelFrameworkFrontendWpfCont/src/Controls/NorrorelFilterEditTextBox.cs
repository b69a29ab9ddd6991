/*
 * Provides a text editor whose command button hands the current filter text to a filter dialog
 * supplied by the host, and stores the result as the new edit value. The dialog comes from the
 * static ShowFilterEditDialog delegate, which every instance shares. It receives FieldToken, the
 * current text, the fields produced by FilterFields, and a callback that captures the edited
 * filter. The button shows a 16x16 image from ButtonImage.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using DevExpress.Xpf.Editors;


namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    public class NorrorelFilterEditTextBox : NorrorelCommandEdit
    {
        /// <summary>
        /// tokenValue, DynamicQueryFields, Filter, Filter delegate
        /// </summary>
        public static System.Func<NorrorelTranslateToken, string, NorrorelDynamicQueryFieldCollection, System.Func<string, string>, Task<bool>> ShowFilterEditDialog = null;
        /// <summary>
        /// Kept as an expression and compiled again on every button click, so the fields are
        /// evaluated anew each time the dialog opens.
        /// </summary>
        public System.Linq.Expressions.Expression<
            System.Func<NorrorelDynamicQueryFieldCollection>
        > FilterFields { get; set; }

        public NorrorelFilterEditTextBox()
        {
            // ApplyButtonContent later replaces the button content with the image, so this text
            // does not stay on the button.
            this.CommandButtonText = "...".AsToken();
            RelayCommand command = new(async o =>
            {
                // Null when the editor is empty; the dialog then receives a null filter.
                string filter = EditValue?.ToString();
                string newValue = null;
                // The delegate reports acceptance through its bool result, and the edited text
                // arrives through the callback into newValue.
                if (await ShowFilterEditDialog.Invoke(FieldToken, filter,
                        FilterFields?.Compile()(), (x) => newValue = x))
                {
                    // Written only on a true result; if the callback was never called, newValue
                    // stays null and the editor is cleared.
                    EditValue = newValue;
                }
            });
            Command = command;
            this.ButtonImage = NorrorelImage.SelectFromList;
        }

        /// <summary>
        /// GlyphKind None makes the button show this 16x16 image instead of a built-in glyph.
        /// </summary>
        protected override void ApplyButtonContent()
        {
            Image img = new()
            {
                Source = ButtonImage.ToImageSource(Norrorel.Framework.Enums.NorrorelImageSize.Image16),
                Width = 16,
                Height = 16
            };
            CommandButton.Content = img;
            CommandButton.GlyphKind = GlyphKind.None;
        }

        public void ApplyImage()
        {
            ApplyButtonContent();
        }
        private static void ButtonImageChangedCallback(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var editor = (NorrorelFilterEditTextBox)d;
            if (e.NewValue is NorrorelImage newImage)
            {
                editor.ApplyImage();
            }
        }

        public static readonly System.Windows.DependencyProperty ButtonImageProperty =
            System.Windows.DependencyProperty.Register(
                nameof(ButtonImage),
                typeof(NorrorelImage),
                typeof(NorrorelFilterEditTextBox),
                new System.Windows.PropertyMetadata(NorrorelImage.Language, ButtonImageChangedCallback));

        public NorrorelImage ButtonImage
        {
            get => (NorrorelImage)GetValue(ButtonImageProperty);
            set => SetValue(ButtonImageProperty, value);
        }

        public static readonly System.Windows.DependencyProperty FieldTokenProperty =
            System.Windows.DependencyProperty.Register(nameof(FieldToken), typeof(NorrorelTranslateToken),
                typeof(NorrorelFilterEditTextBox), new System.Windows.PropertyMetadata(NorrorelTranslateToken.NullToken));

        public NorrorelTranslateToken FieldToken
        {
            get => (NorrorelTranslateToken)GetValue(FieldTokenProperty);
            set => SetValue(FieldTokenProperty, value);
        }
    }
}
