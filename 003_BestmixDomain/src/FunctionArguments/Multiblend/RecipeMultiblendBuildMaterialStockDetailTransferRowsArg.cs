/*
 * Carries the material id and concentrate flag for building material stock transfer rows. Both
 * must be supplied and cannot change after construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendBuildMaterialStockDetailTransferRowsArg : CustomFunctionArgument
{
    public RecipeMultiblendBuildMaterialStockDetailTransferRowsArg(
        NorrorelTypedId materialTypedId,
        bool isConcentrate)
    {
        MaterialTypedId = materialTypedId;
        IsConcentrate = isConcentrate;
    }

    public NorrorelTypedId MaterialTypedId { get; }
    public bool IsConcentrate { get; }
}
