/*
 * Provides a file-path editor whose command button opens a Windows Forms file dialog and, when the
 * user confirms, writes the chosen path into the editor's text. The dialog starts from the current
 * EditValue and uses ButtonToken as its title and Filter as its file filter. The button shows a
 * 16x16 image taken from the ButtonImage dependency property. When the editor loads,
 * AddClearButtonIfNeeded may add one extra clear button, based on ShowClearButton,
 * ClearButtonImage and ClearCommand as they stand at that moment.
 */
using System;
using System.IO;
using System.Windows.Controls;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using DevExpress.Xpf.Editors;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using DialogResult = System.Windows.Forms.DialogResult;


namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    public class NorrorelFileEdit : NorrorelCommandEdit
    {
        /// <summary>
        /// Its translated value becomes the dialog title; the internal setter lets only code in
        /// this assembly change it.
        /// </summary>
        public NorrorelTranslateToken ButtonToken { get; internal set; } = NorrorelTranslateToken.UILabel_SelectAFile;
        /// <summary>
        /// Passed unchanged to the dialog's Filter.
        /// </summary>
        public string Filter { get; internal set; }
        /// <summary>
        /// A single instance per editor, so the Contains check in AddClearButtonIfNeeded can tell
        /// whether it was already added.
        /// </summary>
        private readonly ButtonInfo _clearButton = new();

        public NorrorelFileEdit()
        {
            // The command reads EditValue through ToString and writes the chosen path back as
            // text, so the value is kept as a string.
            EditValueType = typeof(string);
            RelayCommand command = new(o =>
            {
                // With no value, filePath is null: the dialog opens with no file name, and
                // GetDirectoryName(null) returns null, so no initial directory is set.
                string filePath = EditValue?.ToString();
                // CheckFileExists is false, so the user can confirm the name of a file that does
                // not exist yet.
                OpenFileDialog dialog = new()
                {
                    CheckFileExists = false,
                    Title = ButtonToken.TokenTranslatedValue,
                    FileName = filePath,
                    InitialDirectory = System.IO.Path.GetDirectoryName(filePath),
                    Filter = Filter
                };
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // The path goes into Text, and keyboard focus is then cleared from the editor;
                    // on Cancel nothing changes.
                    Text = dialog.FileName;
                    System.Windows.Input.Keyboard.Focus(null);
                }

            });
            Command = command;
            // If Browse differs from the registered default of Language, this assignment runs
            // ButtonImageChangedCallback and so ApplyButtonContent.
            this.ButtonImage = NorrorelImage.Browse;
        }
        protected override void OnLoadedInternal()
        {
            base.OnLoadedInternal();
            // This runs on each load, but the clear button is added only once; see the Contains
            // check.
            AddClearButtonIfNeeded();
        }
        protected override void ApplyButtonContent()
        {
            // GlyphKind None makes the DevExpress button show this image content instead of a
            // built-in glyph.
            Image img = new()
            {
                Source = ButtonImage.ToImageSource(Norrorel.Framework.Enums.NorrorelImageSize.Image16),
                Width = 16,
                Height = 16
            };
            CommandButton.Content = img;
            CommandButton.GlyphKind = GlyphKind.None;
        }

        /// <summary>
        /// Public entry point that rebuilds the button content from the current ButtonImage.
        /// </summary>
        public void ApplyImage()
        {
            ApplyButtonContent();
        }
        private static void ButtonImageChangedCallback(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // The cast holds because this callback is registered only on
            // NorrorelFileEdit.ButtonImageProperty.
            var editor = (NorrorelFileEdit)d;
            if (e.NewValue is NorrorelImage newImage)
            {
                editor.ApplyImage();
            }
        }

        /// <summary>
        /// Every change of value goes through ButtonImageChangedCallback, which rebuilds the button
        /// content.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ButtonImageProperty =
            System.Windows.DependencyProperty.Register(
                nameof(ButtonImage),
                typeof(NorrorelImage),
                typeof(NorrorelFileEdit),
                new System.Windows.PropertyMetadata(NorrorelImage.Language, ButtonImageChangedCallback));

        public NorrorelImage ButtonImage
        {
            get => (NorrorelImage)GetValue(ButtonImageProperty);
            set => SetValue(ButtonImageProperty, value);
        }

        public static readonly System.Windows.DependencyProperty FieldTokenProperty =
            System.Windows.DependencyProperty.Register(nameof(FieldToken), typeof(NorrorelTranslateToken),
                typeof(NorrorelFileEdit), new System.Windows.PropertyMetadata(NorrorelTranslateToken.NullToken));

        public NorrorelTranslateToken FieldToken
        {
            get => (NorrorelTranslateToken)GetValue(FieldTokenProperty);
            set => SetValue(FieldTokenProperty, value);
        }

        #region ClearButton
        /// <summary>
        /// Read only inside AddClearButtonIfNeeded, so a change made after the clear button exists
        /// does not alter its look.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ClearButtonImageProperty =
           System.Windows.DependencyProperty.Register(
               nameof(ClearButtonImage),
               typeof(NorrorelImage),
               typeof(NorrorelFileEdit),
               new System.Windows.PropertyMetadata(NorrorelImage.NotSet)); // no callback needed here

        public NorrorelImage ClearButtonImage
        {
            get => (NorrorelImage)GetValue(ClearButtonImageProperty);
            set => SetValue(ClearButtonImageProperty, value);
        }

        /// <summary>
        /// Bound to the clear button only if it is non-null at load time.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ClearCommandProperty =
            System.Windows.DependencyProperty.Register(
                nameof(ClearCommand),
                typeof(System.Windows.Input.ICommand),
                typeof(NorrorelFileEdit),
                new System.Windows.PropertyMetadata(null));

        public System.Windows.Input.ICommand ClearCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(ClearCommandProperty);
            set => SetValue(ClearCommandProperty, value);
        }
        /// <summary>
        /// Defaults to false and is read only at load, so setting it after the editor has loaded
        /// adds no button.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ShowClearButtonProperty =
            System.Windows.DependencyProperty.Register(
                nameof(ShowClearButton),
                typeof(bool),
                typeof(NorrorelFileEdit),
                new System.Windows.PropertyMetadata(false));

        public bool ShowClearButton
        {
            get => (bool)GetValue(ShowClearButtonProperty);
            set => SetValue(ShowClearButtonProperty, value);
        }

        private void AddClearButtonIfNeeded()
        {
            // Guards against repeated Loaded events adding the button, or its Click handler, a
            // second time.
            if (ShowClearButton && !Buttons.Contains(_clearButton))
            {
                // NotSet falls back to the DevExpress Cancel glyph; any other image is shown at
                // 10x10, smaller than the 16x16 browse image.
                if (ClearButtonImage == NorrorelImage.NotSet)
                {
                    _clearButton.GlyphKind = GlyphKind.Cancel;
                }
                else
                {
                    _clearButton.GlyphKind = GlyphKind.None;
                    Image img = new()
                    {
                        Source = ClearButtonImage.ToImageSource(Norrorel.Framework.Enums.NorrorelImageSize.Image16),
                        Width = 10,
                        Height = 10
                    };
                    _clearButton.Content = img;
                }

                if (ClearCommand != null)
                {
                    _clearButton.BindTo(CommandButtonInfo.CommandProperty, () => ClearCommand);
                }

                // Clear() runs on every click, whether or not a ClearCommand was bound.
                _clearButton.Click += (s, e) =>
                {
                    Clear();
                };

                Buttons.Add(_clearButton);
            }
        }
        #endregion
    }
}
