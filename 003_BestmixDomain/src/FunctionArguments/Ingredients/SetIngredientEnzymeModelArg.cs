/*
 * Immutable argument pairing an animal type id with an enzyme model id, where a null model id is
 * allowed.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Ingredients;

public class SetIngredientEnzymeModelArg : CustomFunctionArgument
{
    public SetIngredientEnzymeModelArg(int animalTypeId, int? enzymeModelId)
    {
        AnimalTypeId = animalTypeId;
        EnzymeModelId = enzymeModelId;
    }

    public int AnimalTypeId { get; private set; }

    public int? EnzymeModelId { get; private set; }
}
