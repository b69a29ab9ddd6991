using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Dtos.Labeling
{
	public class LayoutComponentAnalysisData : ILayoutComponentData
	{
		public int LayoutComponentId { get; set; }

		[JsonIgnore]
		public BestmixLayoutComponentType LayoutComponentType => BestmixLayoutComponentType.LayoutComponentAnalysis;

		public int ProductId { get; set; }
		public int NutrientSetId { get; set; }
		public string NutrientSetCode { get; set; }
		public string[] NutrientSetDescription { get; set; }
		public LabelPrintSettings PrintSettings { get; set; }

		public List<Nutrient> Nutrients { get; set; } = new();

		/// <summary>
		/// HasData ignores Nutrients entirely; an analysis with nutrients but HasVisibleNutrients
		/// false counts as empty for printing.
		/// </summary>
		public bool HasData => HasVisibleNutrients;

        public bool HasVisibleNutrients { get; set; }

        /// <summary>
        /// Builds a copy holding only the texts at the index mapped to languageId, so every
        /// per-language array in the copy has exactly one element and Description-style accessors
        /// read index 0. All language arrays must share the same index order as indexByLanguageId.
        /// </summary>
        public ILayoutComponentData GetLayoutComponentDataForLanguageIndex(int languageId, Dictionary<int, int> indexByLanguageId, LabelPrintSettings newPrintSettings)
		{
			// The index comes from the caller's map; ElementAt throws if it is at or beyond the
			// length of any language array copied below, and throws on a null array.
			int Index = indexByLanguageId.GetValueForKey(languageId);

			var cloned = new LayoutComponentAnalysisData
			{
				LayoutComponentId = LayoutComponentId,
				ProductId = ProductId,
				NutrientSetCode = NutrientSetCode,
				NutrientSetDescription = [NutrientSetDescription.ElementAt(Index)]
			};

			// Each nutrient is rebuilt rather than shared, so narrowing its language arrays does
			// not alter the multi-language source.
			var nuts = new List<Nutrient>();
			foreach (var rec in Nutrients)
			{
				var newRec = new Nutrient
				{
					Id = rec.Id,
					Code = rec.Code,
					Value = rec.Value,
					EndProductValue = rec.EndProductValue,
					Minimum = rec.Minimum,
					Maximum = rec.Maximum,
					Target = rec.Target,
					MinimumGuaranteed = rec.MinimumGuaranteed,
					MaximumGuaranteed = rec.MaximumGuaranteed,
					PrintText = rec.PrintText,
					Order = rec.Order,
					UnitId = rec.UnitId,
					UnitDescriptions = [rec.UnitDescriptions.ElementAt(Index)],
					Descriptions = [rec.Descriptions.ElementAt(Index)],
					MinDecimals = rec.MinDecimals,
					MaxDecimals = rec.MaxDecimals,
					RoundingFactor = rec.RoundingFactor,
					Sequence = rec.Sequence,
					PrintValue = rec.PrintValue,
					PrintBold = rec.PrintBold,
					TextsToPrint = rec.TextsToPrint,
					RecognitionNumber = rec.RecognitionNumber
				};
				nuts.Add(newRec);
			}
			cloned.Nutrients = nuts;

			// The copy takes the new print settings; the source's settings are never carried over.
			cloned.PrintSettings = newPrintSettings;
			cloned.NutrientSetId = NutrientSetId;
			cloned.HasVisibleNutrients = HasVisibleNutrients;

			return cloned;
		}

		public class Nutrient
		{
			public int Id { get; set; }
			public string Code { get; set; }
			public double? Value { get; set; }
			public double? EndProductValue { get; set; }
			public double? Minimum { get; set; }
			public double? Maximum { get; set; }
			public double? Target { get; set; }
			public double? MinimumGuaranteed { get; set; }
			public double? MaximumGuaranteed { get; set; }

			/// <summary>
			/// 0 or 1
			/// </summary>
			public bool PrintText { get; set; }

			/// <summary>
			/// Order of the analysis field (the level).  Lowest the number is bottom most.
			/// </summary>
			public int Order { get; set; }

			public int? UnitId { get; set; }

			/// <summary>
			/// Language values will only be present for selected print language
			/// </summary>
			public string[] UnitDescriptions { get; set; }

			/// <summary>
			/// Language values will have all available languages stored
			/// </summary>
			public string[] Descriptions { get; set; }

			/// <summary>
			/// Reads the first entry, which in a per-language copy is the selected language; on an
			/// empty array this throws.
			/// </summary>
			[JsonIgnore]
			public string Description => Descriptions[0];

			/// <summary>
			/// Used as decimal precision when formatting Value
			/// Never below 0
			/// </summary>
			public int MinDecimals { get; set; }

			/// <summary>
			/// Used when formatting Value
			/// (Greater or equal to MinDecimals)
			/// </summary>
			public int MaxDecimals { get; set; }

			/// <summary>
			/// .01, .001, .02
			/// </summary>
			public string RoundingFactor { get; set; }

			public int Sequence { get; set; }

			/// <summary>
			/// 0 or 1
			/// </summary>
			public bool PrintValue { get; set; }

			/// <summary>
			/// Print values in Bold
			/// </summary>
			public bool PrintBold { get; set; }

			/// <summary>
			/// Language values will only be present for selected print language
			/// </summary>
			public string[] TextsToPrint { get; set; }

            /// <summary>
            /// Recognition Number
            /// </summary>
            public string RecognitionNumber { get; set; }
        }
	}
}
