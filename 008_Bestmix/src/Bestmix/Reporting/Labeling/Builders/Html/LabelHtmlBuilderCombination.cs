/*
 * Builds the HTML for a combination label component by rendering each of its rows in Sequence
 * order with the builder that matches the row's component type, then joining the non-empty pieces.
 * BuildLabelString walks the top-level rows. RecursiveGenerateCombinationComponent picks a builder
 * by the resolved component's DomainSubTypeName, reads its data from the combination's
 * SubComponentsData cache, and recurses into nested combinations. StartAtNewLineIfNeeded decides
 * whether a line break goes between two pieces, and HasData decides whether text rows marked
 * PrintIfData are printed. The base class's Builder is shared by these steps and is cleared before
 * each use, while CombinationComponentsIds keeps its ids for the life of the instance.
 */
using Bestmix.Domain;
using System;
using System.Collections.Generic;
using System.Linq;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.DomainObjects;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Newtonsoft.Json;

namespace Bestmix.Reporting.Labeling.Builders.Html
{
    public class LabelHtmlBuilderCombination : LabelHtmlBuilderBase
    {
        /// <summary>
        /// Top-level combination data; the base constructor reads PrintSettings from it, so it must
        /// not be null.
        /// </summary>
        private readonly LayoutComponentCombinationData _layoutComponentCombinationData;
        /// <summary>
        /// Layout whose LayoutSettingsCombination rows drive the top level of BuildLabelString.
        /// </summary>
        private readonly LayoutComponent _layoutComponent;
        /// <summary>
        /// Resolves a row id to its LayoutComponent; the result decides which case of the type
        /// switch renders the row.
        /// </summary>
        private readonly Func<int, LayoutComponent> _getLayoutSubComponent;

        /// <summary>
        /// Optional source of manual composition HTML. When it is null, or it returns null for a
        /// key, compositions are built from cached data instead.
        /// </summary>
        private readonly Func<ManualCompositionComponentsKey, string> _getManualHtmlComponent;

        /// <summary>
        /// Ids of nested combinations already expanded. The set is never cleared, so it carries
        /// over between BuildLabelString calls on the same instance.
        /// </summary>
        public HashSet<int> CombinationComponentsIds { get; private set; }
        /// <summary>
        /// Forwarded only to the composition builders created for composition rows.
        /// </summary>
        public bool ParseForTotalXml { get; set; } = false;

        public LabelHtmlBuilderCombination(LayoutComponentCombinationData layoutComponentCombinationData, LayoutComponent layoutComponent, Func<int, LayoutComponent> getLayoutSubComponent, Func<ManualCompositionComponentsKey, string> getManualHtmlComponent = null, Bestmix.Domain.Blobs.Labels.LabelStyle overrideStyle = null) : base(layoutComponentCombinationData.PrintSettings, overrideStyle)
        {
            _layoutComponentCombinationData = layoutComponentCombinationData;
            _layoutComponent = layoutComponent;
            _getLayoutSubComponent = getLayoutSubComponent;
            _getManualHtmlComponent = getManualHtmlComponent;
            CombinationComponentsIds = new HashSet<int>();
        }

        public override string BuildLabelString(bool soloComponent = true)
        {
            // The cleared builder's text seeds generatedHtml, which gathers the whole label.
            // Builder itself is cleared again for each row because nested calls and
            // StartAtNewLineIfNeeded write into it.
            Builder.Clear();
            // Rows are sorted by Sequence, so output order and previousHasData insertion order
            // both follow Sequence. The same sorted list is handed down so that HasData sees this
            // level's rows.
            var layoutSettingCombinationValues = _layoutComponent.LayoutSettingsCombination.LayoutComponents.OrderBy(x => x.Sequence).ToList();
            string generatedHtml = Builder.ToString();
            // Maps each processed row's Sequence to whether its HTML was non-empty. Two rows with
            // the same Sequence make Dictionary.Add throw ArgumentException.
            var previousHasData = new Dictionary<int, bool>();
            foreach (var combinationRowValue in layoutSettingCombinationValues)
            {
                Builder.Clear();
                string componentHtml = "";

                // componentHtml starts as "", and the recursive call returns it unchanged when no
                // case renders anything.
                GenerateCombinationComponentResult generateComponentResult =
                   RecursiveGenerateCombinationComponent(_layoutComponentCombinationData, layoutSettingCombinationValues, combinationRowValue, componentHtml);

                componentHtml = generateComponentResult.GeneratedHtml;


                // Example: rows 1 (with HTML), 2 (empty) and then row 3 give a previous sequence
                // of 1, which finds row 1. When no row had HTML the result is 0, so a row whose
                // Sequence is 0 is still found.
                var previousWithDataSequence = GetPreviousWithData(previousHasData);
                var previousLayoutComponent = layoutSettingCombinationValues.FirstOrDefault(x => x.Sequence == previousWithDataSequence);

                var currentHasData = !HtmlHelper.IsEmptyText(componentHtml);
                var generatedHtmlHasData = !HtmlHelper.IsEmptyText(generatedHtml);
                // A break is only considered between two non-empty pieces: the current one and
                // HTML already gathered from an earlier row.
                if (currentHasData && generatedHtmlHasData && previousLayoutComponent != null)
                {
                    // Uses the result's HasData flag, which can be true while the HTML is empty
                    // (text rows), alongside the visibility checks above. The builder is turned
                    // into a string at once, before the next Clear reuses it.
                    generatedHtml += StartAtNewLineIfNeeded(combinationRowValue, generateComponentResult.HasData, false, generatedHtml).ToString();
                }

                // Records HTML visibility, not the HasData flag, so later GetPreviousWithData
                // lookups skip rows that rendered nothing.
                previousHasData.Add(combinationRowValue.Sequence, currentHasData);

                if (currentHasData)
                    generatedHtml += componentHtml;
            }

            // Pre tags and alignment are applied once, to the joined HTML; Alignment is null when
            // no override style was given.
            generatedHtml = generatedHtml.ApplyPreTags();
            generatedHtml = generatedHtml.ApplyAlignment(OverrideStyle?.Alignment);

            // Output that HtmlHelper.IsEmptyText treats as empty becomes string.Empty, so an empty
            // combination yields no markup at all.
            var result = HtmlHelper.IsEmptyText(generatedHtml) ? string.Empty : generatedHtml;
            return result;
        }

        /// <summary>
        /// Walks the entries by position from last to first and returns the key of the first one
        /// whose value is true. With entries added in sequence order, that is the latest row that
        /// had data; for {1:true, 2:false} it returns 1, and with no true value it returns 0. Each
        /// ElementAt call enumerates the dictionary from the start.
        /// </summary>
        private int GetPreviousWithData(Dictionary<int, bool> previousValues)
        {
            for (int i = previousValues.Count - 1; i >= 0; i--)
            {
                if (previousValues.ElementAtOrDefault(i).Value)
                    return previousValues.ElementAt(i).Key;
            }

            return 0;
        }

        /// <summary>
        /// Renders one row and returns its HTML with a HasData flag. combinationData is the data of
        /// the level the row belongs to, and sequencedLayoutComponentValues are that level's sorted
        /// rows. For nested combinations the method calls itself with the nested data and rows and
        /// appends the children into htmlComponent.
        /// </summary>
        private GenerateCombinationComponentResult RecursiveGenerateCombinationComponent(LayoutComponentCombinationData combinationData, List<LayoutSettingCombinationValue> sequencedLayoutComponentValues, LayoutSettingCombinationValue combinationRowValue, string htmlComponent)
        {
            string manuallyTranslatedComponent;
            // Starts true, so text rows, unmatched types and already expanded combinations report
            // data even when their HTML is empty.
            bool hasData = true;
            var dataCache = combinationData.SubComponentsData;

            LayoutComponent component = _getLayoutSubComponent.Invoke(combinationRowValue.Id);
            // In internal scope a missing component is checked with Ensure.That. Elsewhere it is
            // replaced by a component with an empty type name, which matches no case, so the row
            // returns the incoming HTML with hasData true.
            if (NorrorelApplication.CurrentApplication.IsInternalScope)
            {
                Ensure.That(component != null, $"The layout component id:{combinationRowValue.Id} was not found!");
            }
            else if (component == null)
            {
                component = new LayoutComponent { DomainSubTypeName = "" };
            }
            switch (component.DomainSubTypeName)
            {
                case nameof(BestmixLayoutComponentType.LayoutComponentText):
                    var textData = dataCache.GetLabelDataFromCache(combinationRowValue.Id,
                        BestmixLayoutComponentType.LayoutComponentText.Name, AllLanguageIds) as LayoutComponentTextData;

                    // With PrintIfData true, the text prints only when HasData finds data in some
                    // row of this level's list; the text's own content is not part of that test.
                    // If PrintIfData is neither true nor false, neither branch runs and
                    // htmlComponent stays as passed in.
                    if (combinationRowValue.PrintIfData == true && HasData(sequencedLayoutComponentValues, combinationData))
                    {
                        LabelHtmlBuilderText builderText = new LabelHtmlBuilderText(textData, component.LayoutSettingsText, OverrideStyle);

                        htmlComponent = builderText.BuildLabelString(false);
                    }
                    else if (combinationRowValue.PrintIfData == false)
                    {
                        LabelHtmlBuilderText builderText = new LabelHtmlBuilderText(textData, component.LayoutSettingsText, OverrideStyle);

                        htmlComponent = builderText.BuildLabelString(false);
                    }
                    break;

                case nameof(BestmixLayoutComponentType.LayoutComponentConditionalText):
                    var conditionalTextData = dataCache.GetLabelDataFromCache(combinationRowValue.Id,
                            BestmixLayoutComponentType.LayoutComponentConditionalText.Name, AllLanguageIds) as LayoutComponentConditionalTextData;

                    // ShowText false ends the row at once with empty HTML and false, without
                    // building anything.
                    if (conditionalTextData.ShowText == false)
                    {
                        return new GenerateCombinationComponentResult(string.Empty, false);
                    }

                    LabelHtmlBuilderConditionalText builderConditionalText =
                        new LabelHtmlBuilderConditionalText(conditionalTextData, component.LayoutSettingsConditionalText, OverrideStyle);
                    htmlComponent = builderConditionalText.BuildLabelString(false);
                    hasData = conditionalTextData.HasData;
                    break;

                case nameof(BestmixLayoutComponentType.LayoutComponentComposition):
                    // Manual HTML wins whenever the delegate returns a non-null string. An empty
                    // string is still used, with hasData false.
                    if (_getManualHtmlComponent != null && (manuallyTranslatedComponent = _getManualHtmlComponent.Invoke(new ManualCompositionComponentsKey(combinationRowValue.Id, AllLanguageIds))) != null)
                    {
                        htmlComponent = manuallyTranslatedComponent;
                        hasData = !HtmlHelper.IsEmptyText(manuallyTranslatedComponent);
                        break;
                    }

                    var compositionData = dataCache.GetLabelDataFromCache(combinationRowValue.Id,
                        BestmixLayoutComponentType.LayoutComponentComposition.Name, AllLanguageIds) as LayoutComponentCompositionData;

                    LabelHtmlBuilderComposition builderComposition = new LabelHtmlBuilderComposition(compositionData, component.LayoutSettingsComposition, OverrideStyle)
                    {
                        ParseForTotalXml = ParseForTotalXml
                    };
                    htmlComponent = builderComposition.BuildLabelString(false);
                    hasData = compositionData.HasData;

                    break;

                case nameof(BestmixLayoutComponentType.LayoutComponentAnalysis):
                    // NutrientSetId is passed by position here, while the serving case names both
                    // of its nutrient set arguments.
                    var analysisData = dataCache.GetLabelDataFromCache(combinationRowValue.Id, BestmixLayoutComponentType.LayoutComponentAnalysis.Name,
                        AllLanguageIds, combinationRowValue.NutrientSetId) as LayoutComponentAnalysisData;

                    LabelHtmlBuilderAnalysis builderAnalysis = new LabelHtmlBuilderAnalysis(analysisData, component.LayoutSettingsAnalysis, OverrideStyle);
                    htmlComponent = builderAnalysis.BuildLabelString(false);
                    hasData = analysisData.HasData;
                    break;

                case nameof(BestmixLayoutComponentType.LayoutComponentGhs):
                    var ghsData = dataCache.GetLabelDataFromCache(combinationRowValue.Id,
                        BestmixLayoutComponentType.LayoutComponentGhs.Name, AllLanguageIds) as LayoutComponentGhsData;

                    LabelHtmlBuilderGhs builderGhs = new LabelHtmlBuilderGhs(ghsData, component.LayoutSettingsGhs, OverrideStyle);
                    htmlComponent = builderGhs.BuildLabelString(false);
                    hasData = ghsData.HasData;
                    break;

                case nameof(BestmixLayoutComponentType.LayoutComponentCompendium):
                    var compendiumData = dataCache.GetLabelDataFromCache(combinationRowValue.Id,
                        BestmixLayoutComponentType.LayoutComponentCompendium.Name, AllLanguageIds) as LayoutComponentCompendiumData;

                    LabelHtmlBuilderCompendium builderCompendium = new LabelHtmlBuilderCompendium(compendiumData, component.LayoutSettingsCompendium, OverrideStyle);
                    htmlComponent = builderCompendium.BuildLabelString(false);
                    hasData = compendiumData.HasData;
                    break;

                case nameof(BestmixLayoutComponentType.LayoutComponentAllergens):
                    // Allergen and claim rows read cache entries keyed also by their set ids, so
                    // the same component id can yield different data per row.
                    var allergensData = dataCache.GetLabelDataFromCache(combinationRowValue.Id,
                        BestmixLayoutComponentType.LayoutComponentAllergens.Name, AllLanguageIds,
                        allergenSetId: combinationRowValue.AllergenSetId) as LayoutComponentAllergensData;

                    LabelHtmlBuilderAllergens builderAllergens = new LabelHtmlBuilderAllergens(allergensData, component.LayoutSettingsAllergens, OverrideStyle);
                    htmlComponent = builderAllergens.BuildLabelString(false);
                    hasData = allergensData.HasData;
                    break;

                case nameof(BestmixLayoutComponentType.LayoutComponentClaim):
                    var claimData = dataCache.GetLabelDataFromCache(combinationRowValue.Id,
                        BestmixLayoutComponentType.LayoutComponentClaim.Name, AllLanguageIds,
                        claimSetId: combinationRowValue.ClaimSetId) as LayoutComponentClaimData;

                    LabelHtmlBuilderClaim builderClaim = new LabelHtmlBuilderClaim(claimData, component.LayoutSettingsClaim, OverrideStyle);
                    htmlComponent = builderClaim.BuildLabelString(false);
                    hasData = claimData.HasData;
                    break;

                case nameof(BestmixLayoutComponentType.LayoutComponentPackaging):
                    var packagingData = dataCache.GetLabelDataFromCache(combinationRowValue.Id,
                        BestmixLayoutComponentType.LayoutComponentPackaging.Name, AllLanguageIds)
                        as LayoutComponentPackagingData;

                    LabelHtmlBuilderPackaging builderPackaging = new LabelHtmlBuilderPackaging(packagingData, component.LayoutSettingsPackaging, OverrideStyle);
                    htmlComponent = builderPackaging.BuildLabelString(false);
                    hasData = packagingData.HasData;
                    break;

                case nameof(BestmixLayoutComponentType.LayoutComponentServing):
                    var servingData = dataCache.GetLabelDataFromCache(combinationRowValue.Id,
                        BestmixLayoutComponentType.LayoutComponentServing.Name, AllLanguageIds,
                        nutrientSetId: combinationRowValue.NutrientSetId, nutrientSetForRiId: combinationRowValue.NutrientSetForRiId) as LayoutComponentServingData;

                    LabelHtmlBuilderServing builderServing = new LabelHtmlBuilderServing(servingData, component.LayoutSettingsServing, OverrideStyle);
                    htmlComponent = builderServing.BuildLabelString(false);
                    hasData = servingData.HasData;
                    break;

                case nameof(BestmixLayoutComponentType.LayoutComponentCombination):
                    // HashSet.Add returns false for an id already expanded, so a repeat of the
                    // same combination id adds no HTML and keeps hasData true. This also stops a
                    // combination that contains itself from recursing without end.
                    if (CombinationComponentsIds.Add(combinationRowValue.Id))
                    {

                        // The nested combination's own data becomes combinationData for its
                        // children, so their cache lookups use its SubComponentsData.
                        var layoutComponentCombinationData = dataCache.GetLabelDataFromCache(combinationRowValue.Id,
                             BestmixLayoutComponentType.LayoutComponentCombination.Name, AllLanguageIds) as LayoutComponentCombinationData;

                        var combinationRowValues = component.LayoutSettingsCombination.LayoutComponents.OrderBy(x => x.Sequence).ToList();
                        // This flag is sticky. Once any child has HTML with HasData, every later
                        // child's HTML is appended, and previousValues stores this flag rather
                        // than each child's own visibility.
                        var anyComponentsHasData = false;
                        var previousValues = new Dictionary<int, bool>();
                        foreach (var rowValue in combinationRowValues)
                        {
                            // Cleared before each child because the recursive call and
                            // StartAtNewLineIfNeeded share this Builder.
                            Builder.Clear();
                            string childHtmlComponent = "";

                            GenerateCombinationComponentResult childGenerateComponentResult =
                               RecursiveGenerateCombinationComponent(layoutComponentCombinationData, combinationRowValues, rowValue, childHtmlComponent);

                            childHtmlComponent = childGenerateComponentResult.GeneratedHtml;

                            if (childGenerateComponentResult.HasData && !HtmlHelper.IsEmptyText(childHtmlComponent))
                                anyComponentsHasData = true;

                            // The sequence comes from the nested rows, but previousLayoutComponent
                            // is looked up among sequencedLayoutComponentValues, the parent
                            // level's rows.
                            var previousWithDataSequence = GetPreviousWithData(previousValues);
                            var previousLayoutComponent = sequencedLayoutComponentValues.FirstOrDefault(x => x.Sequence == previousWithDataSequence);

                            var currentHasData = !HtmlHelper.IsEmptyText(childHtmlComponent);
                            if (anyComponentsHasData && currentHasData && previousLayoutComponent != null)
                            {
                                // A child whose Sequence is 0 is passed as first, so no break is
                                // placed before it. The tail check runs on the nested HTML built
                                // so far.
                                htmlComponent += StartAtNewLineIfNeeded(rowValue, childGenerateComponentResult.HasData, rowValue.Sequence == 0, htmlComponent).ToString();
                            }

                            previousValues.Add(rowValue.Sequence, anyComponentsHasData);

                            if (anyComponentsHasData)
                                htmlComponent += childHtmlComponent;

                        }

                        // The nested combination counts as having data only if one of its children
                        // did.
                        hasData = anyComponentsHasData;
                    }
                    break;
            }

            // Unmatched types, skipped text rows and repeated combinations return htmlComponent as
            // it came in.
            return new GenerateCombinationComponentResult(htmlComponent, hasData);
        }

        /// <summary>
        /// Returns the shared Builder holding a new line, or cleared and empty. A break is added
        /// only if the row asks for StartAtNewLine, the row has data, it is not the first value of
        /// a nested combination, and the HTML so far does not end in a freshly closed table.
        /// </summary>
        private LabelHtmlTableBuilder StartAtNewLineIfNeeded(LayoutSettingCombinationValue currentLayoutComponentValue, bool hasData, bool isFirstSubCombinationValue, string generatedHtml)
        {
            Builder.Clear();
            // Only the tail from GetLast(50), with whitespace removed, is checked. So a table
            // closed as "</table> </span>" also counts as just created and gets no extra break.
            var last50Characters = generatedHtml.GetLast(50);
            last50Characters = last50Characters.RemoveWhiteSpace();
            var htmlTableHasNotJustBeenCreated = !last50Characters.EndsWith("</table></span>".TrimEnd());

            if (currentLayoutComponentValue.StartAtNewLine && htmlTableHasNotJustBeenCreated && hasData && !isFirstSubCombinationValue)
            {
                Builder.Clear();
                Builder.AddNewLine();
            }

            // Callers must call ToString before the next Builder.Clear, since the same instance is
            // reused.
            return Builder;
        }

        /// <summary>
        /// Reports whether any listed sub-component has data, returning true at the first one
        /// found. Text sub-components fall into the default branch and count as having no data. A
        /// manual composition override with text also counts as data and returns true at once.
        /// </summary>
        public bool HasData(List<LayoutSettingCombinationValue> sequencedLayoutComponentValues,
            LayoutComponentCombinationData layoutComponentCombinationData)
        {
            var hasData = false;
            // Cache lookups here use the print settings' language ids, while the manual
            // composition key below uses AllLanguageIds, as the render path does.
            var languageIds = layoutComponentCombinationData.PrintSettings.GetLanguageIds();
            var dataCache = layoutComponentCombinationData.SubComponentsData;
            foreach (var component in sequencedLayoutComponentValues)
            {
                // The type comes from the row's own LayoutComponent, not from
                // _getLayoutSubComponent as in the render path.
                switch (component.LayoutComponent.DomainSubTypeName)
                {
                    case nameof(BestmixLayoutComponentType.LayoutComponentConditionalText):
                        var conditionalTextData = dataCache.GetLabelDataFromCache(component.Id,
                            BestmixLayoutComponentType.LayoutComponentConditionalText.Name, languageIds);

                        // Only the conditional text lookup is checked for null; a missing entry is
                        // skipped with continue.
                        if (conditionalTextData == null)
                            continue;

                        if (conditionalTextData.HasData)
                            return true;
                        break;

                    case nameof(BestmixLayoutComponentType.LayoutComponentComposition):
                        string manuallyTranslatedComponent;
                        if (_getManualHtmlComponent != null && (manuallyTranslatedComponent = _getManualHtmlComponent.Invoke(new ManualCompositionComponentsKey(component.Id, AllLanguageIds))) != null)
                        {
                            if (!HtmlHelper.IsEmptyText(manuallyTranslatedComponent))
                                return true;
                            break;
                        }

                        var compositionData = dataCache.GetLabelDataFromCache(component.Id,
                            BestmixLayoutComponentType.LayoutComponentComposition.Name, languageIds);

                        if (compositionData.HasData)
                            return true;
                        break;

                    case nameof(BestmixLayoutComponentType.LayoutComponentAnalysis):
                        var analysisData = dataCache.GetLabelDataFromCache(component.Id, BestmixLayoutComponentType
                            .LayoutComponentAnalysis.Name, languageIds, component.NutrientSetId);

                        // Analysis rows count only when they have visible nutrients, not merely
                        // when HasData is set.
                        if ((analysisData as LayoutComponentAnalysisData).HasVisibleNutrients)
                            return true;
                        break;

                    case nameof(BestmixLayoutComponentType.LayoutComponentGhs):
                        var ghsData = dataCache.GetLabelDataFromCache(component.Id,
                            BestmixLayoutComponentType.LayoutComponentGhs.Name, languageIds);

                        if ((ghsData as LayoutComponentGhsData).HasData)
                            return true;
                        break;

                    case nameof(BestmixLayoutComponentType.LayoutComponentCompendium):
                        var compendiumData = dataCache.GetLabelDataFromCache(component.Id,
                            BestmixLayoutComponentType.LayoutComponentCompendium.Name, languageIds);

                        if (compendiumData.HasData)
                            return true;
                        break;

                    case nameof(BestmixLayoutComponentType.LayoutComponentAllergens):
                        var allergensData = dataCache.GetLabelDataFromCache(component.Id,
                            BestmixLayoutComponentType.LayoutComponentAllergens.Name, languageIds,
                            allergenSetId: component.AllergenSetId);

                        if (allergensData.HasData)
                            return true;
                        break;

                    case nameof(BestmixLayoutComponentType.LayoutComponentClaim):
                        var claimData = dataCache.GetLabelDataFromCache(component.Id,
                            BestmixLayoutComponentType.LayoutComponentClaim.Name, languageIds,
                            claimSetId: component.ClaimSetId);

                        if (claimData.HasData)
                            return true;
                        break;

                    case nameof(BestmixLayoutComponentType.LayoutComponentPackaging):
                        var packagingData = dataCache.GetLabelDataFromCache(component.Id,
                            BestmixLayoutComponentType.LayoutComponentPackaging.Name, languageIds);

                        if (packagingData.HasData)
                            return true;
                        break;

                    case nameof(BestmixLayoutComponentType.LayoutComponentServing):
                        var servingData = dataCache.GetLabelDataFromCache(component.Id,
                            BestmixLayoutComponentType.LayoutComponentServing.Name, languageIds, nutrientSetId: component.NutrientSetId, nutrientSetForRiId: component.NutrientSetForRiId);

                        if ((servingData as LayoutComponentServingData).HasData)
                            return true;
                        break;

                    case nameof(BestmixLayoutComponentType.LayoutComponentCombination):
                        var combinationData = dataCache.GetLabelDataFromCache(component.Id,
                            BestmixLayoutComponentType.LayoutComponentCombination.Name, languageIds) as LayoutComponentCombinationData;

                        // Uses the nested combination's stored HasData flag without looking at its
                        // children.
                        if (combinationData.HasData)
                            return true;
                        break;

                    default:
                        // hasData is never set to true, so the method returns false whenever no
                        // case returned true.
                        hasData = false;
                        break;
                }
            }

            return hasData;
        }

        /// <summary>
        /// Pairs a row's HTML with its data flag. The flag can be true while the HTML is empty,
        /// which is why callers also test the HTML with IsEmptyText.
        /// </summary>
        internal class GenerateCombinationComponentResult
        {
            public GenerateCombinationComponentResult(string generatedHtml, bool hasData)
            {
                GeneratedHtml = generatedHtml;
                HasData = hasData;
            }

            public string GeneratedHtml { get; set; }
            public bool HasData { get; set; }
        }
    }
}
