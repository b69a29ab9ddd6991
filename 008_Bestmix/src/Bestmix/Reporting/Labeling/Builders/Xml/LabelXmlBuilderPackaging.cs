/*
 * Builds the packaging section of a label as XML. It first writes a PackagingSet element holding
 * translated descriptions, the formatted product weight and the unit texts, then a Packaging
 * element that lists the materials. Materials are listed only in the continuous format or when at
 * least one column is shown. In the continuous format each material carries every field; in other
 * formats it carries only the columns whose Show flag is set.
 */
using System.Xml.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.Helpers;

namespace Bestmix.Reporting.Labeling.Builders.Xml;

public class LabelXmlBuilderPackaging : LabelXmlBuilderBase, ILabelBuilder
{
    private readonly LayoutComponentPackagingData _layoutComponentPackagingData;

    public LabelXmlBuilderPackaging(LayoutComponentPackagingData layoutComponentPackagingData, LayoutComponent packagingComponent)
        : base(layoutComponentPackagingData.PrintSettings, packagingComponent)
    {
        _layoutComponentPackagingData = layoutComponentPackagingData;
    }

    /// <summary>
    /// soloComponent is not read; the element is serialised with plain XElement.ToString.
    /// </summary>
    public string BuildLabelString(bool soloComponent = true)
    {
        return BuildXmlNode().ToString();
    }

    public override XElement BuildXmlNode(int? sequence = null)
    {
        var packagingMaterials = _layoutComponentPackagingData.PackagingMaterials.ToList();
        var root = new XElement(PackagingInformation);

        var layoutSettings = Component.LayoutSettingsPackaging;

        var packagingNode = new XElement(BestmixDomainType.PackagingSet.Name);
        packagingNode.Add(BuildLanguageTags("Description", _layoutComponentPackagingData.PackagingSetDescriptions!));
        packagingNode.AddNodeWithValue(ProductWeight, ConvertDoubleToStringWeight(_layoutComponentPackagingData.ProductWeight));
        packagingNode.Add(BuildLanguageTags("Unit", _layoutComponentPackagingData.UnitDescriptions!));
        root.Add(packagingNode);

        var packaging = new XElement(Packaging);

        // A non-continuous layout with all columns hidden still emits a Packaging element, but an
        // empty one, without materials or sequence.
        if (layoutSettings.Format == LayoutComponentFormat.Continuous.Name || layoutSettings.IsAnyColumnShown)
        {
            // Order numbers start at 1 and follow the enumeration order of the materials.
            var i = 1;
            foreach (var packagingMaterial in packagingMaterials)
            {
                packaging.Add(BuildPackagingMaterialNode(packagingMaterial, i));
                i++;
            }

            // sequence is passed to AddSequenceToNode only in this branch, after all materials
            // have been added.
            AddSequenceToNode(packaging, sequence);
        }

        root.Add(packaging);
        return root;
    }

    private XElement BuildPackagingMaterialNode(LayoutComponentPackagingData.PackagingMaterial packagingMaterial, int order)
    {
        var layoutSettings = Component.LayoutSettingsPackaging;

        var node = new XElement("PackagingMaterial");
        node.Add(new XElement(OrderNodeName) { Value = order.ToString() });

        node.Add(new XElement(Code) { Value = packagingMaterial.Code });

        // The continuous format ignores the per-column Show flags and writes description, quantity
        // and measure texts for every material.
        if (layoutSettings.Format == LayoutComponentFormat.Continuous.Name)
        {
            node.Add(BuildLanguageTags("Description", packagingMaterial.Descriptions!));
            node.Add(new XElement("Quantity") { Value = ConvertDoubleToStringQuantity(packagingMaterial.Quantity) });
            node.Add(BuildLanguageTags("Measure", packagingMaterial.MeasureDescriptions!));
            node.Add(BuildLanguageTags("Description", packagingMaterial.MeasureDescriptions!));
        }
        else
        {
            if (layoutSettings.DescriptionColumnOrder.Show) node.Add(BuildLanguageTags("Description", packagingMaterial.Descriptions!));
            if (layoutSettings.QuantityColumnOrder.Show) node.Add(new XElement("Quantity") { Value = ConvertDoubleToStringQuantity(packagingMaterial.Quantity) });
            if (layoutSettings.MeasureColumnOrder.Show) node.Add(BuildLanguageTags("Measure", packagingMaterial.MeasureDescriptions!));
        }

        return node;
    }

    internal static string ConvertDoubleToStringWeight(double? value)
    {
        // A null weight yields an empty string without creating a formatter.
        if (!value.HasValue) return string.Empty;

        var formatter = new LabelNumberFormatter(".", "");
        // Weight passes 4 and 4 to the formatter, where quantity passes 2 and 2. Both use "." and
        // "" as constructor arguments.
        return formatter.ConvertDoubleToString(value, 4, 4);
    }

    internal static string ConvertDoubleToStringQuantity(double? value)
    {
        // A null quantity likewise yields an empty string, so the Quantity element gets an empty
        // value.
        if (!value.HasValue) return string.Empty;

        var formatter = new LabelNumberFormatter(".", "");
        return formatter.ConvertDoubleToString(value, 2, 2);
    }
}
