/*
 * Argument setting an ingredient's template id, which may be null, with a copy flag that defaults
 * to false.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.FunctionArguments.Ingredients;

public class IngredientSetTemplateArg : CustomFunctionArgument
{
    public IngredientSetTemplateArg(int? templateId, bool isCopyIngredient = false)
    {
        TemplateId = templateId;
        IsCopyIngredient = isCopyIngredient;
    }

    public bool IsCopyIngredient { get; set; }


    public int? TemplateId { get; set; }
}
