/*
 * Holds a footnote count with the footnote text as one string.
 */
namespace Bestmix.Domain.Dtos.Labeling
{
    public class FootnoteHtmlInfo
    {
        public int FootnoteCount { get; set; }
        public string FootnoteText { get; set; }
    }
}
