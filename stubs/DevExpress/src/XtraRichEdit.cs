// Stand-in for DevExpress.XtraRichEdit (RichEditDocumentServer and the document API the project calls): keeps the loaded text (of HTML, RTF, plain text or a Word document) as paragraphs and writes it as plain RTF, text or a Word document; no layout or formatting engine.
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

        /// <summary>Reads a file, its format told by its extension (.docx, .htm/.html, .txt).</summary>
        public void LoadDocument(string fileName)
        {
            // Unlike DevExpress, whose file overload also picks RTF and other formats from the
            // extension, this stub throws NotSupportedException for every extension but .docx,
            // .htm, .html and .txt, so an .rtf file must go through the stream overload.
            var format = Path.GetExtension(fileName).ToLowerInvariant() switch
            {
                ".docx" => DocumentFormat.OpenXml,
                ".htm" or ".html" => DocumentFormat.Html,
                ".txt" => DocumentFormat.PlainText,
                var extension => throw new NotSupportedException($"The document stand-in cannot read '{extension}' files.")
            };
            using var stream = File.OpenRead(fileName);
            LoadDocument(stream, format);
        }

        /// <summary>Reads the document text; HTML loses its tags, a paragraph starts at each block element or line break; RTF keeps its text (see <see cref="ReadRtfText"/>); a Word document gives its paragraphs and compatibility mode.</summary>
        public void LoadDocument(Stream stream, DocumentFormat format)
        {
            if (format == DocumentFormat.OpenXml)
            {
                var (paragraphs, mode) = DevExpress.XtraPrinting.OpenXmlPackages.ReadDocx(stream);
                Document = new Document(paragraphs.Select(x => new Paragraph(x)).ToList());
                Document.CompatibilitySettings.CompatibilityMode = mode switch
                {
                    15 => CompatibilityMode.Word2013,
                    14 => CompatibilityMode.Word2010,
                    _ => CompatibilityMode.Word2007
                };
                return;
            }
            using var reader = new StreamReader(stream, Encoding.UTF8, true, 1024, leaveOpen: true);
            var text = reader.ReadToEnd();
            if (format == DocumentFormat.Html)
            {
                text = Regex.Replace(text, @"<(br|/p|/div|/tr|/h\d|/li)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
                text = Regex.Replace(text, @"<(td|th)\b[^>]*>", "\t", RegexOptions.IgnoreCase);
                text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", string.Empty));
            }
            else if (format == DocumentFormat.Rtf)
                text = ReadRtfText(text);
            Document = new Document(text.Replace("\r\n", "\n").Split('\n').Select(x => new Paragraph(x)).ToList());
        }

        /// <summary>Writes the paragraphs as a Word document (with its compatibility mode), RTF or plain text.</summary>
        public void SaveDocument(string fileName, DocumentFormat format)
        {
            switch (format)
            {
                case DocumentFormat.OpenXml:
                    using (var stream = File.Create(fileName))
                        DevExpress.XtraPrinting.OpenXmlPackages.WriteDocx(stream, [Document.Paragraphs.Select(x => x.Text)], 850, 1100,
                            Document.CompatibilitySettings.CompatibilityMode switch
                            {
                                CompatibilityMode.Word2013 => 15,
                                CompatibilityMode.Word2010 => 14,
                                _ => 12
                            });
                    break;
                case DocumentFormat.Rtf:
                    File.WriteAllText(fileName, RtfText);
                    break;
                case DocumentFormat.PlainText:
                    File.WriteAllLines(fileName, Document.Paragraphs.Select(x => x.Text));
                    break;
                // DevExpress also writes HTML and further formats; this stub throws for every
                // format but OpenXml, Rtf and PlainText.
                default:
                    throw new NotSupportedException($"The document stand-in cannot write {format}.");
            }
        }

        /// <summary>
        /// The text of an RTF document: the groups of tables, pictures and other destinations are skipped, \par and \line
        /// end a line, \tab is a tab, \uN (with its one fallback character) and \'hh give their character, other control words are dropped.
        /// </summary>
        private static string ReadRtfText(string rtf)
        {
            var text = new StringBuilder();
            var outer = new Stack<bool>();
            var skip = false;
            for (int i = 0; i < rtf.Length; i++)
            {
                char c = rtf[i];
                if (c == '{')
                    outer.Push(skip);
                else if (c == '}')
                    skip = outer.Count > 0 && outer.Pop();
                else if (c == '\\' && i + 1 < rtf.Length)
                {
                    char next = rtf[++i];
                    if (next is '\\' or '{' or '}')
                    {
                        if (!skip)
                            text.Append(next);
                    }
                    else if (next == '\'' && i + 2 < rtf.Length)
                    {
                        if (!skip)
                            text.Append((char)Convert.ToInt32(rtf.Substring(i + 1, 2), 16));
                        i += 2;
                    }
                    else if (next == '*')
                        skip = true;
                    else if (char.IsLetter(next))
                    {
                        int start = i;
                        while (i < rtf.Length && char.IsLetter(rtf[i]))
                            i++;
                        var word = rtf[start..i];
                        int numberStart = i;
                        if (i < rtf.Length && rtf[i] == '-')
                            i++;
                        while (i < rtf.Length && char.IsDigit(rtf[i]))
                            i++;
                        var number = i > numberStart ? int.Parse(rtf[numberStart..i]) : (int?)null;
                        if (i >= rtf.Length || rtf[i] != ' ')
                            i--;
                        if (word is "fonttbl" or "colortbl" or "stylesheet" or "info" or "pict")
                            skip = true;
                        else if (skip)
                            continue;
                        else if (word is "par" or "line")
                            text.Append('\n');
                        else if (word == "tab")
                            text.Append('\t');
                        else if (word == "u" && number != null)
                        {
                            text.Append((char)(number < 0 ? number + 65536 : number));
                            // The fallback character written for readers without Unicode.
                            i += rtf.Length > i + 2 && rtf[i + 1] == '\\' && rtf[i + 2] == '\'' ? 4 : 1;
                        }
                    }
                }
                else if (!skip && c != '\r' && c != '\n')
                    text.Append(c);
            }
            return text.ToString();
        }

        /// <summary>The paragraphs as RTF, each character outside ASCII written as a Unicode escape.</summary>
        public string RtfText
        {
            // Unlike the DevExpress property, which returns the document with its full formatting,
            // this stub builds only a one-font table, the paragraph text and exact line spacing,
            // so other formatting and all tables are lost.
            get
            {
                var rtf = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0 " + Document.DefaultCharacterProperties.FontName + ";}}");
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

        /// <summary>
        /// The DevExpress server releases its document model here; this stub holds nothing to
        /// release, so the body is empty.
        /// </summary>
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

    /// <summary>The Word version whose layout rules a document keeps.</summary>
    public enum CompatibilityMode
    {
        Word2007,
        Word2010,
        Word2013
    }

    public class DocumentCompatibilitySettings
    {
        public CompatibilityMode CompatibilityMode { get; set; } = CompatibilityMode.Word2013;
    }

    public class CharacterProperties
    {
        public string FontName { get; set; } = "Arial";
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
        /// <summary>
        /// DevExpress fills this with the loaded document's tables; this stub never adds any on
        /// load, so the list stays empty unless the caller fills it.
        /// </summary>
        public List<Table> Tables { get; } = [];
        public DocumentCompatibilitySettings CompatibilitySettings { get; } = new();
        public CharacterProperties DefaultCharacterProperties { get; } = new();
    }
}
