/*
 * Wraps the list of changed ingredient site-overlay price entries, which stays null until a caller
 * assigns it.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.BatchProcessing;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class ExecuteIngredientPricelistSiteOverlayPricesArg : CustomFunctionArgument
    {
        public List<IngredientPricelistSiteOverlays> ChangedIngredients { get; set; }
    }
}
