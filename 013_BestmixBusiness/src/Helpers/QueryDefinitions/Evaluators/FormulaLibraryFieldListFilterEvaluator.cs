/*
 * Checks whether the formula's code for one library field list equals the filter code, ignoring
 * case, with IsNotIn negating the match. Only the first library value carrying the filter's
 * library id is compared.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.Helpers.QueryDefinitions.Evaluators;

public static class FormulaLibraryFieldListFilterEvaluator
{
    public static bool Evaluate(Formula formula, FormulaLibraryFieldListFilter filter)
    {
        return filter.OperatorName switch
        {
            "IsIn" => FieldListCodeIsPresentInProduct(formula, filter),
            "IsNotIn" => !FieldListCodeIsPresentInProduct(formula, filter),
            _ => throw new ArgumentException()
        };
    }

    private static bool FieldListCodeIsPresentInProduct(Formula formula, FormulaLibraryFieldListFilter filter)
    {
        Ensure.NotNull(filter.LibraryId, "The filter is invalid");
        // A formula with no library values, or none for this library, counts as not present, so
        // IsIn fails and IsNotIn passes.
        if (formula.LibraryValues.IsNullOrEmpty())
        {
            return false;
        }

        var libraryValue = formula.LibraryValues.FirstOrDefault(x => x.LibraryId == filter.LibraryId);
        if (libraryValue == null)
        {
            return false;
        }

        // A single code is compared, so IsIn here means equal to the filter code.
        return string.Equals(filter.Code, libraryValue.FieldListCode, StringComparison.OrdinalIgnoreCase);
    }
}
