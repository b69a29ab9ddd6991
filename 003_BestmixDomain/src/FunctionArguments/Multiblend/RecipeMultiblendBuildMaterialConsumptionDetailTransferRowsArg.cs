/*
 * Carries the material id and concentrate flag for building material consumption transfer rows.
 * Both are required and stay fixed once the constructor sets them.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendBuildMaterialConsumptionDetailTransferRowsArg : CustomFunctionArgument
{
    public RecipeMultiblendBuildMaterialConsumptionDetailTransferRowsArg(
        NorrorelTypedId materialTypedId,
        bool isConcentrate)
    {
        MaterialTypedId = materialTypedId;
        IsConcentrate = isConcentrate;
    }

    public NorrorelTypedId MaterialTypedId { get; }
    public bool IsConcentrate { get; }
}
