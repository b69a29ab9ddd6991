/*
 * Result for a declaration tab: label definition rows, compendium rule rows, an error token, the
 * product master link state and the recipe's ts, modification time and author. There is no
 * constructor, so every value starts null, false or default.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Formulas;
using System;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class RecipeGetDeclarationTabDataRowsResult : CustomFunctionArgument
	{
		public NorrorelObservableCollection<ProductMasterLabelDefinitionRow> Rows { get; set; }

		public NorrorelObservableCollection<ProductMasterCompendiumRuleRow> CompendiumRuleRows { get; set; }
		
		public TokenWithParameters ErrorResult { get; set; }

		public bool ProductMasterIsLinked { get; set; }

		public int? ProductMasterId { get; set; }

		public string RecipeTs { get; set; }

		/// <summary>
		/// Not nullable, so an unset value reads as DateTime.MinValue.
		/// </summary>
		public DateTime RecipeModifiedOn { get; set; }

		public string RecipeModifiedBy { get; set; }
	}
}
