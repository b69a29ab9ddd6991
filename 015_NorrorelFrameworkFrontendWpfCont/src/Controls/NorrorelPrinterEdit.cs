/*
 * A text editor whose command button opens the Windows Forms print dialog, preselected on the
 * current value, and writes the chosen printer name back into EditValue. The button shows the
 * image named by ButtonImage. Each change of that property runs ButtonImageChangedCallback, which
 * calls ApplyImage and then ApplyButtonContent to rebuild the button content. The constructor sets
 * the command first and then assigns ButtonImage, so that assignment already triggers the rebuild.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Helpers;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

public class NorrorelPrinterEdit : NorrorelCommandEdit {
    public NorrorelPrinterEdit() : base() {
        RelayCommand cmd = new RelayCommand(
            (o) => {
                // EditValue may be null or any object, so its string form is passed on as the
                // dialog's preselected printer name.
                var text = EditValue?.ToString();
                // With print to file, selection, current page and page ranges all disabled, the
                // dialog serves only to pick a printer.
                var dlg = new System.Windows.Forms.PrintDialog() {
                    AllowPrintToFile = false,
                    AllowSelection = false,
                    AllowCurrentPage = false,
                    AllowSomePages = false,
                };
                dlg.PrinterSettings.PrinterName = text;
                // Cancelling the dialog leaves EditValue unchanged. Only OK copies the selected
                // printer name back.
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                    EditValue = dlg.PrinterSettings.PrinterName;
                }
            });
        this.Command = cmd;
        // The registered default is NorrorelImage.Language, so this assignment changes the value
        // and fires ButtonImageChangedCallback.
        this.ButtonImage = NorrorelImage.SelectFromList;
    }
    #region DependencyProperties
    public static readonly DependencyProperty ButtonImageProperty = DependencyProperty.Register(nameof(ButtonImage), typeof(NorrorelImage), typeof(NorrorelPrinterEdit), new PropertyMetadata(NorrorelImage.Language, ButtonImageChangedCallback));
    public static readonly DependencyProperty FieldTokenProperty = DependencyProperty.Register(nameof(FieldToken), typeof(NorrorelTranslateToken), typeof(NorrorelPrinterEdit), new PropertyMetadata(NorrorelTranslateToken.NullToken));
    #endregion DependencyProperties
    #region Overrides
    /// <summary>
    /// Builds a new Image from ButtonImage at the 16-pixel size and puts it in the command button.
    /// GlyphKind.User makes the button show that content in place of a built-in glyph.
    /// </summary>
    protected override void ApplyButtonContent() {
        Image image = new Image(){
            Source = ButtonImage.ToImageSource(NorrorelImageSize.Size16)
        };
        // Fixes the displayed size at 16×16 whatever size the image source reports.
        image.Width = image.Height = 16;
        CommandButton.Content = image;
        CommandButton.GlyphKind = DevExpress.Xpf.Editors.GlyphKind.User;
    }
    #endregion Overrides
    #region Properties
    /// <summary>
    /// Enum: <see cref="NorrorelImage"/>
    /// </summary>
    [Category("NorrorelProperty")]
    public NorrorelImage ButtonImage {
        get {
            return (NorrorelImage)GetValue(ButtonImageProperty);
        }
        set {
            SetValue(ButtonImageProperty, value);
        }
    }

    /// <summary>
    /// Enum: <see cref="NorrorelTranslateToken"/>
    /// </summary>
    [Category("NorrorelProperty")]
    public NorrorelTranslateToken FieldToken {
        get {
            return (NorrorelTranslateToken)GetValue(FieldTokenProperty);
        }
        set {
            SetValue(FieldTokenProperty, value);
        }
    }

    /// <summary>
    /// Enum: <see cref="NorrorelTranslateToken"/>
    /// </summary>
    [Category("NorrorelProperty")]
    public NorrorelTranslateToken ButtonToken { get; internal set; }
    #endregion Properties
    #region Methods
    /// <summary>
    /// Public entry point that ButtonImageChangedCallback uses to rebuild the button content.
    /// Callers can also use it to refresh the image on demand.
    /// </summary>
    public void ApplyImage() {
        this.ApplyButtonContent();
    }
    #endregion Methods
    #region Callbacks
    /// <summary>
    /// Runs only when the ButtonImage value actually changes. Setting the same enum value again
    /// does not rebuild the button.
    /// </summary>
    private static void ButtonImageChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
        NorrorelPrinterEdit control = (NorrorelPrinterEdit)d;
        // NewValue is always a NorrorelImage for this property; the check only guards the cast
        // path.
        if (e.NewValue is NorrorelImage) {
            control.ApplyImage();
        }
    }
    #endregion Callbacks
}
