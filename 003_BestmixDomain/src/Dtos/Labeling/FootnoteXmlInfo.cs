/*
 * Holds a footnote count with the footnote texts as an array.
 */
namespace Bestmix.Domain.Dtos.Labeling
{
    public class FootnoteXmlInfo
    {
        public int FootnoteCount { get; set; }
        public string[] FootnoteTexts { get; set; }
    }
}
