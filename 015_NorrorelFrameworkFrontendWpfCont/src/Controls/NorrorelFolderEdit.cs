/*
 * Folder-picking editor: its command button opens a Windows Forms folder browser seeded with the
 * current EditValue and writes the chosen path back. The constructor wires that command and sets
 * ButtonImage, whose change callback rebuilds the button as a 16-pixel icon through
 * ApplyButtonContent. FieldToken is only stored here, while ButtonToken supplies the dialog's
 * description text.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    public class NorrorelFolderEdit : NorrorelCommandEdit
    {
        public NorrorelFolderEdit()
        {
            RelayCommand OpenFolder = new RelayCommand(o =>
            {
                string? currFile = EditValue?.ToString();
                var fileDialog = new System.Windows.Forms.FolderBrowserDialog() { SelectedPath =  currFile, Description = ButtonToken.TokenTranslatedValue, ShowNewFolderButton = false};
                // Only an OK result overwrites EditValue, so cancelling leaves the current value
                // unchanged.
                if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    EditValue = fileDialog.SelectedPath;
                }

            }, null);            
            Command = OpenFolder;
            // Browse differs from the registered default Language, so this assignment fires
            // ButtonImageChangedCallback and builds the icon during construction.
            ButtonImage = NorrorelImage.Browse;
        }
                
        /// <summary>
        /// Image
        /// </summary>
        public static readonly DependencyProperty ButtonImageProperty =
            DependencyProperty.Register(nameof(ButtonImage),
                typeof(NorrorelImage),
                typeof(NorrorelFolderEdit),
                new PropertyMetadata(NorrorelImage.Language, ButtonImageChangedCallback));

        /// <summary>
        /// Text kulcs field
        /// </summary>
        public static readonly DependencyProperty FieldTokenProperty =
            DependencyProperty.Register(nameof(FieldToken),
                typeof(NorrorelTranslateToken),
                typeof(NorrorelFolderEdit),
                new PropertyMetadata(NorrorelTranslateToken.NullToken));

        protected override void ApplyButtonContent()
        {
            var img = new Image() { Source = ButtonImage.ToImageSource(NorrorelImageSize.Icon16) };
            // Sizes the image to 16x16 to match the Icon16 source.
            img.Width = img.Height = 16;
            CommandButton.Content = img;
            // The User glyph kind has the button show the assigned image content.
            CommandButton.GlyphKind = DevExpress.Xpf.Editors.GlyphKind.User;
        }

        /// <summary>
        /// Public wrapper over the protected ApplyButtonContent, also called by the change
        /// callback.
        /// </summary>
        public void ApplyImage() => ApplyButtonContent();

        private static void ButtonImageChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = (NorrorelFolderEdit)d;
            // Only a NorrorelImage value triggers a rebuild of the button image.
            if (e.NewValue is NorrorelImage image)
                obj.ApplyImage();
        }

        public NorrorelImage ButtonImage
        {
            get => (NorrorelImage)GetValue(ButtonImageProperty);
            set => SetValue(ButtonImageProperty, value);
        }

        public NorrorelTranslateToken FieldToken
        {
            get => (NorrorelTranslateToken)GetValue(FieldTokenProperty);
            set => SetValue(FieldTokenProperty, value);
        }

        /// <summary>
        /// Set only within the assembly; its translated value becomes the folder dialog's
        /// description.
        /// </summary>
        public NorrorelTranslateToken ButtonToken { get; internal set; }
    }
}
