/*
 * Holds the production order id and the optional production date, production line id and
 * ingredient price list id to apply to that order in batch processing. Every optional value may be
 * null, and the constructor stores each one exactly as given.
 */
using Norrorel.Framework.Core;
using System;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
	public class SetProductionOrderDetailValueBatchProcessingArg : CustomFunctionArgument
	{
        public SetProductionOrderDetailValueBatchProcessingArg(int productionOrderId, DateTime? productionDate, int? productionLineId, int? ingredientPricelistId)
        {
            ProductionOrderId = productionOrderId;
            ProductionDate = productionDate;
            ProductionLineId = productionLineId;
            IngredientPricelistId = ingredientPricelistId;
        }

        public int ProductionOrderId { get; set; }

        public int? ProductionLineId { set; get; }

        public int? IngredientPricelistId { set; get; }

		public DateTime? ProductionDate { get; set; }
    }
}
