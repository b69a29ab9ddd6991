/*
 * Passes one flag to the template-copy step, saying whether the new ingredient is a copy of an
 * existing ingredient.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Ingredients;

public class CopyTemplateDataInNewIngredientArg : CustomFunctionArgument
{
    public CopyTemplateDataInNewIngredientArg(bool isCopyIngredient)
    {
        IsCopyIngredient = isCopyIngredient;
    }

    public bool IsCopyIngredient { get; set; }
}
