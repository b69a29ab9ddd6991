/*
 * Carries the material id and concentrate flag for building per-site material stock detail rows.
 * Both are required and set only by the constructor.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendBuildMaterialStockDetailPerSiteRowsArg : CustomFunctionArgument
{
    public RecipeMultiblendBuildMaterialStockDetailPerSiteRowsArg(
        NorrorelTypedId materialTypedId,
        bool isConcentrate)
    {
        MaterialTypedId = materialTypedId;
        IsConcentrate = isConcentrate;
    }

    public NorrorelTypedId MaterialTypedId { get; }
    public bool IsConcentrate { get; }
}
