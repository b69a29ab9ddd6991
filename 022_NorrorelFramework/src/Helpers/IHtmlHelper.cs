/*
 * Converts HTML to plain text, and RTF either to HTML or to plain text.
 */
namespace Norrorel.Framework.Helpers;

public interface IHtmlHelper
{
  string GetTextFromHtml(string html);
  string GetHtmlFromRtf(string rtf);
  string GetTextFromRtf(string rtf);
}
