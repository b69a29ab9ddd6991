/*
 * Carries GHS hazard label data for one layout component: label statements, plus one row per
 * ingredient, with every text held as an array that has one entry per language.
 * GetLayoutComponentDataForLanguageIndex turns a multi-language instance into a single-language
 * copy. It looks up the language's position in indexByLanguageId and keeps only the text at that
 * position in every translated array, while the other values are carried over as they are.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Labeling {
	public class LayoutComponentGhsData : ILayoutComponentData {
		#region Properties
		public int LayoutComponentId { get; set; }
		/// <summary>
		/// The type is fixed by the class, so it is left out of JSON and needs no setter.
		/// </summary>
		[JsonIgnore]
		public BestmixLayoutComponentType LayoutComponentType {
			get {
				return BestmixLayoutComponentType.LayoutComponentGhs;
			}
		}
		public LabelPrintSettings PrintSettings { get; set; }
		public List<LabelStatement> LabelStatements { get; set; } = [];
		public List<GhsRow> GhsRows { get; set; } = [];
		public Dictionary<string, string[]> HeaderRows { get; set; } = [];
		/// <summary>
		/// True when there is at least one statement or one row; HeaderRows alone doesn't count.
		/// </summary>
		public bool HasData {
			get {
				return LabelStatements.Any() || GhsRows.Any();
			}
		}
		#endregion
		#region Public methods
		/// <summary>
		/// For example, with indexByLanguageId {7:0, 9:1} and languageId 9 the index is 1, so
		/// GhsStatements [a, b] becomes [b]. ElementAt throws ArgumentOutOfRangeException when an
		/// array has fewer entries than the index, so every translated array must hold one entry
		/// per language in the same order. HeaderRows is not copied, so the result's HeaderRows is
		/// empty.
		/// </summary>
		public ILayoutComponentData GetLayoutComponentDataForLanguageIndex(int languageId, Dictionary<int, int> indexByLanguageId, LabelPrintSettings newPrintSettings) {
			int languageIndex = indexByLanguageId.GetValueForKey(languageId);

			LayoutComponentGhsData layoutComponentGhsData = new LayoutComponentGhsData() {
				LayoutComponentId = LayoutComponentId,
			};

			List<LayoutComponentGhsData.LabelStatement> newLabelStatements = new();
			foreach (LayoutComponentGhsData.LabelStatement labelStatement in LabelStatements) {
				LayoutComponentGhsData.LabelStatement newLabelStatement = new LayoutComponentGhsData.LabelStatement {
					Id = labelStatement.Id,
					GhsCode = labelStatement.GhsCode,
					Type = labelStatement.Type,
					GhsStatements = new[] { labelStatement.GhsStatements.ElementAt(languageIndex) }
				};
				newLabelStatements.Add(newLabelStatement);
			}
			layoutComponentGhsData.LabelStatements = newLabelStatements;

			List<LayoutComponentGhsData.GhsRow> newGhsRows = new();
			foreach (LayoutComponentGhsData.GhsRow ghsRow in GhsRows) {
				LayoutComponentGhsData.GhsRow newGhsRow = new LayoutComponentGhsData.GhsRow();
				newGhsRow.IngredientId = ghsRow.IngredientId;
				newGhsRow.IngredientCode = ghsRow.IngredientCode;
				// TextIds is assigned, not copied, so the new row and the source row share the
				// same list.
				newGhsRow.TextIds = ghsRow.TextIds;
				newGhsRow.CasNumber = ghsRow.CasNumber;

				newGhsRow.GhsDescription = new[] { ghsRow.GhsDescription.ElementAt(languageIndex) };

				newGhsRow.EgNumber = ghsRow.EgNumber;
				newGhsRow.EuIdNumber = ghsRow.EuIdNumber;
				newGhsRow.Value = ghsRow.Value;
				newGhsRow.VisualValue = ghsRow.VisualValue;

				// Each statement dictionary keeps its keys and narrows each value array to the
				// chosen language's entry. An empty source dictionary gives an empty one, but a
				// null one throws.
				Dictionary<string, string[]> newHStatementsDict = new();
				foreach (KeyValuePair<string, string[]> kvp in ghsRow.HStatementsDict) {
					newHStatementsDict.Add(kvp.Key, new[] { kvp.Value.ElementAt(languageIndex) });
				}
				newGhsRow.HStatementsDict = newHStatementsDict;

				Dictionary<string, string[]> newPStatementsDict = new();
				foreach (KeyValuePair<string, string[]> kvp in ghsRow.PStatementsDict) {
					newPStatementsDict.Add(kvp.Key, new[] { kvp.Value.ElementAt(languageIndex) });
				}
				newGhsRow.PStatementsDict = newPStatementsDict;

				Dictionary<string, string[]> newEuhStatementsDict = new();
				foreach (KeyValuePair<string, string[]> kvp in ghsRow.EuhStatementsDict) {
					newEuhStatementsDict.Add(kvp.Key, new[] { kvp.Value.ElementAt(languageIndex) });
				}
				newGhsRow.EuhStatementsDict = newEuhStatementsDict;


				Dictionary<string, string[]> newSignalWordsDict = new();
				foreach (KeyValuePair<string, string[]> kvp in ghsRow.SignalWordsDict) {
					newSignalWordsDict.Add(kvp.Key, new[] { kvp.Value.ElementAt(languageIndex) });
				}
				newGhsRow.SignalWordsDict = newSignalWordsDict;
				newGhsRows.Add(newGhsRow);
			}
			layoutComponentGhsData.GhsRows = newGhsRows;
			layoutComponentGhsData.PrintSettings = newPrintSettings;

			return layoutComponentGhsData;
		}
		#endregion
		#region Embedded classes
		public class LabelStatement {
			#region Properties
			public int Id { get; set; }
			public string GhsCode { get; set; }
			public string Type { get; set; }
			public string[] GhsStatements { get; set; }
			#endregion
		}

		public class GhsRow {
			#region Properties
			public int IngredientId { get; set; }
			public string IngredientCode { get; set; }
			public List<int> TextIds { get; set; }
			public string CasNumber { get; set; }
			public string[] GhsDescription { get; set; }
			public string EgNumber { get; set; }
			public string EuIdNumber { get; set; }
			public double? Value { get; set; }
			public string VisualValue { get; set; }
			/// <summary>
			/// Keys map to arrays of translations, indexed in the same way as the values in
			/// indexByLanguageId.
			/// </summary>
			public Dictionary<string, string[]> HStatementsDict { get; set; }
			public Dictionary<string, string[]> PStatementsDict { get; set; }
			public Dictionary<string, string[]> EuhStatementsDict { get; set; }
			public Dictionary<string, string[]> SignalWordsDict { get; set; }
			#endregion
		}
		#endregion

		public class HeaderRow {
			#region Properties
			public string Field { get; set; }
			public string[] HeaderTranslations { get; set; }
			#endregion
		}
	}
}
