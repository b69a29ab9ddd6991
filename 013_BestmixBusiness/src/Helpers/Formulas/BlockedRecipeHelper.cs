/*
 * Finds out whether a formula includes, directly or through nested includes, a sub-formula marked
 * BlockedRecipe, by a depth-first walk over the recipe-base material constraints that stops at the
 * first blocked one.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Business.Helpers.Formulas;

public static class BlockedRecipeHelper
{
    public static bool HasBlockedIncludedFormulas(Formula mainFormula)
    {
        return HasBlockedIncludedFormulas(mainFormula, mainFormula);
    }

    private static bool HasBlockedIncludedFormulas(Formula mainFormula, Formula formula)
    {
        foreach (var includedRecipeBase in formula.MaterialConstraints.Where(x => x.IsRecipeBase))
        {
            // Sub-formulas are always resolved on the main formula, even at deeper levels; ids
            // that resolve to nothing are skipped.
            var includedRecipe = mainFormula.GetSubFormula(includedRecipeBase.MaterialTypedId);
            if (includedRecipe != null)
            {
                var includeFormula = (Formula)includedRecipe;
                if (includeFormula.BlockedRecipe || HasBlockedIncludedFormulas(mainFormula, includeFormula))
                {
                    return true;
                }
            }
        }
        return false;
    }
}
