/*
 * Holds a combination label component that groups other components' data in a
 * LayoutComponentDataCache, and makes a single-language copy of the whole group.
 * GetLayoutComponentDataForLanguageIndex narrows its own Description to the chosen language and
 * clones the sub-component cache. It then hands the clone to
 * GetLayoutComponentDataCacheForLanguage, which replaces each of the cache's eleven typed lists
 * with copies made by each entry's own GetLayoutComponentDataForLanguageIndex. Nested combinations
 * in CombinationData recurse through this same path, so a tree of any depth is narrowed to one
 * language and given the same print settings.
 */
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Dtos.Labeling
{
    public class LayoutComponentCombinationData : ILayoutComponentData
    {
        public int LayoutComponentId { get; set; }

        public string Code { get; set; }

        public string[] Description { get; set; }

        [JsonIgnore]
        public BestmixLayoutComponentType LayoutComponentType => BestmixLayoutComponentType.LayoutComponentCombination;

        public LabelPrintSettings PrintSettings { get; set; }

        public LabelDeclaration ForDeclarationIds { get; set; }

        /// <summary>
        /// A combination has data when at least one sub-component returned by the cache's
        /// GetAllUsedLayoutComponentData reports HasData. Nested combinations repeat this check on
        /// their own caches.
        /// </summary>
        public bool HasData => SubComponentsData.GetAllUsedLayoutComponentData().Any(x => x.HasData);

        public LayoutComponentDataCache SubComponentsData { get; set; }

        public ILayoutComponentData GetLayoutComponentDataForLanguageIndex(int languageId, Dictionary<int, int> indexByLanguageId, LabelPrintSettings newPrintSettings)
        {
            var cloned = new LayoutComponentCombinationData();

            // Example: indexByLanguageId {5:0, 9:1} with languageId 9 gives Index 1, so
            // Description ["A","B"] becomes ["B"]. ElementAt throws if Description has fewer than
            // Index+1 entries.
            int Index = indexByLanguageId.GetValueForKey(languageId);
            cloned.LayoutComponentId = LayoutComponentId;
            cloned.Code = Code;
            cloned.Description = [Description.ElementAt(Index)];

            // The cache is cloned first because GetLayoutComponentDataCacheForLanguage reassigns
            // the lists on the cache it receives. Passing SubComponentsData itself would swap this
            // instance's multi-language entries for single-language ones.
            var cloneNiece = NorrorelCloner.Clone(SubComponentsData);
            GetLayoutComponentDataCacheForLanguage(languageId, indexByLanguageId, cloneNiece, newPrintSettings);

            cloned.SubComponentsData = cloneNiece;
            cloned.PrintSettings = newPrintSettings;

            return cloned;
        }

        /// <summary>
        /// Works in place: for each typed list in the given cache it builds a new list of language
        /// copies, in the same order, and assigns it back. Every entry gets the languageId, index
        /// map and newPrintSettings of the outer call, so all levels end up with the same language
        /// and settings.
        /// </summary>
        private void GetLayoutComponentDataCacheForLanguage(int languageId, Dictionary<int, int> indexByLanguageId, LayoutComponentDataCache layoutComponentDataCache, LabelPrintSettings newPrintSettings)
        {
            var newCompendiumData = new List<LayoutComponentCompendiumData>();
            foreach (var rec in layoutComponentDataCache.CompendiumData)
            {
                // The `as` cast gives null if an entry's copy is not of the list's type. The
                // implementations of this method that appear here each return their own type.
                var cdd = (ILayoutComponentData)rec.GetLayoutComponentDataForLanguageIndex(languageId, indexByLanguageId, newPrintSettings);
                newCompendiumData.Add(cdd as LayoutComponentCompendiumData);
            }
            layoutComponentDataCache.CompendiumData = newCompendiumData;

            var newCombinationData = new List<LayoutComponentCombinationData>();
            foreach (var rec in layoutComponentDataCache.CombinationData)
            {
                // Each nested combination clones and narrows its own sub-cache here. The recursion
                // stops at combinations whose CombinationData list is empty.
                var cdd = (ILayoutComponentData)rec.GetLayoutComponentDataForLanguageIndex(languageId, indexByLanguageId, newPrintSettings);
                newCombinationData.Add(cdd as LayoutComponentCombinationData);
            }
            layoutComponentDataCache.CombinationData = newCombinationData;

            var newConditionalTextData = new List<LayoutComponentConditionalTextData>();
            foreach (var rec in layoutComponentDataCache.ConditionalTextData)
            {
                var cdd = (ILayoutComponentData)rec.GetLayoutComponentDataForLanguageIndex(languageId, indexByLanguageId, newPrintSettings);
                newConditionalTextData.Add(cdd as LayoutComponentConditionalTextData);
            }
            layoutComponentDataCache.ConditionalTextData = newConditionalTextData;

            var newTextData = new List<LayoutComponentTextData>();
            foreach (var rec in layoutComponentDataCache.TextData)
            {
                var cdd = (ILayoutComponentData)rec.GetLayoutComponentDataForLanguageIndex(languageId, indexByLanguageId, newPrintSettings);
                newTextData.Add(cdd as LayoutComponentTextData);
            }
            layoutComponentDataCache.TextData = newTextData;

            var newAnalysisData = new List<LayoutComponentAnalysisData>();
            foreach (var rec in layoutComponentDataCache.AnalysisData)
            {
                var cdd = (ILayoutComponentData)rec.GetLayoutComponentDataForLanguageIndex(languageId, indexByLanguageId, newPrintSettings);
                newAnalysisData.Add(cdd as LayoutComponentAnalysisData);
            }
            layoutComponentDataCache.AnalysisData = newAnalysisData;

            var newAllergensData = new List<LayoutComponentAllergensData>();
            foreach (var rec in layoutComponentDataCache.AllergensData)
            {
                var cdd = (ILayoutComponentData)rec.GetLayoutComponentDataForLanguageIndex(languageId, indexByLanguageId, newPrintSettings);
                newAllergensData.Add(cdd as LayoutComponentAllergensData);
            }
            layoutComponentDataCache.AllergensData = newAllergensData;

            var newCompositionData = new List<LayoutComponentCompositionData>();
            foreach (var rec in layoutComponentDataCache.CompositionData)
            {
                var cdd = (ILayoutComponentData)rec.GetLayoutComponentDataForLanguageIndex(languageId, indexByLanguageId, newPrintSettings);
                newCompositionData.Add(cdd as LayoutComponentCompositionData);
            }
            layoutComponentDataCache.CompositionData = newCompositionData;

            var newGhsData = new List<LayoutComponentGhsData>();
            foreach (var rec in layoutComponentDataCache.GhsData)
            {
                var cdd = (ILayoutComponentData)rec.GetLayoutComponentDataForLanguageIndex(languageId, indexByLanguageId, newPrintSettings);
                newGhsData.Add(cdd as LayoutComponentGhsData);
            }
            layoutComponentDataCache.GhsData = newGhsData;

            var newServingData = new List<LayoutComponentServingData>();
            foreach (var rec in layoutComponentDataCache.ServingData)
            {
                var cdd = (ILayoutComponentData)rec.GetLayoutComponentDataForLanguageIndex(languageId, indexByLanguageId, newPrintSettings);
                newServingData.Add(cdd as LayoutComponentServingData);
            }
            layoutComponentDataCache.ServingData = newServingData;

            var newClaimData = new List<LayoutComponentClaimData>();
            foreach (var rec in layoutComponentDataCache.ClaimData)
            {
                var cdd = (ILayoutComponentData)rec.GetLayoutComponentDataForLanguageIndex(languageId, indexByLanguageId, newPrintSettings);
                newClaimData.Add(cdd as LayoutComponentClaimData);
            }
            layoutComponentDataCache.ClaimData = newClaimData;

            var newPackagingData = new List<LayoutComponentPackagingData>();
            foreach (var rec in layoutComponentDataCache.PackagingData)
            {
                var cdd = (ILayoutComponentData)rec.GetLayoutComponentDataForLanguageIndex(languageId, indexByLanguageId, newPrintSettings);
                newPackagingData.Add(cdd as LayoutComponentPackagingData);
            }
            // Packaging is the last list converted. A list in LayoutComponentDataCache that has no
            // loop here is left as the clone holds it.
            layoutComponentDataCache.PackagingData = newPackagingData;
        }
    }
}
