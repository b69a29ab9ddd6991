/*
 * Parses an XML string and reports whether the joined inner text of the root's direct child
 * elements is empty once whitespace is removed. Text sitting directly under the root is ignored,
 * and invalid XML throws from LoadXml.
 */
using System.Xml;
using Newtonsoft.Json;
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.Helpers
{
    public class XmlHelper
    {
        public static bool IsEmptyText(string xml)
        {
            var text = string.Empty;

            var doc = new XmlDocument();
            doc.LoadXml(xml);

            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    text += node.InnerText;
                }
            }

            return StringExtensions.IsNullOrEmpty(text.RemoveWhiteSpace());
        }
    }
}
