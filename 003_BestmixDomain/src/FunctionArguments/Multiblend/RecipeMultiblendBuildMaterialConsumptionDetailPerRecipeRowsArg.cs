/*
 * Identifies the material whose per-recipe consumption detail rows are built, along with an
 * optional concentrate flag.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendBuildMaterialConsumptionDetailPerRecipeRowsArg : CustomFunctionArgument
{
    public RecipeMultiblendBuildMaterialConsumptionDetailPerRecipeRowsArg(
        NorrorelTypedId materialTypedId,
        bool isConcentrate = false)
    {
        MaterialTypedId = materialTypedId;
        IsConcentrate = isConcentrate;
    }

    public NorrorelTypedId MaterialTypedId { get; }
    public bool IsConcentrate { get; }
}
