/*
 * Turns compendium layout data into an XML element. BuildXmlNode creates one compendium node and
 * appends a statement node for each entry of CompendiumStatements, in list order. BuildLabelString
 * serialises that element with ToSafeXmlString. Each statement carries its code, its type under
 * CompendiumType, and two language-tag groups built by the base class: one from the library
 * description and one from the compendium texts.
 */
using System.Xml.Linq;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Reporting.Labeling.Builders.Xml;

public class LabelXmlBuilderCompendium : LabelXmlBuilderBase, ILabelBuilder
{
    private readonly LayoutComponentCompendiumData _layoutComponentCompendiumData;

    public LabelXmlBuilderCompendium(
        LayoutComponentCompendiumData layoutComponentCompendiumData,
        LayoutComponent              component
    )
        : base(layoutComponentCompendiumData.PrintSettings, component)
    {
        _layoutComponentCompendiumData = layoutComponentCompendiumData;
    }

    /// <summary>
    /// soloComponent is not read, so the result is the same whatever it is set to.
    /// </summary>
    public string BuildLabelString(bool soloComponent = true)
    {
        return BuildXmlNode().ToSafeXmlString();
    }

    /// <summary>
    /// The sequence argument is not used, so no sequence is added to this node. An empty statement
    /// list yields an empty compendium element.
    /// </summary>
    public override XElement BuildXmlNode(int? sequence = null)
    {
        var structureElement = new XElement(CompendiumNodeName);

        foreach (var compendiumStatement in _layoutComponentCompendiumData.CompendiumStatements)
        {
            var compendiumStatementElement =
                BuildCompendiumStatementNode(compendiumStatement);

            structureElement.Add(compendiumStatementElement);
        }

        return structureElement;
    }

    public XElement BuildCompendiumStatementNode(
        LayoutComponentCompendiumData.CompendiumStatement compendiumStatement
    )
    {
        var statementElement = new XElement(CompendiumStatementNodeName);

        statementElement.AddNodeWithValue(Code, compendiumStatement.Code);
        statementElement.AddNodeWithValue("CompendiumType", compendiumStatement.Type);

        statementElement.Add(
            BuildLanguageTags(
                "Description",
                compendiumStatement.LibraryDescription,
                null
            )
        );

        statementElement.Add(
            BuildLanguageTags(
                Content,
                compendiumStatement.CompendiumTexts,
                null
            )
        );

        return statementElement;
    }
}
