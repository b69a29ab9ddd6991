/*
 * Argument for saving process declarations as an ingredient. It carries a new-ingredient flag, the
 * ingredient declaration pairs and the recipe.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Labeling;

namespace Bestmix.Domain.FunctionArguments.Ingredients;

public class SaveAsIngredientProcessDeclarationArg : CustomFunctionArgument
{
    /// <summary>
    /// Leaves the flag false and both references null, to be filled through the setters.
    /// </summary>
    public SaveAsIngredientProcessDeclarationArg() { }

    public SaveAsIngredientProcessDeclarationArg(
        bool isNewIngredient,
        List<IngredientDeclarationPair> ingredientDeclarationPairs,
        Recipe recipe
    )
    {
        IsNewIngredient = isNewIngredient;
        IngredientDeclarationPairs = ingredientDeclarationPairs;
        Recipe = recipe;
    }

    public bool IsNewIngredient { get; set; }

    public List<IngredientDeclarationPair> IngredientDeclarationPairs { get; set; }

    public Recipe Recipe { get; set; }
}
