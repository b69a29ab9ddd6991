/*
 * Carries product master ids, label definition rows and selected compendium rule rows for saving
 * declaration tab settings.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Formulas;
using System.Linq;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class RecipeSaveDeclarationTabProductMasterSettingsArg : CustomFunctionArgument
	{
		public RecipeSaveDeclarationTabProductMasterSettingsArg(IEnumerable<int> productMasterIds, List<ProductMasterLabelDefinitionRow> productMasterLabelDefinitionRows, IEnumerable<ProductMasterCompendiumRuleRow> selectedCompendiumRuleRows)
		{
			ProductMasterIds = productMasterIds;
			ProductMasterLabelDefinitionRows = productMasterLabelDefinitionRows;
			// ToList materializes the rules and turns a null argument into an empty list, so this
			// get-only property is never null. The other two inputs are stored exactly as passed,
			// including null, and a deferred query passed as ProductMasterIds runs again on each
			// enumeration.
			ProductMasterSelectedCompendiumRuleRows = selectedCompendiumRuleRows?.ToList() ?? new List<ProductMasterCompendiumRuleRow>();
		}

		public IEnumerable<int> ProductMasterIds { get; set; }

		public List<ProductMasterLabelDefinitionRow> ProductMasterLabelDefinitionRows { get; }

		public List<ProductMasterCompendiumRuleRow> ProductMasterSelectedCompendiumRuleRows { get; }
	}
}
