/*
 * Turns a layout component's nutrient analysis into an Analysis XML element for a label.
 * BuildXmlNode first drops nutrients whose rounded values would print as zero and sorts the rest
 * by Sequence. It then writes either the old flat form or the new form with a NutrientSet and a
 * Nutrients wrapper, as PrintSettings.UseNewXmlFormat chooses. Each nutrient element comes from
 * BuildNutrientNode, which follows the continuous or column format of LayoutSettingsAnalysis and
 * formats numbers through FormatValueForXml. Descriptions go through BuildNutrientDescriptionTags,
 * which can append the recognition number.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Bestmix.Reporting.Labeling.Builders.Xml
{
    public partial class LabelXmlBuilderAnalysis : LabelXmlBuilderBase, ILabelBuilder
    {
        private readonly LayoutComponentAnalysisData _layoutComponentAnalysisData;

        public LabelXmlBuilderAnalysis(LayoutComponentAnalysisData layoutComponentAnalysisData, LayoutComponent analysisComponent)
            : base(layoutComponentAnalysisData.PrintSettings, analysisComponent)
        {
            _layoutComponentAnalysisData = layoutComponentAnalysisData;
        }

        /// <summary>
        /// Serializes the node built without a sequence number, so no Sequence element is written.
        /// </summary>
        public string BuildLabelString(bool soloComponent = true)
        {
            return BuildXmlNode().ToSafeXmlString();
        }

        /// <summary>
        /// A rounded value of zero is shown only when the layout asks for zero values; a missing value
        /// is shown, as it prints the replacement text.
        /// </summary>
        private bool ShouldValueBeShown(double? roundedValue) => roundedValue != 0 || Component.LayoutSettingsAnalysis.ShowNutrientsWithValueZero;

        public override XElement BuildXmlNode(int? sequence = null)
        {
            // When guaranteed analysis is printed in column format, a nutrient stays if any of its
            // minimum guaranteed, maximum guaranteed or value passes ShouldValueBeShown; otherwise
            // only the value counts. For example, a value rounding to 0 next to a nonzero rounded
            // minimum guaranteed is kept in that case, but is dropped in continuous format unless
            // ShowNutrientsWithValueZero is set.
            List<LayoutComponentAnalysisData.Nutrient> nutrients =
                _layoutComponentAnalysisData.Nutrients.Where(nutrient =>
                {
                    if (Component.LayoutSettingsAnalysis.PrintGuaranteedAnalysis != LayoutComponentPrintGuaranteedAnalysis.No.Name &&
                        Component.LayoutSettingsAnalysis.Format == LayoutComponentFormat.Columns.Name)
                    {
                        return ShouldValueBeShown(NumberFormatter.Round(nutrient.MinimumGuaranteed, nutrient.RoundingFactor)) || ShouldValueBeShown(NumberFormatter.Round(nutrient.MaximumGuaranteed, nutrient.RoundingFactor)) || ShouldValueBeShown(NumberFormatter.Round(nutrient.Value, nutrient.RoundingFactor));
                    }

                    return ShouldValueBeShown(NumberFormatter.Round(nutrient.Value, nutrient.RoundingFactor));
                }).OrderBy(x => x.Sequence).ToList();

            // The old format puts the Nutrient elements straight under the Analysis root, with no
            // NutrientSet or Nutrients wrapper, and places the Sequence on the root itself.
            if (!PrintSettings.UseNewXmlFormat)
            {
                XElement oldXmlNodeWithTags = new XElement(AnalysisNodeName);
                LayoutSettingsAnalysis oldLabelLayout = Component.LayoutSettingsAnalysis;

                if (oldLabelLayout.Format == LayoutComponentFormat.Continuous.Name || oldLabelLayout.IsAnyColumnShown)
                {
                    int oldNutrientOrder = 1;
                    foreach (LayoutComponentAnalysisData.Nutrient nutrient in nutrients)
                    {
                        oldXmlNodeWithTags.Add(BuildNutrientNode(nutrient, oldNutrientOrder));
                        oldNutrientOrder++;
                    }

                    AddSequenceToNode(oldXmlNodeWithTags, sequence);
                }

                return oldXmlNodeWithTags;
            }

            // The new format always writes the NutrientSet, even when no nutrient element follows
            // it.
            XElement xmlNodeWithTags = new XElement(AnalysisNodeName);

            LayoutSettingsAnalysis labelLayout = Component.LayoutSettingsAnalysis;

            XElement nutrientSetNode = new XElement(BestmixDomainType.NutrientSet.Name);
            nutrientSetNode.AddNodeWithValue(Code, _layoutComponentAnalysisData.NutrientSetCode);
            nutrientSetNode.Add(BuildLanguageTags("Description", _layoutComponentAnalysisData.NutrientSetDescription));
            xmlNodeWithTags.Add(nutrientSetNode);

            XElement nutrientsNode = new XElement(Nutrients);
            int order;
            if (labelLayout.Format == LayoutComponentFormat.Continuous.Name || labelLayout.IsAnyColumnShown)
            {
                order = 1;
                foreach (LayoutComponentAnalysisData.Nutrient nutrient in nutrients)
                {
                    nutrientsNode.Add(BuildNutrientNode(nutrient, order));
                    order++;
                }

                // Here the Sequence goes on the Nutrients wrapper instead of the root.
                AddSequenceToNode(nutrientsNode, sequence);
            }

            xmlNodeWithTags.Add(nutrientsNode);
            return xmlNodeWithTags;
        }

        /// <summary>
        /// Writes Order and Code for every nutrient, then only the parts the layout format asks
        /// for. The args struct is created once and passed by reference to each FormatValueForXml
        /// call, which needs both the nutrient's rounding and decimals and the layout's replacement
        /// text.
        /// </summary>
        private XElement BuildNutrientNode(LayoutComponentAnalysisData.Nutrient nutrient, int order)
        {
            FormatValueArgs formatArgs = new FormatValueArgs
            {
                nutrient = nutrient,
                settings = Component.LayoutSettingsAnalysis
            };

            XElement nutrientNode = new XElement("Nutrient");
            nutrientNode.Add(new XElement(OrderNodeName) {Value = order.ToString()});
            nutrientNode.Add(new XElement(Code) {Value = nutrient.Code});

            string[] descriptions = ApplyBoldToDescriptions(nutrient);

            // In continuous format, value and unit are written only when the layout declares
            // nutrient values and the nutrient is flagged PrintValue. A nutrient with PrintText
            // gets its per-language texts instead of a formatted number.
            if (Component.LayoutSettingsAnalysis.Format == LayoutComponentFormat.Continuous.Name)
            {
                nutrientNode.Add(BuildNutrientDescriptionTags("Description", nutrient));
                if (Component.LayoutSettingsAnalysis.DeclareNutrientValues && nutrient.PrintValue)
                {
                    nutrientNode.Add(nutrient.PrintText
                        ? BuildLanguageTags("Value", nutrient.TextsToPrint)
                        : new XElement("Value") {Value = FormatValueForXml(nutrient.Value, true, ref formatArgs)});
                    nutrientNode.Add(BuildLanguageTags("Unit", nutrient.UnitDescriptions));
                }
            }
            else
            {
                if (Component.LayoutSettingsAnalysis.DescriptionColumnOrder.Show)
                {
                    nutrientNode.Add(BuildNutrientDescriptionTags("Description", nutrient));
                }

                // && binds tighter than ||, so this group runs when the value column is shown for
                // a PrintValue nutrient, or when either guaranteed column is shown regardless of
                // PrintValue.
                if (Component.LayoutSettingsAnalysis.ValueColumnOrder.Show && nutrient.PrintValue ||
                    Component.LayoutSettingsAnalysis.GuaranteedMinimumColumnOrder.Show ||
                    Component.LayoutSettingsAnalysis.GuaranteedMaximumColumnOrder.Show)
                {
                    // With guaranteed analysis on, both limits are formatted with replacement text
                    // for missing values. The plain value is written only as a fallback when
                    // neither limit has a value.
                    if (Component.LayoutSettingsAnalysis.PrintGuaranteedAnalysis != LayoutComponentPrintGuaranteedAnalysis.No.Name)
                    {
                        nutrientNode.AddNodeIfNotEmpty("MinimumGuaranteed", FormatValueForXml(nutrient.MinimumGuaranteed, true, ref formatArgs));
                        nutrientNode.AddNodeIfNotEmpty("MaximumGuaranteed", FormatValueForXml(nutrient.MaximumGuaranteed, true, ref formatArgs));

                        if (!nutrient.MinimumGuaranteed.HasValue && !nutrient.MaximumGuaranteed.HasValue)
                        {
                            if (nutrient.PrintText)
                            {
                                nutrientNode.Add(BuildLanguageTags("Value", nutrient.TextsToPrint));
                            }
                            else
                            {
                                nutrientNode.AddNodeIfNotEmpty("Value", FormatValueForXml(nutrient.Value, true, ref formatArgs));
                            }
                        }
                    }
                    else
                    {
                        // Without guaranteed analysis the Value element is always added here; for
                        // a missing number it holds the replacement text, or an empty string when
                        // none is set.
                        nutrientNode.Add(nutrient.PrintText
                            ? BuildLanguageTags("Value", nutrient.TextsToPrint)
                            : new XElement("Value") {Value = FormatValueForXml(nutrient.Value, true, ref formatArgs)});
                    }
                }

                // The remaining columns pass false, so a missing value yields an empty element
                // rather than the replacement text.
                if (Component.LayoutSettingsAnalysis.EndProductValueColumnOrder.Show && nutrient.PrintValue)
                    nutrientNode.Add(new XElement("EndProductValue") {Value = FormatValueForXml(nutrient.EndProductValue, false, ref formatArgs)});

                if (Component.LayoutSettingsAnalysis.MinimumColumnOrder.Show && nutrient.PrintValue)
                    nutrientNode.Add(new XElement("Minimum") {Value = FormatValueForXml(nutrient.Minimum, false, ref formatArgs)});

                if (Component.LayoutSettingsAnalysis.MaximumColumnOrder.Show && nutrient.PrintValue)
                    nutrientNode.Add(new XElement("Maximum") {Value = FormatValueForXml(nutrient.Maximum, false, ref formatArgs)});

                if (Component.LayoutSettingsAnalysis.TargetColumnOrder.Show && nutrient.PrintValue)
                    nutrientNode.Add(new XElement("Target") {Value = FormatValueForXml(nutrient.Target, false, ref formatArgs)});

                if (Component.LayoutSettingsAnalysis.UnitColumnOrder.Show && nutrient.PrintValue)
                    nutrientNode.Add(BuildLanguageTags("Unit", nutrient.UnitDescriptions));
            }

            return nutrientNode;
        }

        /// <summary>
        /// Runs the same per-language loop as BuildLanguageTags, but appends the recognition number
        /// when printing is enabled and the nutrient has a non-blank one. With start character "(",
        /// end character ")" and number 12, Protein becomes "Protein (12)". Descriptions must hold
        /// one entry per language, by position.
        /// </summary>
        private XElement BuildNutrientDescriptionTags(string fieldNodeName, LayoutComponentAnalysisData.Nutrient nutrient)
        {
            XElement result = new XElement(fieldNodeName);
            List<ListDataLanguage> allLanguages = AllLanguages.ToList();
            for (int i = 0; i < AllLanguages.Count; i++)
            {
                XElement language = new XElement(Translation);
                language.Add(new XElement(LanguageCode) {Value = allLanguages[i].Code});

                var creator = nutrient.Descriptions[i] ?? string.Empty;
                creator = creator.Replace("<b>", "[#B#]").Replace("</b>", "[/#B#]")
                    .Replace("<i>", "[#I#]").Replace("</i>", "[/#I#]")
                    .Replace("<u>", "[#U#]").Replace("</u>", "[/#U#]");
                var textFromHtml = HtmlHelper.GetTextFromHtml(creator);
                textFromHtml = textFromHtml.Trim();

                textFromHtml = textFromHtml.Replace("[#B#]", "<b>").Replace("[/#B#]", "</b>")
                    .Replace("[#I#]", "<i>").Replace("[/#I#]", "</i>")
                    .Replace("[#U#]", "<u>").Replace("[/#U#]", "</u>");

                if (PrintSettings.PrintRecognitionNumber && nutrient.RecognitionNumber.IsNotNullOrWhiteSpace())
                    language.Add(new XElement("Description") {Value = $"{textFromHtml} {PrintSettings.RecognitionNumberStartCharacter}{nutrient.RecognitionNumber}{PrintSettings.RecognitionNumberEndCharacter}"});
                else
                    language.Add(new XElement("Description") {Value = textFromHtml});

                result.Add(language);
            }

            return result;
        }

        /// <summary>
        /// When the nutrient is flagged PrintBold, builds a new array with each description wrapped
        /// in bold tags; a null entry becomes "&lt;b&gt;&lt;/b&gt;" because interpolation writes
        /// null as empty. Otherwise returns the nutrient's own array.
        /// </summary>
        private string[] ApplyBoldToDescriptions(LayoutComponentAnalysisData.Nutrient nutrient)
        {
            return nutrient.PrintBold ? nutrient.Descriptions.Select(d => $"<b>{d}</b>").ToArray() : nutrient.Descriptions;
        }

        /// <summary>
        /// Bundles the layout settings and the nutrient for FormatValueForXml; passing it by ref
        /// avoids copying the struct on each call.
        /// </summary>
        private struct FormatValueArgs
        {
            public LayoutSettingsAnalysis settings;
            public LayoutComponentAnalysisData.Nutrient nutrient;
        }

        /// <summary>
        /// A missing value gives the layout's ReplaceEmptyValuesWith text when replaceEmptyValues
        /// is set, falling back to an empty string if that text is null. Without the flag, a
        /// missing value gives an empty string.
        /// </summary>
        private static string FormatValueForXml(double? value, bool replaceEmptyValues, ref FormatValueArgs args)
        {
            if (!value.HasValue && replaceEmptyValues)
                return args.settings.ReplaceEmptyValuesWith ?? string.Empty;

            if (!value.HasValue)
                return string.Empty;

            // A fresh formatter built with "." and "" is used instead of the inherited
            // NumberFormatter, so XML numbers do not follow the print settings' decimal sign and
            // thousand separator. Rounding uses the nutrient's RoundingFactor, and MinDecimals and
            // MaxDecimals are passed to the string conversion.
            var labelNumberFormatter = new LabelNumberFormatter(".", "");
            double? roundedValue = labelNumberFormatter.Round(value, args.nutrient.RoundingFactor);
            var valueAsString = labelNumberFormatter.ConvertDoubleToString(roundedValue, args.nutrient.MinDecimals, args.nutrient.MaxDecimals);

            return valueAsString;
        }
    }
}
