/*
 * Result pairing a copy-ingredient argument with the target ingredient entity. Both are set in the
 * constructor and can be replaced later.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Copy;

namespace Bestmix.Domain.FunctionArguments.Ingredients;

public class IngredientSelectiveCopyResult : CustomFunctionArgument
{
    public IngredientSelectiveCopyResult(CopyIngredientArgument copyIngredientArgument, Ingredient targetEntity)
    {
        CopyIngredientArgument = copyIngredientArgument;
        TargetEntity = targetEntity;
    }

    public CopyIngredientArgument CopyIngredientArgument { get; set; }

    public Ingredient TargetEntity { get; set; }
}
