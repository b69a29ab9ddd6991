/*
 * Lists the kinds of global consumption material data for the multiblend optimizer as int values 0
 * to 31, plus many alias names that reuse values 0 to 9.
 */
namespace Bestmix.Domain.Dtos.Multiblend;

public enum MultiblendOptimizerGlobalConsumptionMaterialDataType
{
    /// <summary>
    /// Values 0 to 9 are the base constraint kinds that every alias below maps onto.
    /// </summary>
    MaterialConsumptionConstraint = 0,
    MaterialMarketConstraint =1,
    MaterialStockConstraint =2,
    MaterialContractStockConstraint =3,
    MaterialContractConstraint = 4,
    MaterialMarketTransferConstraint = 5,
    MaterialStockTransferConstraint = 6,
    MaterialContractStockTransferConstraint = 7,
    ConsolidatedMaterialConsumptionConstraint = 8,
    ExternalSumConstraint = 9,
    // Names the business layer uses for these members (aliases of the members above) and its further kinds.
    FormulaMaterial = 10,
    RecipeMaterial = 11,
    OutgoingTransferOfFormulaMarketOfferMaterial = 12,
    OutgoingTransferOfRecipeMarketOfferMaterial = 13,
    OutgoingTransferOfContractMaterial = 14,
    OutgoingTransferOfSiteStockMaterial = 15,
    SellStock = 16,
    BuyMarket = 17,
    Neighborhood = 18,
    ExtraNeighborhood = 19,
    ExtraFree = 20,
    ExternalPropCostes = 21,
    BitNeighborhoods = 22,
    ExtAndBitNeighboors = 23,
    ExtAndBitFree = 24,
    Composition = 25,
    CompositionPrice = 26,
    CompositionPriceDim = 27,
    PriorityContractGlobalStock = 28,
    PriorityGlobal = 29,
    ExternalConstraintSumAbsolute = 30,
    ContractConsumption = 31,
    /// <summary>
    /// From here on each member is an alias: Consumption, GlobalMaxConsumption and
    /// MaterialConsumptionTarget all equal 0 and compare equal to MaterialConsumptionConstraint.
    /// When several names share a value, ToString on that value may return any of them, so code
    /// should compare values rather than names.
    /// </summary>
    Consumption = MaterialConsumptionConstraint,
    Market = MaterialMarketConstraint,
    Stock = MaterialStockConstraint,
    ContractStock = MaterialContractStockConstraint,
    Contract = MaterialContractConstraint,
    MarketTransfer = MaterialMarketTransferConstraint,
    StockTransfer = MaterialStockTransferConstraint,
    ContractStockTransfer = MaterialContractStockTransferConstraint,
    ConsolidatedMaterialConstraint = ConsolidatedMaterialConsumptionConstraint,
    ExternalConstraintSum = ExternalSumConstraint,
    MarketMaterial = MaterialMarketConstraint,
    StockMaterial = MaterialStockConstraint,
    ContractMaterial = MaterialContractConstraint,
    /// <summary>
    /// The Global names keep the plain values: GlobalMarket 1, GlobalStock 2, ContractGlobalStock 3
    /// and GlobalContract 4. PriorityContractGlobalStock and PriorityGlobal are separate values, 28
    /// and 29.
    /// </summary>
    GlobalMarket = MaterialMarketConstraint,
    GlobalStock = MaterialStockConstraint,
    ContractGlobalStock = MaterialContractStockConstraint,
    GlobalContract = MaterialContractConstraint,
    FormulaMaterialStockTransferConstraints = MaterialStockTransferConstraint,
    FormulaMaterialMarketTransferConstraints = MaterialMarketTransferConstraint,
    MaterialContractStockUnitTransferConstraint = MaterialContractStockTransferConstraint,
    /// <summary>
    /// ContractTransfer maps to the contract-stock transfer value 7, not to
    /// MaterialContractConstraint at 4.
    /// </summary>
    ContractTransfer = MaterialContractStockTransferConstraint,
    GlobalMaxConsumption = MaterialConsumptionConstraint,
    MaterialConsumptionTarget = MaterialConsumptionConstraint,
}
