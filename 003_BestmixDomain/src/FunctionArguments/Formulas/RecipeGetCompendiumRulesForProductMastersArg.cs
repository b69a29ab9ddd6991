/*
 * Carries a recipe, the product master ids to look up compendium rules for, and the compendium
 * rules already used.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class RecipeGetCompendiumRulesForProductMastersArg : CustomFunctionArgument
    {
        public RecipeGetCompendiumRulesForProductMastersArg(
            Recipe recipe,
            List<int> productMasterIds,
            Dictionary<string, ProductMasterCompendiumRuleRow> usedCompendiumRules)
        {
            Recipe = recipe;
            ProductMasterIds = productMasterIds;
            // The dictionary is keyed by string and stored by reference, so rows the receiver adds
            // to it show up in the caller's dictionary.
            UsedCompendiumRules = usedCompendiumRules;
        }

        public Recipe Recipe { get; set; }
        public List<int> ProductMasterIds { get; set; }
        public Dictionary<string, ProductMasterCompendiumRuleRow> UsedCompendiumRules { get; set; }
    }
}
