/*
 * Builds the XML node for a conditional text component. BuildXmlNode writes the component code,
 * then one language-tag group named Value made from the Value of each Content entry in Content's
 * order, and finally the optional sequence. BuildLabelString serialises that node.
 */
using System.Linq;
using System.Xml.Linq;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Reporting.Labeling.Builders.Xml;

public class LabelXmlBuilderConditionalText : LabelXmlBuilderBase, ILabelBuilder
{
    private readonly LayoutComponentConditionalTextData _layoutComponentConditionalTextData;

    public LabelXmlBuilderConditionalText(
        LayoutComponentConditionalTextData layoutComponentConditionalTextData,
        LayoutComponent                    component
    )
        : base(layoutComponentConditionalTextData.PrintSettings, component)
    {
        _layoutComponentConditionalTextData = layoutComponentConditionalTextData;
    }

    /// <summary>
    /// soloComponent is not read, and BuildXmlNode is called without a sequence.
    /// </summary>
    public string BuildLabelString(bool soloComponent = true)
    {
        return BuildXmlNode().ToSafeXmlString();
    }

    public override XElement BuildXmlNode(int? sequence = null)
    {
        var structureElement = new XElement(TextNodeName);

        structureElement.Add(
            new XElement(Code) { Value = _layoutComponentConditionalTextData.LayoutComponentCode }
        );

        // Only each entry's Value is kept, so the array's order decides which text goes with which
        // language tag.
        structureElement.Add(
            BuildLanguageTags(
                "Value",
                _layoutComponentConditionalTextData.Content.Select(x => x.Value).ToArray(),
                null
            )
        );

        AddSequenceToNode(structureElement, sequence);

        return structureElement;
    }
}
