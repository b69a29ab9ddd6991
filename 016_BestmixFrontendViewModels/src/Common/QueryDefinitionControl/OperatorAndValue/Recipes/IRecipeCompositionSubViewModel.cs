/*
 * Validation contract for recipe composition sub view models: Validate plus HasErrors.
 */
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Recipes;

public interface IRecipeCompositionSubViewModel
{
    void Validate();

    bool HasErrors { get; }
}
