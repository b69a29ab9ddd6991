/*
 * Builds a Text XML element holding the component code, the content values as language tags and an
 * optional sequence. BuildLabelString serializes that element and ignores the soloComponent flag.
 */
using System.Linq;
using System.Xml.Linq;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Labeling;

namespace Bestmix.Reporting.Labeling.Builders.Xml
{
    public class LabelXmlBuilderText : LabelXmlBuilderBase, ILabelBuilder
    {
        private readonly LayoutComponentTextData _layoutComponentTextData;

        public LabelXmlBuilderText(LayoutComponentTextData layoutComponentTextData, LayoutComponent component) : base(layoutComponentTextData.PrintSettings, component)
        {
            _layoutComponentTextData = layoutComponentTextData;
        }

        public string BuildLabelString(bool soloComponent = true) => BuildXmlNode().ToSafeXmlString();

        public override XElement BuildXmlNode(int? sequence = null)
        {
            var componentNode = new XElement(TextNodeName);
            componentNode.AddNodeWithValue(Code, _layoutComponentTextData.LayoutComponentCode);
            // Only the Value of each content entry is passed, in the order of the Content
            // collection.
            componentNode.Add(BuildLanguageTags("Value", _layoutComponentTextData.Content.Select(x => x.Value).ToArray()));
            AddSequenceToNode(componentNode, sequence);
            return componentNode;
        }
    }
}
