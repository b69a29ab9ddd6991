/*
 * Decides whether a formula passes an allergen status filter. It collects the formula's allergen
 * values for the requested allergen ids, and it fails unless exactly one value was found per id.
 * It then checks those values against the status with an "IsIn" (all match) or "IsNotIn" (none
 * match) operator, using either the declared or the calculated status.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula.Enums;

namespace Bestmix.Business.Helpers.QueryDefinitions.Evaluators;

public static class RecipeBaseAllergensEvaluator
{
    public static bool Evaluate(Formula formula, FormulaAllergenValueFilter filter)
    {
        // Formulas that do not carry allergens never match.
        if (formula is not IHasAllergens recipeBase)
        {
            return false;
        }

        var allergenValues = recipeBase.AllergenValues.Where(x => filter.AllergenIds.Contains(x.AllergenId)).ToList();
        var allergenPropertyName = NorrorelEnum.GetByName<FormulaAllergenValueProperty>(filter.PropertyName).Name;
        // A missing allergen makes the filter fail. For example, requested ids {1, 2} with a value
        // only for 1 give a count of 1 against 2, so the result is false.
        if (allergenValues.Count != filter.AllergenIds.Count)
        {
            return false;
        }

        // When no values were found, which only passes the count check if no ids were requested,
        // the result is false.
        if (allergenValues.IsNotNullOrEmpty())
        {
            // Operator names other than these two throw.
            return filter.OperatorName switch
            {
                "IsIn" => IsInQuery(allergenValues, allergenPropertyName, filter.EnumValue),
                "IsNotIn" => IsNotInQuery(allergenValues, allergenPropertyName, filter.EnumValue),
                _ => throw new ArgumentOutOfRangeException(),
            };
        }

        return false;
    }

    /// <summary>
    /// Returns true if all allergenValues have the status <paramref name="enumNameValue"/>.
    /// </summary>
    private static bool IsInQuery(List<AllergenValue> allergenValues, string allergenProperty, string enumNameValue)
    {
        switch (allergenProperty)
        {
            case "DeclarationStatus":
                // An allergen without a declaration status is judged by its calculated display
                // status. IsNotInQuery applies the same fallback.
                if (allergenValues.Select(x => x.DeclarationStatusName ?? x.DisplayCalculatedStatusName).ToList().All(x => x == enumNameValue))
                {
                    return true;
                }

                return false;
            case "CalculatedStatus":
                if (allergenValues.All(x => x.DisplayCalculatedStatusName == enumNameValue))
                {
                    return true;
                }

                return false;
            default:
                throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Returns true if no allergenValue has the status <paramref name="enumNameValue"/>.
    /// </summary>
    private static bool IsNotInQuery(List<AllergenValue> allergenValues, string allergenProperty, string enumNameValue)
    {
        switch (allergenProperty)
        {
            case "DeclarationStatus":
                if (allergenValues.Select(x => x.DeclarationStatusName ?? x.DisplayCalculatedStatusName).ToList().Any(x => x == enumNameValue))
                {
                    return false;
                }

                return true;
            case "CalculatedStatus":
                if (allergenValues.Any(x => x.DisplayCalculatedStatusName == enumNameValue))
                {
                    return false;
                }

                return true;
            default:
                throw new NotImplementedException();
        }
    }
}
