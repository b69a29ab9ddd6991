// Stand-in for DevExpress.XtraPrinting.PrintingSystemBase and its pages: a document is the list of texts the report's controls printed, page by page; it is saved, loaded and exported as those texts (no layout, fonts or images are rendered).
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO.Compression;
using System.Security;
using System.Text;
using System.Text.Json;

namespace DevExpress.XtraPrinting
{
    /// <summary>One page of a created document: the printed texts in print order and the paper size in hundredths of an inch.</summary>
    public class Page
    {
        internal Page(IEnumerable<string> texts, float width, float height)
        {
            Texts = texts.ToList();
            Width = width;
            Height = height;
        }

        internal IReadOnlyList<string> Texts { get; }
        internal float Width { get; }
        internal float Height { get; }
    }

    public class PageList : Collection<Page>
    {
        public void AddRange(IEnumerable<Page> pages)
        {
            foreach (var page in pages.ToList())
                Add(page);
        }
    }

    /// <summary>Holds a created document's pages; saves them as the native document and writes them to the export formats.</summary>
    public partial class PrintingSystemBase : Component
    {
        private sealed record StoredPage(float Width, float Height, List<string> Texts);

        public PageList Pages { get; } = new();

        /// <summary>Reads a document written by <see cref="SaveDocument"/>, compressed or not, in place of the current pages.</summary>
        public void LoadDocument(Stream stream)
        {
            using var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            var bytes = buffer.ToArray();
            if (bytes.Length > 1 && bytes[0] == 0x1F && bytes[1] == 0x8B)
            {
                using var gzip = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress);
                using var plain = new MemoryStream();
                gzip.CopyTo(plain);
                bytes = plain.ToArray();
            }
            var pages = JsonSerializer.Deserialize<List<StoredPage>>(bytes)
                ?? throw new InvalidDataException("The stream holds no document.");
            Pages.Clear();
            foreach (var page in pages)
                Pages.Add(new Page(page.Texts ?? [], page.Width, page.Height));
        }

        /// <summary>Writes the pages as the native document, gzip-compressed unless the options say otherwise.</summary>
        public void SaveDocument(Stream stream, NativeFormatOptions options = null)
        {
            var bytes = JsonSerializer.SerializeToUtf8Bytes(Pages.Select(x => new StoredPage(x.Width, x.Height, x.Texts.ToList())).ToList());
            if (options?.Compressed ?? true)
            {
                using var gzip = new GZipStream(stream, CompressionLevel.Optimal, leaveOpen: true);
                gzip.Write(bytes);
            }
            else
                stream.Write(bytes);
        }

        public void ExportToPdf(string path)
        {
            using var file = File.Create(path);
            ExportToPdf(file);
        }

        /// <summary>Writes a PDF with one page per document page, listing its texts from the top.</summary>
        public void ExportToPdf(Stream stream)
        {
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                null,
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            var kids = new List<string>();
            foreach (var page in Pages)
            {
                float width = page.Width * 0.72f, height = page.Height * 0.72f;
                var content = new StringBuilder(FormattableString.Invariant($"BT /F1 10 Tf 50 {height - 42:0.##} Td 12 TL\n"));
                foreach (var line in Lines(page))
                    content.Append('(').Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") '\n");
                content.Append("ET");
                objects.Add(FormattableString.Invariant($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {width:0.##} {height:0.##}] /Contents {objects.Count + 2} 0 R /Resources << /Font << /F1 3 0 R >> >> >>"));
                kids.Add($"{objects.Count} 0 R");
                objects.Add($"<< /Length {Encoding.Latin1.GetByteCount(content.ToString())} >>\nstream\n{content}\nendstream");
            }
            objects[1] = $"<< /Type /Pages /Kids [{string.Join(" ", kids)}] /Count {kids.Count} >>";

            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(Encoding.Latin1.GetByteCount(pdf.ToString()));
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            var xref = Encoding.Latin1.GetByteCount(pdf.ToString());
            pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets)
                pdf.Append($"{offset:D10} 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            stream.Write(Encoding.Latin1.GetBytes(pdf.ToString()));
        }

        /// <summary>Writes the texts of all pages, one line each, a form feed between pages.</summary>
        public void ExportToText(string path)
        {
            using var file = File.Create(path);
            ExportToText(file);
        }

        public void ExportToText(Stream stream) =>
            stream.Write(Encoding.UTF8.GetBytes(string.Join("\f", Pages.Select(x => string.Join(Environment.NewLine, Lines(x)) + Environment.NewLine))));

        /// <summary>Writes a Word document with one paragraph per line and a page break between pages.</summary>
        public void ExportToDocx(string path)
        {
            using var file = File.Create(path);
            var firstPage = Pages.FirstOrDefault();
            OpenXmlPackages.WriteDocx(file, Pages.Select(x => Lines(x)), firstPage?.Width ?? 850, firstPage?.Height ?? 1100, null);
        }

        private void ExportToXlsx(string path, bool sheetPerPage, bool showGridLines)
        {
            using var file = File.Create(path);
            var sheets = sheetPerPage
                ? Pages.Select((x, i) => ($"Page {i + 1}", Lines(x).ToList())).ToList()
                : [("Sheet1", Pages.SelectMany(Lines).ToList())];
            OpenXmlPackages.WriteXlsx(file, sheets, showGridLines);
        }

        /// <summary>Draws each page's texts on a white page at the given resolution; TIFF takes one frame per page, other formats one image with the pages one below the other.</summary>
        private void ExportToImage(string path, System.Drawing.Imaging.ImageFormat format, int resolution)
        {
            if (!OperatingSystem.IsWindows())
                throw new PlatformNotSupportedException("Image export draws with GDI+, which is only available on Windows.");
            var images = new List<System.Drawing.Bitmap>();
            try
            {
                var pages = format.Equals(System.Drawing.Imaging.ImageFormat.Tiff) || Pages.Count == 0
                    ? Pages.Select(x => new[] { x }).ToList()
                    : [Pages.ToArray()];
                foreach (var group in pages)
                {
                    int width = (int)Math.Ceiling(group.Max(x => x.Width) * resolution / 100f);
                    var bitmap = new System.Drawing.Bitmap(Math.Max(width, 1), Math.Max((int)Math.Ceiling(group.Sum(x => x.Height) * resolution / 100f), 1));
                    bitmap.SetResolution(resolution, resolution);
                    images.Add(bitmap);
                    using var graphics = System.Drawing.Graphics.FromImage(bitmap);
                    using var font = new System.Drawing.Font("Arial", 10f);
                    graphics.Clear(System.Drawing.Color.White);
                    float top = 0;
                    foreach (var page in group)
                    {
                        float y = top + 0.5f * resolution;
                        foreach (var line in Lines(page))
                        {
                            graphics.DrawString(line, font, System.Drawing.Brushes.Black, 0.5f * resolution, y);
                            y += font.GetHeight(graphics);
                        }
                        top += page.Height * resolution / 100f;
                    }
                }
                if (images.Count == 0)
                    throw new InvalidOperationException("The document has no pages to export.");
                if (images.Count == 1)
                {
                    images[0].Save(path, format);
                    return;
                }
                var encoder = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders().First(x => x.FormatID == format.Guid);
                var encoderParameters = new System.Drawing.Imaging.EncoderParameters(1);
                encoderParameters.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.SaveFlag, (long)System.Drawing.Imaging.EncoderValue.MultiFrame);
                images[0].Save(path, encoder, encoderParameters);
                encoderParameters.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.SaveFlag, (long)System.Drawing.Imaging.EncoderValue.FrameDimensionPage);
                foreach (var image in images.Skip(1))
                    images[0].SaveAdd(image, encoderParameters);
                encoderParameters.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.SaveFlag, (long)System.Drawing.Imaging.EncoderValue.Flush);
                images[0].SaveAdd(encoderParameters);
            }
            finally
            {
                foreach (var image in images)
                    image.Dispose();
            }
        }

        /// <summary>A page's texts split at their line breaks.</summary>
        private static IEnumerable<string> Lines(Page page) =>
            page.Texts.SelectMany(x => x.Replace("\r\n", "\n").Split('\n'));
    }

    /// <summary>Writes and reads the few parts of Office Open XML packages (Word and Excel) that the stand-ins need.</summary>
    internal static class OpenXmlPackages
    {
        private const string Word = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

        /// <summary>Writes paragraphs (a page break between groups) on the given paper size; compatibilityMode, when given, is Word's number (12, 14, 15).</summary>
        public static void WriteDocx(Stream stream, IEnumerable<IEnumerable<string>> pages, float width, float height, int? compatibilityMode)
        {
            using var zip = new ZipArchive(stream, ZipArchiveMode.Create, leaveOpen: true);
            Write(zip, "[Content_Types].xml",
                "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
                "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>" +
                "<Override PartName=\"/word/document.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml\"/>" +
                (compatibilityMode == null ? "" : "<Override PartName=\"/word/settings.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.settings+xml\"/>") +
                "</Types>");
            Write(zip, "_rels/.rels",
                "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"word/document.xml\"/></Relationships>");
            var body = new StringBuilder();
            bool first = true;
            foreach (var page in pages)
            {
                if (!first)
                    body.Append("<w:p><w:r><w:br w:type=\"page\"/></w:r></w:p>");
                first = false;
                foreach (var paragraph in page)
                    body.Append("<w:p><w:r><w:t xml:space=\"preserve\">").Append(SecurityElement.Escape(paragraph)).Append("</w:t></w:r></w:p>");
            }
            body.Append(FormattableString.Invariant($"<w:sectPr><w:pgSz w:w=\"{(int)(width * 14.4f)}\" w:h=\"{(int)(height * 14.4f)}\"/></w:sectPr>"));
            Write(zip, "word/document.xml", $"<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><w:document xmlns:w=\"{Word}\"><w:body>{body}</w:body></w:document>");
            if (compatibilityMode == null)
                return;
            Write(zip, "word/_rels/document.xml.rels",
                "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/settings\" Target=\"settings.xml\"/></Relationships>");
            Write(zip, "word/settings.xml",
                $"<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><w:settings xmlns:w=\"{Word}\"><w:compat>" +
                $"<w:compatSetting w:name=\"compatibilityMode\" w:uri=\"http://schemas.microsoft.com/office/word\" w:val=\"{compatibilityMode}\"/></w:compat></w:settings>");
        }

        /// <summary>Reads the paragraphs' texts (tabs and line breaks kept) and the compatibility mode number, if set.</summary>
        public static (List<string> Paragraphs, int? CompatibilityMode) ReadDocx(Stream stream)
        {
            using var zip = new ZipArchive(stream, ZipArchiveMode.Read, leaveOpen: true);
            var document = Read(zip, "word/document.xml") ?? throw new InvalidDataException("The package has no word/document.xml.");
            System.Xml.Linq.XNamespace w = Word;
            var paragraphs = document.Descendants(w + "p").Select(p => string.Concat(p.Descendants().Select(x =>
                x.Name == w + "t" ? x.Value : x.Name == w + "tab" ? "\t" : x.Name == w + "br" && (string)x.Attribute(w + "type") != "page" ? "\n" : ""))).ToList();
            var setting = Read(zip, "word/settings.xml")?.Descendants(w + "compatSetting").FirstOrDefault(x => (string)x.Attribute(w + "name") == "compatibilityMode");
            return (paragraphs, int.TryParse((string)setting?.Attribute(w + "val"), out var mode) ? mode : null);
        }

        /// <summary>Writes one worksheet per entry, one text cell per row in column A.</summary>
        public static void WriteXlsx(Stream stream, List<(string Name, List<string> Rows)> sheets, bool showGridLines)
        {
            using var zip = new ZipArchive(stream, ZipArchiveMode.Create, leaveOpen: true);
            Write(zip, "[Content_Types].xml",
                "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
                "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>" +
                "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>" +
                string.Concat(sheets.Select((_, i) => $"<Override PartName=\"/xl/worksheets/sheet{i + 1}.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/>")) +
                "</Types>");
            Write(zip, "_rels/.rels",
                "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
            Write(zip, "xl/workbook.xml",
                "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><sheets>" +
                string.Concat(sheets.Select((x, i) => $"<sheet name=\"{SecurityElement.Escape(x.Name)}\" sheetId=\"{i + 1}\" r:id=\"rId{i + 1}\"/>")) + "</sheets></workbook>");
            Write(zip, "xl/_rels/workbook.xml.rels",
                "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                string.Concat(sheets.Select((_, i) => $"<Relationship Id=\"rId{i + 1}\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet{i + 1}.xml\"/>")) +
                "</Relationships>");
            for (int i = 0; i < sheets.Count; i++)
            {
                var rows = string.Concat(sheets[i].Rows.Select((x, r) => $"<row r=\"{r + 1}\"><c r=\"A{r + 1}\" t=\"inlineStr\"><is><t xml:space=\"preserve\">{SecurityElement.Escape(x)}</t></is></c></row>"));
                Write(zip, $"xl/worksheets/sheet{i + 1}.xml",
                    "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\">" +
                    $"<sheetViews><sheetView workbookViewId=\"0\"{(showGridLines ? "" : " showGridLines=\"0\"")}/></sheetViews><sheetData>{rows}</sheetData></worksheet>");
            }
        }

        private static void Write(ZipArchive zip, string name, string content)
        {
            using var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false));
            writer.Write(content);
        }

        internal static System.Xml.Linq.XDocument Read(ZipArchive zip, string name)
        {
            var entry = zip.GetEntry(name);
            if (entry == null)
                return null;
            using var stream = entry.Open();
            return System.Xml.Linq.XDocument.Load(stream);
        }
    }
}
