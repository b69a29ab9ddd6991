/*
 * Carries the material id and concentrate flag for building per-site material market detail rows.
 * Both are required and fixed by the constructor.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendBuildMaterialMarketDetailPerSiteRowsArg : CustomFunctionArgument
{
    public RecipeMultiblendBuildMaterialMarketDetailPerSiteRowsArg(
        NorrorelTypedId materialTypedId,
        bool isConcentrate)
    {
        MaterialTypedId = materialTypedId;
        IsConcentrate = isConcentrate;
    }

    public NorrorelTypedId MaterialTypedId { get; }
    public bool IsConcentrate { get; }
}
