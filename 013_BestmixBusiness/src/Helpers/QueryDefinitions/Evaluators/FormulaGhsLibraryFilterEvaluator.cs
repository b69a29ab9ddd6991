/*
 * Tests whether a recipe's GHS classification ids include the filter's library ids, requiring all
 * of them for And and at least one otherwise, and negates the result for DoesNotContain. A recipe
 * with no classifications counts as not containing, so DoesNotContain passes for it.
 */
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.Helpers.QueryDefinitions.Evaluators;

public static class FormulaGhsLibraryFilterEvaluator
{
    public static bool Evaluate(Formula formula, FormulaGhsLibraryFilter filter)
    {
        // Any other operator name throws ArgumentException.
        return filter.OperatorName switch
        {
            "Contains" => LibraryIdsInProduct(formula, filter),
            "DoesNotContain" => !LibraryIdsInProduct(formula, filter),
            _ => throw new ArgumentException()
        };
    }

    private static bool LibraryIdsInProduct(Formula formula, FormulaGhsLibraryFilter filter)
    {
        Ensure.NotNull(filter.LibraryIds, "The filter is invalid");
        var recipe = formula as RecipeBase;

        if (recipe.GhsClassifications.EntityIds.IsNullOrEmpty())
        {
            return false;
        }

        var comparisonList = filter.LibraryIds;

        // A hash set keeps each membership check cheap. Example: filter ids [1, 2] against recipe
        // ids {2, 3} pass with Or and fail with And.
        var formulaLibraryIds = recipe.GhsClassifications.EntityIds.ToHashSet();
        return filter.FilterLogicalOperatorName == "And"
            ? comparisonList.All(id => formulaLibraryIds.Contains(id))
            : comparisonList.Any(id => formulaLibraryIds.Contains(id));
    }
}
