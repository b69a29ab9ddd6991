/*
 * Detects RTF text and turns HTML into RTF through a DevExpress rich-edit document, tightening
 * table spacing and an empty last paragraph on the way.
 */
using System.Text;
using DevExpress.XtraRichEdit;

namespace Bestmix.Reporting.Helpers;

public static class RichTextHelper
{
    /// <summary>
    /// Null gives false; leading whitespace is skipped before the header check.
    /// </summary>
    public static bool IsRtf(string text) =>
        text != null && text.TrimStart()
            .StartsWith("{\\rtf");

    public static string ConvertHtmlToRtf(string html)
    {
        using var stream = new MemoryStream(Encoding.UTF8.GetBytes(html));

        var server = new RichEditDocumentServer();
        server.LoadDocument(stream, DocumentFormat.Html);

        foreach (var table in server.Document.Tables)
        {
            table.TableCellSpacing = 0;
            table.BottomPadding = 0;
            table.TopPadding = 0;
            table.LeftPadding = 0;
            table.RightPadding = 10;
            // Fixed-width tables get a fixed layout and fixed-width cells, so their widths are
            // kept in the RTF.
            if (table.PreferredWidthType == DevExpress.XtraRichEdit.API.Native.WidthType.Fixed)
            {
                table.TableLayout = DevExpress.XtraRichEdit.API.Native.TableLayoutType.Fixed;
                table.ForEachCell((cell, _, _) => cell.PreferredWidthType = DevExpress.XtraRichEdit.API.Native.WidthType.Fixed);
            }
        }

        var paragraph = server.Document.Paragraphs[server.Document.Paragraphs.Count - 1];
        // A last paragraph holding only its paragraph mark gets exact spacing of 1, so it adds
        // almost no height.
        if (paragraph.Range.Length <= 1)
        {
            paragraph.LineSpacingType = DevExpress.XtraRichEdit.API.Native.ParagraphLineSpacing.Exactly;
            paragraph.LineSpacing = 1;
        }

        var rtf = server.RtfText;
        return rtf;
    }
}
