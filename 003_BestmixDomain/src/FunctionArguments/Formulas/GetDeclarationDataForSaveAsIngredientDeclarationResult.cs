/*
 * Returns declaration data keyed by id for saving as an ingredient declaration. Ingredients and
 * categories are grouped by declaration set id, and DeclarationSetsById resolves those same ids to
 * their sets. Layout component settings, each a QUID rule name and an amount setting, are keyed by
 * layout component id.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class GetDeclarationDataForSaveAsIngredientDeclarationResult : CustomFunctionArgument
	{
		/// <summary>
		/// The four dictionaries are stored by reference without checks.
		/// </summary>
		public GetDeclarationDataForSaveAsIngredientDeclarationResult(Dictionary<int, List<DeclarationIngredient>> declarationIngredientsByDeclarationSetId, Dictionary<int, List<DeclarationCategory>> declarationCategoriesByDeclarationSetId, Dictionary<int, LayoutComponentSettings> layoutComponentSettingByLayoutComponentId, Dictionary<int, DeclarationSet> declarationSetsById)
		{
			DeclarationIngredientsByDeclarationSetId = declarationIngredientsByDeclarationSetId;
			DeclarationCategoriesByDeclarationSetId = declarationCategoriesByDeclarationSetId;
			LayoutComponentSettingByLayoutComponentId = layoutComponentSettingByLayoutComponentId;
			DeclarationSetsById = declarationSetsById;
		}

		public Dictionary<int, List<DeclarationIngredient>> DeclarationIngredientsByDeclarationSetId { get; set; }
		public Dictionary<int, List<DeclarationCategory>> DeclarationCategoriesByDeclarationSetId { get; set; }
		public Dictionary<int, LayoutComponentSettings> LayoutComponentSettingByLayoutComponentId { get; set; }
		public Dictionary<int, DeclarationSet> DeclarationSetsById { get; set; }

		/// <summary>
		/// Both values are plain strings and are stored without validation.
		/// </summary>
		public class LayoutComponentSettings
		{
			/// <summary>
			/// Leaves both strings null until they are assigned.
			/// </summary>
			public LayoutComponentSettings() { }

			public LayoutComponentSettings(string quidRuleName, string amountSetting)
			{
				QuidRuleName = quidRuleName;
				AmountSetting = amountSetting;
			}

			public string QuidRuleName { get; set; }
			public string AmountSetting { get; set; }
		}
	}
}
