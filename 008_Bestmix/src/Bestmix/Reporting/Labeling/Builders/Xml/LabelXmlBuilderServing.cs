/*
 * Builds the XML for a serving component from the servings, their analyses and the shared nutrient
 * list. For each serving, BuildXmlNode writes a code and then, for each analysis, an Analysis
 * element. That element holds a header in language 1, chosen by the analysis value name, and a
 * Nutrients element. Nutrients are read in Sequence order and dropped when their rounded value is
 * zero, unless the layout asks for zero values. BuildNutrientNode writes the per-nutrient order,
 * code, description, value or guaranteed bounds, RI and unit. Its local functions handle rounding
 * and the replacement text for missing values.
 */
#region

using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Norrorel.Framework.Extensions;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.Helpers;

#endregion

namespace Bestmix.Reporting.Labeling.Builders.Xml
{
    public class LabelXmlBuilderServing : LabelXmlBuilderBase, ILabelBuilder
    {
        private readonly LayoutComponentServingData _layoutComponentServingData;

        public LabelXmlBuilderServing(LayoutComponentServingData layoutComponentServingData, LayoutComponent servingComponent)
            : base(layoutComponentServingData.PrintSettings, servingComponent)
        {
            _layoutComponentServingData = layoutComponentServingData;
        }

        #region ILabelBuilder implementation

        /// <summary>
        /// The soloComponent flag is not used here; the output is always the serialized serving
        /// node.
        /// </summary>
        public string BuildLabelString(bool soloComponent = true) => BuildXmlNode().ToSafeXmlString();

        #endregion

        /// <summary>
        /// A rounded value of zero is shown only when the layout asks for zero values; a missing value
        /// is shown, as it prints the replacement text.
        /// </summary>
        private bool ShouldValueBeShown(double? roundedValue) => roundedValue != 0 || Component.LayoutSettingsServing.ShowNutrientsWithValueZero;

        public override XElement BuildXmlNode(int? sequence = null)
        {
            LayoutSettingsServing layoutSettings = Component.LayoutSettingsServing;
            var servingsNode = new XElement(ServingsNodeName);
            foreach (LayoutComponentServingData.Serving serving in _layoutComponentServingData.Servings)
            {
                // The code of each serving is written directly into the shared servings element,
                // so each code and the analyses that follow it are siblings there.
                servingsNode.AddNodeWithValue(Code, serving.Description);
                foreach (LayoutComponentServingData.Analysis analysis in serving.Analysis)
                {
                    var analysisNode = new XElement(AnalysisNodeName);
                    // A value name matching none of the five branches gets no header Value node.
                    if (analysis.ValueName == LayoutComponentServingValue.OnProduct.Name)
                    {
                        analysisNode.AddNodeWithValue("Value", layoutSettings.OnProductHeader.GetText(PrintSettings.Language1Id));
                    }
                    else if (analysis.ValueName == LayoutComponentServingValue.ServingOnProduct.Name)
                    {
                        analysisNode.AddNodeWithValue("Value", layoutSettings.ServingOnProductHeader.GetText(PrintSettings.Language1Id));
                    }
                    else if (analysis.ValueName == LayoutComponentServingValue.PerServingWithDilutor.Name)
                    {
                        analysisNode.AddNodeWithValue("Value", layoutSettings.PerServingHeader.GetText(PrintSettings.Language1Id));
                    }
                    else if (analysis.ValueName == LayoutComponentServingValue.PerServingWithoutDilutor.Name)
                    {
                        analysisNode.AddNodeWithValue("Value", layoutSettings.PerServingWithoutDilutorHeader.GetText(PrintSettings.Language1Id));
                    }
                    else if (analysis.ValueName == LayoutComponentServingValue.PerDayWithDilutor.Name)
                    {
                        analysisNode.AddNodeWithValue("Value", layoutSettings.PerDayHeader.GetText(PrintSettings.Language1Id));
                    }
                    var nutrientsNode = new XElement(Nutrients);
                    // The counter only advances for nutrients that are written, so Order stays
                    // consecutive. For example, with values 0, 5 and 2 and zeros hidden, the two
                    // written nutrients get Order 1 and 2.
                    var i = 1;
                    foreach (LayoutComponentServingData.Nutrient nutrient in _layoutComponentServingData.Nutrients.OrderBy(x => x.Sequence))
                    {
                        // First throws when the analysis has no value for a nutrient, so every
                        // analysis must carry a value for each listed nutrient.
                        LayoutComponentServingData.NutrientValue nutrientValue = analysis.NutrientValues.First(x => x.NutrientId == nutrient.NutrientId);
                        // The zero test uses the value rounded with its own rounding factor, so a
                        // value that rounds to zero is treated as zero.
                        if (ShouldValueBeShown(NumberFormatter.Round(nutrientValue.Value, nutrientValue.RoundingFactor)))
                            nutrientsNode.Add(BuildNutrientNode(nutrient, nutrientValue, i++, analysis.ValueName));
                    }
                    analysisNode.Add(nutrientsNode);
                    servingsNode.Add(analysisNode);
                }
            }
            return servingsNode;
        }

        private XElement BuildNutrientNode(LayoutComponentServingData.Nutrient nutrient, LayoutComponentServingData.NutrientValue nutrientValue, int order, string valueName)
        {
            var nutrientNode = new XElement("Nutrient");
            LayoutSettingsServing settings = Component.LayoutSettingsServing;
            nutrientNode.Add(new XElement(OrderNodeName) { Value = order.ToString() });
            nutrientNode.Add(new XElement(Code) { Value = nutrient.Code });
            if (settings.DescriptionColumnOrder.Show)
                nutrientNode.Add(BuildLanguageTags("Description", nutrient.Descriptions));
            if (settings.ValueColumnOrder.Show && nutrientValue.PrintValue)
            {
                // In the on-product analysis with guaranteed analysis enabled, the guaranteed
                // bounds replace the plain value.
                if (valueName == LayoutComponentServingValue.OnProduct.Name &&
                    settings.PrintGuaranteedAnalysis != LayoutComponentPrintGuaranteedAnalysis.No.Name)
                {
                    // FormatValue turns a missing bound into the replacement text, so a bound node
                    // may hold that text rather than a number.
                    nutrientNode.AddNodeIfNotEmpty("MinimumGuaranteed", FormatValue(nutrientValue.MinimumGuaranteed));
                    nutrientNode.AddNodeIfNotEmpty("MaximumGuaranteed", FormatValue(nutrientValue.MaximumGuaranteed));
                    // The plain value or text is written only when both bounds are missing.
                    if (!nutrientValue.MinimumGuaranteed.HasValue && !nutrientValue.MaximumGuaranteed.HasValue)
                    {
                        if (nutrientValue.PrintText)
                        {
                            nutrientNode.Add(BuildLanguageTags("Value", nutrientValue.TextsToPrint));
                        }
                        else
                        {
                            nutrientNode.AddNodeIfNotEmpty("Value", FormatValue(nutrientValue.Value));
                        }
                    }

                }
                else
                    nutrientNode.Add(nutrientValue.PrintText ? BuildLanguageTags("Value", nutrientValue.TextsToPrint) : new XElement("Value") { Value = FormatValue(nutrientValue.Value) });
            }

            if (settings.RiColumnOrder.Show && nutrientValue.PrintValue)
            {
                // RI is based on the minimum guaranteed value when the guaranteed branch applies
                // and a minimum exists; otherwise it uses the plain value.
                var valueRi = valueName == LayoutComponentServingValue.OnProduct.Name && settings.PrintGuaranteedAnalysis != LayoutComponentPrintGuaranteedAnalysis.No.Name && nutrientValue.MinimumGuaranteed.HasValue ?
                    nutrientValue.MinimumGuaranteed : nutrientValue.Value;
                nutrientNode.Add(new XElement(Ri) { Value = FormatRi(valueRi, nutrientValue.RiRoundingDatas) });
            }
            if (settings.UnitColumnOrder.Show && nutrientValue.PrintValue)
            {
                // On-product and serving-on-product values use the weight-based unit text. The
                // three per-serving and per-day values use the absolute unit. When the matching
                // descriptions are null, no Unit node is written.
                if ((valueName == LayoutComponentServingValue.OnProduct.Name || valueName == LayoutComponentServingValue.ServingOnProduct.Name) && nutrient.OnWeightBaseUnitDescriptions != null)
                {
                    nutrientNode.Add(BuildLanguageTags("Unit", nutrient.OnWeightBaseUnitDescriptions));
                }
                else if ((valueName == LayoutComponentServingValue.PerServingWithDilutor.Name || valueName == LayoutComponentServingValue.PerServingWithoutDilutor.Name || valueName == LayoutComponentServingValue.PerDayWithDilutor.Name) && nutrient.AbsoluteUnitDescriptions != null)
                {
                    nutrientNode.Add(BuildLanguageTags("Unit", nutrient.AbsoluteUnitDescriptions));
                }
            }
            return nutrientNode;

            #region Number formatting

            // This local function captures settings and nutrientValue. It rounds with the value's
            // rounding factor and then formats within its min and max decimals.
            string FormatValue(double? value, bool replaceEmptyValues = true)
            {
                if (!value.HasValue && replaceEmptyValues)
                    return settings.ReplaceEmptyValuesWith ?? string.Empty;
                if (!value.HasValue)
                    return string.Empty;
                var nf = new LabelNumberFormatter(".","");
                var validatedValue = nf.Round(value, nutrientValue.RoundingFactor);
                var convertedValue = nf.ConvertDoubleToString(validatedValue, nutrientValue.MinDecimals, nutrientValue.MaxDecimals);
                return convertedValue;
            }

            string FormatRi(double? valueRi, List<LayoutComponentServingData.RiRoundingData> riRoundingValues)
            {
                // Rules whose threshold the value reaches qualify; the 0.000001 tolerance lets a
                // value equal to a threshold count. Rules without a threshold always qualify. The
                // descending sort puts nulls last, so the highest reached threshold wins and the
                // null rule is the fallback. For example, with thresholds 10, 1 and null, a value
                // of 10 uses the factor for 10, and 0.5 uses the null rule's factor.
                string itemThreshold = riRoundingValues
                    .Where(x => x.Threshold is null || valueRi > x.Threshold - 0.000001)
                    .OrderByDescending(x => x.Threshold)
                    .Select(x => x.RoundingFactor)
                    .FirstOrDefault();

                // When no rule qualifies, for example a missing RI value with no threshold-free
                // rule, the replacement text is returned.
                if (itemThreshold == null)
                    return settings.ReplaceEmptyValuesWith ?? string.Empty;

                var nf = new LabelNumberFormatter("", "");
                var validatedValue = nf.Round(valueRi, itemThreshold);
                // After rounding, the cast drops any fractional part, so RI is always written as a
                // whole number.
                return validatedValue.HasValue ? ((int)validatedValue.Value).ToString() : string.Empty;
            }

            #endregion
        }
    }
}
