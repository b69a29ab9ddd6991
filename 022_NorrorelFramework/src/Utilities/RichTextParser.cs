/*
 * Converts between a shorthand, where an unescaped '#'…'#' pair marks highlighted text and '~'
 * marks a word break, and tag markup (<f>, <bw/>, <b>, <i>, <u>, <color>, <bg>), then splits tag
 * markup into plain-text segments, each with the list of style names that apply to it.
 * ToCustomRichTextFormat and ToFormatIdentifier convert in either direction, ToStyleTagFormat
 * turns <f> into a concrete style tag, and SegmentFormattedString parses the result as XML. The
 * regexes are built once in the static constructor and shared by every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.Utilities {
    /// <summary>
    /// One text segment plus its style names; the list starts empty, so callers can add to it
    /// without a null check.
    /// </summary>
    public class RichTextInfo {
        public RichTextInfo() {
            TextStyleNames = new List<string>();
        }

        public RichTextInfo(string value) : this() {
            Value = value;
        }

        /// <summary>
        /// AddRange copies the names, so later changes to the caller's sequence do not reach this
        /// segment.
        /// </summary>
        public RichTextInfo(string value, IEnumerable<string> styleNames) : this(value) {
            TextStyleNames.AddRange(styleNames);
        }

        public string Value { get; set; }
        public List<string> TextStyleNames { get; set; }

        /// <summary>
        /// For value "Hi" with styles A and B this gives "Text: Hi | Styles: A-B".
        /// </summary>
        public override string ToString() => $"Text: {Value} | Styles: {string.Join("-", TextStyleNames)}";
    }

    public static class RichTextParser {
        static RichTextParser() {
            // Matches the shortest span between two '#' not preceded by a backslash; in "a #b#
            // \#c" only "#b#" matches.
            FormatIdentifierRegex = new Regex(@"(?<!\\)\#(.*?)(?<!\\)\#", RegexOptions.Compiled);
            // Matches a '~' not preceded by a backslash.
            WordBreakIdentifierRegex = new Regex(@"(?<!\\)\~", RegexOptions.Compiled);

            // <==> is displayed in grid -> Extra zeichen entfernt
            LessThanRegex = new Regex(@"<(?!b>|f>|u>|i>|bw/>|/b>|/f>|/u>|/i>|color|/color|bg|/bg)", RegexOptions.Compiled);
            // A '>' is kept when it closes one of the known tags or follows a double quote, as at
            // the end of <bg name="Red" rounded="true">; any other, as in "2 > 1", is turned into
            // "&gt;" by SegmentFormattedString.
            GreaterThanRegex = new Regex(@"(?<!<b|<f|<u|<i|<bw/|</b|</f|</u|</i|</color|""|</bg|"")>", RegexOptions.Compiled);
        }

        private static Regex FormatIdentifierRegex { get; }
        private static Regex WordBreakIdentifierRegex { get; }
        /// <summary>
        /// A '&lt;' is kept only when a known tag name follows it; in "1 &lt; 2" it is followed by
        /// a space, so SegmentFormattedString turns it into "&amp;lt;".
        /// </summary>
        private static Regex LessThanRegex { get; }
        private static Regex GreaterThanRegex { get; }

        /// <summary>
        /// Null or empty input is returned as is. For example "Add #salt# ~now" becomes "Add
        /// &lt;f&gt;salt&lt;/f&gt; &lt;bw/&gt;now"; escaped "\#" and "\~" keep their backslash
        /// until SplitXmlStringRecursive removes it.
        /// </summary>
        public static string ToCustomRichTextFormat(string richText, string wordBreakIdentifier = "~") {
            if (string.IsNullOrEmpty(richText)) {
                return richText;
            }

            // "#" => <f></f>
            var newRichText = FormatIdentifierRegex.Replace(richText, m => {
                // Trim('#') strips every leading and trailing '#', so an empty pair "##" gives
                // "<f></f>".
                var val = m.Value.Trim('#');
                val = $"<f>{val}</f>";
                return val;
            });

            // "~" => <bw/>
            newRichText = (wordBreakIdentifier == "~"
                    ? WordBreakIdentifierRegex
                    : new Regex(@"(?<!\\)\" + wordBreakIdentifier))
                .Replace(newRichText, m => {
                    // A custom identifier is placed after a backslash in the pattern, with the
                    // same lookbehind, so with "|" the text "a|b" becomes "a<bw/>b" while "a\|b"
                    // stays.
                    return m.Value.Replace(wordBreakIdentifier, "<bw/>");
                });


            return newRichText;
        }

        /// <summary>
        /// Every &lt;f&gt; and &lt;/f&gt; becomes '#' and &lt;bw/&gt; becomes '~', whatever
        /// identifier was used on the way in; '#' or '~' already in the text get no escape.
        /// </summary>
        public static string ToFormatIdentifier(string richText) {
            if (string.IsNullOrEmpty(richText)) {
                return richText;
            }

            return richText.Replace("<f>", "#").Replace("</f>", "#").Replace("<bw/>", "~");
        }

        /// <summary>
        /// Removes only &lt;f&gt;, &lt;/f&gt; and &lt;bw/&gt;; style tags such as &lt;b&gt; or
        /// &lt;color&gt; stay.
        /// </summary>
        public static string WithoutCustomFormatTags(this string richText) {
            if (string.IsNullOrEmpty(richText)) {
                return richText;
            }

            return richText.Replace("<f>", "").Replace("</f>", "").Replace("<bw/>", "");
        }

        /// <summary>
        /// For example "a&lt;f&gt;b&lt;/f&gt;&lt;bw/&gt;c" becomes "&lt;f&gt;abc&lt;/f&gt;";
        /// word-break tags are dropped along with the old &lt;f&gt; tags.
        /// </summary>
        public static string WithFullHighlight(string richText) {
            if (string.IsNullOrEmpty(richText)) {
                return richText;
            }

            // Remove existing <f></f> tags to avoid duplications
            var richTextWithoutListIndicator = WithoutCustomFormatTags(richText);

            // Wrap entire text in a single <f></f> tag
            return $"<f>{richTextWithoutListIndicator}</f>";
        }

        /// <summary>
        /// Chooses by textStyle.Name; "None" leaves &lt;f&gt; tags in place, "ColorGray" writes the
        /// colour name "Grey", and any name not listed throws NotImplementedException.
        /// </summary>
        public static string ToStyleTagFormat(string richText, NorrorelTextStyle textStyle) {
            switch (textStyle.Name) {
                case "None":
                    return richText;
                case "Bold":
                    return richText.Replace("<f>", "<b>").Replace("</f>", "</b>");
                case "Italic":
                    return richText.Replace("<f>", "<i>").Replace("</f>", "</i>");
                case "Underline":
                    return richText.Replace("<f>", "<u>").Replace("</f>", "</u>");
                case "ColorGray":
                    return richText.Replace("<f>", "<color name=\"Grey\">")
                        .Replace("</f>",
                            "</color>");
                case "RoundedBackgroundRed":
                    return richText.Replace("<f>", "<bg name=\"Red\" rounded=\"true\">").Replace("</f>",
                        "</bg>");
                case "RoundedBackgroundYellow":
                    return richText.Replace("<f>", "<bg name=\"Yellow\" rounded=\"true\">").Replace("</f>",
                        "</bg>");
                default: throw new NotImplementedException($"{textStyle} is not yet implemented!");
            }
        }

        /// <summary>
        /// Swaps b, i and u tags for bracket placeholders, e.g. "&lt;b&gt;x&lt;/b&gt;" becomes
        /// "[#B#]x[/#B#]", and ReApplyAllergenStyling swaps them back. The placeholders contain
        /// unescaped '#', so ToCustomRichTextFormat would read "#B#" as a marker and turn "[#B#]"
        /// into "[&lt;f&gt;B&lt;/f&gt;]".
        /// </summary>
        public static string ReplaceAllergenStyling(string richText) {
            if (string.IsNullOrEmpty(richText)) {
                return richText;
            }

            richText = ReplaceBoldTags(richText);
            richText = ReplaceItalicTags(richText);
            richText = ReplaceUnderlineTags(richText);

            return richText;
        }

        private static string ReplaceBoldTags(string richText) {
            return richText.Replace("<b>", "[#B#]").Replace("</b>", "[/#B#]");
        }

        private static string ReplaceItalicTags(string richText) {
            return richText.Replace("<i>", "[#I#]").Replace("</i>", "[/#I#]");
        }

        private static string ReplaceUnderlineTags(string richText) {
            return richText.Replace("<u>", "[#U#]").Replace("</u>", "[/#U#]");
        }

        /// <summary>
        /// Restores only the exact placeholders written by ReplaceAllergenStyling; other bracketed
        /// text is left as is.
        /// </summary>
        public static string ReApplyAllergenStyling(this string richText) {
            if (string.IsNullOrEmpty(richText)) {
                return richText;
            }

            richText = ReApplyBoldTags(richText);
            richText = ReApplyItalicTags(richText);
            richText = ReApplyUnderlineTags(richText);

            return richText;
        }

        private static string ReApplyBoldTags(string richText) {
            return richText.Replace("[#B#]", "<b>").Replace("[/#B#]", "</b>");
        }

        public static string ReApplyItalicTags(string richText) {
            return richText.Replace("[#I#]", "<i>").Replace("[/#I#]", "</i>");
        }

        public static string ReApplyUnderlineTags(string richText) {
            return richText.Replace("[#U#]", "<u>").Replace("[/#U#]", "</u>");
        }

        /// <summary>
        /// Null or empty input gives an empty list. For example
        /// "&lt;b&gt;a&lt;i&gt;b&lt;/i&gt;&lt;/b&gt;c" yields "a" with the Bold name, "b" with Bold
        /// and Italic, and "c" with no styles.
        /// </summary>
        public static List<RichTextInfo> SegmentFormattedString(string richText) {
            var splitElements = new List<RichTextInfo>();
            if (string.IsNullOrEmpty(richText)) {
                return splitElements;
            }

            // Ampersands must be escaped first, otherwise the "&lt;" and "&gt;" added next would
            // themselves be escaped again.
            var modifiedString = richText.Replace("&", "&amp;");
            // Only a '<' or '>' that does not form a known tag is turned into an entity, so text
            // like "x < y" survives XML parsing.
            modifiedString = LessThanRegex.Replace(modifiedString, m => m.Value.Replace("<", "&lt;"));
            modifiedString = GreaterThanRegex.Replace(modifiedString, m => m.Value.Replace(">", "&gt;"));

            // we do this to have ONE root element (e.g. using multiple root elements we cannot get a relation between elements and their childs by using .Parent)
            var newRichText = $"<root>{modifiedString}</root>";

            try {
                // we use PreserveWhitespace because we need spaces to find the last character in our segment
                var xmlForText = XElement.Parse(newRichText, LoadOptions.PreserveWhitespace);

                // foreach node 
                SplitXmlStringRecursive(xmlForText.Nodes(), splitElements, new List<string>());
            } catch (Exception) {
                // Any parse or style-lookup failure, such as unbalanced tags or a bad rounded
                // value, yields one unstyled segment with the original text, so escapes and tags
                // remain raw.
                return new List<RichTextInfo> { new RichTextInfo(richText) };
            }

            return splitElements;
        }

        /// <summary>
        /// Walks the tree depth first and appends segments in document order; textStyles holds the
        /// styles of all enclosing elements.
        /// </summary>
        private static void SplitXmlStringRecursive(IEnumerable<XNode> childNodes, List<RichTextInfo> splitElements,
            List<string> textStyles) {
            foreach (var node in childNodes) {
                if (node.NodeType == XmlNodeType.Element) {
                    var element = (XElement)node;

                    // Hard word breaks become soft hyphens
                    if (element.Name.LocalName == "bw") {
                        // The soft hyphen segment carries no styles, even inside a styled element.
                        var seg = new RichTextInfo("\u00AD");
                        splitElements.Add(seg);
                        continue;
                    }
                    
                    // An element without child nodes, such as an empty "<f></f>", produces no
                    // segment.
                    var nodesOfElement = element.Nodes().ToList();

                    // If we have child Nodes, there is a style tag -> continue manipulation
                    if (nodesOfElement.Any()) {
                        var textStyleFromTag = GetTextStyleNameFromTag(element);

                        // A fresh list for each element keeps a child's style from reaching its
                        // siblings, so in "<b>a</b>c" the "c" segment stays unstyled.
                        var allTextStyles = new List<string>();
                        if (textStyles.Any()) {
                            allTextStyles.AddRange(textStyles);
                        }

                        // Tags without a style, such as <f> or <root>, only pass inherited styles
                        // on, and a style already inherited is not added twice, so
                        // "<b><b>x</b></b>" carries the Bold name once.
                        if (textStyleFromTag != NorrorelTextStyle.None.Name && !allTextStyles.Contains(textStyleFromTag)) {
                            allTextStyles.Add(textStyleFromTag);
                        }

                        SplitXmlStringRecursive(nodesOfElement, splitElements, allTextStyles);
                    }
                } else {
                    // If it is no element it must be a string, so push the modified TEXT to the new Segment list
                    var textSegment = node.ToString().Replace("\\#", "#")
                        .Replace("\\~", "~")
                        .Replace("&lt;", "<")
                        .Replace("&gt;", ">")
                        .Replace("&amp;", "&");
                    // node.ToString() returns the text XML-escaped, so the entities are turned
                    // back; "&amp;" goes last so a literal "&lt;" in the input, written out as
                    // "&amp;lt;", ends as "&lt;" rather than "<". Escaped "\#" and "\~" become
                    // plain '#' and '~' here.
                    splitElements.Add(new RichTextInfo(textSegment, textStyles));
                }
            }
        }

        /// <summary>
        /// Maps a tag's local name to a style name; any other tag, including "f" and "root", gives
        /// the None name. A missing name attribute passes null to the colour lookups.
        /// </summary>
        private static string GetTextStyleNameFromTag(XElement tag) {
            switch (tag.Name.LocalName) {
                case "b":
                    return NorrorelTextStyle.Bold.Name;
                case "i":
                    return NorrorelTextStyle.Italic.Name;
                case "u":
                    return NorrorelTextStyle.Underline.Name;
                case "color": {
                    var colornameAttribute = tag.Attribute(XName.Get("name"));
                    var colorname = colornameAttribute == null
                        ? null
                        : colornameAttribute.Value;
                    return NorrorelTextStyle.GetByColorName(colorname)?.Name;
                }
                case "bg": {
                    var colornameAttribute = tag.Attribute(XName.Get("name"));
                    var colorname = colornameAttribute == null
                        ? null
                        : colornameAttribute.Value;
                    // A missing rounded attribute counts as false; a value bool.Parse rejects
                    // throws FormatException, which SegmentFormattedString turns into its
                    // fallback.
                    var isRounded = bool.Parse(tag.Attribute(XName.Get("rounded"))?.Value ?? "false");
                    return NorrorelTextStyle.GetByBackgroundName(colorname, isRounded)?.Name;
                }
                default:
                    return NorrorelTextStyle.None.Name;
            }
        }
    }
}
