using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Norrorel.Framework.Extensions
{
    /// <summary>
    /// Helpers for building XML and removing characters that XML 1.0 does not allow.
    /// </summary>
    public static class XElementExtensions
    {
        public static void AddNodeWithValue(this XElement node, string name, string value)
        {
            // A null value still writes the element, with empty content.
            node.Add(new XElement(name) { Value = value ?? string.Empty });
        }

        /// <summary>
        /// Null or empty values add no element at all.
        /// </summary>
        public static void AddNodeIfNotEmpty(this XElement node, string name, string value)
        {
            if (value.IsNotNullOrEmpty())
                node.Add(new XElement(name, value));
        }

        // required to prevent strange behaviour when adding the result as a node in another xmlobject
        // for example , document.To XML will not break in this way !
        public static string ToSafeXmlString(this XElement element)
        {
            CleanXElement(element);
            return element.ToString();
        }

        /// <summary>
        /// Mutates the element in place: attributes, leaf text, then all descendants. Text of an
        /// element that has child elements is cleaned text node by text node.
        /// </summary>
        public static void CleanXElement(this XElement element)
        {
            foreach (var attr in element.Attributes().ToList())
            {
                string cleanedValue = RemoveInvalidXmlChars(attr.Value);
                // Writes only on change, so unchanged nodes raise no change events.
                if (cleanedValue != attr.Value)
                {
                    attr.Value = cleanedValue;
                }
            }

            if (!element.HasElements && !string.IsNullOrEmpty(element.Value))
            {
                string cleanedValue = RemoveInvalidXmlChars(element.Value);
                if (cleanedValue != element.Value)
                {
                    element.Value = cleanedValue;
                }
            }
            else
            {
                foreach (var text in element.Nodes().OfType<XText>().ToList())
                {
                    string cleanedText = RemoveInvalidXmlChars(text.Value);
                    if (cleanedText != text.Value)
                    {
                        text.Value = cleanedText;
                    }
                }
            }

            foreach (var child in element.Elements())
            {
                CleanXElement(child);
            }
        }

        private static string RemoveInvalidXmlChars(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;

            // Keeps tab, LF, CR and the allowed BMP ranges. Regex matches UTF-16 code units, so
            // surrogate pairs (emoji) are removed too.
            string pattern = @"[^\x09\x0A\x0D\x20-\uD7FF\uE000-\uFFFD]";


            return Regex.Replace(text, pattern, "");
        }
    }
}
