/*
 * Carries a material id and four flags for building per-site material consumption detail rows.
 * Unlike the per-recipe variant, every flag here is required. All five values are fixed once the
 * constructor has assigned them.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendBuildMaterialConsumptionDetailPerSiteRowsArg : CustomFunctionArgument
{
    public RecipeMultiblendBuildMaterialConsumptionDetailPerSiteRowsArg(
        NorrorelTypedId materialTypedId,
        bool isConcentrate,
        bool isMarketConsumption,
        bool applyStock,
        bool applyContractStock)
    {
        MaterialTypedId = materialTypedId;
        IsConcentrate = isConcentrate;
        IsMarketConsumption = isMarketConsumption;
        ApplyStock = applyStock;
        ApplyContractStock = applyContractStock;
    }

    public NorrorelTypedId MaterialTypedId { get; }
    public bool IsConcentrate { get; }
    public bool IsMarketConsumption { get; }
    public bool ApplyStock { get; }
    public bool ApplyContractStock { get; }
}
