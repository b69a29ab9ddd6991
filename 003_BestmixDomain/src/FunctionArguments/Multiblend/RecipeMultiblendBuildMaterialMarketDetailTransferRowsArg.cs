/*
 * Carries the material id and concentrate flag for building material market transfer rows. Neither
 * has a default, and neither can change after construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendBuildMaterialMarketDetailTransferRowsArg : CustomFunctionArgument
{
    public RecipeMultiblendBuildMaterialMarketDetailTransferRowsArg(
        NorrorelTypedId materialTypedId,
        bool isConcentrate)
    {
        MaterialTypedId = materialTypedId;
        IsConcentrate = isConcentrate;
    }

    public NorrorelTypedId MaterialTypedId { get; }
    public bool IsConcentrate { get; }
}
