/*
 * Holds the computed label data for a label's layout components, with one list per component type,
 * and finds entries that were already built so they can be reused. A lookup picks the list from
 * the component type name. It then matches on layout component id, on the set of language ids in
 * the entry's print settings and, for some types, on a nutrient, allergen, claim or RI nutrient
 * set id. GetAllUsedLayoutComponentData flattens every list, including the data nested inside
 * combination entries, and GetAllUsedLayoutComponentIds reduces that to distinct ids.
 * IsAlreadyAddedToCache and GetLabelDataFromCache apply the same match rules, so a change to one
 * must be made in the other too.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Labeling {
	public class LayoutComponentDataCache {
		#region Properties
		/// <summary>
		/// Entries in one list may share a LayoutComponentId when they differ in languages or set
		/// ids, and the lookups below tell them apart.
		/// </summary>
		public List<LayoutComponentCompositionData> CompositionData { get; set; } = [];
		public List<LayoutComponentAnalysisData> AnalysisData { get; set; } = [];
		public List<LayoutComponentCombinationData> CombinationData { get; set; } = [];
		public List<LayoutComponentConditionalTextData> ConditionalTextData { get; set; } = [];
		public List<LayoutComponentTextData> TextData { get; set; } = [];
		public List<LayoutComponentGhsData> GhsData { get; set; } = [];
		public List<LayoutComponentCompendiumData> CompendiumData { get; set; } = [];
		public List<LayoutComponentAllergensData> AllergensData { get; set; } = [];
		public List<LayoutComponentServingData> ServingData { get; set; } = [];
		public List<LayoutComponentClaimData> ClaimData { get; set; } = [];
		public List<LayoutComponentPackagingData> PackagingData { get; set; } = [];
		public Dictionary<ManualCompositionComponentsKey, string> ManualCompositionComponentsDictionary { get; set; } = [];
		#endregion
		#region Public methods
		/// <summary>
		/// Union also drops duplicates as judged by the default equality comparer, so the same
		/// instance is not listed twice even if it sits in two lists.
		/// </summary>
		public List<ILayoutComponentData> GetAllUsedLayoutComponentData() {
			//Include the ILayoutComponentData contained in LayoutComponentCombinationData
			List<ILayoutComponentData> allUsedLayoutComponentData = new List<ILayoutComponentData>()
				.Union(CompositionData)
				.Union(AnalysisData)
				.Union(CombinationData)
				.Union(ConditionalTextData)
				.Union(TextData)
				.Union(GhsData)
				.Union(CompendiumData)
				.Union(AllergensData)
				.Union(ServingData)
				.Union(ClaimData)
				.Union(PackagingData)
				.Union(CombinationData.SelectMany(x => x.SubComponentsData.GetAllUsedLayoutComponentData()))
				.ToList();

			return allUsedLayoutComponentData;
		}

		/// <summary>
		/// A component id can appear in several entries, for example once for languages {1,2} and
		/// once for {3}, so Distinct leaves one id per component.
		/// </summary>
		public List<int> GetAllUsedLayoutComponentIds() {
			return GetAllUsedLayoutComponentData()
				.Select(x => x.LayoutComponentId)
				.Distinct()
				.ToList();
		}

		/// <summary>
		/// Reports whether an entry exists under the same rules as GetLabelDataFromCache. The case
		/// labels here are literal strings that must stay equal to the BestmixLayoutComponentType
		/// member names used there.
		/// </summary>
		public bool IsAlreadyAddedToCache(int layoutComponentId, string type, IEnumerable<int> languageIds, int? nutrientSetId, int? allergenSetId, int? claimSetId, int? nutrientSetForRiId) {
			switch (type) {
			case "LayoutComponentComposition":
				// Languages are compared with SetEquals, so {1,2} matches an entry whose print
				// settings yield {2,1}, but not one with {1} or {1,2,3}.
				return CompositionData.FirstOrDefault(x => x.LayoutComponentId == layoutComponentId && x.PrintSettings.GetLanguageIds().SetEquals(languageIds)) != null;
			case "LayoutComponentAnalysis":
				// The set id parameters are compared with ==, so a null nutrientSetId only matches
				// entries whose NutrientSetId is also null.
				return AnalysisData.FirstOrDefault(x => x.LayoutComponentId == layoutComponentId && x.NutrientSetId == nutrientSetId && x.PrintSettings.GetLanguageIds().SetEquals(languageIds)) != null;
			case "LayoutComponentCombination":
				return CombinationData.FirstOrDefault(x => x.LayoutComponentId == layoutComponentId && x.PrintSettings.GetLanguageIds().SetEquals(languageIds)) != null;
			case "LayoutComponentConditionalText":
				return ConditionalTextData.FirstOrDefault(x => x.LayoutComponentId == layoutComponentId && x.PrintSettings.GetLanguageIds().SetEquals(languageIds)) != null;
			case "LayoutComponentText":
				return TextData.FirstOrDefault(x => x.LayoutComponentId == layoutComponentId && x.PrintSettings.GetLanguageIds().SetEquals(languageIds)) != null;
			case "LayoutComponentGhs":
				return GhsData.FirstOrDefault(x => x.LayoutComponentId == layoutComponentId && x.PrintSettings.GetLanguageIds().SetEquals(languageIds)) != null;
			case "LayoutComponentCompendium":
				return CompendiumData.FirstOrDefault(x => x.LayoutComponentId == layoutComponentId && x.PrintSettings.GetLanguageIds().SetEquals(languageIds)) != null;
			case "LayoutComponentAllergens":
				return AllergensData.FirstOrDefault(x => x.LayoutComponentId == layoutComponentId && x.AllergenSetId == allergenSetId && x.PrintSettings.GetLanguageIds().SetEquals(languageIds)) != null;
			case "LayoutComponentServing":
				// Serving entries need both the nutrient set and the RI nutrient set to match,
				// which is the most keys of any type.
				return ServingData.FirstOrDefault(x => x.LayoutComponentId == layoutComponentId && x.NutrientSetId == nutrientSetId && x.NutrientSetForRiId == nutrientSetForRiId && x.PrintSettings.GetLanguageIds().SetEquals(languageIds)) != null;
			case "LayoutComponentClaim":
				return ClaimData.FirstOrDefault(x => x.LayoutComponentId == layoutComponentId && x.ClaimSetId == claimSetId && x.PrintSettings.GetLanguageIds().SetEquals(languageIds)) != null;
			case "LayoutComponentPackaging":
				return PackagingData.FirstOrDefault(x => x.LayoutComponentId == layoutComponentId && x.PrintSettings.GetLanguageIds().SetEquals(languageIds)) != null;
			default:
				// Any type name not listed here, including null or a misspelled one, throws
				// instead of returning false.
				throw new ApplicationException("Not yet supported LayoutComponentType '" + type + "' in LayoutComponentDataCache.IsAlreadyAddedToCache");
			}
		}

		/// <summary>
		/// Returns the first matching entry or null. The set ids default to null, so a caller that
		/// omits them finds only entries without a set id. For example, type
		/// LayoutComponentAnalysis with id 5, languages {1,2} and nutrientSetId 3 finds an entry
		/// with id 5, NutrientSetId 3 and languages {2,1}, while the same call without
		/// nutrientSetId skips that entry.
		/// </summary>
		public ILayoutComponentData? GetLabelDataFromCache(int layoutComponentId, string type, IEnumerable<int> languageIds, int? nutrientSetId = null, int? allergenSetId = null, int? claimSetId = null, int? nutrientSetForRiId = null) {

			ILayoutComponentData? cachedLabelData = null;

			switch (type) {
			case nameof(BestmixLayoutComponentType.LayoutComponentComposition):
				cachedLabelData = CompositionData.FirstOrDefault(x => x.LayoutComponentId == layoutComponentId && x.PrintSettings.GetLanguageIds().SetEquals(languageIds));
				break;
			case nameof(BestmixLayoutComponentType.LayoutComponentAnalysis):
				cachedLabelData = AnalysisData.FirstOrDefault(x => x.LayoutComponentId == layoutComponentId && x.NutrientSetId == nutrientSetId && x.PrintSettings.GetLanguageIds().SetEquals(languageIds));
				break;
			case nameof(BestmixLayoutComponentType.LayoutComponentCombination):
				cachedLabelData = CombinationData.FirstOrDefault(x => x.LayoutComponentId == layoutComponentId && x.PrintSettings.GetLanguageIds().SetEquals(languageIds));
				break;
			case nameof(BestmixLayoutComponentType.LayoutComponentConditionalText):
				cachedLabelData = ConditionalTextData.FirstOrDefault(x => x.LayoutComponentId == layoutComponentId && x.PrintSettings.GetLanguageIds().SetEquals(languageIds));
				break;
			case nameof(BestmixLayoutComponentType.LayoutComponentText):
				cachedLabelData = TextData.FirstOrDefault(x => x.LayoutComponentId == layoutComponentId && x.PrintSettings.GetLanguageIds().SetEquals(languageIds));
				break;
			case nameof(BestmixLayoutComponentType.LayoutComponentGhs):
				cachedLabelData = GhsData.FirstOrDefault(x => x.LayoutComponentId == layoutComponentId && x.PrintSettings.GetLanguageIds().SetEquals(languageIds));
				break;
			case nameof(BestmixLayoutComponentType.LayoutComponentCompendium):
				cachedLabelData = CompendiumData.FirstOrDefault(x => x.LayoutComponentId == layoutComponentId && x.PrintSettings.GetLanguageIds().SetEquals(languageIds));
				break;
			case nameof(BestmixLayoutComponentType.LayoutComponentAllergens):
				cachedLabelData = AllergensData.FirstOrDefault(x => x.LayoutComponentId == layoutComponentId && x.AllergenSetId == allergenSetId && x.PrintSettings.GetLanguageIds().SetEquals(languageIds));
				break;
			case nameof(BestmixLayoutComponentType.LayoutComponentServing):
				cachedLabelData = ServingData.FirstOrDefault(x => x.LayoutComponentId == layoutComponentId && x.NutrientSetId == nutrientSetId && x.NutrientSetForRiId == nutrientSetForRiId && x.PrintSettings.GetLanguageIds().SetEquals(languageIds));
				break;
			case nameof(BestmixLayoutComponentType.LayoutComponentClaim):
				cachedLabelData = ClaimData.FirstOrDefault(x => x.LayoutComponentId == layoutComponentId && x.ClaimSetId == claimSetId && x.PrintSettings.GetLanguageIds().SetEquals(languageIds));
				break;
			case nameof(BestmixLayoutComponentType.LayoutComponentPackaging):
				cachedLabelData = PackagingData.FirstOrDefault(x => x.LayoutComponentId == layoutComponentId && x.PrintSettings.GetLanguageIds().SetEquals(languageIds));
				break;
			default:
				throw new ApplicationException("Not yet supported LayoutComponentType '" + type + "' in LayoutComponentDataCache.GetLabelDataFromCache");
			}

			return cachedLabelData;
		}

		#endregion
	}
}
