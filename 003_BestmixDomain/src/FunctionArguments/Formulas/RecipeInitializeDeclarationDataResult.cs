/*
 * Result for initializing declaration data: label definition and compendium rule rows, plus error,
 * link state and recipe modification details. It has the same shape as the declaration tab result
 * but uses plain lists. The parameterless constructor leaves both row lists null, and the other
 * fills them.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Formulas;
using System;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class RecipeInitializeDeclarationDataResult : CustomFunctionArgument
	{
		public RecipeInitializeDeclarationDataResult()
		{}

		public RecipeInitializeDeclarationDataResult(List<ProductMasterLabelDefinitionRow> productMasterLabelDefinitionRows, List<ProductMasterCompendiumRuleRow> productMasterCompendiumRuleRows)
		{
			ProductMasterLabelDefinitionRows = productMasterLabelDefinitionRows;
			ProductMasterCompendiumRuleRows = productMasterCompendiumRuleRows;
		}

		/// <summary>
		/// Defaults to true, unlike the other booleans here, so it stays true unless a producer
		/// sets it to false; consumers must use the lowercase name as written.
		/// </summary>
		public bool hasPermissionsDefaultLabelSettings { get; set; } = true;

		public List<ProductMasterLabelDefinitionRow> ProductMasterLabelDefinitionRows { get; set; }
		
		public List<ProductMasterCompendiumRuleRow> ProductMasterCompendiumRuleRows { get; set; }

		public TokenWithParameters ErrorResult { get; set; }

		public bool ProductMasterIsLinked { get; set; }

		public int? ProductMasterId { get; set; }

		public string RecipeTs { get; set; }

		public DateTime RecipeModifiedOn { get; set; }

		public string RecipeModifiedBy { get; set; }
	}
}
