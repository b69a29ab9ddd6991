/*
 * Holds a compendium label component made of statements whose descriptions and texts are arrays
 * with one entry per language, and makes a single-language copy of it.
 * GetLayoutComponentDataForLanguageIndex finds the language's array position and copies the
 * identifying fields. It keeps only that position's entry in Description and in each statement's
 * LibraryDescription and CompendiumTexts.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Dtos.Labeling
{
	public class LayoutComponentCompendiumData : ILayoutComponentData
	{
		public int LayoutComponentId { get; set; }
		public string LayoutComponentCode { get; set; }
		public string[] Description { get; set; }
		public string CompendiumTypeName { get; set; }
		
		[JsonIgnore]
		public BestmixLayoutComponentType LayoutComponentType => BestmixLayoutComponentType.LayoutComponentCompendium;
		public LabelPrintSettings PrintSettings { get; set; }

		public List<CompendiumStatement> CompendiumStatements { get; set; } = new();

		/// <summary>
		/// After a language copy each statement holds exactly one text. The copy therefore reports
		/// data whenever it has any statement, even if that single text is empty or null.
		/// </summary>
		public bool HasData => CompendiumStatements.Any(x => x.CompendiumTexts.Any());
		
		public ILayoutComponentData GetLayoutComponentDataForLanguageIndex(int languageId, Dictionary<int, int> indexByLanguageId, LabelPrintSettings newPrintSettings)
		{
			// ElementAt throws if Description or any statement's arrays have fewer than Index+1
			// entries.
			int Index = indexByLanguageId.GetValueForKey(languageId);

			var cloned = new LayoutComponentCompendiumData
			{
				LayoutComponentId = LayoutComponentId,
				LayoutComponentCode = LayoutComponentCode,
				Description = [Description.ElementAt(Index)],
				CompendiumTypeName = CompendiumTypeName
			};

			var statements = new List<CompendiumStatement>();
			foreach (var rec in CompendiumStatements)
			{
				var newRec = new CompendiumStatement
				{
					Id = rec.Id,
					Code = rec.Code,
					Type = rec.Type,
					LibraryDescription = [rec.LibraryDescription.ElementAt(Index)],
					CompendiumTexts = [rec.CompendiumTexts.ElementAt(Index)]
				};
				statements.Add(newRec);
			}
			cloned.CompendiumStatements = statements;

			cloned.PrintSettings = newPrintSettings;

			return cloned;
		}

		public class CompendiumStatement
		{
			public int Id { get; set; }
			public string Code { get; set; }
			public string Type { get; set; }
			public string[] LibraryDescription { get; set; }
			public string[] CompendiumTexts { get; set; }
		}
	}
}
