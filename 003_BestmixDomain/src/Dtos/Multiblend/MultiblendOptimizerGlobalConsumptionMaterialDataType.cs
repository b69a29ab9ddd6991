namespace Bestmix.Domain.Dtos.Multiblend;

/// <summary>
/// Kinds of global consumption data for materials. The values are explicit, so existing numbers
/// must never be reused or reordered.
/// </summary>
public enum MultiblendOptimizerGlobalConsumptionMaterialDataType
{
    MaterialConsumptionConstraint = 0,
    MaterialMarketConstraint =1,
    MaterialStockConstraint =2,
    MaterialContractStockConstraint =3,
    MaterialContractConstraint = 4,
    MaterialMarketTransferConstraint = 5,
    MaterialStockTransferConstraint = 6,
    MaterialContractStockTransferConstraint = 7,
    /// <summary>
    /// The transfer kinds (5..7) mirror the market, stock and contract-stock kinds (1..3).
    /// </summary>
    ConsolidatedMaterialConsumptionConstraint = 8,
    ExternalSumConstraint = 9
}
