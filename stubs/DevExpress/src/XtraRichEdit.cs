// Stand-in for DevExpress.XtraRichEdit (RichEditDocumentServer and the document API the project calls): keeps the loaded text as paragraphs and writes it as plain RTF; no layout or formatting engine.
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using DevExpress.XtraRichEdit.API.Native;

namespace DevExpress.XtraRichEdit
{
    public enum DocumentFormat
    {
        Undefined,
        PlainText,
        Rtf,
        Html,
        OpenXml,
        Docx = OpenXml
    }

    public class RichEditDocumentServer : IDisposable
    {
        public Document Document { get; private set; } = new([]);

        /// <summary>Reads the document text; HTML loses its tags, a paragraph starts at each block element or line break.</summary>
        public void LoadDocument(Stream stream, DocumentFormat format)
        {
            using var reader = new StreamReader(stream, Encoding.UTF8, true, 1024, leaveOpen: true);
            var text = reader.ReadToEnd();
            if (format == DocumentFormat.Html)
            {
                text = Regex.Replace(text, @"<(br|/p|/div|/tr|/h\d|/li)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
                text = Regex.Replace(text, @"<(td|th)\b[^>]*>", "\t", RegexOptions.IgnoreCase);
                text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", string.Empty));
            }
            Document = new Document(text.Replace("\r\n", "\n").Split('\n').Select(x => new Paragraph(x)).ToList());
        }

        /// <summary>The paragraphs as RTF, each character outside ASCII written as a Unicode escape.</summary>
        public string RtfText
        {
            get
            {
                var rtf = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Arial;}}");
                foreach (var paragraph in Document.Paragraphs)
                {
                    rtf.Append(@"\pard");
                    if (paragraph.LineSpacingType == ParagraphLineSpacing.Exactly)
                        rtf.Append(@"\sl-").Append((int)(paragraph.LineSpacing * 20)).Append(@"\slmult0");
                    rtf.Append(' ');
                    foreach (char c in paragraph.Text)
                        rtf.Append(c switch
                        {
                            '\\' or '{' or '}' => "\\" + c,
                            '\t' => @"\tab ",
                            > (char)127 => $@"\u{(short)c}?",
                            _ => c.ToString()
                        });
                    rtf.Append(@"\par");
                }
                return rtf.Append('}').ToString();
            }
        }

        public void Dispose()
        {
        }
    }
}

namespace DevExpress.XtraRichEdit.API.Native
{
    public enum ParagraphLineSpacing
    {
        Single,
        Sesquialteral,
        Double,
        Multiple,
        Exactly,
        AtLeast
    }

    public enum WidthType
    {
        None,
        Auto,
        Fixed,
        FiftiethsOfPercent
    }

    public enum TableLayoutType
    {
        Autofit,
        Fixed
    }

    public class DocumentRange
    {
        public DocumentRange(int length)
        {
            Length = length;
        }

        public int Length { get; }
    }

    public class Paragraph
    {
        public Paragraph(string text)
        {
            Text = text;
        }

        public string Text { get; }

        /// <summary>The paragraph's characters and its end mark.</summary>
        public DocumentRange Range => new(Text.Length + 1);

        public ParagraphLineSpacing LineSpacingType { get; set; }
        public float LineSpacing { get; set; }
    }

    public class TableCell
    {
        public WidthType PreferredWidthType { get; set; }
    }

    public class Table
    {
        public List<List<TableCell>> Rows { get; } = [];
        public float TableCellSpacing { get; set; }
        public float BottomPadding { get; set; }
        public float TopPadding { get; set; }
        public float LeftPadding { get; set; }
        public float RightPadding { get; set; }
        public WidthType PreferredWidthType { get; set; }
        public TableLayoutType TableLayout { get; set; }

        public void ForEachCell(Action<TableCell, int, int> action)
        {
            for (int row = 0; row < Rows.Count; row++)
                for (int column = 0; column < Rows[row].Count; column++)
                    action(Rows[row][column], row, column);
        }
    }

    public class Document
    {
        public Document(List<Paragraph> paragraphs)
        {
            Paragraphs = paragraphs;
        }

        public IReadOnlyList<Paragraph> Paragraphs { get; }
        public List<Table> Tables { get; } = [];
    }
}
