/*
 * Collects what comes back from opening production orders: row models for orders, templates,
 * products, ingredients and lots, a formula cache row, and a map from each order id to its
 * previous order id. Only MainProductionOrderIds is set by a constructor; every other property
 * stays null until assigned.
 */
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Ingredients;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Procision
{
    public class OpenProductionOrdersResult
    {
        /// <summary>
        /// Used by JSON deserialization, which fills the properties after construction.
        /// </summary>
        [JsonConstructor]
        public OpenProductionOrdersResult() { }

        public OpenProductionOrdersResult(List<int> mainProductionOrderIds)
        {
            MainProductionOrderIds = mainProductionOrderIds;
        }

        public List<int> MainProductionOrderIds { get; set; }
        public List<ProductionOrderRowModel> ProductionOrderRowModels { get; set; }
        public Dictionary<int, int> PreviousProductionOrderIdByProductionOrderId { get; set; }
        public List<ProductionOrderTemplateRowModel> ProductionOrderTemplateRowModels { get; set; }
        public List<ProductMasterTemplateRowModel> LinkedProductTemplateRowModels { get; set; }
        public List<ProductRowModel> ProductRowModels { get; set; }
        public List<IngredientRowModel> IngredientRowModels { get; set; }
        public List<LotRowModel> LotRowModels { get; set; }
        public FormulaCacheRowModel FormulaCacheRowModel { get; set; }
    }
}
