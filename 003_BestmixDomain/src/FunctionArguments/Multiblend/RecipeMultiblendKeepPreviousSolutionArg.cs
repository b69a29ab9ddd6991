/*
 * Holds the inputs for keeping a previous multiblend solution: five usage names, an optional
 * nutrient selection table id, whether loaded results are used, and the reason. The constructor
 * stores each argument as given, with no checks, so null names and a null table id pass through
 * unchanged.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Enums;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendKeepPreviousSolutionArg:CustomFunctionArgument
    {
        public RecipeMultiblendKeepPreviousSolutionArg(string consumptionUsageName, string marketUsageName, string stockUsageName, string contractStockUsageName, string contractUsageName, int? nutrientSelectionTableId, bool usesLoadResults, PreviousSolutionReason previousSolutionReason)
        {
            ConsumptionUsageName = consumptionUsageName;
            MarketUsageName = marketUsageName;
            StockUsageName = stockUsageName;
            ContractStockUsageName = contractStockUsageName;
            ContractUsageName = contractUsageName;
            NutrientSelectionTableId = nutrientSelectionTableId;
            UsesLoadedResults = usesLoadResults;
            PreviousSolutionReason = previousSolutionReason;
        }
        public int? NutrientSelectionTableId { get; }
        public string ConsumptionUsageName { get; }
        public string MarketUsageName { get; }
        public string StockUsageName { get; }
        public string ContractStockUsageName { get; }
        public string ContractUsageName { get; }
        /// <summary>
        /// This is the only property with a public setter, so callers can switch it after
        /// construction. Its starting value comes from the constructor's usesLoadResults argument.
        /// </summary>
        public bool UsesLoadedResults { get; set; }
        public PreviousSolutionReason PreviousSolutionReason { get; }
    }
}
