/*
 * Builds the XML for a combination layout component. It walks the configured subcomponents in
 * Sequence order, fetches each one's label data from the cache by type, creates the matching
 * sub-builder and appends that builder's XML. A running counter, starting at the given sequence or
 * at 1, hands each created sub-builder its sequence number. Nested combinations recurse through a
 * new instance that shares the same subcomponent lookup delegate. When UseNewXmlFormat is set, the
 * combination's code and description come first and the children go into a Content element. For
 * text subcomponents marked PrintIfData, BuildXmlNode calls HasData to check whether any sibling
 * has data.
 */
using System;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.DomainObjects;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;

namespace Bestmix.Reporting.Labeling.Builders.Xml
{
    public class LabelXmlBuilderCombination : LabelXmlBuilderBase, ILabelBuilder
    {
        private readonly LayoutComponentCombinationData _layoutComponentCombinationData;
        /// <summary>
        /// Resolves a subcomponent id to its LayoutComponent. The same delegate is passed to nested
        /// combination builders, so all levels resolve components through one lookup.
        /// </summary>
        private readonly Func<int, LayoutComponent> _getLayoutSubComponent;

        public LabelXmlBuilderCombination(LayoutComponentCombinationData layoutComponentCombinationData, Func<int, LayoutComponent> getLayoutSubComponent, LayoutComponent component)
            : base(layoutComponentCombinationData.PrintSettings, component)
        {
            _layoutComponentCombinationData = layoutComponentCombinationData;
            _getLayoutSubComponent = getLayoutSubComponent;
        }
        public string BuildLabelString(bool soloComponent = true) => BuildXmlNode().ToSafeXmlString();

        public override XElement BuildXmlNode(int? sequence = null)
        {
            // A missing sequence defaults to 1, so a top-level call numbers its first built child
            // 1.
            if (!sequence.HasValue) sequence = 1;

            var combinationNode = new XElement(CombinationNodeName);

            var subComponentsData = _layoutComponentCombinationData.SubComponentsData;
            var languageIds = PrintSettings.GetLanguageIds();

            var layoutSettingCombinationValues = Component.LayoutSettingsCombination.LayoutComponents.OrderBy(x => x.Sequence).ToList();

            // node is where children are appended. It starts as the combination element and
            // switches to the Content element in the new format, but the method always returns the
            // outer combination element.
            var node = combinationNode;

            if (PrintSettings.UseNewXmlFormat)
            {
                combinationNode.AddNodeWithValue(Code, _layoutComponentCombinationData.Code);
                combinationNode.Add(BuildLanguageTags("Description", _layoutComponentCombinationData.Description));

                var contentNode = new XElement(Content);
                node.Add(contentNode);
                node = contentNode;
            }

            foreach (var combinationValueSetting in layoutSettingCombinationValues)
            {
                bool hasLayout = true;
                LabelXmlBuilderBase builder = null;
                var component = this._getLayoutSubComponent(combinationValueSetting.Id);

                // In internal scope a missing component fails through Ensure. Otherwise that
                // subcomponent is skipped without output, and the counter does not advance.
                if (NorrorelApplication.CurrentApplication.IsInternalScope)
                    Ensure.That(component != null, $"The layout component id:{combinationValueSetting.Id} was not found!");
                else if (component == null) continue;

                // A subtype name that matches no case leaves builder null, so nothing is added for
                // that entry.
                switch (combinationValueSetting.LayoutComponent.DomainSubTypeName)
                {
                    case "LayoutComponentText":
                        var text = (LayoutComponentTextData)subComponentsData.GetLabelDataFromCache(combinationValueSetting.Id, BestmixLayoutComponentType.LayoutComponentText.Name, languageIds, null, null, null);
                        // With PrintIfData true, the text is built only if HasData finds data
                        // among all subcomponents of this combination. With PrintIfData false it
                        // is always built. With PrintIfData null, builder stays null and the text
                        // is omitted.
                        if (combinationValueSetting.PrintIfData == true && HasData(layoutSettingCombinationValues, _layoutComponentCombinationData))
                        {
                            builder = new LabelXmlBuilderText(text, component);
                        }
                        else if (combinationValueSetting.PrintIfData == false)
                        {
                            builder = new LabelXmlBuilderText(text, component);
                        }
                        break;
                    case "LayoutComponentConditionalText":
                        var conditionalText = (LayoutComponentConditionalTextData)subComponentsData.GetLabelDataFromCache(combinationValueSetting.Id, BestmixLayoutComponentType.LayoutComponentConditionalText.Name, languageIds, null, null, null);
                        // Each data-driven case follows one pattern: build only when the cached
                        // data reports content, otherwise mark hasLayout false and leave builder
                        // null.
                        if (conditionalText.HasData) builder = new LabelXmlBuilderConditionalText(conditionalText, component); else hasLayout = false;
                        break;
                    case "LayoutComponentComposition":
                        var composition = (LayoutComponentCompositionData)subComponentsData.GetLabelDataFromCache(combinationValueSetting.Id, BestmixLayoutComponentType.LayoutComponentComposition.Name, languageIds, null, null, null);
                        if (composition.HasData) builder = new LabelXmlBuilderComposition(composition, component); else hasLayout = false;
                        break;
                    case "LayoutComponentAnalysis":
                        // Analysis data is fetched per NutrientSetId and is tested with
                        // HasVisibleNutrients rather than HasData.
                        var analysis = (LayoutComponentAnalysisData)subComponentsData.GetLabelDataFromCache(combinationValueSetting.Id, BestmixLayoutComponentType.LayoutComponentAnalysis.Name, languageIds, combinationValueSetting.NutrientSetId, null, null);
                        if (analysis.HasVisibleNutrients) builder = new LabelXmlBuilderAnalysis(analysis, component); else hasLayout = false;
                        break;
                    case "LayoutComponentGhs":
                        var ghs = (LayoutComponentGhsData)subComponentsData.GetLabelDataFromCache(combinationValueSetting.Id, BestmixLayoutComponentType.LayoutComponentGhs.Name, languageIds, null, null, null);
                        if (ghs.HasData) builder = new LabelXmlBuilderGhs(ghs, component); else hasLayout = false;
                        break;
                    case "LayoutComponentCompendium":
                        var compendium = (LayoutComponentCompendiumData)subComponentsData.GetLabelDataFromCache(combinationValueSetting.Id, BestmixLayoutComponentType.LayoutComponentCompendium.Name, languageIds, null, null, null);
                        if (compendium.HasData) builder = new LabelXmlBuilderCompendium(compendium, component); else hasLayout = false;
                        break;
                    case "LayoutComponentAllergens":
                        // Allergen data is keyed additionally by AllergenSetId. Claim data below
                        // is keyed by ClaimSetId, and serving data by both nutrient set ids.
                        var allergens = (LayoutComponentAllergensData)subComponentsData.GetLabelDataFromCache(combinationValueSetting.Id, BestmixLayoutComponentType.LayoutComponentAllergens.Name, languageIds, null, combinationValueSetting.AllergenSetId, null);
                        if (allergens.HasData) builder = new LabelXmlBuilderAllergens(allergens, component); else hasLayout = false;
                        break;
                    case "LayoutComponentClaim":
                        var claim = (LayoutComponentClaimData)subComponentsData.GetLabelDataFromCache(combinationValueSetting.Id, BestmixLayoutComponentType.LayoutComponentClaim.Name, languageIds, null, null, combinationValueSetting.ClaimSetId);
                        if (claim.HasData) builder = new LabelXmlBuilderClaim(claim, component); else hasLayout = false;
                        break;
                    case "LayoutComponentPackaging":
                        var packaging = (LayoutComponentPackagingData)subComponentsData.GetLabelDataFromCache(combinationValueSetting.Id, BestmixLayoutComponentType.LayoutComponentPackaging.Name, languageIds, null, null, null);
                        if (packaging.HasData) builder = new LabelXmlBuilderPackaging(packaging, component); else hasLayout = false;
                        break;
                    case "LayoutComponentServing":
                        var serving = (LayoutComponentServingData)subComponentsData.GetLabelDataFromCache(combinationValueSetting.Id, BestmixLayoutComponentType.LayoutComponentServing.Name, languageIds, combinationValueSetting.NutrientSetId, null, null, combinationValueSetting.NutrientSetForRiId);
                        if (serving.HasData) builder = new LabelXmlBuilderServing(serving, component); else hasLayout = false;
                        break;
                    case "LayoutComponentCombination":
                        var combination = (LayoutComponentCombinationData)subComponentsData.GetLabelDataFromCache(combinationValueSetting.Id, BestmixLayoutComponentType.LayoutComponentCombination.Name, languageIds, null, null, null);
                        // A nested combination is always built. Whether it is empty is decided
                        // only after its XML exists, in the check below.
                        builder = new LabelXmlBuilderCombination(combination, _getLayoutSubComponent, component);
                        break;
                }

                // Because of the null-conditional call, sequence++ runs only when a builder
                // exists, so skipped entries use no number. A nested combination receives the
                // current value and numbers its own children from it, but this counter still
                // advances by only one.
                var subXmlNode = builder?.BuildXmlNode(sequence++);
                // A non-combination child is added whenever it was built with hasLayout set. A
                // nested combination is added only if its serialized XML is not empty text
                // according to XmlHelper.IsEmptyText.
                if (subXmlNode != null && (hasLayout && !(builder is LabelXmlBuilderCombination) || hasLayout && builder is LabelXmlBuilderCombination && !XmlHelper.IsEmptyText(subXmlNode.ToSafeXmlString()))) node.Add(subXmlNode);
            }

            return combinationNode;
        }

        /// <summary>
        /// Returns true at the first subcomponent whose cached data reports content. The list is
        /// scanned in the order given, and later entries are not fetched. Text subcomponents have
        /// no case, so they never count, and the method returns false when no entry matches.
        /// </summary>
        public bool HasData(List<LayoutSettingCombinationValue> sequencedLayoutComponentValues, LayoutComponentCombinationData layoutComponentcombinationData)
        {
            var hasData = false;

            var languageIds = layoutComponentcombinationData.PrintSettings.GetLanguageIds();
            var subComponentsData = layoutComponentcombinationData.SubComponentsData;

            foreach (var combinationValueSetting in sequencedLayoutComponentValues)
            {
                switch (combinationValueSetting.LayoutComponent.DomainSubTypeName)
                {
                    case "LayoutComponentConditionalText":
                        var conditionalText = subComponentsData.GetLabelDataFromCache(combinationValueSetting.Id, BestmixLayoutComponentType.LayoutComponentConditionalText.Name, languageIds);
                        // Only conditional text is checked for null, and a null entry is skipped.
                        // The other cases read their data's property directly.
                        if (conditionalText == null) continue;
                        if (conditionalText.HasData) return true;
                        break;
                    case "LayoutComponentComposition":
                        var composition = subComponentsData.GetLabelDataFromCache(combinationValueSetting.Id, BestmixLayoutComponentType.LayoutComponentComposition.Name, languageIds);
                        if (composition.HasData) return true;
                        break;
                    case "LayoutComponentAnalysis":
                        // Analysis uses HasVisibleNutrients, the same test BuildXmlNode uses
                        // before building an analysis, so the two methods agree on what counts.
                        var analysis = subComponentsData.GetLabelDataFromCache(combinationValueSetting.Id, BestmixLayoutComponentType.LayoutComponentAnalysis.Name, languageIds, combinationValueSetting.NutrientSetId) as LayoutComponentAnalysisData;
                        if (analysis.HasVisibleNutrients) return true;
                        break;
                    case "LayoutComponentGhs":
                        var ghs = subComponentsData.GetLabelDataFromCache(combinationValueSetting.Id, BestmixLayoutComponentType.LayoutComponentGhs.Name, languageIds);
                        if (ghs.HasData) return true;
                        break;
                    case "LayoutComponentCompendium":
                        var compendium = subComponentsData.GetLabelDataFromCache(combinationValueSetting.Id, BestmixLayoutComponentType.LayoutComponentCompendium.Name, languageIds);
                        if (compendium.HasData) return true;
                        break;
                    case "LayoutComponentAllergens":
                        var allergens = subComponentsData.GetLabelDataFromCache(combinationValueSetting.Id, BestmixLayoutComponentType.LayoutComponentAllergens.Name, languageIds: languageIds, allergenSetId: combinationValueSetting.AllergenSetId);
                        if (allergens.HasData) return true;
                        break;
                    case "LayoutComponentClaim":
                        var claim = subComponentsData.GetLabelDataFromCache(combinationValueSetting.Id, BestmixLayoutComponentType.LayoutComponentClaim.Name, languageIds, claimSetId: combinationValueSetting.ClaimSetId);
                        if (claim.HasData) return true;
                        break;
                    case "LayoutComponentPackaging":
                        var packaging = subComponentsData.GetLabelDataFromCache(combinationValueSetting.Id, BestmixLayoutComponentType.LayoutComponentPackaging.Name, languageIds);
                        if (packaging.HasData) return true;
                        break;
                    case "LayoutComponentServing":
                        var serving = subComponentsData.GetLabelDataFromCache(combinationValueSetting.Id, BestmixLayoutComponentType.LayoutComponentServing.Name, languageIds, combinationValueSetting.NutrientSetId, null, null, combinationValueSetting.NutrientSetForRiId) as LayoutComponentServingData;
                        if (serving.HasData) return true;
                        break;
                    case "LayoutComponentCombination":
                        // A nested combination counts through its own HasData property rather than
                        // a recursive call to this method.
                        var combination = subComponentsData.GetLabelDataFromCache(combinationValueSetting.Id, BestmixLayoutComponentType.LayoutComponentCombination.Name, languageIds) as LayoutComponentCombinationData;
                        if (combination.HasData) return true;
                        break;
                    // hasData is never set to true, so a true result only comes from an early
                    // return.
                    default:
                        hasData = false;
                        break;
                }
            }

            return hasData;
        }
    }
}
