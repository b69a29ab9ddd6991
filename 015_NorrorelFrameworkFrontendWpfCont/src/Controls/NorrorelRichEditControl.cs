/*
 * A rich text editor with a reduced ribbon that also acts as an IHtmlHelper converter. The
 * converter loads HTML or RTF as the control's Content on its UI thread, then reads the plain Text
 * or the exported HtmlText. HTML export produces a body root with inline CSS. Each content change
 * forces fixed layout on every table and fixed preferred width on every cell. Pressing
 * Ctrl+Alt+Shift+X opens a modal window with the raw content as text.
 */
using Norrorel.Framework.Helpers;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Native;
using DevExpress.XtraRichEdit.Export.Html;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

public class NorrorelRichEditControl : DevExpress.Xpf.RichEdit.RichEditControl, IHtmlHelper {
    #region Overrides
    protected override void OnInitialized(EventArgs e) {
        // Removes the Review, MailMerge, References, File, PageLayout, View and Insert ribbon
        // pages by element name. It also removes the Home clipboard, editing and styles groups and
        // the double strikeout and double underline font items.
        this.RibbonActions.Add(new DevExpress.Xpf.Bars.RemoveAction { ElementName = "RibbonPage_Review" });
        this.RibbonActions.Add(new DevExpress.Xpf.Bars.RemoveAction { ElementName = "RibbonPage_MailMerge" });
        this.RibbonActions.Add(new DevExpress.Xpf.Bars.RemoveAction { ElementName = "RibbonPage_References" });
        this.RibbonActions.Add(new DevExpress.Xpf.Bars.RemoveAction { ElementName = "RibbonPage_File" });
        this.RibbonActions.Add(new DevExpress.Xpf.Bars.RemoveAction { ElementName = "RibbonPage_PageLayout" });
        this.RibbonActions.Add(new DevExpress.Xpf.Bars.RemoveAction { ElementName = "RibbonPage_View" });
        this.RibbonActions.Add(new DevExpress.Xpf.Bars.RemoveAction { ElementName = "RibbonPage_Insert" });
        this.RibbonActions.Add(new DevExpress.Xpf.Bars.RemoveAction { ElementName = "RibbonGroup_Home_Clipboard" });
        this.RibbonActions.Add(new DevExpress.Xpf.Bars.RemoveAction { ElementName = "RibbonGroup_Home_Editing" });
        this.RibbonActions.Add(new DevExpress.Xpf.Bars.RemoveAction { ElementName = "RibbonGroup_Home_Styles" });
        this.RibbonActions.Add(new DevExpress.Xpf.Bars.RemoveAction { ElementName = "RibbonItem_Home_Font_FontDoubleStrikeout" });
        this.RibbonActions.Add(new DevExpress.Xpf.Bars.RemoveAction { ElementName = "RibbonItem_Home_Font_FontDoubleUnderline" });
        // Hides the quick-access toolbar, the title bar and the page headers, and turns off ribbon
        // customization, through string property updates on the ribbon part.
        this.RibbonActions.Add(new DevExpress.Xpf.Bars.UpdateAction { ElementName = "PART_RibbonControl", PropertyName = "ToolbarShowMode", Value = "Hide" });
        this.RibbonActions.Add(new DevExpress.Xpf.Bars.UpdateAction { ElementName = "PART_RibbonControl", PropertyName = "RibbonTitleBarVisibility", Value = "Collapsed" });
        this.RibbonActions.Add(new DevExpress.Xpf.Bars.UpdateAction { ElementName = "PART_RibbonControl", PropertyName = "RibbonHeaderVisibility", Value = "Collapsed" });
        this.RibbonActions.Add(new DevExpress.Xpf.Bars.UpdateAction { ElementName = "PART_RibbonControl", PropertyName = "AllowCustomization", Value = "False" });
        this.RibbonActions.Add(new DevExpress.Xpf.Bars.UpdateAction { ElementName = "PART_RibbonControl", PropertyName = "ToolbarShowCustomizationButton", Value = "False" });
        // These export options shape the result of HtmlText, and through it the result of
        // GetHtmlFromRtf: a body element with styles written inline on each element.
        this.ExportOptions.HtmlOptions.ExportRootTag = ExportRootTag.Body;
        this.ExportOptions.HtmlOptions.CssPropertiesExportType = CssPropertiesExportType.Inline;
        base.OnInitialized(e);
        // Sets the default font for document characters that carry no explicit font of their own.
        this.Document.DefaultCharacterProperties.FontName = "Times New Roman";
    }

    /// <summary>
    /// After the base handling of each new content, the loop sets every table to fixed layout and
    /// each of its cells to a fixed preferred width. This keeps column widths from being
    /// recalculated from the content.
    /// </summary>
    protected override void OnContentChanged(DevExpress.Xpf.RichEdit.RichEditDocumentContent oldValue, DevExpress.Xpf.RichEdit.RichEditDocumentContent newValue) {
        base.OnContentChanged(oldValue, newValue);
        foreach (var t in this.Document.Tables) {
            t.TableLayout = TableLayoutType.Fixed;
            t.ForEachCell(delegate(TableCell cell, int _, int _) { cell.PreferredWidthType = WidthType.Fixed; });
        }
    }
    #endregion Overrides
    #region IHtmlParser
    /// <summary>
    /// Dispatcher.Invoke runs the assignment synchronously on the control's thread, so the new
    /// content is loaded before Text is read, even when the method is called from another thread.
    /// </summary>
    public string GetTextFromHtml(string html) {
        this.Dispatcher.Invoke(() => this.Content = new DevExpress.Xpf.RichEdit.RichEditDocumentContent(DocumentFormat.Html, html));
        return this.Text;
    }

    /// <summary>
    /// Loads the RTF, then returns it as HTML in the format that the export options set in
    /// OnInitialized define.
    /// </summary>
    public string GetHtmlFromRtf(string rtf) {
        this.Dispatcher.Invoke(() => this.Content = new DevExpress.Xpf.RichEdit.RichEditDocumentContent(DocumentFormat.Rtf, rtf));
        return this.HtmlText;
    }

    /// <summary>
    /// Uses the same synchronous load as the other converters, so the returned Text reflects the
    /// RTF just assigned.
    /// </summary>
    public string GetTextFromRtf(string rtf) {
        this.Dispatcher.Invoke(() => this.Content = new DevExpress.Xpf.RichEdit.RichEditDocumentContent(DocumentFormat.Rtf, rtf));
        return this.Text;
    }
    #endregion IHtmlParser

    #region Overrides
    /// <summary>
    /// Base handling runs first. The shortcut accepts either Ctrl key and either Shift key, but
    /// only the left Alt key, together with X.
    /// </summary>
    protected override void OnPreviewKeyDown(KeyEventArgs e) {
        base.OnPreviewKeyDown(e);
        bool isCtrlPressed = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
        bool isAltPressed = Keyboard.IsKeyDown(Key.LeftAlt);
        bool isShiftPressed = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
        if (isCtrlPressed && isAltPressed && isShiftPressed && e.Key == Key.X) {
            // Opens a modal 1280×1024 window, centred on the owner, with a text box holding the
            // string form of the current content.
            var window = new NorrorelWindow() {
                Owner = Window.GetWindow(this),
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Width = 1280,
                Height = 1024,
                Content = new NorrorelTextBox { Text = Content.Content.ToString() }
            };
            window.ShowDialog();
        }
    }
    #endregion
}
