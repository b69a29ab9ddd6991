/*
 * Static entry point for HTML and RTF text conversion that delegates to an IHtmlHelper kept in
 * shared static state and set by Initialize. Without it, HTML text extraction falls back to
 * HtmlAgilityPack and the RTF methods return their input unchanged. Null, empty or whitespace-only
 * input is returned as given.
 */
using System.Net;
using Norrorel.Framework.Extensions;
using HtmlAgilityPack;

namespace Norrorel.Framework.Helpers
{
    public static class HtmlHelper
    {
        private static IHtmlHelper _innerHelper;

        /// <summary>
        /// Sets the helper used for HTML and RTF conversion; call it when the app starts
        /// </summary>
        public static void Initialize(IHtmlHelper innerhelper)
        {
            _innerHelper = innerhelper;
        }

        public static string GetTextFromHtml(this string html)
        {
            if (string.IsNullOrWhiteSpace(html))
            {
                return html;
            }

            if (_innerHelper != null)
            {
                // Windows line breaks are turned into <br/> before delegating, so line breaks in
                // the input are passed on as HTML breaks.
                return _innerHelper.GetTextFromHtml(html.Replace("\r\n", "<br/>"));
            }

            // With no inner helper, tags are stripped and entities are decoded, so &amp;lt;
            // becomes <.
            return StripHtmlUsingHtmlAgilityPack(html);
        }

        private static string StripHtmlUsingHtmlAgilityPack(string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                return html;
            }
            
            var doc = new HtmlDocument();
            doc.LoadHtml(html);

            return WebUtility.HtmlDecode(doc.DocumentNode.InnerText);
        }

        public static string GetHtmlFromRtf(string rtf)
        {
            if (string.IsNullOrWhiteSpace(rtf))
            {
                return rtf;
            }

            // The original RTF is also returned when the inner helper yields null.
            return _innerHelper?.GetHtmlFromRtf(rtf) ?? rtf;
        }

        public static string GetTextFromRtf(string rtf)
        {
            if (string.IsNullOrWhiteSpace(rtf))
            {
                return rtf;
            }

            return _innerHelper?.GetTextFromRtf(rtf) ?? rtf;
        }

        public static bool IsEmptyText(string html)
        {
            if (html == null)
            {
                return true;
            }

            // Content with no text still counts as non-empty when it contains the literal "<img
            // src=", so "<p><img src=\"a.png\"></p>" is not empty.
            return GetTextFromHtml(html).RemoveWhiteSpace().IsNullOrEmpty() && !html.Contains("<img src=");
        }
    }
}
