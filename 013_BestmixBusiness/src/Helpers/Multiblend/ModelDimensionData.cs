/*
 * Adds three lookups to the partial ModelDimensionData class: stock data and contract stock data,
 * both keyed by MultiblendOptimizerDimensionGlobalUsedMaterial, and contract lists keyed by int.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using System.Collections.Generic;

namespace Bestmix.Business.Helpers.Multiblend;

public partial class MultiblendOptimizer
{
    private partial class ModelDimensionData
    {
        public Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, StockData> StockDataByMaterialTypedIdAndSiteIdAndDimensionId { get; internal set; }
        public Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, StockData> ContractStockDataByMaterialTypedIdAndSiteIdAndDimensionId { get; internal set; }
        /// <summary>
        /// Internal setters let only code in this assembly replace these maps.
        /// </summary>
        public Dictionary<int, List<Contract>> ContractsByIngredientId { get; internal set; }
    }
}
