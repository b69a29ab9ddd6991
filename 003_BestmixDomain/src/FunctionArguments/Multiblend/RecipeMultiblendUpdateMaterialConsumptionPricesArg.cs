/*
 * Carries material consumption rows, a site id and four flags choosing which price sources apply
 * to a price update: stock, contract stock, contract and transfer.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Multiblend.Rows;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendUpdateMaterialConsumptionPricesArg : CustomFunctionArgument
{
    /// <summary>
    /// dimensionId is optional and defaults to null, so callers that work without a dimension can
    /// leave it out.
    /// </summary>
    public RecipeMultiblendUpdateMaterialConsumptionPricesArg(
        RecipeMultiblendMaterialConsumptionOverviewRowCollection consumptionRows, int siteId, bool applyStock,
        bool applyContractStock, bool applyContract, bool applyTransfer, int? dimensionId = null)
    {
        ConsumptionRows = consumptionRows;
        SiteId = siteId;
        ApplyStock = applyStock;
        ApplyContractStock = applyContractStock;
        ApplyContract = applyContract;
        ApplyTransfer = applyTransfer;
        DimensionId = dimensionId;
    }

    public RecipeMultiblendMaterialConsumptionOverviewRowCollection ConsumptionRows { get; }
    public int SiteId { get; }
    public bool ApplyStock { get; }
    public bool ApplyContractStock { get; }
    public bool ApplyContract { get; }
    public bool ApplyTransfer { get; }
    public int? DimensionId { get; }
}
