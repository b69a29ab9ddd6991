/*
 * Gathers the extra data a production order report draws on besides the order itself: analysis
 * rows, lot and material composition rows, prices and per-lot analysis values, tied to one order
 * by its id.
 */
using System.Collections.Generic;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Newtonsoft.Json;
using Bestmix.Domain.Dtos.Calvaria.Rows;

namespace Bestmix.Domain.Dtos.Report.ProductionOrder
{
    public class ProductionOrderReportSideLoadedData : IReportSideLoadedData
    {
        /// <summary>
        /// Exposes the order id as EntityId without writing it to JSON a second time, so only
        /// ProductionOrderId appears when serialized.
        /// </summary>
        [JsonIgnore]
        public int EntityId => ProductionOrderId;
        public int ProductionOrderId { get; set; }
        public ProductionOrderAnalysisRowCollection AnalysisRows { get; set; }
        public ProductionOrderLotCompositionRowCollection CompositionLotRows { get; set; }
        public ProductionOrderMaterialCompositionRowCollection CompositionMaterialRows  { get; set; }
        public ProductionOrderPrices ProductionOrderPrices  { get; set; }
        public List<IngredientAnalysisValues> LotAnalysis { get; set; }
    }
}
