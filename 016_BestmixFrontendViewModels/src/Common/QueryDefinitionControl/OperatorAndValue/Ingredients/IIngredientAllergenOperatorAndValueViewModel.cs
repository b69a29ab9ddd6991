/*
 * Operator-and-value view model for ingredient allergen filters, filled asynchronously from an
 * IngredientAllergenValueFilter; it exposes the operator name and an untyped value.
 */
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Ingredients;

public interface IIngredientAllergenOperatorAndValueViewModel : IOperatorAndValueViewModel
{
    Task InitializeFilter(IngredientAllergenValueFilter filter);

    string OperatorName { get; }

    object OperatorValue { get; }
}
