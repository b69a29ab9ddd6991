/*
 * Snapshot data for one dimension and site: info-on-top values by property name, per-formula
 * prices, compositions and analyses, and per-material consumption, consolidated consumption,
 * market, stock and contract-stock values. Every dictionary is created empty in the constructor
 * and exposed read-only, so callers fill them rather than replace them and never meet a null
 * collection. Numeric values are double?, so a key can be present without a value.
 */
namespace Bestmix.Domain.Dtos.Multiblend;
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.ExtraInformationValues;
using Bestmix.Domain.Dtos.Multiblend.Snapshot;

public class RecipeMultiblendSnapshotDataForDimensionAndSite
{
    public RecipeMultiblendSnapshotDataForDimensionAndSite()
    {
        InfoOnTopValuesByPropertyName = new Dictionary<string, ExtraInformationTypedValue>();
        RecipePricesByFormulaTypedId = new Dictionary<NorrorelTypedId, double?>();
        ConsumptionValuesByMaterialTypedId = new Dictionary<NorrorelTypedId, double?>();
        ConsolidatedConsumptionValuesByMaterialTypedId = new Dictionary<NorrorelTypedId, double?>();
        MarketValuesByMaterialTypedId = new Dictionary<NorrorelTypedId, double?>();
        StockValuesByMaterialTypedId = new Dictionary<NorrorelTypedId, double?>();
        ContractStockValuesByMaterialTypedId = new Dictionary<NorrorelTypedId, double?>();
        // The inner dictionaries are not created here; a caller must add one per formula before
        // writing into it.
        RecipeCompositionByFormulaTypedId = new Dictionary<NorrorelTypedId, Dictionary<int, SnapshotCompositionNodeData>>();
        // Two levels: first the formula typed id, then an int-to-int map per formula, again added
        // by the caller.
        MaterialTreeSourceNodeIdByTargetNodeIdByFormulaTypedId = new Dictionary<NorrorelTypedId, Dictionary<int, int>>();
        RecipeAnalysisByFormulaTypedId = new Dictionary<NorrorelTypedId, List<SnapshotAnalysisNodeData>>();
    }

    public Dictionary<string, ExtraInformationTypedValue> InfoOnTopValuesByPropertyName { get; }
    public Dictionary<NorrorelTypedId, double?> RecipePricesByFormulaTypedId { get; }
    public Dictionary<NorrorelTypedId, double?> ConsumptionValuesByMaterialTypedId { get; }
    public Dictionary<NorrorelTypedId, double?> ConsolidatedConsumptionValuesByMaterialTypedId { get; }
    public Dictionary<NorrorelTypedId, double?> MarketValuesByMaterialTypedId { get; }
    public Dictionary<NorrorelTypedId, double?> StockValuesByMaterialTypedId { get; }
    public Dictionary<NorrorelTypedId, double?> ContractStockValuesByMaterialTypedId { get; }
    public Dictionary<NorrorelTypedId, Dictionary<int, SnapshotCompositionNodeData>> RecipeCompositionByFormulaTypedId { get; }
    public Dictionary<NorrorelTypedId, Dictionary<int, int>> MaterialTreeSourceNodeIdByTargetNodeIdByFormulaTypedId { get; }
    public Dictionary<NorrorelTypedId, List<SnapshotAnalysisNodeData>> RecipeAnalysisByFormulaTypedId { get; }
}
